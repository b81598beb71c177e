using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using LordaNia.Model;

namespace WellaNia.Legacy
{
    /// <summary>
    /// Reads language files as plain XML, so no object a file names is made: a dictionary of keyed
    /// elements whose LanguageMeta type may also live in a namespace or assembly that no longer
    /// exists. The meta data is taken from the attributes of the element keyed "...LanguageMeta"
    /// ("{x:Null}" is null), the texts from the other keyed elements. Saving writes the file again
    /// in the current format (FilePath is the file).
    /// </summary>
    public static class LegacyLanguageSerializationHelper
    {
        public static ResourceDictionary ConvertOldLanguageFile(string path)
        {
            var entries = ReadOldLanguageFile(path, out LanguageMeta meta);

            var dictionary = new ResourceDictionary { { meta.AssemblyName + ".LanguageMeta", meta } };
            foreach (var entry in entries)
                dictionary.Add(entry.Key, entry.Value);
            return dictionary;
        }

        internal static Dictionary<string, string> ReadOldLanguageFile(string path, out LanguageMeta meta)
        {
            meta = null;
            var entries = new Dictionary<string, string>();

            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var key = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "Key")?.Value;
                if (key == null)
                    continue;

                if (key.EndsWith("LanguageMeta", StringComparison.OrdinalIgnoreCase))
                {
                    string Value(string name) => element.Attribute(name)?.Value is string v && v != "{x:Null}" ? v : null;

                    meta = new LanguageMeta
                    {
                        LanguageName = Value("LanguageName"),
                        AssemblyName = Value("AssemblyName"),
                        Translator = Value("Translator"),
                        FilePath = path
                    };
                    if (Value("Version") != null)
                        meta.Version = float.Parse(Value("Version"), CultureInfo.InvariantCulture);
                    if (Value("DateOfTranslation") != null)
                        meta.DateOfTranslation = DateTime.Parse(Value("DateOfTranslation"), CultureInfo.InvariantCulture);
                }
                else
                {
                    entries[key] = element.Value;
                }
            }

            if (meta == null || string.IsNullOrEmpty(meta.AssemblyName))
                throw new InvalidDataException(path + " has no LanguageMeta with an AssemblyName.");
            return entries;
        }
    }
}

/*
 * Writes a language's string table back to a XAML ResourceDictionary file at
 * LanguageMeta.FilePath. Save puts the LanguageMeta object first, adds each non-empty entry with
 * its line breaks encoded as character references, and lets XamlWriter produce the file.
 * ResourceSorter then rewrites that same file so the meta element comes first and the other
 * elements follow, ordered by key. During that XML round trip, line-break, ampersand and
 * delete-character references are swapped for placeholder tokens and back, so they stay literal in
 * the file instead of being turned into characters by the parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;
using LordaNia.Model;

namespace LordaNia.IO
{
  /// <summary>
  /// Speichern von Ressource-Dictionaries als xaml zur (Weiter-)Entwicklung auf später.
  /// </summary>
  public class LanguageFileWriter
  {
    /// <summary>
    /// Character reference for a line feed. Save writes it into values, and ResourceSorter matches
    /// its tail after XamlWriter has escaped the leading ampersand.
    /// </summary>
    private const string _encodedLineBreak = "&#x0A;";

    /// <summary>
    /// korrigiert die Zeilenumbrüche überwiegend bei einzeiligen Texten.
    /// in realen Texten ist die ziel-datei unübersichtlich
    /// </summary>
    /// <param name="language">Sprachmodell (Diese Information entstammt dem ersten (Meta-Informationen)-Element."/></param>
    /// <param name="languageDic">Ressource-Dictionary</param>
    /// <returns><see cref="language.FilePath"/></returns>
    public static string Save(LanguageMeta language, Dictionary<string, string> languageDic)
    {
      ResourceDictionary res = new ResourceDictionary();
      // The meta entry is added before any text and keyed by assembly name plus ".LanguageMeta".
      // ResourceSorter later finds it by that key suffix, compared case-insensitively.
      res.Add(language.AssemblyName + ".LanguageMeta", language);

      foreach (KeyValuePair<string, string> entry in languageDic)
      {
        // Entries with an empty value are dropped, so they do not appear in the written file at
        // all.
        if (entry.Value != string.Empty)
        {
          // Environment.NewLine is replaced before "\n", so "a\r\nb" becomes "a&#x0A;b" and not a
          // stray "\r" plus a break.
          string val = entry.Value.Replace(Environment.NewLine, _encodedLineBreak).Replace("\n", _encodedLineBreak);
          res.Add(entry.Key, val);
        }
      }

      using (StreamWriter sw = new StreamWriter(language.FilePath))
      {
        XmlTextWriter textWriter = new XmlTextWriter(sw) { Formatting = Formatting.Indented, Indentation = 4 };
        // XamlWriter serialises the whole dictionary at once. ResourceSorter reopens the file
        // afterwards, so this writer has to be closed before that call.
        XamlWriter.Save(res, textWriter);
        sw.Close();
      }
      ResourceSorter(language.FilePath);
      return language.FilePath;
    }

    private static void ResourceSorter(string fileName)
    {
      // Example for a value "a\nb": Save stores "a&#x0A;b", XamlWriter writes "a&amp;#x0A;b", and
      // the next line turns it into "a&#x0a;b". ReplaceRestoreXmlEntities hides that behind a
      // placeholder until the final restore writes "a&#x0a;b" back.
      string textXml = File.ReadAllText(fileName);
      // XamlWriter escapes the encoded line break as "&amp;#x0A;". Turn it back into the
      // lowercase entity, which is kept literal below.
      textXml = textXml.Replace("&amp;" + _encodedLineBreak.Substring(1), _encodedLineBreak.ToLowerInvariant());
      textXml = ReplaceRestoreXmlEntities(textXml);

      // The file is parsed twice. Elements are read from the first copy while the root of the
      // second is emptied and refilled, so clearing the target never disturbs the source sequence.
      XDocument orginalXml = XDocument.Parse(textXml);
      XDocument xml = XDocument.Parse(textXml);

      // Elements are ordered by their attribute with local name "key", in any case. An element
      // without one sorts as the empty string, ahead of keyed ones. The query is lazy and is
      // re-evaluated by each later use.
      IOrderedEnumerable<XElement> sortedElements = orginalXml.Root.Elements().OrderBy(elem => elem.Attributes().FirstOrDefault(atr => atr.Name.LocalName.ToLower() == "key")?.Value ?? string.Empty);
      XElement languageMetaElement = sortedElements.FirstOrDefault(node => node.Attributes().FirstOrDefault(atr => atr.Name.LocalName.ToLower() == "key")?.Value.ToLower().EndsWith("languagemeta") ?? false);

      XElement xmlRootElement = xml.Root;
      xmlRootElement.RemoveNodes();
      // If no key ends in "languagemeta", the output holds only the sorted elements, with no
      // leading meta element.
      if (languageMetaElement != null)
      {
        xmlRootElement.Add(languageMetaElement);
      }

      foreach (XElement element in sortedElements.Where(element => element != languageMetaElement))
      {
        xmlRootElement.Add(element);
      }

      XmlWriterSettings settings = new XmlWriterSettings
      {
        Indent = true,
        IndentChars = "    ",
        NewLineChars = "\r\n",
        NewLineHandling = NewLineHandling.Replace,
        OmitXmlDeclaration = true
      };
      using (XmlWriter writer = XmlWriter.Create(fileName, settings))
      {
        xml.Save(writer);
      }

      // The placeholders are plain text that the writer leaves unescaped, so the restore can put
      // the entity references back as written.
      string textXml2 = File.ReadAllText(fileName);
      textXml2 = ReplaceRestoreXmlEntities(textXml2, false);
      File.WriteAllText(fileName, textXml2);
    }

    /// <summary>
    /// With replace set to true, each listed entity reference becomes its placeholder; with false
    /// the mapping runs the other way. Matching is exact and case-sensitive, so only the lowercase
    /// forms are covered.
    /// </summary>
    private static string ReplaceRestoreXmlEntities(string content, bool replace = true)
    {
      //erste - letzte wilde Zeichenfolge, z. B. UUID
      const string prefix = @"|tttttt";
      const string suffix = @"tttttt|";
      Dictionary<string, string> xmlEntities = new Dictionary<string, string>
      {
        {prefix + "NEWLINE" + suffix, "&#x0a;"},
        {prefix + "AND" + suffix, "&amp;"},
        {prefix + "DELETE" + suffix, "&#x7f;"}
      };

      foreach (string key in xmlEntities.Keys)
      {
        content = replace ? content.Replace(xmlEntities[key], key) : content.Replace(key, xmlEntities[key]);
      }

      return content;
    }

    private static string FixSavedXaml(string xaml)
    {
      bool changed = false;

      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xaml);

      FixSavedXmlElement(doc.DocumentElement, ref changed);

      if (changed)
        {
        StringBuilder stringBuilder = new StringBuilder();
        XmlWriterSettings stringWriterSettings = new XmlWriterSettings();
        stringWriterSettings.Indent = false;
        stringWriterSettings.OmitXmlDeclaration = true;
        using (XmlWriter writer = XmlWriter.Create(stringBuilder, stringWriterSettings))
        {
          doc.Save(writer);
        }
        return stringBuilder.ToString();
      }
      else
        return xaml;
    }

    private static void FixSavedXmlElement(XmlElement el, ref bool changed)
    {
      if (el.LocalName == "String" && el.NamespaceURI == @"clr-namespace:System;assembly=mscorlib")
      {
        el.IsEmpty = false;

        changed = true;
      }

      foreach (XmlElement e in el.ChildNodes.OfType<XmlElement>())
      {
        FixSavedXmlElement(e, ref changed);
      }
    }
  }
}

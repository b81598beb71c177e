/*
 * Describes one language file: which culture, which assembly, who translated it and where it lies
 * on disk. The culture is the single stored state; LanguageName sets it, and the name and display
 * properties read from it. Properties marked XmlIgnore are derived or local, so XmlSerializer
 * writes only the language name, translator, version, assembly name and date. Equality means the
 * same assembly name and the same culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace LordaNia.Model
{
    [Serializable]
    public class LanguageMeta
    {
        /// <summary>
        /// Null until LanguageName is set; every derived property then returns null.
        /// </summary>
        private CultureInfo _cultureInfo = null;

        /// <summary>
        /// The getter returns the culture's normalized name, which may differ in case from the
        /// string that was set, for example "en-gb" reads back as "en-GB".
        /// </summary>
        public string LanguageName
        {
            get
            {
                if (_cultureInfo != null)
                    return _cultureInfo.Name;

                return null;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException(nameof(LanguageName));

                // CultureInfo throws CultureNotFoundException for a name it does not know, so an
                // invalid name never gets stored.
                _cultureInfo = new CultureInfo(value);
            }
        }

        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                if (_cultureInfo != null)
                    return _cultureInfo.DisplayName;

                return null;
            }
        }

        [XmlIgnore]
        public string EnglishName
        {
            get
            {
                if (_cultureInfo != null)
                    return _cultureInfo.EnglishName;

                return null;
            }
        }

        [XmlIgnore]
        public string NativeName
        {
            get
            {
                if (_cultureInfo != null)
                    return _cultureInfo.NativeName;

                return null;
            }
        }

        public string Translator { get; set; }
        public float Version { get; set; }

        public string AssemblyName { get; set; }
        public DateTime? DateOfTranslation { get; set; }

        [XmlIgnore]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FilePath { get; set; }

        [XmlIgnore]
        public string FileName
        {
            get
            {
                if (FilePath != null)
                    return Path.GetFileName(FilePath);

                return null;
            }
        }

        [XmlIgnore]
        public CultureInfo CultureInfo
        {
            get
            {
                return _cultureInfo;
            }
        }

        public LanguageMeta()
        {
        }

        /// <summary>
        /// Prefers the culture's own-language name, then the display name, then the culture name;
        /// without a culture it falls back to the type name.
        /// </summary>
        public override string ToString()
        {
            if (_cultureInfo == null)
                return base.ToString();

            if (!string.IsNullOrWhiteSpace(_cultureInfo.NativeName))
                return _cultureInfo.NativeName;

            if (!string.IsNullOrWhiteSpace(_cultureInfo.DisplayName))
                return _cultureInfo.DisplayName;

            return _cultureInfo.ToString();
        }

        public override int GetHashCode()
        {
            if (_cultureInfo != null)
                return _cultureInfo.GetHashCode();

            // Every meta without a culture hashes to 0.
            return 0;
        }

        /// <summary>
        /// AssemblyName is compared ordinally and an empty name only matches an empty or null one;
        /// after that the culture hashes are compared, so two metas with no culture and the same
        /// assembly are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is LanguageMeta lm))
                return false;

            if (string.IsNullOrEmpty(AssemblyName) && !string.IsNullOrEmpty(lm.AssemblyName))
                return false;

            if(!string.IsNullOrEmpty(AssemblyName) && !AssemblyName.Equals(lm.AssemblyName))
                return false;

            // The hash of obj comes from its culture, so this compares cultures rather than
            // translator, version or path.
            return obj.GetHashCode() == this.GetHashCode();
        }
    }
}

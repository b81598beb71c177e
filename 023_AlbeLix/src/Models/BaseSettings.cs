using System.IO;
using AlbeLix.Interfaces;
using Newtonsoft.Json;

namespace AlbeLix.Models
{
    /// <summary>
    /// Settings stored as a JSON file. Derived classes add their own properties, which are stored
    /// in the same file.
    /// </summary>
    public class BaseSettings : ISettings
    {
        private string _path;

        public string Language { get; set; }
        public double? MainWindowLeft { get; set; }
        public double? MainWindowTop { get; set; }
        public double? MainWindowWidth { get; set; }
        public double? MainWindowHeight { get; set; }
        public bool IsMainWindowMaximized { get; set; }
        public bool IsExpired { get; set; }
        public bool IsAutomaticUpdateEnabled { get; set; }
        public double Version { get; set; }

        public BaseSettings()
        {
        }

        /// <param name="path">The JSON file <see cref="Save"/> writes to.</param>
        public BaseSettings(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Writes the settings to the path they were created or loaded with. Without a path,
        /// File.WriteAllText throws an ArgumentNullException.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static BaseSettings Load(string path)
        {
            return Load<BaseSettings>(path);
        }

        /// <summary>
        /// Reads the settings from the JSON file. An empty file gives null; a file that is no valid
        /// JSON of <typeparamref name="T"/> throws a JsonException.
        /// </summary>
        public static T Load<T>(string path) where T : BaseSettings
        {
            var settings = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            if (settings != null)
            {
                settings._path = path;
            }
            return settings;
        }
    }
}

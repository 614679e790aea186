// Stand-in for the AbCommons library: settings kept as a JSON file (System.Text.Json).
using System.IO;
using System.Text.Json;

namespace AbCommons.Models
{
    /// <summary>Base of settings classes that load from and save to a JSON file.</summary>
    public abstract class BaseSettings
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { WriteIndented = true };
        private readonly object _saveLock = new object();
        private string _filePath;

        /// <summary>Creates settings without a file path (used when deserialising).</summary>
        protected BaseSettings()
        {
        }

        /// <summary>Creates settings saved to <paramref name="filePath"/>.</summary>
        protected BaseSettings(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>Reads the settings from <paramref name="filePath"/>, or returns defaults when the file does not exist.</summary>
        public static T Load<T>(string filePath) where T : BaseSettings, new()
        {
            BaseSettings settings = File.Exists(filePath)
                ? JsonSerializer.Deserialize<T>(File.ReadAllText(filePath), _options)
                : new T();
            settings._filePath = filePath;
            return (T)settings;
        }

        /// <summary>Writes the settings to their file, creating its folder.</summary>
        public void Save()
        {
            lock (_saveLock)
            {
                var fullPath = Path.GetFullPath(_filePath);
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                File.WriteAllText(fullPath, JsonSerializer.Serialize(this, GetType(), _options));
            }
        }
    }
}

// Stand-in for Plugin.Settings (the Settings plugin, not served here): the app's key-value
// settings, which a phone keeps in its preferences store across restarts. Here they are kept in a
// JSON file: CrossSettings.FilePath, else the file named by the CALDAZO_SETTINGS_FILE environment
// variable, else caldaZo/settings.json in the user's local application data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Values by key. Reading a key that was never written gives the default passed in.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);

        /// <summary>
        /// Stores the value. Returns whether the stored value changed.
        /// </summary>
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, DateTime value);

        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly ISettings implementation = new SettingsImplementation();

        public static ISettings Current => implementation;

        /// <summary>
        /// The settings file. When null, the CALDAZO_SETTINGS_FILE environment variable names it,
        /// else it is caldaZo/settings.json in the user's local application data folder.
        /// </summary>
        public static string FilePath { get; set; }

        internal static string ResolveFilePath()
        {
            return FilePath
                ?? Environment.GetEnvironmentVariable("CALDAZO_SETTINGS_FILE")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "caldaZo", "settings.json");
        }
    }

    /// <summary>
    /// Keeps every value as invariant text in a JSON object, written through on every change.
    /// </summary>
    internal class SettingsImplementation : ISettings
    {
        private readonly object gate = new object();
        private Dictionary<string, string> values;
        private string loadedPath;

        public string GetValueOrDefault(string key, string defaultValue) => get(key, defaultValue, text => text);
        public int GetValueOrDefault(string key, int defaultValue) => get(key, defaultValue, text => int.Parse(text, CultureInfo.InvariantCulture));
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) => get(key, defaultValue, text => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, string value) => set(key, value);
        public bool AddOrUpdateValue(string key, int value) => set(key, value.ToString(CultureInfo.InvariantCulture));
        public bool AddOrUpdateValue(string key, DateTime value) => set(key, value.ToString("o", CultureInfo.InvariantCulture));

        public void Remove(string key)
        {
            lock (gate)
            {
                if (load().Remove(key))
                {
                    save();
                }
            }
        }

        private T get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (gate)
            {
                return load().TryGetValue(key, out var text) ? (text == null ? default(T) : parse(text)) : defaultValue;
            }
        }

        private bool set(string key, string text)
        {
            lock (gate)
            {
                var current = load();
                if (current.TryGetValue(key, out var old) && old == text)
                {
                    return false;
                }
                current[key] = text;
                save();
                return true;
            }
        }

        /// <summary>
        /// The values of the current settings file, read again when the file in use changes.
        /// </summary>
        private Dictionary<string, string> load()
        {
            var path = CrossSettings.ResolveFilePath();
            if (values == null || path != loadedPath)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                loadedPath = path;
            }
            return values;
        }

        private void save()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(loadedPath));
            Directory.CreateDirectory(directory);
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

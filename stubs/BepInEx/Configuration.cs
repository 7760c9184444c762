// Stand-in for BepInEx's configuration (ConfigFile, ConfigEntry): Bind reads a setting from the plugin's .cfg file when it exists, else keeps the default.
using System.ComponentModel;
using System.IO;

namespace BepInEx.Configuration;

public class ConfigFile
{
    public ConfigFile(string configPath, bool saveOnInit) { ConfigFilePath = configPath; }

    public string ConfigFilePath { get; }

    // Reads "[Section]" headers and "Key = value" lines; '#' starts a comment line.
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var entry = new ConfigEntry<T>(defaultValue);
        if (!File.Exists(ConfigFilePath)) return entry;
        string current = null;
        foreach (var raw in File.ReadAllLines(ConfigFilePath))
        {
            var line = raw.Trim();
            var equals = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2).Trim();
            else if (!line.StartsWith("#") && equals > 0 && current == section && line.Substring(0, equals).Trim() == key)
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(line.Substring(equals + 1).Trim());
        }
        return entry;
    }
}

public sealed class ConfigEntry<T>
{
    internal ConfigEntry(T value) { Value = value; }

    public T Value { get; set; }
}

// Stand-in for BepInEx's configuration (not served): Bind gives the default value, unless a
// "Key = value" line of the plug-in's .cfg file sets another, as users edit that file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly Dictionary<string, string> _set = new();

    public ConfigFile(string path)
    {
        if (!File.Exists(path)) return;
        foreach (var line in File.ReadAllLines(path))
        {
            // Section headers and "#" comments hold no "=" before their text and are skipped.
            var eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith('#'))
                _set[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        => new(_set.TryGetValue(key, out var text)
                   ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                   : defaultValue);
}

public sealed class ConfigEntry<T>(T value)
{
    public T Value { get; set; } = value;
}

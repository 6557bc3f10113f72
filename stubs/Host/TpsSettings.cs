// Stand-in for the pendant framework's persistent settings (Tps.Settings): properties kept in memory and in a plain
// text file (lines "section|key=value").
using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.Tps.Settings
{
    /// <summary>User view levels; the setting ("UASViewLevel", "level") holds one of these names.</summary>
    public enum UASViewLevelTypes
    {
        Normal,
        Powerview
    }

    /// <summary>
    /// A settings store. The default store (file name "") is tps-settings.txt beside the program. The file is read
    /// at construction and again when it has changed on disk since; StoreSettings writes it.
    /// </summary>
    public class TpsFPSystemSettings
    {
        private const string DefaultFileName = "tps-settings.txt";

        /// <summary>The system settings the framework always has, with the values they have until a file sets them.</summary>
        private static readonly Dictionary<string, string> SystemDefaults = new Dictionary<string, string>
        {
            { "UASViewLevel|level", UASViewLevelTypes.Normal.ToString() },
        };

        private readonly string _path;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private DateTime _readStamp;

        public TpsFPSystemSettings(string fileName)
        {
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(fileName) ? DefaultFileName : fileName);
            ReadIfChanged();
        }

        /// <summary>The value, the default of a system setting that is not set, or null when the property is not set.</summary>
        public string GetProperty(string section, string key)
        {
            lock (_properties)
            {
                ReadIfChanged();
                string value;
                if (_properties.TryGetValue(section + "|" + key, out value))
                {
                    return value;
                }
                return SystemDefaults.TryGetValue(section + "|" + key, out value) ? value : null;
            }
        }

        public void SetProperty(string section, string key, string value)
        {
            lock (_properties)
            {
                _properties[section + "|" + key] = value;
            }
        }

        public void StoreSettings()
        {
            lock (_properties)
            {
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> property in _properties)
                {
                    lines.Add(property.Key + "=" + property.Value);
                }
                File.WriteAllLines(_path, lines);
                _readStamp = File.GetLastWriteTimeUtc(_path);
            }
        }

        /// <summary>Replaces the properties with the file's when the file is newer than the last read or write.</summary>
        private void ReadIfChanged()
        {
            if (!File.Exists(_path) || File.GetLastWriteTimeUtc(_path) == _readStamp)
            {
                return;
            }
            _readStamp = File.GetLastWriteTimeUtc(_path);
            _properties.Clear();
            foreach (string line in File.ReadAllLines(_path))
            {
                int separator = line.IndexOf('|');
                int equals = line.IndexOf('=', separator + 1);
                if (separator > 0 && equals > separator)
                {
                    _properties[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
        }
    }
}

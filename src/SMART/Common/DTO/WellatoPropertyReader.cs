using System;
using System.Collections.Generic;
using System.IO;

namespace SMART.Common.DTO
{
    /// <summary>
    /// Reads an ini file of key=value lines. The shared instance reads system.ini in the
    /// application folder.
    /// </summary>
    public class WellatoPropertyReader
    {
        private static readonly Lazy<WellatoPropertyReader> instance = new Lazy<WellatoPropertyReader>(() => new WellatoPropertyReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "system.ini")));

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public WellatoPropertyReader(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        public static WellatoPropertyReader GetInstance()
        {
            return instance.Value;
        }

        /// <summary>
        /// Returns null for a key the file does not hold.
        /// </summary>
        public string GetValue(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}

using System;
using System.IO;

namespace LorbeRel.Teams.Boot
{
    /// <summary>
    /// Reads key=value lines under [section] headers. Sections and keys match in any case.
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The trimmed value of the first matching key in the section, or an empty string when
        /// there is none. The file is read on every call.
        /// </summary>
        public string Read(string key, string section)
        {
            string currentSection = null;
            foreach (var rawLine in File.ReadAllLines(_path))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                var separator = line.IndexOf('=');
                if (separator > 0
                    && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(separator + 1).Trim();
                }
            }

            return string.Empty;
        }
    }
}

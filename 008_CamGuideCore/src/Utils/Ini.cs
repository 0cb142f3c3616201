namespace CamGuide.Core.Utils
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// ' INIファイルの設定
    /// </summary>
    public static class Ini // INIファイルの設定
    {
        /// <summary>
        /// Reads the file into section, then key, then value. A missing file is created empty and
        /// gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ReadIniFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    File.WriteAllText(filePath, string.Empty);
                }

                var iniData = new Dictionary<string, Dictionary<string, string>>();

                using (var reader = new StreamReader(filePath))
                {
                    string line;
                    string currentSection = string.Empty;

                    while ((line = reader.ReadLine()) != null)
                    {
                        // Remove trailing whitespace characters
                        line = line.TrimEnd();

                        if (line == string.Empty)
                        {
                            continue;
                        }

                        // Lines are trimmed only at the end, so a header with leading spaces is
                        // read as a key-value line.
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            // This is a new section
                            currentSection = line.Substring(1, line.Length - 2);
                            // A repeated section name makes Add throw.
                            iniData.Add(currentSection, new Dictionary<string, string>());
                        }
                        else
                        {
                            // This is a key-value pair in the current section
                            int equalIndex = line.IndexOf("=");
                            // A line without '=' gives an index of -1, and Substring then throws.
                            // The key keeps any spaces before '=', so "a = b" gives key "a " and
                            // value " b".
                            string key = line.Substring(0, equalIndex);
                            string value = line.Substring(equalIndex + 1);

                            // A pair before any header throws, because no section exists yet
                            // unless an empty "[]" header came first. A repeated key also throws.
                            iniData[currentSection].Add(key, value);
                        }
                    }
                }

                return iniData;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static void WriteIniFile(string filePath, Dictionary<string, Dictionary<string, string>> iniData)
        {
            try
            {
                // Passing false overwrites the whole file. A trailing space in a value is lost
                // when the file is read back, because ReadIniFile trims line ends.
                using (var writer = new StreamWriter(filePath, false))
                {
                    foreach (var section in iniData)
                    {
                        writer.WriteLine("[" + section.Key + "]");
                        foreach (var keyValue in section.Value)
                        {
                            writer.WriteLine(keyValue.Key + "=" + keyValue.Value);
                        }

                        // Sections are separated by a blank line, which the reader skips.
                        writer.WriteLine();
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}

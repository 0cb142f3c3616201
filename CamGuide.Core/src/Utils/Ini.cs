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
                            // A line without '=', such as a comment, holds no pair and is skipped.
                            if (equalIndex < 0)
                            {
                                continue;
                            }

                            // Spaces around '=' are dropped, so "a = b" gives key "a" and value "b".
                            string key = line.Substring(0, equalIndex).Trim();
                            string value = line.Substring(equalIndex + 1).Trim();

                            // Pairs before any header go to the section with the empty name, as
                            // an empty "[]" header would give. A repeated key throws.
                            if (!iniData.ContainsKey(currentSection))
                            {
                                iniData.Add(currentSection, new Dictionary<string, string>());
                            }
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
                // Passing false overwrites the whole file. Spaces around a key or value are lost
                // when the file is read back, because ReadIniFile trims them.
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

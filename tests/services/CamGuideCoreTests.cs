/*
 * Tests that check the Ini reader and writer against a temporary file path. xUnit builds a new
 * class instance for each test, so each test gets its own GUID-named path, and Dispose deletes
 * that path afterwards. The tests cover a write-then-read round trip, reading a missing file,
 * lines the reader skips, and duplicate sections or keys, which must throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CamGuide.Core.Utils;
using Xunit;

namespace Program.Tests.Services
{
    public class IniTests : IDisposable
    {
        /// <summary>
        /// The file is not created here. MissingFile_IsCreatedEmpty needs the path to be absent at
        /// first, and the other tests create the file themselves.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        /// <summary>
        /// File.Delete does not throw when the file is missing, so cleanup also works for a test
        /// that never created the file.
        /// </summary>
        public void Dispose() => File.Delete(_path);

        [Fact]
        public void WrittenFile_ReadsBack()
        {
            // The value "a=b" holds a second '='. The reader must therefore keep everything after
            // the key's separator, and must not split the line at every '='.
            var data = new Dictionary<string, Dictionary<string, string>>
            {
                ["Camera"] = new Dictionary<string, string> { ["Serial"] = "S1", ["Ip"] = "169.254.1.2" },
                ["Record"] = new Dictionary<string, string> { ["Path"] = "a=b" },
            };

            Ini.WriteIniFile(_path, data);
            var read = Ini.ReadIniFile(_path);

            // Assert.Equal compares the nested dictionaries by their contents, so every section,
            // key and value must come back the same.
            Assert.Equal(data, read);
        }

        [Fact]
        public void MissingFile_IsCreatedEmpty()
        {
            // Reading a path that does not exist gives an empty result and leaves an empty file at
            // that path.
            Assert.Empty(Ini.ReadIniFile(_path));
            Assert.True(File.Exists(_path));
        }

        [Fact]
        public void LineWithoutEqualsSign_IsSkipped()
        {
            // The "; comment" line has no '=' in it. It is dropped, and the reader still finds k
            // in section A.
            File.WriteAllText(_path, "[A]\n; comment\nk=1");

            Assert.Equal("1", Ini.ReadIniFile(_path)["A"]["k"]);
        }

        /// <summary>
        /// A repeated "[A]" header and a repeated key "k" in one section both throw
        /// ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("[A]\nk=1\n[A]", typeof(ArgumentException))]
        [InlineData("[A]\nk=1\nk=2", typeof(ArgumentException))]
        public void MalformedFile_Throws(string content, Type expected)
        {
            File.WriteAllText(_path, content);

            Assert.Throws(expected, () => Ini.ReadIniFile(_path));
        }
    }
}

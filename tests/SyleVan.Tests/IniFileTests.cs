using System;
using System.IO;
using SyleVan.Utils;
using Xunit;

namespace SyleVan.Tests
{
    public class IniFileTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void WrittenValueReadsBackThroughNewFile()
        {
            new IniFile(path).Write("password", "secret", "login");

            Assert.Equal("secret", new IniFile(path).Read("password", "login"));
        }

        [Fact]
        public void MissingFileOrKeyGivesDefault()
        {
            IniFile ini = new(path);
            Assert.Equal("4096", ini.Read("ram", "other", "4096"));
            Assert.False(bool.Parse(ini.Read("weakpc", "other", false)));

            ini.Write("preload", "True", "other");
            Assert.Equal("4096", ini.Read("ram", "other", "4096"));
            Assert.Equal("", ini.Read("password", "login"));
        }

        [Fact]
        public void SameKeyInTwoSectionsStaysApart()
        {
            IniFile ini = new(path);
            ini.Write("auto", "1", "login");
            ini.Write("auto", "2", "other");

            Assert.Equal("1", ini.Read("auto", "login"));
            Assert.Equal("2", ini.Read("auto", "other"));
        }

        [Fact]
        public void RewritingKeyKeepsOthers()
        {
            IniFile ini = new(path);
            ini.Write("ram", "2048", "other");
            ini.Write("seasons", "False", "other");
            ini.Write("ram", "4096", "other");

            Assert.Equal("4096", ini.Read("ram", "other"));
            Assert.Equal("False", ini.Read("seasons", "other"));
            Assert.Equal(3, File.ReadAllLines(path).Length);
        }
    }
}

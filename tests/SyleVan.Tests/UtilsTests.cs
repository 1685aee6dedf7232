using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SyleVan.Tests
{
    public class UtilsTests
    {
        [Fact]
        public async Task CheckMD5_ComparesHashInAnyLetterCase()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            const string md5 = "900150983cd24fb0d6963f7d28e17f72";

            Assert.True(await Utils.Utils.CheckMD5(md5, path));
            Assert.True(await Utils.Utils.CheckMD5(md5.ToUpperInvariant(), path));
            Assert.False(await Utils.Utils.CheckMD5("d41d8cd98f00b204e9800998ecf8427e", path));
            File.Delete(path);
        }

        [Theory]
        [InlineData(500, "500.0 байтов")]
        [InlineData(1536, "1.5 КБ")]
        [InlineData(1000 * 1024, "1.0 МБ")]
        [InlineData(-1536, "-1.5 КБ")]
        public void FormatFileSize_PicksUnit(long value, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(expected, Utils.Utils.FormatFileSize(value));
        }

        [Fact]
        public void FormatFileSize_NegativeDecimalPlacesThrows()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Utils.FormatFileSize(1, -1));
        }
    }
}

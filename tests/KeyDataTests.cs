/*
 * These tests check KeyData on its own. The constructor rejects an empty key name, and
 * ValueBkpIsDifferent compares the two values with surrounding spaces ignored. Clone copies the
 * key's fields and gives the clone a Comments list of its own. GetEncoding picks a file's encoding
 * from its leading bytes.
 */
using System;
using System.IO;
using Xunit;

namespace Elvovia.Setup.ClassLibraries.FileIniParser.Tests
{
    /// <summary>
    ///     One key's data, and a file's encoding from its byte-order mark.
    /// </summary>
    public class KeyDataTests
    {
        #region Key data

        [Fact]
        public void EmptyKeyNameIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new KeyData("", "Section"));
        }

        [Fact]
        public void ValueBkpIsDifferentIgnoresSurroundingSpaces()
        {
            KeyData key = new KeyData("Key", "Section") { Value = "1", ValueBkp = "2" };
            Assert.True(key.ValueBkpIsDifferent);

            // Only a trailing space differs here, so the two values count as equal.
            key.Value = "1 ";
            key.ValueBkp = "1";
            Assert.False(key.ValueBkpIsDifferent);
        }

        [Fact]
        public void CloneIsAFullCopyWithItsOwnComments()
        {
            KeyData key = new KeyData("Key", "Section") { Value = "new", ValueBkp = "old", KeyBkpNotPresent = true };
            key.Comments.Add("; first");

            KeyData clone = (KeyData)key.Clone();
            // Adding to the clone's Comments leaves the original's list with its single entry.
            clone.Comments.Add("; only in the clone");

            Assert.Equal("new", clone.Value);
            Assert.Equal("old", clone.ValueBkp);
            Assert.True(clone.KeyBkpNotPresent);
            Assert.Equal(new[] { "; first" }, key.Comments);
        }

        #endregion

        #region Encoding

        [Theory]
        [InlineData(new byte[] { 0x2b, 0x2f, 0x76, 0x38 }, 65000)]
        [InlineData(new byte[] { 0xef, 0xbb, 0xbf, 0x61 }, 65001)]
        [InlineData(new byte[] { 0xff, 0xfe, 0x61, 0x00 }, 1200)]
        [InlineData(new byte[] { 0xfe, 0xff, 0x00, 0x61 }, 1201)]
        [InlineData(new byte[] { 0x00, 0x00, 0xfe, 0xff, 0x00, 0x00, 0x00, 0x61 }, 12001)]
        [InlineData(new byte[] { 0x61, 0x3d, 0x31 }, 65001)]
        public void GetEncodingFollowsTheByteOrderMark(byte[] content, int codePage)
        {
            // Each case gets a fresh temporary folder, so the files never collide.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "file.ini");
            File.WriteAllBytes(path, content);

            Assert.Equal(codePage, new KeyData("Key", "Section").GetEncoding(path).CodePage);
        }

        #endregion
    }
}

/*
 * Each test writes through KeyData to an INI file in its own temporary folder and then compares
 * the file's lines, the folder's contents or the values read back. NewPath seeds the file and
 * gives the same path on every call within one test. Writes inside a section replace keys in
 * place, append new keys to their section and add missing sections at the end. Writes at the root
 * report failure as false from WritePrivateProfileStringROOT and as an exception from
 * IniWriteValueString, and they leave no extra files behind.
 */
using System.IO;
using Xunit;

namespace Elvovia.Setup.ClassLibraries.FileIniParser.Tests
{
    /// <summary>
    ///     KeyData writing and reading INI files through the kernel32 stand-in.
    /// </summary>
    public class IniFileTests
    {
        /// <summary>
        /// Section name that sends a key to the file's root, above the first section header.
        /// </summary>
        private const string Root = "__ROOT__global__";

        // The file's folder sits alone in a folder of its own, so copies that land beside it show.
        private readonly string _parent = Directory.CreateTempSubdirectory().FullName;

        private string NewPath(params string[] lines)
        {
            // CreateDirectory returns the folder if it already exists, so repeated calls in one
            // test give the same path; with no lines, the file is not created, so tests can start
            // from a missing file.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(_parent, "ini")).FullName, "file.ini");
            if (lines.Length > 0)
                File.WriteAllLines(path, lines);
            return path;
        }

        #region Writing in a section

        [Fact]
        public void WriteReplacesAndAddsKeysAndSections()
        {
            string path = NewPath("[First]", "A=1", "B=2", "", "[Second]", "C=3");

            new KeyData("A", "First").IniWriteValueString(path, "First", "10");
            new KeyData("D", "Second").IniWriteValueString(path, "Second", "4");
            new KeyData("E", "Third").IniWriteValueString(path, "Third", "5");

            // A keeps its position, D follows C at the end of Second, and Third is added at the
            // end of the file without a blank line before it.
            Assert.Equal(new[] { "[First]", "A=10", "B=2", "", "[Second]", "C=3", "D=4", "[Third]", "E=5" },
                File.ReadAllLines(path));
            // A path whose folder does not exist makes the write throw instead of creating the
            // folder.
            Assert.Throws<IOException>(() =>
                new KeyData("A", "First").IniWriteValueString(Path.Combine(_parent, "missing", "file.ini"), "First", "1"));
        }

        #endregion

        #region Writing at the root

        [Fact]
        public void RootWriteReplacesAndAddsKeysAboveTheFirstSection()
        {
            string path = NewPath("; root comment", "Name=old", "Other=2", "", "[First]", "Name=1");

            new KeyData("Name", Root).IniWriteValueString(path, Root, "new");
            // This method reports its outcome as a bool rather than throwing.
            bool status = new KeyData("Added", Root).WritePrivateProfileStringROOT(path, "x");

            Assert.True(status);
            // The new root key goes after the last root key, ahead of the blank line and the first
            // section, and the leading comment is kept.
            Assert.Equal(new[] { "; root comment", "Name=new", "Other=2", "Added=x", "", "[First]", "Name=1" },
                File.ReadAllLines(path));
            // Neither the parent folder nor the file's folder holds any leftover copy once the
            // write is done.
            Assert.Equal(new[] { Path.GetDirectoryName(path) }, Directory.GetFileSystemEntries(_parent));
            Assert.Equal(new[] { path }, Directory.GetFiles(Path.GetDirectoryName(path)));
        }

        [Fact]
        public void RootWriteFailingAtTheBackupReportsItAndLeavesTheFile()
        {
            string path = NewPath("Name=old", "[First]");
            KeyData key = new KeyData("Name", Root);

            // The lock makes the first step, the backup copy, fail.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // With the same lock, the bool method returns false while IniWriteValueString with
                // Root throws IOException.
                Assert.False(key.WritePrivateProfileStringROOT(path, "new"));
                Assert.Throws<IOException>(() => key.IniWriteValueString(path, Root, "new"));
            }
            // Once the lock is released, the content is still the original two lines.
            Assert.Equal(new[] { "Name=old", "[First]" }, File.ReadAllLines(path));
        }

        [Fact]
        public void RootWriteToAMissingFileWritesNothing()
        {
            string path = NewPath();

            // A root write to a missing file returns true, yet no file is created.
            Assert.True(new KeyData("Name", Root).WritePrivateProfileStringROOT(path, "x"));
            Assert.False(File.Exists(path));
        }

        #endregion

        #region Reading

        [Fact]
        public void ReadGivesTheValueOrEmptyAndAtMost254Chars()
        {
            string path = NewPath();
            KeyData key = new KeyData("Name", "Main");
            Assert.Equal("", key.IniReadValueString(path, "Main"));

            // This write creates the file that the first read found missing.
            key.IniWriteValueString(path, "Main", "value");
            Assert.Equal("value", key.IniReadValueString(path, "Main"));
            Assert.Equal("", new KeyData("Missing", "Main").IniReadValueString(path, "Main"));
            Assert.Equal("", key.IniReadValueString(path, "Other"));

            key.IniWriteValueString(path, "Main", new string('v', 300));
            // A 300-character value is read back as only its first 254 characters.
            Assert.Equal(new string('v', 254), key.IniReadValueString(path, "Main"));
        }

        #endregion
    }
}

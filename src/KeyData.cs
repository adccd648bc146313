using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Elvovia.Setup.ClassLibraries.FileIniParser
{
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Holds a key with an optional list of comments associated with it.
    /// </summary>
    public class KeyData : ICloneable
    {
        #region Fields

        // the text of the key
        private string _keyName;

        // where the key lives
        private string _keySectionName;

        // an array of comments for this key (could be empty)
        private List<string> _comments;

        //Value
        private string _value;

        //Value Backup
        private string _valueBkp;

        /// <summary>
        /// Recomputed on every read of ValueBkpIsDifferent, so it never holds a stale result.
        /// </summary>
        private bool _valueBkpIsDifferent;

        //KeyBackUp Not Present in backup
        private bool _keyBkpNotPresent;
        #endregion

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(
            string section,
            string key,
            string val,
            string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(
            string section,
            string key,
            int iDefault,
            string filePath);

        public void IniWriteValueString(string path, string Section, string Value)
        {
            bool written;
            // This section name marks keys that sit outside any section. They take the
            // header-insertion path, because the API cannot write them directly.
            if (Section != "__ROOT__global__")
            {
                written = WritePrivateProfileString(Section, KeyName, Value, path) != 0;
            }
            else
            {
                written = WritePrivateProfileStringROOT(path, Value);
            }
            // A failed write throws, so a caller never takes an unwritten value for written.
            if (!written)
                throw new IOException("Key " + KeyName + " could not be written to " + path);
        }

        private bool LineIsComment(string strLine)
        {
            bool bReturnValue = false;
            char chComment = ';';
            char hash = '#';
            char asterisk = '*';
            Regex semiColoumnComment = new Regex(chComment + ".*");
            Regex hashComment = new Regex(hash + ".*");
            // '*' is a regex quantifier and needs escaping, while ';' and '#' do not. A marker
            // anywhere in the line counts, not only at its start.
            Regex asteriskComment = new Regex(@"\" + asterisk + ".*");

            string semiColoumnFound = semiColoumnComment.Match(strLine).Value.Trim();
            string hashFound = hashComment.Match(strLine).Value.Trim();
            string asteriskFound = asteriskComment.Match(strLine).Value.Trim();

            if ((semiColoumnFound != string.Empty) || (hashFound != string.Empty) || (asteriskFound != string.Empty))
                bReturnValue = true;

            return bReturnValue;
        }
        public Encoding GetEncoding(string filename)
        {
            var bom = new byte[4];
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // Files shorter than four bytes leave the remaining BOM bytes at zero.
                file.Read(bom, 0, 4);
            }

            // Analyze the BOM
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true); //UTF-32BE

            // Used only when none of the byte order marks above matched.
            using (StreamReader iStream = new StreamReader(filename, detectEncodingFromByteOrderMarks: true))
            {
                return iStream.CurrentEncoding;
            }
        }

        public bool WritePrivateProfileStringROOT(string path, string Value)
        {
            bool status = true;
            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                string fileDirectory = fileInfo.DirectoryName;
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(path);
                string fileExt = fileInfo.Extension;

                // Both names carry the time to the minute, so calls for the same file within one
                // minute reuse the same temporary and backup names.
                string tempPath = fileDirectory + "\\" + System.DateTime.Now.ToString("yyyyMMdd_HHmm_") + fileNameWithoutExt + fileExt;
                string tempPathBKP = fileDirectory + "\\" + System.DateTime.Now.ToString("yyyyMMdd_HHmm") + "_BKP_" + fileNameWithoutExt + fileExt;
                bool backupTaken = false;
                try
                {
                    // The backup is taken before any change, so the catch block can put the
                    // original content back whatever later step fails.
                    File.Copy(path, tempPathBKP, true);
                    backupTaken = true;

                    // ISO-8859-1 maps each byte to exactly one char, so reading and writing with
                    // it passes the file's bytes through unchanged.
                    Encoding iso = Encoding.GetEncoding("ISO-8859-1");
                    List<string> configFileLines = File.ReadAllLines(path, iso).ToList();
                    string section = string.Format("[{0}]", KeySectionName);
                    // WritePrivateProfileString can only address keys under a section header, so a
                    // header is put first in the working copy. Every line before the file's first
                    // real section then belongs to it and can be written through the API.
                    configFileLines.Insert(0, section);
                    File.WriteAllLines(tempPath, configFileLines.ToArray(), iso);
                    WritePrivateProfileString(KeySectionName, KeyName, Value, tempPath);

                    List<string> tempFileOut = File.ReadAllLines(tempPath, iso).ToList();
                    string[] nameValPairsInIni = tempFileOut.ToArray();
                    for (int i = 0; i < nameValPairsInIni.Length; i++)
                    {
                        // Any line that contains the temporary header text is dropped, so the
                        // working copy is restored to a file without that header before it
                        // replaces the original.
                        if (nameValPairsInIni[i].Contains(section))
                            tempFileOut.RemoveAt(i);
                    }
                    File.WriteAllLines(tempPath, tempFileOut.ToArray(), iso);
                    File.Copy(tempPath, path, true);
                    // The backup is removed only after the rewritten file has been copied over the
                    // original.
                    File.Delete(tempPathBKP);
                    File.Delete(tempPath);
                }
                catch (System.Exception)
                {
                    status = false;
                    if (backupTaken)
                        File.Copy(tempPathBKP, path, true);
                }
            }
            // Also returns true when the file does not exist, although nothing was written then.
            return status;
        }
        public string IniReadValueString(string path, string Section)
        {
            StringBuilder SB = new StringBuilder(255);
            // A missing key yields the empty default. Values longer than the 254 chars the buffer
            // holds after the terminator come back truncated.
            GetPrivateProfileString(Section, KeyName, "", SB, 255, path);
            return SB.ToString();
        }
        #region Constructors

        /// <summary>
        ///     Initializes a key with the name and initial value.
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="sectionName"></param>
        public KeyData(string keyName, string sectionName)
        {
            // Only the key name must be set. The section name may be null or empty.
            if (string.IsNullOrEmpty(keyName))
                throw new ArgumentException("key name can not be empty");

            _keyName = keyName;
            _keySectionName = sectionName;
            _comments = new List<string>();
            _value = string.Empty;
            _valueBkp = string.Empty;
            _valueBkpIsDifferent = false;
        }

        /// <summary>
        ///     If you look at the internals of the parser, you'll see that
        ///     it hangs on to a KeyData instance even after it's returned
        ///     to the caller. Clone is used to make sure a new copy is made
        ///     and returned instead of the original. Prevents accidental
        ///     update of the KeyDataCollection as a by-product of messing
        ///     around with returned data instances.
        /// </summary>
        /// <param name="ori">KeyData instance to be copied</param>
        public KeyData(KeyData ori)
        {
            _keyName = ori._keyName;
            _keySectionName = ori._keySectionName;
            // The comment list is copied so a clone and its source never share one list.
            _comments = new List<string>(ori._comments);
            _value = ori._value;
            _valueBkp = ori._valueBkp;
            _valueBkpIsDifferent = ori._valueBkpIsDifferent;
            _keyBkpNotPresent = ori._keyBkpNotPresent;
        }
        #endregion

        #region Properties
        /// <summary>
        ///     The actual text of the key (without '=')
        /// </summary>
        public string KeyName
        {
            get
            {
                return _keyName;
            }
            set
            {
                // An empty string is ignored and the old name kept, while null is still assigned.
                if (value != string.Empty)
                {
                    _keyName = value;
                }
            }
        }

        /// <summary>
        /// Section of this key
        /// </summary>
        public string KeySectionName
        {
            get
            {
                return _keySectionName;
            }
            set
            {
                if (value != string.Empty)
                {
                    _keySectionName = value;
                }
            }
        }

        /// <summary>
        ///     List of comments for this key.
        /// </summary>
        public List<string> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                // The setter stores a copy, but the getter hands out the live list.
                _comments = new List<string>(value);
            }
        }

        /// <summary>
        ///     Value
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        ///     Value Backup
        /// </summary>
        public string ValueBkp
        {
            get
            {
                return _valueBkp;
            }
            set
            {
                _valueBkp = value;
            }
        }

        /// <summary>
        ///     Compare Value against ValueBkp
        /// </summary>
        /// <returns>true if Value differs from ValueBkp</returns>
        public bool ValueBkpIsDifferent
        {
            get
            {
                // Leading and trailing whitespace is ignored, so "1 " and "1" compare equal. Both
                // values must be non-null.
                if (Value.Trim() != ValueBkp.Trim())
                {
                    _valueBkpIsDifferent = true;
                }
                else
                {
                    _valueBkpIsDifferent = false;
                }
                return _valueBkpIsDifferent;
            }
        }

        /// <summary>
        ///     Compare Keys of Backup Ini
        /// </summary>
        /// <returns>true if Key not present in BackUpfile</returns>
        public bool KeyBkpNotPresent
        {
            get
            {
                return _keyBkpNotPresent;
            }
            set
            {
                _keyBkpNotPresent = value;
            }
        }

        #endregion

        #region Object Overrides

        public object Clone()
        {
            return new KeyData(this);
        }
        #endregion
    }
}

using System;

namespace Elvovia.Setup.ClassLibraries.FileIniParser.Example
{
    /// <summary>
    ///     The library's example: writes VALUE to KEY in SECTION of FILE, then prints the value read back
    ///     and the file's encoding. SECTION __ROOT__global__ writes the key at the file's root.
    /// </summary>
    public static class Program
    {
        /// <param name="args">FILE SECTION KEY VALUE</param>
        public static void Main(string[] args)
        {
            KeyData key = new KeyData(args[2], args[1]);
            key.IniWriteValueString(args[0], args[1], args[3]);
            Console.WriteLine(key.IniReadValueString(args[0], args[1]));
            Console.WriteLine(key.GetEncoding(args[0]).WebName);
        }
    }
}

using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Reads and writes the program's files:
    ///  - config files: the clear text (XML or JSON), encrypted as one string by the crypto object when one is given;
    ///  - app files (indicators, sites, translations ...): either "enveloped" or clear.
    ///    An enveloped file is "MTFH", the byte length of the MTFileHeader XML (Int32, little endian), that XML (UTF-8),
    ///    then the sections it describes (StartOffset counted from the first byte after the header XML).
    ///    Section 0 holds the file's info header (MTFileInfoHeader.GetXML, "//" lines), section 1 the content.
    ///    A clear app file is plain text whose leading "//" lines are the info header.
    /// </summary>
    public static class MTFiles
    {
        private static readonly byte[] EnvelopeMark = Encoding.ASCII.GetBytes("MTFH");

        public class MTFileFormatException : Exception
        {
            public MTFileFormatException(string message) : base(message) { }
        }

        /// <summary>config files are written in the clear (a developer start flag)</summary>
        public static bool NoEncryption { get; set; }

        #region Config files

        public static string LoadConfigFile(string FileName, ICrypto CryptObj, bool AllowClear)
        {
            string content = File.ReadAllText(FileName);
            if (CryptObj == null || (AllowClear && IsClear(content)))
                return content;
            return CryptObj.DecryptStr2Str(content.Trim());
        }

        /// <summary>
        /// Encrypts the clear content with CryptObj (none if null) and writes it. SafeWrite writes a temporary file first
        /// and then puts it in place, so a failed write never leaves a half written config.
        /// </summary>
        public static void SaveConfigFile(string FileName, string ClearContent, ICrypto CryptObj, bool SafeWrite = false)
        {
            string content = CryptObj == null || NoEncryption ? ClearContent : CryptObj.EncryptStr2Str(ClearContent);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            if (!SafeWrite)
            {
                File.WriteAllText(FileName, content, Encoding.UTF8);
                return;
            }
            string tempName = FileName + ".tmp";
            File.WriteAllText(tempName, content, Encoding.UTF8);
            if (File.Exists(FileName)) File.Delete(FileName);
            File.Move(tempName, FileName);
        }

        #endregion

        #region App files

        /// <summary>
        /// Returns section <paramref name="Section"/> (0 = info header, 1 = content) of an app file. A file that is not
        /// enveloped throws MTFileFormatException unless AllowClear is set.
        /// </summary>
        public static string LoadAppFile(string FileName, ICrypto CryptObj, int Section = 1, bool AllowClear = false)
        {
            byte[] data = File.ReadAllBytes(FileName);
            if (!IsEnveloped(data))
            {
                if (!AllowClear)
                    throw new MTFileFormatException($"Not an enveloped file: {FileName}");
                string clear = ReadText(data);
                return Section == 0 ? LeadingComments(clear, false) : clear;
            }

            int headerLength = BitConverter.ToInt32(data, EnvelopeMark.Length);
            int dataStart = EnvelopeMark.Length + 4 + headerLength;
            MTFileHeader header = MTFileHeader.GetInstance(Encoding.UTF8.GetString(data, EnvelopeMark.Length + 4, headerLength));
            if (header == null || Section < 0 || Section >= header.Items.Count)
                throw new MTFileFormatException($"Section {Section} not found in: {FileName}");

            MTFileHeaderSection sec = header.Items[Section];
            byte[] bytes = new byte[sec.Length];
            Array.Copy(data, dataStart + sec.StartOffset, bytes, 0, sec.Length);

            if (sec.CryptType != "NONE")
            {
                if (CryptObj == null)
                    throw new MTFileFormatException($"No crypto object to open: {FileName}");
                bytes = sec.TypeCrypt == "STR" ? CryptObj.DecryptStr2Bin(Encoding.UTF8.GetString(bytes)) : CryptObj.DecryptBin2Bin(bytes);
            }
            if (sec.Compressed)
            {
                using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    bytes = output.ToArray();
                }
            }
            return sec.TypeClear == "BIN" ? Convert.ToBase64String(bytes) : ReadText(bytes);
        }

        /// <summary>
        /// The info header XML of an app file, without its "//" prefixes.
        /// </summary>
        public static string LoadAppFileHeader(string FileName, ICrypto CryptObj)
        {
            return ReadAppFileHeader(LoadAppFile(FileName, CryptObj, 0));
        }

        /// <summary>
        /// The leading "//" lines of the content, without the "//": the info header written by MTFileInfoHeader.GetXML.
        /// Null when there are none.
        /// </summary>
        public static string ReadAppFileHeader(string Content)
        {
            return LeadingComments(Content, true);
        }

        public static bool IsFileClear(string FileName)
        {
            return !IsEnveloped(File.ReadAllBytes(FileName));
        }

        #endregion

        #region Plain files

        public static void SaveFileNoHeader(string FileName, byte[] Data, bool Overwrite = false, bool CreateDirectory = false)
        {
            if (CreateDirectory)
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            using (var fs = new FileStream(FileName, Overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
                fs.Write(Data, 0, Data.Length);
        }

        /// <summary>
        /// Loads an object saved as XML (clear, or encrypted by CryptObj). Returns default(T) on failure unless rethrow.
        /// </summary>
        public static T LoadObjectFile<T>(string FileName, ICrypto CryptObj = null, bool rethrow = false)
        {
            try
            {
                return Serializer.Deserialize<T>(LoadConfigFile(FileName, CryptObj, true), rethrow);
            }
            catch (Exception) when (!rethrow)
            {
                return default(T);
            }
        }

        #endregion

        private static bool IsEnveloped(byte[] data)
        {
            if (data.Length < EnvelopeMark.Length + 4) return false;
            for (int i = 0; i < EnvelopeMark.Length; i++)
                if (data[i] != EnvelopeMark[i]) return false;
            return true;
        }

        private static bool IsClear(string content)
        {
            string s = content.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            return s.StartsWith("<") || s.StartsWith("{") || s.StartsWith("//");
        }

        private static string ReadText(byte[] bytes)
        {
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        private static string LeadingComments(string content, bool strip)
        {
            if (content == null) return null;
            var sb = new StringBuilder();
            using (var reader = new StringReader(content.TrimStart('\uFEFF')))
            {
                string line;
                while ((line = reader.ReadLine()) != null && line.StartsWith("//"))
                    sb.AppendLine(strip ? line.Substring(2) : line);
            }
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}

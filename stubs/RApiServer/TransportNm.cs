// Stand-in for the broker's server (com.prideren.rapi's peer): the NM record as the client writes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RApiServer
{
    /// <summary>
    /// One NM record: int32 length (bytes after it), int32 field count, then per field int32 id,
    /// int32 data length (-1: no data) and UTF-8 bytes; little endian.
    /// </summary>
    public class Nm
    {
        private readonly List<KeyValuePair<int, string>> PRI_oFields = new List<KeyValuePair<int, string>>();

        public IEnumerable<KeyValuePair<int, string>> Fields { get { return PRI_oFields; } }

        /// <summary>Field 0: the request name.</summary>
        public string Name { get { return Get(0); } }

        /// <summary>Adds a field; data null adds it without data.</summary>
        public Nm Add(int iId, string sData)
        {
            PRI_oFields.Add(new KeyValuePair<int, string>(iId, sData));
            return this;
        }

        public string Get(int iId, int iIndex = 0)
        {
            foreach (KeyValuePair<int, string> f in PRI_oFields)
                if (f.Key == iId && iIndex-- == 0) return f.Value;
            return null;
        }

        public int Count(int iId)
        {
            int n = 0;
            foreach (KeyValuePair<int, string> f in PRI_oFields) if (f.Key == iId) n++;
            return n;
        }

        public IList<string> All(int iId)
        {
            List<string> oAll = new List<string>();
            foreach (KeyValuePair<int, string> f in PRI_oFields) if (f.Key == iId) oAll.Add(f.Value);
            return oAll;
        }

        public byte[] ToBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(0);
                w.Write(PRI_oFields.Count);
                foreach (KeyValuePair<int, string> f in PRI_oFields)
                {
                    w.Write(f.Key);
                    if (f.Value == null) { w.Write(-1); continue; }
                    byte[] ab = Encoding.UTF8.GetBytes(f.Value);
                    w.Write(ab.Length);
                    w.Write(ab);
                }
                w.Flush();
                byte[] r = ms.ToArray();
                BitConverter.GetBytes(r.Length - 4).CopyTo(r, 0);
                return r;
            }
        }

        /// <summary>Reads one record; null at end of stream.</summary>
        public static Nm Read(Stream oIn)
        {
            byte[] abLen = ReadFully(oIn, 4);
            if (abLen == null) return null;
            byte[] ab = ReadFully(oIn, BitConverter.ToInt32(abLen, 0));
            if (ab == null) return null;
            Nm oNm = new Nm();
            int iCount = BitConverter.ToInt32(ab, 0);
            for (int i = 0, q = 4; i < iCount; i++)
            {
                int iId = BitConverter.ToInt32(ab, q);
                int iLen = BitConverter.ToInt32(ab, q + 4);
                q += 8;
                oNm.Add(iId, iLen < 0 ? null : Encoding.UTF8.GetString(ab, q, iLen));
                q += Math.Max(0, iLen);
            }
            return oNm;
        }

        private static byte[] ReadFully(Stream oIn, int iLen)
        {
            if (iLen < 0) return null;
            byte[] ab = new byte[iLen];
            for (int p = 0; p < iLen; )
            {
                int n = oIn.Read(ab, p, iLen - p);
                if (n <= 0) return null;
                p += n;
            }
            return ab;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, string> f in PRI_oFields) sb.Append(f.Key).Append('=').Append(f.Value ?? "<none>").Append(' ');
            return sb.ToString().TrimEnd();
        }
    }
}

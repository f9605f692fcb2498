using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.prideren.omne.om
{
    /// <summary>
    /// A named message (NM): an ordered list of fields, each a field id with one data string or
    /// none. Several NMs can be packed in one OMMessage; the reader walks them with OMfirst and
    /// OMnext.
    /// Wire form of an NM record: int32 byte length, int32 field count, then per field int32 id,
    /// int32 data length (-1 for a field without data) and the UTF-8 data bytes. All integers are
    /// little endian.
    /// </summary>
    internal class OMNM : OMPrimal
    {
        private struct Field
        {
            public int Id;
            public string Data;
            public Field(int iId, string sData) { Id = iId; Data = sData; }
        }

        private List<Field> PRI_oFields = new List<Field>();
        private OMMessage PRI_oMsg;
        private int PRI_iNextPos;
        private int PRI_iCurLen;
        private bool PRI_bWalk = true;

        public OMNM()
        {
        }

        /// <summary>
        /// Reads the first NM packed in the message, so its fields can be read at once.
        /// </summary>
        public OMNM(OMMessage oMsg)
        {
            OMsetMsg(oMsg);
        }

        /// <summary>
        /// Attaches a message to read and positions on its first NM.
        /// </summary>
        public void OMsetMsg(OMMessage oMsg)
        {
            PRI_oMsg = oMsg;
            PRI_iNextPos = 0;
            PRI_oFields.Clear();
            PRI_iCurLen = 0;
            readNext();
        }

        /// <summary>
        /// Empties the NM and drops any attached message.
        /// </summary>
        public void OMreset()
        {
            PRI_oMsg = null;
            PRI_iNextPos = 0;
            PRI_iCurLen = 0;
            PRI_oFields.Clear();
        }

        public void OMdisableWalk()
        {
            PRI_bWalk = false;
        }

        public void OMenableWalk()
        {
            PRI_bWalk = true;
        }

        /// <summary>
        /// Goes back to the first NM of the attached message; false when there is none (or the
        /// walk is disabled). A built NM with fields and no message is its own first NM.
        /// </summary>
        public bool OMfirst()
        {
            // An NM built field by field is its own single message.
            if (PRI_bWalk && PRI_oMsg == null) return PRI_oFields.Count > 0;
            if (!PRI_bWalk || PRI_oMsg == null) return false;
            PRI_iNextPos = 0;
            return readNext();
        }

        /// <summary>
        /// Moves to the next NM of the attached message; false at the end.
        /// </summary>
        public bool OMnext()
        {
            if (!PRI_bWalk || PRI_oMsg == null) return false;
            return readNext();
        }

        /// <summary>
        /// True when another NM follows the current one in the attached message.
        /// </summary>
        public bool OMmore()
        {
            return PRI_oMsg != null && PRI_iNextPos < PRI_oMsg.OMgetMsgLen();
        }

        private bool readNext()
        {
            PRI_oFields.Clear();
            PRI_iCurLen = 0;
            if (PRI_oMsg == null) return false;
            byte[] ab = PRI_oMsg.OMgetBuffer().OMgetBytes();
            int iLen = PRI_oMsg.OMgetMsgLen();
            int p = PRI_iNextPos;
            if (p + 8 > iLen) { PRI_iNextPos = iLen; return false; }
            int iRecLen = BitConverter.ToInt32(ab, p);
            if (iRecLen < 4 || p + 4 + iRecLen > iLen) { PRI_iNextPos = iLen; return false; }
            int iEnd = p + 4 + iRecLen;
            int q = p + 4;
            int iCount = BitConverter.ToInt32(ab, q); q += 4;
            for (int i = 0; i < iCount && q + 8 <= iEnd; i++)
            {
                int iId = BitConverter.ToInt32(ab, q);
                int iDataLen = BitConverter.ToInt32(ab, q + 4);
                q += 8;
                string sData = null;
                if (iDataLen >= 0)
                {
                    if (q + iDataLen > iEnd) break;
                    sData = Encoding.UTF8.GetString(ab, q, iDataLen);
                    q += iDataLen;
                }
                PRI_oFields.Add(new Field(iId, sData));
            }
            PRI_iCurLen = iEnd - p;
            PRI_iNextPos = iEnd;
            return true;
        }

        /// <summary>
        /// Adds one field carrying the data; a field id may occur many times.
        /// </summary>
        public void OMaddData(int iField, string sData)
        {
            PRI_oFields.Add(new Field(iField, sData ?? string.Empty));
        }

        /// <summary>
        /// Adds one field without data.
        /// </summary>
        public void OMaddField(int iField)
        {
            PRI_oFields.Add(new Field(iField, null));
        }

        /// <summary>
        /// Removes every occurrence of the field.
        /// </summary>
        public void OMdeleteField(int iField)
        {
            PRI_oFields.RemoveAll(f => f.Id == iField);
        }

        /// <summary>
        /// Number of occurrences of the field, with or without data.
        /// </summary>
        public int OMgetFieldCount(int iField)
        {
            int n = 0;
            foreach (Field f in PRI_oFields) if (f.Id == iField) n++;
            return n;
        }

        /// <summary>
        /// The field ids of the current NM, in order (repeats included).
        /// </summary>
        public List<int> OMgetFieldIds()
        {
            List<int> oIds = new List<int>();
            foreach (Field f in PRI_oFields) oIds.Add(f.Id);
            return oIds;
        }

        public int OMgetNumberOfFields()
        {
            return PRI_oFields.Count;
        }

        /// <summary>
        /// The data of the iIndex-th occurrence of the field; null when that occurrence is missing
        /// or has no data.
        /// </summary>
        public string OMgetDataString(int iField, int iIndex)
        {
            int n = 0;
            foreach (Field f in PRI_oFields)
            {
                if (f.Id != iField) continue;
                if (n++ == iIndex) return f.Data;
            }
            return null;
        }

        public object OMgetDataItem(int iField, int iIndex)
        {
            return OMgetDataString(iField, iIndex);
        }

        /// <summary>
        /// Byte length of the current NM record as read or as it would be written.
        /// </summary>
        public long OMgetCurMsgLen()
        {
            if (PRI_iCurLen > 0) return PRI_iCurLen;
            return encode().Length;
        }

        private byte[] encode()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(0);
                w.Write(PRI_oFields.Count);
                foreach (Field f in PRI_oFields)
                {
                    w.Write(f.Id);
                    if (f.Data == null) { w.Write(-1); continue; }
                    byte[] ab = Encoding.UTF8.GetBytes(f.Data);
                    w.Write(ab.Length);
                    w.Write(ab);
                }
                w.Flush();
                byte[] r = ms.ToArray();
                BitConverter.GetBytes(r.Length - 4).CopyTo(r, 0);
                return r;
            }
        }

        /// <summary>
        /// Writes the fields into a new message holding this one NM.
        /// </summary>
        public OMMessage OMwriteMsg()
        {
            OMByteBuffer oBuf = new OMByteBuffer();
            oBuf.OMappend(encode());
            return new OMMessage(oBuf);
        }

        public void OMdump()
        {
            StringBuilder sb = new StringBuilder();
            OMdump(sb);
            Console.Out.Write(sb.ToString());
        }

        /// <summary>
        /// Appends one "id : data" line per field.
        /// </summary>
        public void OMdump(StringBuilder sBuf)
        {
            foreach (Field f in PRI_oFields)
            {
                sBuf.Append(f.Id).Append(" : ").Append(f.Data ?? "<no data>").Append('\n');
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            OMdump(sb);
            return sb.ToString();
        }
    }
}

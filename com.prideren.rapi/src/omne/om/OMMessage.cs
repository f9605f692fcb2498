using System;

namespace com.prideren.omne.om
{
    /// <summary>
    /// A growable byte buffer.
    /// </summary>
    internal class OMByteBuffer
    {
        private byte[] PRI_ab = new byte[64];
        private int PRI_iLen;

        public OMByteBuffer()
        {
        }

        public OMByteBuffer(byte[] ab)
        {
            OMappend(ab);
        }

        public void OMappend(byte[] ab)
        {
            if (ab == null) return;
            if (PRI_iLen + ab.Length > PRI_ab.Length)
                Array.Resize(ref PRI_ab, Math.Max(PRI_ab.Length * 2, PRI_iLen + ab.Length));
            Buffer.BlockCopy(ab, 0, PRI_ab, PRI_iLen, ab.Length);
            PRI_iLen += ab.Length;
        }

        public void OMappend(OMByteBuffer oBuff)
        {
            if (oBuff != null) OMappend(oBuff.OMgetBytes());
        }

        public int OMgetCurLen()
        {
            return PRI_iLen;
        }

        /// <summary>
        /// A copy of the bytes held.
        /// </summary>
        public byte[] OMgetBytes()
        {
            byte[] r = new byte[PRI_iLen];
            Buffer.BlockCopy(PRI_ab, 0, r, 0, PRI_iLen);
            return r;
        }

        public void OMreset()
        {
            PRI_iLen = 0;
        }
    }

    /// <summary>
    /// The bytes of one transfer: one or more NM records (see OMNM) or raw bytes.
    /// </summary>
    internal class OMMessage
    {
        private OMByteBuffer PRI_oBuf;

        public OMMessage()
        {
            PRI_oBuf = new OMByteBuffer();
        }

        public OMMessage(byte[] ab)
        {
            PRI_oBuf = new OMByteBuffer(ab);
        }

        /// <summary>
        /// Takes a copy of the buffer's bytes.
        /// </summary>
        public OMMessage(OMByteBuffer oBuf)
        {
            PRI_oBuf = new OMByteBuffer();
            PRI_oBuf.OMappend(oBuf);
        }

        /// <summary>
        /// With bShare the buffer is used as it is instead of being copied.
        /// </summary>
        public OMMessage(OMByteBuffer oBuf, bool bShare)
        {
            if (bShare && oBuf != null) PRI_oBuf = oBuf;
            else { PRI_oBuf = new OMByteBuffer(); PRI_oBuf.OMappend(oBuf); }
        }

        public void OMappendMsg(OMMessage oMsg)
        {
            if (oMsg != null) PRI_oBuf.OMappend(oMsg.PRI_oBuf);
        }

        public OMByteBuffer OMgetBuffer()
        {
            return PRI_oBuf;
        }

        public int OMgetMsgLen()
        {
            return PRI_oBuf.OMgetCurLen();
        }
    }
}

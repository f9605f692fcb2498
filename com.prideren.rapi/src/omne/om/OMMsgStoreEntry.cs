/*
 * Pairs a byte buffer with a record number, fixed at construction and read back through two
 * getters.
 */
namespace com.prideren.omne.om
{
    internal class OMMsgStoreEntry : OMPrimal
    {
        private OMByteBuffer PRI_oBuf = null;
        private long PRI_lRec = 0;

        /// <summary>
        /// Stores both arguments unchecked, so a null buffer is kept and returned as null.
        /// </summary>
        protected internal OMMsgStoreEntry(OMByteBuffer oBuf, long lRec)
        {
            PRI_oBuf = oBuf;
            PRI_lRec = lRec;
        }

        public OMByteBuffer OMgetBuf()
        {
            return PRI_oBuf;
        }

        public long OMgetRecNum()
        {
            return PRI_lRec;
        }
    }
}

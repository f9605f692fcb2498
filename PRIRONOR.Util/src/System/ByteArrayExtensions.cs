/*
 * Decodes a whole byte array into a string by reading it to the end through a StreamReader over a
 * MemoryStream, as UTF-8 or as ASCII.
 */
using System.IO;
using System.Text;

namespace System
{
    public static class ByteArrayExtensions
    {
        public static string ToStringUTF8(this byte[] value)
        {
            string Reply;
            // This StreamReader constructor still honours a byte order mark, so a leading BOM is
            // dropped or switches the encoding.
            using (StreamReader Stream = new StreamReader(new MemoryStream(value), System.Text.Encoding.UTF8))
            {
                Reply = Stream.ReadToEnd();
            }
            return Reply;
        }

        public static string ToStringASCII(this byte[] value)
        {
            string Reply;
            using (StreamReader Stream = new StreamReader(new MemoryStream(value), System.Text.Encoding.ASCII))
            {
                Reply = Stream.ReadToEnd();
            }
            return Reply;
        }
    }
}

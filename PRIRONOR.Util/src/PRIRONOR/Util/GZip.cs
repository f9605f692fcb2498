/*
 * Compresses and decompresses byte arrays in one call, using GZipStream for the gzip format and
 * DeflateStream for the raw deflate format. String overloads encode the text as UTF-8 first. Each
 * short overload funnels into the (buffer, index, count) form, which checks the range before doing
 * any stream work. Results are always new arrays copied out of a MemoryStream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PRIRONOR.Util
{

    /// https://msdn.microsoft.com/en-us/library/system.io.compression.gzipstream(v=vs.110).aspx
    public class GZip
    {
        /// <summary>
        /// Compression of byte array by GZipStream.
        /// </summary>
        public static byte[] Compress(string clearData)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(clearData);
            return Compress(buffer);
        }

        public static byte[] Compress(byte[] clearBuffer)
        {
            return Compress(clearBuffer, 0, clearBuffer.Length);
        }

        public static byte[] Compress(byte[] clearBuffer, int index, int count)
        {
            if(clearBuffer == null) throw new System.ArgumentNullException("clearBuffer", "The buffer to be compressed cannot be null");
            // The range check rejects a window that runs past the end. Example: length 10, index
            // 4, count 7 gives 11 > 10, so it throws.
            if (index + count > clearBuffer.Length || count < 0)
            {
                throw new System.ArgumentOutOfRangeException("clearBuffer");
            }
            using (MemoryStream gZipBuffer = new MemoryStream())
            {
                using (GZipStream zipStream = new GZipStream(gZipBuffer, CompressionMode.Compress))
                {
                    try
                    {
                        zipStream.Write(clearBuffer, index, count);
                    }
                    finally
                    {
                        // Closing the GZipStream flushes the final block and the gzip trailer into
                        // gZipBuffer. ToArray below must run after this, or the output is
                        // truncated.
                        zipStream.Close();
                    }
                }
                // MemoryStream.ToArray still works after the stream is closed, so the disposed
                // wrapper does not matter here.
                return gZipBuffer.ToArray();
            }
        }

        /// <summary>
        /// Decompression of byte array by GZipStream.
        /// </summary>
        public static byte[] Decompress(byte[] gzBuffer)
        {
            return Decompress(gzBuffer, 0, gzBuffer.Length);
        }

        public static byte[] Decompress(byte[] gzBuffer, int index, int count)
        {
            if (index + count > gzBuffer.Length || count < 0)
            {
                throw new System.ArgumentOutOfRangeException("gzBuffer");
            }
            // This constructor reads the caller's array in place over the given window, without
            // copying it.
            using (MemoryStream ms = new MemoryStream(gzBuffer, index, count))
            {
                using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress))
                {
                    try
                    {
                        using (MemoryStream clearBuffer = new MemoryStream())
                        {
                            // CopyTo reads until the gzip stream ends, so the whole decompressed
                            // payload is returned however large it is.
                            zipStream.CopyTo(clearBuffer);
                            return clearBuffer.ToArray();
                        }
                    }
                    finally
                    {
                        zipStream.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Compression of byte array by DeflateStream.
        /// </summary>
        public static byte[] Deflate(string clearData)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(clearData);
            return Deflate(buffer);
        }

        public static byte[] Deflate(byte[] clearBuffer)
        {
            return Deflate(clearBuffer, 0, clearBuffer.Length);
        }

        /// <summary>
        /// Produces raw deflate data with no header or trailer, unlike Compress.
        /// </summary>
        public static byte[] Deflate(byte[] clearBuffer, int index, int count)
        {
            if(clearBuffer == null)
            {
                throw new System.ArgumentNullException("clearBuffer", "The buffer to be compressed cannot be null");
            }
            if (index + count > clearBuffer.Length || count < 0)
            {
                throw new System.ArgumentOutOfRangeException("clearBuffer");
            }
            using (MemoryStream gZipBuffer = new MemoryStream())
            {
                using (DeflateStream zipStream = new DeflateStream(gZipBuffer, CompressionMode.Compress))
                {
                    try
                    {
                        zipStream.Write(clearBuffer, index, count);
                    }
                    finally
                    {
                        zipStream.Close();
                    }
                }
                return gZipBuffer.ToArray();
            }
        }

        /// <summary>
        /// Decompression of byte array by DeflateStream.
        /// </summary>
        public static byte[] Inflate(byte[] gzBuffer)
        {
            return Inflate(gzBuffer, 0, gzBuffer.Length);
        }

        public static byte[] Inflate(byte[] gzBuffer, int index, int count)
        {
            // Skips two leading bytes before raw deflate decoding, so the input must carry a
            // two-byte prefix. The sum index+count is unchanged by the shift, so only count<0 is
            // newly affected: a count of 1 becomes -1 and throws.
            index += 2; count -= 2;
            if (index + count > gzBuffer.Length || count < 0)
            {
                throw new System.ArgumentOutOfRangeException("gzBuffer");
            }
            using (MemoryStream ms = new MemoryStream(gzBuffer, index, count))
            {
                using (DeflateStream zipStream = new DeflateStream(ms, CompressionMode.Decompress))
                {
                    try
                    {
                        using (MemoryStream clearBuffer = new MemoryStream())
                        {
                            zipStream.CopyTo(clearBuffer);
                            return clearBuffer.ToArray();
                        }
                    }
                    finally
                    {
                        zipStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Decompression of compressed byte array from DeflateStream into string data.
        /// </summary>
        public static string InflateToString(byte[] gzBuffer)
        {
            // Makes exactly the same call as InflateToUTF8.
            return Inflate(gzBuffer).ToStringUTF8();
        }

        public static string InflateToString(byte[] gzBuffer, int index, int count)
        {
            return Inflate(gzBuffer, index, count).ToStringUTF8();
        }

        /// <summary>
        /// Decompression of compressed byte array from DeflateStream into string data.
        /// </summary>
        public static string InflateToUTF8(byte[] gzBuffer)
        {
            return Inflate(gzBuffer).ToStringUTF8();
        }

        public static string InflateToUTF8(byte[] gzBuffer, int index, int count)
        {
            return Inflate(gzBuffer, index, count).ToStringUTF8();
        }

        /// <summary>
        /// Decompression of compressed byte array from DeflateStream into string data.
        /// </summary>
        public static string InflateToASCII(byte[] gzBuffer)
        {
            // Decodes the same inflated bytes through ToStringASCII instead of ToStringUTF8.
            return Inflate(gzBuffer).ToStringASCII();
        }

        public static string InflateToASCII(byte[] gzBuffer, int index, int count)
        {
            return Inflate(gzBuffer, index, count).ToStringASCII();
        }
    }
}

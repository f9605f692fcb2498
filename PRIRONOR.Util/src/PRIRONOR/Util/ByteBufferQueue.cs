using System;
using System.Linq;
using System.Text;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Implementes a circular byte buffer with IN and OUT pointers.
    /// </summary>
    public class ByteBufferQueue : BufferQueue<byte>
    {
        public ByteBufferQueue(int size) : base(size)
        {
        }

        /// <summary>
        /// The single byte used as a line terminator in GetLine.
        /// </summary>
        private readonly byte[] LINE_FEED = new byte[] { 10 };

        /// <summary>
        /// Returns the contents of the buffer, but does not dequeue it.
        /// </summary>
        public string AsASCII
        {
            get
            {
                if (Count == 0) return null;
                int l = Count;
                byte[] data = new byte[l];
                int sz = Peek(data, 0, l);
                return Encoding.ASCII.GetString(data, 0, sz);
            }
        }

        /// <summary>
        /// Returns the contents of the buffer, but does not dequeue it.
        /// </summary>
        public string AsUTF8
        {
            get
            {
                if (Count == 0) return null;
                int l = Count;
                byte[] data = new byte[l];
                int sz = Peek(data, 0, l);
                return Encoding.UTF8.GetString(data, 0, sz);
                }
        }

        /// <summary>
        /// Returns the contents of the buffer, but does not dequeue it.
        /// </summary>
        public string AsUTF7
        {
            get
            {
                if (Count == 0) return null;
                int l = Count;
                byte[] data = new byte[l];
                int sz = Peek(data, 0, l);
                return Encoding.UTF7.GetString(data, 0, sz);
            }
        }

        /// <summary>
        /// Returns the contents of the buffer, but does not dequeue it.
        /// </summary>
        public byte[] AsBytes
        {
            get
            {
                if (Count == 0) return null;
                int l = Count;
                byte[] data = new byte[l];
                int sz = Peek(data, 0, l);
                if (sz < l)
                {
                    Array.Resize<byte>(ref data, sz);
                }
                return data;
            }
        }

        /// <summary>
        /// Enqueue a byte array to the tail of the buffer.
        /// </summary>
        /// <param name="bytes">Byte array to add to the buffer</param>
        /// <returns></returns>
        public ByteBufferQueue Enqueue(byte[] bytes)
        {
            base.Enqueue(bytes);
            return this;
        }



        /// <summary>
        /// Enqueue a single byte to the tail of the buffer.
        /// </summary>
        /// <param name="b">Byte to add to the buffer</param>
        /// <returns></returns>
        public ByteBufferQueue Enqueue(byte b)
        {
            base.Enqueue(b);
            return this;
        }

        /// <summary>
        /// Enqueue a string to the tail of the buffer.  Encoding can be specified.  Defaults to ASCII
        /// </summary>
        /// <param name="data">String to add to the buffer</param>
        /// <returns></returns>
        public ByteBufferQueue Enqueue(string data, Encoding encoding = null)
        {
            if (encoding == null) encoding = Encoding.ASCII;
            Enqueue(encoding.GetBytes(data));
            return this;
        }


        /// <summary>
        /// Peek to see the contents of the buffer.
        /// </summary>
        public string PeekASCII()
        {
            int l = Count;
            byte[] data = new byte[l];
            int sz = Peek(data, 0, l);
            return Encoding.ASCII.GetString(data, 0, sz);
        }

        /// <summary>
        /// Peek at the specified number of bytes in the queue.
        /// </summary>
        /// <param name="size">Number of bytes to peek</param>
        public string PeekASCII(int size)
        {
            byte[] data = new byte[size];
            int sz = Peek(data, 0, size);
            return Encoding.ASCII.GetString(data, 0, sz);
        }


        /// <summary>
        /// Reads the buffer contents.  The data is removed from the buffer.
        /// </summary>
        /// <returns>Full contents of the buffer in ASCII</returns>
        public string DequeueASCII()
        {
            int l = Count;
            byte[] data = new byte[l];
            int sz = Dequeue(data, 0, l, false);
            return Encoding.ASCII.GetString(data, 0, sz);
        }

        /// <summary>
        /// Reads the requested number of bytes from the buffer.  
        /// The bytes are dequeued from the buffer count is adjusted.
        /// </summary>
        /// <param name="size">The requested number of bytes</param>
        /// <returns>The requested number of bytes</returns>
        public string DequeueASCII(int size)
        {
            // Because we remove the data, we do not need to "rejig" the buffer to have the data all contiguous
            byte[] data = new byte[size];
            int sz = Dequeue(data, 0, size, false);
            return Encoding.ASCII.GetString(data, 0, sz);
        }

        /// <summary>
        /// Return the offset to the specified pattern string
        /// </summary>
        /// <param name="pattern">The pattern string to search for.</param>
        /// <returns>The offset to the pattern, otherwise -1</returns>
        public int PeekPatternASCII(string pattern)
        {
            byte[] ptn = Encoding.ASCII.GetBytes(pattern);
            return PeekPattern(ptn);
        }
        /// <summary>
        /// Return the offset to the specified pattern string
        /// </summary>
        /// <param name="pattern">The pattern string to search for.</param>
        /// <returns>The offset to the pattern, otherwise -1</returns>
        public int PeekPatternUTF8(string pattern)
        {
            byte[] ptn = Encoding.UTF8.GetBytes(pattern);
            return PeekPattern(ptn);
        }
        /// <summary>
        /// Return the offset to the specified pattern string
        /// </summary>
        /// <param name="pattern">The pattern string to search for.</param>
        /// <returns>The offset to the pattern, otherwise -1</returns>
        public int PeekPatternUTF7(string pattern)
        {
            byte[] ptn = Encoding.UTF7.GetBytes(pattern);
            return PeekPattern(ptn);
        }
        
        /// <summary>
        /// Reads the buffer contents.  The data is still left on the buffer.
        /// </summary>
        /// <returns>Full contents of the buffer in UTF8</returns>
        public string PeekUTF8()
        {
            int l = Count;
            byte[] data = new byte[l];
            int sz = Peek(data, 0, l);
            return Encoding.UTF8.GetString(data, 0, sz);
        }

        /// <summary>
        /// Reads the buffer contents.  The data is still left on the buffer.
        /// </summary>
        /// <returns>Full contents of the buffer in UTF7</returns>
        public string PeekUTF7()
        {
            int l = Count;
            byte[] data = new byte[l];
            int sz = Peek(data, 0, l);
            return Encoding.UTF7.GetString(data, 0, sz);
        }




        /// <summary>
        /// Peek at the specified number of bytes in the queue.
        /// </summary>
        /// <param name="size">Number of bytes to peek</param>
        public string PeekUTF8(int size)
        {
            byte[] data = new byte[size];
            int sz = Peek(data, 0, size);
            return Encoding.UTF8.GetString(data, 0, sz);
        }

        /// <summary>
        /// Peek at the specified number of bytes in the queue.
        /// </summary>
        /// <param name="size">Number of bytes to peek</param>
        public string PeekUTF7(int size)
        {
            byte[] data = new byte[size];
            int sz = Peek(data, 0, size);
            return Encoding.UTF7.GetString(data, 0, sz);
        }




        /// <summary>
        /// Reads the buffer contents.  The data is removed from the buffer.
        /// </summary>
        /// <returns>Full contents of the buffer in UTF8</returns>
        public string DequeueUTF8()
        {
            int l = Count;
            byte[] data = new byte[l];
            int sz = Dequeue(data, 0, l, false);
            return Encoding.UTF8.GetString(data, 0, sz);
        }

        /// <summary>
        /// Reads the buffer contents.  The data is removed from the buffer.
        /// </summary>
        /// <returns>Full contents of the buffer in UTF7</returns>
        public string DequeueUTF7()
        {
            int l = Count;
            byte[] data = new byte[l];
            int sz = Dequeue(data, 0, l, false);
            return Encoding.UTF7.GetString(data, 0, sz);
        }




        /// <summary>
        /// Reads the requested number of bytes from the buffer.  
        /// The bytes are dequeued from the buffer count is adjusted.
        /// </summary>
        /// <param name="size">The requested number of bytes</param>
        /// <returns>The requested number of bytes</returns>
        public string DequeueUTF8(int size)
        {
            // Because we remove the data, we do not need to "rejig" the buffer to have the data all contiguous
            byte[] data = new byte[size];
            int sz = Dequeue(data, 0, size, false);
            return Encoding.UTF8.GetString(data, 0, sz);
        }

        /// <summary>
        /// Reads the requested number of bytes from the buffer.  
        /// The bytes are dequeued from the buffer count is adjusted.
        /// </summary>
        /// <param name="size">The requested number of bytes</param>
        /// <returns>The requested number of bytes</returns>
        public string DequeueUTF7(int size)
        {
            // Because we remove the data, we do not need to "rejig" the buffer to have the data all contiguous
            byte[] data = new byte[size];
            int sz = Dequeue(data, 0, size, false);
            return Encoding.UTF7.GetString(data, 0, sz);
        }


        /// <summary>
        /// Returns a string of text up to a line feed character (line feed will be dequeued)
        /// </summary>
        /// <param name="buffer">The line, or null if no line feed is found</param>
        /// <returns>True, if line is found, otherwise false and the buffer is left unchanged.</returns>
        public bool GetLine(out string buffer, bool RemoveLineFeed = false)
        {
            int lfpos = -1;
            if ((lfpos = PeekPattern(LINE_FEED)) >= 0)
            {
                if (RemoveLineFeed)
                {
                    buffer = DequeueASCII(lfpos - 1);
                    DequeueOne();
                }
                else 
                    buffer = DequeueASCII(lfpos);

                return true;
            }

            buffer = null;
            return false;
        }

        /// <summary>
        /// Returns a FIX message up to and including its checksum field (three digits and SOH)
        /// </summary>
        /// <param name="buffer">The message, or null if no whole checksum field is found</param>
        /// <returns>True, if the message is found, otherwise false and the buffer is left unchanged.</returns>
        public bool GetFIXLine(out string buffer)
        {
            int lfpos = -1;
            lfpos = PeekPattern(new byte[] { 0x01, 0x31, 0x30, 0x3D });
            if (lfpos >= 0 && lfpos + 4 <= Count)
            {
                lfpos += 4;
                buffer = DequeueASCII(lfpos);
                return true;
            }

            buffer = null;
            return false;
        }


        /// <summary>
        /// Returns a string of text up to and including the specified pattern (the pattern will be dequeued)
        /// </summary>
        /// <param name="buffer">The text, or null if the pattern is not found</param>
        /// <returns>True, if the pattern is found, otherwise false and the buffer is left unchanged.</returns>
        public bool GetUpTo(out string buffer, byte[] pattern)
        {
            int lfpos = -1;
            if ((lfpos = PeekPattern(pattern)) >= 0)
            {
                buffer = DequeueASCII(lfpos);
                return true;
            }

            buffer = null;
            return false;
        }


        /// <summary>
        /// Dequeues a big-endian two byte value
        /// </summary>
        /// <param name="value">The value read, or 0 if fewer than two bytes are available</param>
        /// <returns>True, if the value was read.</returns>
        public bool GetShort(out int value)
        {
            value = 0;
            if (Count < 2) return false;

            byte[] b = Dequeue(2);

            value = (b[0] * 256) + b[1];
            return true;
        }

        /// <summary>
        /// Dequeues and discards a two byte value
        /// </summary>
        public void GetShort()
        {
            int v = 0;
            GetShort(out v);
        }


        public bool ReadMQTT(out byte type, out byte[] Payload)
        {
            type = 0;
            Payload = null;
            if (Count < 2) return false;

            byte[] data = new byte[8];
            Peek(data, 0, 1);
            type = (byte)(data[0] >> 4);
            int i = 1;
            int payloadLength = 0;
            int factor = 1;
            // Each length byte adds 7 bits, least significant group first, and a set high bit
            // means another length byte follows. Example: 0xC1 0x02 gives 65 + 2 * 128 = 321. i
            // ends at the index of the last length byte.
            while (true)
            {
                if (i > Count - 1) return false;
                Peek(data, 0, i + 1);
                if (data[i] <= 0x7f)
                {
                    payloadLength += (data[i] * factor);
                    factor *= 128;
                    break;
                }
                else
                {
                    data[i] &= 0x7f;
                    payloadLength += (data[i] * factor);
                    factor *= 128;
                    i++;
                    if (i > 4) // MQTT remaining length is encoded in at most four bytes
                    {
                        FormatException ex = new FormatException("MQTT remaining length exceeds four bytes.");
                        ex.Source = "ByteBufferQueue.ReadMQTT";
                        throw ex;
                    }
                }
            }

            // The header is i + 1 bytes: the fixed byte plus the length bytes.
            if (Count >= i + 1 + payloadLength)
            {
                Dequeue(i + 1);
                Payload = Dequeue(payloadLength);
                return true;
            }

            return false;
        }

     

    }
}

namespace System.IO
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream from its current position to the end into a new array.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}

using System.Text;

namespace PRIRONOR.HTTPServer
{
    /// <summary>
    /// UTF-8 encodings for response writers.
    /// </summary>
    public static class UTF8
    {
        /// <summary>
        /// UTF-8 that writes no byte order mark.
        /// </summary>
        public static readonly Encoding WithoutBOM = new UTF8Encoding(false);
    }
}

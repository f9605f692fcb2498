/*
 * Builds a multipart/form-data request body from an ordered list of parts, each of which writes
 * its own payload to a stream. ToBinary writes, for each part, a boundary line and its
 * Content-Disposition and optional Content-Type headers, then the payload and a CRLF. It ends with
 * the closing boundary. ContentType gives the header value to send with that body. Both read the
 * same lazily created Boundary, so they agree unless Clear or the Boundary setter runs between the
 * two calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace PRIRONOR.HTTPHandler {
    
    public class MultipartFormDataContent {
        

        /// <summary>
        /// Clearing the boundary makes the next read of Boundary generate a fresh one, so a
        /// ContentType read before Clear will not match a body built after it.
        /// </summary>
        public void Clear() {
            Boundary = null;
            Items.Clear();
        }
        public void Add(MultipartContent value) {
            Items.Add(value);
        }
        public void AddRange(IEnumerable<MultipartContent> collection) {
            Items.AddRange(collection);
        }
        public int Count { get {
                return Items.Count;
            } }
        /// <summary>
        /// Null or whitespace here means Boundary generates and caches a value on its next read.
        /// </summary>
        string _boundary = null;
        /// <summary>
        /// Add, AddRange, Count and Clear all forward to this list, and ToBinary writes parts in
        /// list order.
        /// </summary>
        public List<MultipartContent> Items = new List<MultipartContent>();
        /// <summary>
        /// For a part with Name "a" and no file name or type, the output is
        /// "--B\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n", then the payload, then
        /// "\r\n". With no items, only "--B--\r\n" is written.
        /// </summary>
        public byte[] ToBinary() {
            var CLRF = "\r\n";
            var endBoundary = "--" + Boundary + "--\r\n";
            using (Stream ms = new MemoryStream()) {
                foreach (var item in Items) {
                    var itemboundary = "--" + Boundary;
                    itemboundary += "\r\nContent-Disposition: form-data";
                    // Each of name, filename and Content-Type is added only when it is not null or
                    // whitespace, and values are placed between the quotes as given.
                    if (!string.IsNullOrWhiteSpace(item.Name))
                        itemboundary += "; name=\"" + item.Name + "\"";
                    if (!string.IsNullOrWhiteSpace(item.FileName))
                        itemboundary += "; filename=\"" + item.FileName + "\"";
                    if (!string.IsNullOrWhiteSpace(item.ContentType))
                        itemboundary += "\r\nContent-Type: " + item.ContentType;
                    // The blank line ends the part headers, and the payload follows directly after
                    // it.
                    itemboundary += "\r\n\r\n";
                    itemboundary.ToSteam(ms);
                    item.ToStream(ms);
                    // The CRLF after the payload separates it from the next boundary line or the
                    // closing boundary.
                    CLRF.ToSteam(ms);
                }
                endBoundary.ToSteam(ms);
                ms.Position = 0;
                return ms.ToByteArray();
            }
        }
        /// <summary>
        /// Reading this property also fixes the boundary if none exists yet, so the header and
        /// ToBinary's output share it.
        /// </summary>
        public string ContentType {
            get {
                return "multipart/form-data; boundary=" + Boundary;
            }
        }
        public string Boundary {
            get {
                // Uses 27 dashes followed by the current tick count in hex. The result is cached,
                // so repeated reads return the same boundary.
                if (string.IsNullOrWhiteSpace(_boundary))
                    _boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                return _boundary;
            }
            set {
                _boundary = value;
            }
        }
    }

    /// <summary>
    /// The image is encoded in ImageFormat, which is PNG unless changed. The ContentBin getter
    /// encodes the image again on every read, while ToStream saves it straight into the target
    /// stream.
    /// </summary>
    public class MultipartContentImage : MultipartContentBinary {

        public Image ContentImage { get; set; }
        public override byte[] ContentBin { get {
                if (ContentImage == null) return null;
                using (var ms = new MemoryStream()) {
                    ContentImage.Save(ms, ImageFormat);
                    return ms.ToArray();
                }
            }
            // Assigned values are discarded; the bytes always come from ContentImage.
            set { } }
        public override Stream ToStream(Stream stream) {
            if(ContentImage!=null)
                ContentImage.Save(stream, ImageFormat);
            return stream;
        }
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
    }
    /// <summary>
    /// When ContentType is null, application/octet-stream is reported, so binary parts still get a
    /// Content-Type header.
    /// </summary>
    public class MultipartContentBinary : MultipartContent {

        public virtual byte[] ContentBin { get; set; }
        public override string ContentType {
            get {
                if (base.ContentType == null) return "application/octet-stream";
                return base.ContentType; }
            set { base.ContentType = value; }
        }
        public override Stream ToStream(Stream stream) {
            // A null ContentBin writes nothing, which leaves the part with an empty payload.
            if (ContentBin == null) return stream;
            stream.Write(ContentBin, 0, ContentBin.Length);
            return stream;
        }
    }
    public class MultipartContentText : MultipartContent {    

        public string ContentText { get; set; }
        public override Stream ToStream(Stream stream) {
            // A null or empty ContentText writes nothing and returns the stream unchanged.
            if (string.IsNullOrEmpty(ContentText)) return stream;
            return ContentText.ToSteam(stream);
        }
        public Encoding Encoding { get; set; } = Encoding.UTF8;
    }
    /// <summary>
    /// A single content within a Multipart form data request
    /// </summary>
    public abstract class MultipartContent {
        /// <summary>
        /// Writes the content to a stream
        /// </summary>
        /// <param name="stream">Stream to write to</param>
        /// <returns>The input stream</returns>
        public abstract Stream ToStream(Stream stream);

        /// <summary>
        /// Name of the content part
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Filename of content part
        /// </summary>
        public virtual string FileName { get; set; }
        /// <summary>
        /// Content type of the content part
        /// </summary>
        public virtual string ContentType { get; set; }
    }
}

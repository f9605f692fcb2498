// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace C1.C1Zip
{
    public class ZipProgressEventArgs : EventArgs
    {
        public ZipProgressEventArgs(string fileName, long position, long length) { FileName = fileName; PositionLong = position; FileLengthLong = length; }
        public string FileName { get; }
        public long PositionLong { get; }
        public long FileLengthLong { get; }
        public int Position => (int)PositionLong;
        public int FileLength => (int)FileLengthLong;
        /// <summary>
        /// Cancel is never read in this stub, so setting it in a Progress handler does not stop the
        /// operation. In C1Zip it cancels the current operation.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public delegate void ZipProgressEventHandler(object sender, ZipProgressEventArgs e);

    /// <summary>A zip archive file, handed on to System.IO.Compression.ZipArchive (opened per operation, or once between OpenBatch and CloseBatch).</summary>
    public class C1ZipFile : IDisposable
    {
        ZipArchive batch;

        public C1ZipFile() { Entries = new C1ZipEntryCollection(this); }

        /// <summary>Opens an archive; create makes a new empty one (replacing a file there).</summary>
        public C1ZipFile(string fileName, bool create) : this()
        {
            if (create) Create(fileName); else Open(fileName);
        }

        public C1ZipFile(string fileName) : this(fileName, !File.Exists(fileName)) { }

        public string FileName { get; private set; }
        /// <summary>
        /// Password is stored but never used in this stub: entries are written and read without
        /// encryption. C1Zip uses the password to encrypt and decrypt entries.
        /// </summary>
        public string Password { get; set; }
        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Optimal;
        public C1ZipEntryCollection Entries { get; }

        public event ZipProgressEventHandler Progress;

        public void Create(string fileName)
        {
            using (var z = ZipFile.Open(fileName, ZipArchiveMode.Create)) { }
            FileName = fileName;
        }

        public void Open(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException("Zip file not found", fileName);
            FileName = fileName;
        }

        public void Close() => CloseBatch();

        /// <summary>Keeps the archive open for several operations until CloseBatch.</summary>
        public void OpenBatch()
        {
            if (batch == null) batch = ZipFile.Open(FileName, ZipArchiveMode.Update);
        }

        public void CloseBatch()
        {
            batch?.Dispose();
            batch = null;
        }

        internal T Use<T>(bool write, Func<ZipArchive, T> f)
        {
            if (batch != null) return f(batch);
            using (var z = ZipFile.Open(FileName, write ? ZipArchiveMode.Update : ZipArchiveMode.Read)) return f(z);
        }

        internal void RaiseProgress(string name, long pos, long len) => Progress?.Invoke(this, new ZipProgressEventArgs(name, pos, len));

        internal bool InBatch => batch != null;

        public void Dispose() => CloseBatch();
    }

    /// <summary>An entry of the archive: its name, sizes, date and comment.</summary>
    public class C1ZipEntry
    {
        readonly C1ZipFile zip;

        internal C1ZipEntry(C1ZipFile zip, ZipArchiveEntry e)
        {
            this.zip = zip;
            FileName = e.FullName;
            // an archive open for a batch of changes has no lengths for the entries written in it
            SizeCompressedLong = zip.InBatch ? 0 : e.CompressedLength;
            SizeUncompressedLong = zip.InBatch ? 0 : e.Length;
            Date = e.LastWriteTime.DateTime;
        }

        public string FileName { get; }
        public long SizeCompressedLong { get; }
        public long SizeUncompressedLong { get; }
        public int SizeUncompressed => (int)SizeUncompressedLong;
        public int SizeCompressed => (int)SizeCompressedLong;
        public DateTime Date { get; }

        /// <summary>Kept with the entry object (the archive format's comments are not written).</summary>
        public string Comment { get; set; } = "";

        /// <summary>The entry's data (read into memory, so it stays readable after the archive closes).</summary>
        public Stream OpenReader()
        {
            var ms = new MemoryStream();
            zip.Use(false, z => { using (Stream s = z.GetEntry(FileName).Open()) s.CopyTo(ms); return 0; });
            ms.Position = 0;
            return ms;
        }

        public void Extract(string destFileName)
        {
            zip.Use(false, z => { z.GetEntry(FileName).ExtractToFile(destFileName, true); return 0; });
        }
    }

    public class C1ZipEntryCollection : IEnumerable<C1ZipEntry>
    {
        readonly C1ZipFile zip;
        readonly Dictionary<string, C1ZipEntry> known = new Dictionary<string, C1ZipEntry>();

        internal C1ZipEntryCollection(C1ZipFile zip) { this.zip = zip; }

        List<C1ZipEntry> Read() => zip.Use(false, z => z.Entries.Select(e =>
        {
            if (!known.TryGetValue(e.FullName, out C1ZipEntry ce) || !zip.InBatch && ce.SizeUncompressedLong != e.Length) known[e.FullName] = ce = new C1ZipEntry(zip, e);
            return ce;
        }).ToList());

        public int Count => Read().Count;
        public C1ZipEntry this[int index] => Read()[index];
        public C1ZipEntry this[string name] => Read().FirstOrDefault(e => e.FileName == name);
        public bool Contains(string name) => this[name] != null;

        public void Add(string fileName) => Add(fileName, Path.GetFileName(fileName));

        /// <summary>Adds a file under the entry name (replacing an entry of that name), reporting progress.</summary>
        public void Add(string fileName, string entryName)
        {
            long len = new FileInfo(fileName).Length;
            zip.RaiseProgress(entryName, 0, len);
            zip.Use(true, z =>
            {
                z.GetEntry(entryName)?.Delete();
                using (var src = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (Stream dst = z.CreateEntry(entryName, zip.CompressionLevel).Open())
                    src.CopyTo(dst);
                return 0;
            });
            zip.RaiseProgress(entryName, len, len);
        }

        /// <summary>A stream whose written data becomes the entry when it is closed.</summary>
        public Stream OpenWriter(string entryName, bool compress)
        {
            return new EntryWriter(zip, entryName, compress ? zip.CompressionLevel : CompressionLevel.NoCompression);
        }

        public void Remove(string name) => zip.Use(true, z => { z.GetEntry(name)?.Delete(); return 0; });

        public void Extract(string name, string destFileName) => this[name]?.Extract(destFileName);

        public IEnumerator<C1ZipEntry> GetEnumerator() => Read().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        class EntryWriter : MemoryStream
        {
            readonly C1ZipFile zip; readonly string name; readonly CompressionLevel level; bool done;

            public EntryWriter(C1ZipFile zip, string name, CompressionLevel level) { this.zip = zip; this.name = name; this.level = level; }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !done)
                {
                    done = true;
                    byte[] data = ToArray();
                    zip.Use(true, z =>
                    {
                        z.GetEntry(name)?.Delete();
                        using (Stream dst = z.CreateEntry(name, level).Open()) dst.Write(data, 0, data.Length);
                        return 0;
                    });
                }
                base.Dispose(disposing);
            }
        }
    }
}

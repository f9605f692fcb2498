/*
 * Loads, saves and guards configuration objects and the keyed record lists they hold.
 * MTConfigBase.Open reads a file through MTFiles and lets the target type rewrite the text through
 * an optional static PreOpenXREF hook. It then parses the text as JSON or through the Serializer
 * helper, decided by its first character, and finally stamps the file name and lock and calls
 * PostOpen. Save and GetClear run the other way under a read lock. MTConfigList finds records by
 * NodeID and writes each item under its runtime type's element name, which ReadXml maps back to a
 * type. MTConfigListLocked wraps list changes in its own write lock and raises ValueChanged after
 * releasing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;

namespace PRIRONOR.Config
{
    public class MTConfigBase : IDisposable
    {
        #region RSA Keys



        /// <summary>
        /// RSA PUBLIC KEY 2
        /// </summary>
        public const string RSAPK2 =
            "<Exponent>AQAB</Exponent>\n" +
            "<P>RSA_KEY_PLACEHOLDER</P>\n";



        /// <summary>
        /// RSA Public key used when sending secure "SEND" messages.
        /// </summary>
        public const string RSASendPK2 =
            "<Exponent>AQAB</Exponent>\n" +
            "<P>RSA_SEND_KEY_PLACEHOLDER</P>\n";


        #endregion

        /// <summary>
        /// Chooses the format GetClear writes; it defaults to XML and is never saved itself.
        /// Loading does not read it, because Deserialize decides by content, so a JSON file that is
        /// reopened is written as XML again unless a subclass sets this.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public EncodingFormat SaveFormat { get; set; } = EncodingFormat.XML;
        /// <summary>
        /// Set by the public constructor or by Open after loading; Save(ICrypto) writes back to
        /// this path.
        /// </summary>
        private string _configFileName = null;

        /// <summary>
        /// Lock supplied by Open or the protected constructor; the ConfigLock setter stores a value
        /// only while this is still null, so the first lock assigned wins.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim _configLock = null;
        /// <summary>
        /// Created lazily by ConfigLock only when no lock was supplied; this object owns it, and it
        /// is the only lock Dispose releases.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim _tempLock = null;       // default non-shared lock.  Use only if _lock is null

        private bool disposedValue = false;

        /// <summary>
        /// Records only the path; no lock is set, so ConfigLock falls back to a private lock.
        /// </summary>
        public MTConfigBase(string fileName)
        {
            _configFileName = fileName;

        }

        [XmlIgnore]
        [JsonIgnore]
        public string ConfigFileName { get { return _configFileName; } }

        private System.DateTime _lastUsed;
        /// <summary>
        /// Reading an unset value stamps the current UTC time, so the default date is never
        /// reported; GetClear refreshes the value on every save.
        /// </summary>
        public System.DateTime LastUsed { get => _lastUsed == default ? (_lastUsed = DateTime.UtcNow) : _lastUsed; set => _lastUsed = value; }


        /// <summary>
        /// AppVersion XML element.  Tries to correct the version number format. XML files should have version numbers of the form:  1.0.0.0
        /// Others formats may be a result of copying the Version from the XSL path.
        /// </summary>
        [XmlElement(Type = typeof(XmlVersion))]
        public Version AppVersion { get => MTLogging.AppVersion; set => _lastAppVersion = value; }

        private Version _lastAppVersion = null;
        public Version LastAppVersion
        {
            get => _lastAppVersion ?? new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Generic Open for the configuration file.  Returns an empty configuration if the file doesn't exist.
        /// </summary>
        public static T Open<T>(string FileName, ICrypto CryptObj, bool AllowClear, ReaderWriterLockSlim newLock, bool IsConfigFile = false) where T : MTConfigBase, new()
        {
            // Callers choose AllowClear here, but corrupted files are never deleted through this
            // overload.
            return (Open<T>(FileName, CryptObj, false, AllowClear, newLock, IsConfigFile));
        }



        public static T Open<T>(string FileName, ICrypto CryptObj, ReaderWriterLockSlim newLock, bool IsConfigFile = false) where T : MTConfigBase, new()
        {
            // Corrupted files are deleted and reopened, and AllowClear is false.
            return (Open<T>(FileName, CryptObj, true, false, newLock, IsConfigFile));
        }


        /// <summary>
        /// Process-wide flag raised only when a file opened with IsConfigFile fails to load;
        /// nothing shown here clears it.
        /// </summary>
        public static bool HasErrors { get; set; } = false;

        /// <summary>
        /// Returns a loaded or empty T. A missing file yields a fresh T. Any other failure repeats
        /// the whole load once. If the second attempt also fails and AutoDeleteCorrupted is set,
        /// the file is deleted and opened again once without auto-delete; otherwise the exception
        /// is rethrown with its original stack. Example: an unparsable file with
        /// AutoDeleteCorrupted true is logged twice, then deleted, then opened again.
        /// </summary>
        public static T Open<T>(string FileName, ICrypto CryptObj,
                                bool AutoDeleteCorrupted, bool AllowClear,
                                System.Threading.ReaderWriterLockSlim newLock,
                                bool IsConfigFile = false) where T : MTConfigBase, new()
        {
            T retValue;

            // Blank paths are rejected before any file access.
            if (String.IsNullOrWhiteSpace(FileName))
            {
                var ex = new ArgumentNullException("FileName", "FileName cannot be null");
                ex.Source = "MTConfigBase.Open<T>";
                throw ex;
            }

            // A bare name such as "app.xml" fails here; the path must contain the platform
            // directory separator.
            if (!FileName.Contains(Path.DirectorySeparatorChar))
            {
                var ex = new ArgumentException("FileName", "File Name must include the path of the file");
                ex.Source = "MTConfigBase.Open<T>";
                throw ex;
            }

            retValue = default(T);
            long length = 0;

            try
            {
                MTFileInfoHeader header = null;
                // False on the first pass and true on the single retry; it also sets the rethrow
                // flag passed to Deserialize.
                var RETRY = false;
                Stopwatch swatch = null;
                do
                {
                    try
                    {
                        string clearContent = null;
                        if (IsConfigFile)
                        {
                            // This is a user settings file that is shared with an UTILITY app typ
                            clearContent = MTFiles.LoadConfigFile(FileName, CryptObj, AllowClear);
                        }
                        else
                        {
                            // Non-config files are tried in the enveloped app format first; an
                            // MTFileFormatException sends them to LoadConfigFile with the same
                            // crypto object.
                            try
                            {
                                // Try loading as enveloped file first
                                clearContent = MTFiles.LoadAppFile(FileName, CryptObj);

                                // if the log is set to DEBUG, also try to laod file header just for logging
                                if (MTLogging.Level(MTLogging.DEBUG))
                                {
                                    try
                                    {
                                        // The header text has its "//" sequences removed before
                                        // parsing, and any failure is ignored because the header
                                        // only feeds the debug log line.
                                        var jsonHeader = MTFiles.LoadAppFile(FileName, CryptObj, 0 /* get header */);
                                        jsonHeader = jsonHeader.Replace("//", "");
                                        header = Serializer.Deserialize<MTFileInfoHeader>(jsonHeader, false);
                                    }
                                    catch (Exception hex)
                                    {
                                        //not important
                                    }
                                }
                            }
                            catch (MTFiles.MTFileFormatException)
                            {
                                // if not an "enveloped" file, try loading as a normal file
                                clearContent = MTFiles.LoadConfigFile(FileName, CryptObj, AllowClear);
                            }
                        }

                        // Taken before PreOpen, so the debug line reports the size of the text as
                        // read, in characters.
                        length = clearContent?.Length ?? 0;
                        clearContent = PreOpen(typeof(T), clearContent);
                        swatch = Stopwatch.StartNew();
                        // The first pass passes rethrow true and the retry passes false. A null
                        // result, from empty text or from PreOpen returning null, is not a
                        // failure; it becomes new T() below.
                        retValue = Deserialize<T>(clearContent, !RETRY);
                        swatch.Stop();
                        break;
                    }
                    catch (Exception ex)
                        when (!(ex is FileNotFoundException))
                    {
                        // Every failure except a missing file lands here. The first is logged and
                        // the load repeats, reading the file again. The second is rethrown to the
                        // outer handler.
                        Trace.WriteLine($"MTConfigBase.Open(\"{FileName}\", {AutoDeleteCorrupted})  FAILED {(RETRY ? "" : "WILL RETRY")}:\n{ex}", MTLogging.WARN);
                        if (!RETRY)
                        {
                            RETRY = true;
                            continue;
                        }

                        // ExceptionDispatchInfo keeps the original stack trace, so the outer log
                        // shows where the load actually failed.
                        var ed = ExceptionDispatchInfo.Capture(ex);
                        ed.Throw();
                    }

                } while (true);

                if (retValue == null) retValue = new T();

                if (MTLogging.Level(MTLogging.DEBUG))
                {
                    string load = null;
                    if (header != null) load = $", ID={header.ID}, Version={header.Version}, ShortName={header.ShortName}";
                    // swatch is set on every path that reaches this line, because the loop exits
                    // only through the break after timing.
                    Trace.WriteLine($"MTConfigBase - Opened Configuration file: {FileName}  Deserialized {length} bytes in {swatch.ElapsedMilliseconds} ms {load}", MTLogging.INFO);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                //just return an empty file so it can be created
                Trace.WriteLine("MTConfigBase.Open(\"" + FileName + "\")  File Not Found", MTLogging.WARN);
                retValue = new T();
            }
            catch (Exception ex)
            {
                if (IsConfigFile) HasErrors = true;  // we cannot trust the content of this file
                Trace.WriteLine($"MTConfigBase.Open(\"{FileName}\", {AutoDeleteCorrupted})  FAILED:\n{MiscUtil.CleanStackTrace(ex)}", MTLogging.WARN);
                // An IOException such as a sharing violation is never treated as corruption, so
                // the file is kept. The second open goes through the AllowClear overload with
                // false, so it cannot delete again and opens the file as a non-config file.
                if (AutoDeleteCorrupted && !(ex is IOException))
                {
                    if (DeleteFile(FileName))
                    {
                        Trace.WriteLine($"MTConfigBase.Open(\"{FileName}\", false)  RETRY", MTLogging.WARN);
                        retValue = Open<T>(FileName, CryptObj, false, newLock);
                    }
                }

                // When nothing replaced the failed load (no auto-delete, an IOException, or a
                // failed delete), the original exception reaches the caller.
                if (retValue == null)
                {
                    var ed = ExceptionDispatchInfo.Capture(ex);
                    ed.Throw();
                }
            }

            if (retValue != null)
            {
                // Only Open sets these: the object gets the path used by Save(ICrypto) and the
                // caller's lock, while a null lock leaves ConfigLock on its private fallback.
                // PostOpen runs last so derived classes see the final state.
                retValue._configFileName = FileName;
                retValue.ConfigLock = newLock;
                retValue.PostOpen(false);
            }

            return retValue;
        }

        /// <summary>
        /// Text starting with '{' is read by Json.NET and everything else goes to the Serializer
        /// helper. Null, empty or whitespace-only text yields default(T). The check is on the very
        /// first character, so JSON with leading whitespace is handed to the Serializer helper.
        /// </summary>
        public static T Deserialize<T>(string clearContent, bool rethrow = false)
        {
            T retValue;
            if (!String.IsNullOrWhiteSpace(clearContent))
            {
                if (clearContent.StartsWith("{"))
                {
                    // TypeNameHandling.Auto matches Serialize, so $type entries written for
                    // derived members are honoured when read back.
                    var jsonSettings = new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore, TypeNameHandling = TypeNameHandling.Auto };
                    retValue = JsonConvert.DeserializeObject<T>(clearContent, jsonSettings);
                }
                else
                {
                    retValue = Serializer.Deserialize<T>(clearContent, rethrow);
                }
            }
            else retValue = default;
            return retValue;
        }
        #region Serializers

        /// <summary>
        /// Only XML is tested for; YAML and Wrap share JSON's value, so every other format produces
        /// indented JSON with the settings Deserialize uses.
        /// </summary>
        public static string Serialize<T>(T value, EncodingFormat format)
        {
            if (format == EncodingFormat.XML)
            {
                return Serializer.Serialize(value, true);
            }
            else
            {
                var jsonSettings = new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore, TypeNameHandling = TypeNameHandling.Auto };
                return JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            }
        }


        /// <summary>
        /// Only XML and JSON are distinct values, so code that switches on this enum cannot tell
        /// the aliases apart.
        /// </summary>
        public enum EncodingFormat
        {
            XML,
            JSON,
            // The hotkeys file names YAML; it is written with the JSON serializer.
            YAML = JSON,
            // A class that writes its own clear text (GetClear) as JSON names Wrap.
            Wrap = JSON
        }

        #endregion

        // Allows derived classes to do validation work
        protected virtual void PostOpen(bool forStoreOnly)
        {
        }
        /// <summary>
        /// Lets the target type rewrite raw text before parsing, through a public static
        /// PreOpenXREF method declared on the type or inherited from a base. A null return blocks
        /// the load: Deserialize then yields default, and Open substitutes new T(). A non-string
        /// result is ignored and the text passes through unchanged, and a type without the method
        /// gets its text back as is.
        /// </summary>
        public static string PreOpen(Type type, String xml)
        {
            if (type == null) return xml;
            var pre = type.GetMethod("PreOpenXREF", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (pre != null)
            {
                // Exceptions from the hook arrive wrapped by reflection; inside Open they count as
                // a load failure and the load is retried.
                object newValue = pre.Invoke(null, new object[] { xml });
                if (newValue == null) return null;  // require to not open the file
                if (newValue is String newStr)
                    xml = newStr;
            }
            return xml;
        }
        /// <summary>
        /// Writes to the path set by Open or the public constructor; with the protected
        /// constructors the path stays null unless Open ran.
        /// </summary>
        public void Save(ICrypto CryptObj)
        {
            Save(CryptObj, ConfigFileName);
        }

        /// <summary>
        /// Serializes while holding the read lock, so code waiting for the write lock on the same
        /// lock is held off while other readers continue. Errors are logged and swallowed, so
        /// callers get no sign that the file was not written.
        /// </summary>
        public virtual void Save(ICrypto CryptObj, string FileName)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"CONFIG.SAVE: {FileName}", MTLogging.INFO);

            ConfigLock.EnterReadLock();
            try
            {
                string clearContent = GetClear();
                MTFiles.SaveConfigFile(FileName, clearContent, CryptObj, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MTConfigBase Save ERROR: \n{MiscUtil.CleanStackTrace(ex)}\n", MTLogging.ERRR);
            }
            finally
            {
                ConfigLock.ExitReadLock();
            }
        }

        /// <summary>
        /// LastUsed is refreshed first so the stored text carries the save time.
        /// </summary>
        public virtual string GetClear()
        {
            UpdateLastUsed();
            return Serialize(this, SaveFormat);
        }
        /// <summary>
        /// This method just sets the in memory content by deserializing passed in data.  Mainly used by web services to preserve the configuration if nothing changed.
        /// </summary>
        public static T SetClear<T>(string clearContent, bool forStoreOnly = false) where T : MTConfigBase, new()
        {
            // Unlike Open, this sets no ConfigFileName and no supplied lock, so ConfigLock uses
            // its private fallback until a lock is assigned. forStoreOnly goes straight to
            // PostOpen.
            if (clearContent != null)
                clearContent = PreOpen(typeof(T), clearContent);

            T fromOpen = Deserialize<T>(clearContent);

            if (fromOpen == null) fromOpen = new T();

            if (MTLogging.Level(MTLogging.DEBUG)) Trace.WriteLine($"MTConfigBase - Set Configuration file from CLEAR TEXT", MTLogging.INFO);

            if (fromOpen != null)
            {
                fromOpen.PostOpen(forStoreOnly);
            }

            return fromOpen;
        }
        public void UpdateLastUsed()
        {
            LastUsed = DateTime.UtcNow;
        }

        /// <summary>
        /// Overriden if there are sensitive items to clear from memory after save.
        /// </summary>
        public virtual void ClearSensitive()
        {

        }

        /// <summary>
        /// The value returned will lock the entire configuration list so keep it locked as short as possible
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public System.Threading.ReaderWriterLockSlim ConfigLock
        {
            // Returns the supplied lock when there is one; otherwise it creates a single private
            // lock that allows recursion, so code re-entering on the same thread works either way.
            get
            {
                if (_configLock == null)
                {
                    if (_tempLock == null)
                    {
                        _tempLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
                    }
                    return _tempLock;
                }
                return _configLock;
            }
            set
            {
                // Set-once: after a lock is stored, later assignments are ignored, null included.
                if (_configLock == null)
                {
                    _configLock = value;
                }
            }
        }
        #region Constructors

        protected MTConfigBase()
        {
        }

        /// <summary>
        /// Lets a derived class bind to a lock at construction; Open's later assignment is then
        /// ignored by the setter.
        /// </summary>
        protected MTConfigBase(System.Threading.ReaderWriterLockSlim newLock)
        {
            _configLock = newLock;
        }
        #endregion

        #region Private methods



        /// <summary>
        /// Attempts to deleted file.  Returns true if no file or file could be succesfully deleted.  Returns false if file exists but an error occured during deletion.
        /// </summary>
        private static bool DeleteFile(string FileName)
        {
            bool retValue = false;
            try
            {
                System.IO.File.Delete(FileName);
                retValue = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MTConfigBase.DeleteFile FAILED:\n{ex}", MTLogging.WARN);
            }
            return retValue;
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Only the private fallback lock is disposed; a supplied lock belongs to the caller and
        /// stays usable. The flag makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_tempLock != null) _tempLock.Dispose();
                    _tempLock = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion


    }

    /// <summary>
    /// List of records addressed by NodeID. Items are written under their runtime type's element
    /// name and mapped back to types on read, so derived record types round-trip through one list.
    /// </summary>
    [Serializable()]
    public class MTConfigList<TValue> : List<TValue>, IXmlSerializable where TValue : MTConfigRecBase, new()
    {
        /// <summary>
        /// When on, a lookup by an unknown id adds a new record instead of returning null.
        /// </summary>
        private bool _autoCreate = false;
        /// <summary>
        /// SHOULD NOT SERIALIZE!
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool AutoCreate { get => _autoCreate; set => _autoCreate = value; }

        /// <summary>
        /// Type created by the single-argument indexer; the setter keeps the old value when given
        /// null or a type that does not derive from TValue.
        /// </summary>
        private Type _defaultValueType = typeof(TValue);
        /// <summary>
        /// SHOULD NOT SERIALIZE!
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Type DefaultValueType { get => _defaultValueType; set { if (value != null && typeof(TValue).IsAssignableFrom(value)) { _defaultValueType = value; }; } }

        [XmlIgnore]
        [JsonIgnore]
        public virtual TValue this[string id, Type AutoCreateValueType]
        {
            // Linear search for the first record whose NodeID equals id, compared ordinally and
            // case-sensitively. Blank ids return null and create nothing. AutoCreateValueType must
            // derive from TValue or the cast throws. Example: with AutoCreate on, this["W1"] on an
            // empty list adds one record of DefaultValueType with NodeID "W1" and returns it; a
            // second call finds that record.
            get
            {
                if (string.IsNullOrWhiteSpace(id))
                    return default(TValue);

                TValue value = this.FirstOrDefault(W => id.Equals(W.NodeID));
                if (value == null && AutoCreate)
                {
                    value = (TValue)Activator.CreateInstance(AutoCreateValueType);
                    value.NodeID = id;
                    base.Add(value);
                }
                return value;
            }
        }
        [XmlIgnore]
        [JsonIgnore]
        public TValue this[string id] { get => this[id, DefaultValueType]; }

        /// <summary>
        /// Always appends, even when id is already present; lookups then return the earliest match.
        /// </summary>
        public virtual TValue Add(string id)
        {
            var newItem = new TValue
            {
                NodeID = id
            };

            base.Add(newItem);

            return newItem;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Builds each child through the cached serializer of the type named by its element name.
        /// The name is looked up in the list class's namespace first, then through
        /// ObjectUtil.TryFindType. Unknown elements are skipped, and a failing item is logged and
        /// skipped so later items still load. After the first error, more than 100 skipped nodes
        /// abort the read without consuming the end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Must be read before ReadStartElement moves the reader; an empty element has no
            // children and no end tag.
            var wasEmpty = reader.IsEmptyElement;
            // Whitespace between items is dropped, so each iteration starts on an element or on
            // leftover content of a failed item.
            var readerSettings = new XmlReaderSettings() { IgnoreWhitespace = true };
            var listReader = XmlReader.Create(reader.ReadSubtree(), readerSettings);
            listReader.ReadStartElement();
            if (wasEmpty)
            {
                // Advances the outer reader past the empty list element, since there is no end tag
                // for ReadEndElement.
                reader.Read();
                return;
            }

            var TransErr = false;
            int count = 0;
            // Depth 0 is the list's own end tag; anything deeper is another item or a remnant to
            // skip.
            while (listReader.Depth > 0 && listReader.ReadState == ReadState.Interactive)
            {

                try
                {
                    // GetType() is the runtime list class. Example: element <MTLayoutBase> in a
                    // list whose class is in PRIRONOR.Config resolves to
                    // PRIRONOR.Config.MTLayoutBase.
                    var type = Type.GetType(GetType().Namespace + "." + reader.Name);
                    if (type == null)
                    {
                        ObjectUtil.TryFindType(reader.Name, out type, null);
                    }
                    // What is left of an item that failed (its end tag or inner nodes) is skipped below
                    if (type != null && listReader.NodeType == XmlNodeType.Element)
                    {
                        // Deserialize consumes the whole item element and leaves the reader on the
                        // next node.
                        base.Add((TValue)Serializer.GetXmlSerializerFor(type).Deserialize(listReader));
                    }
                    else
                    {
                        listReader.Skip();
                        // Counting starts only after an error, so unknown elements in an otherwise
                        // good file never abort the read.
                        if (TransErr)
                        {
                            count += 1;
                            if (count > 100)
                            {
                                Trace.WriteLine("MTConfigList.ReadXml - PROBLEM - too many skips after error. ABORTING", MTLogging.WARN);
                                return;
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // XmlSerializer reports bad item content as InvalidOperationException; the
                    // item is skipped and counting of later skips begins.
                    TransErr = true;
                    Trace.WriteLine($"MTConfigList.ReadXml - ERROR InvalidOperationException:\n{ex}", MTLogging.WARN);

                    listReader.Skip();
                }
                catch (XmlException ex)
                {
                    TransErr = true;
                    Trace.WriteLine($"MTConfigList.ReadXml - ERROR XmlException:\n{ex}", MTLogging.WARN);
                    listReader.Skip();
                }
            }

            // Closes the outer list element so the parent serializer continues after it.
            reader.ReadEndElement();
        }

        /// <summary>
        /// The owning serializer writes the list element itself, so only items are written here.
        /// The empty namespace mapping keeps xmlns attributes off the items. Each item is written
        /// with its runtime type's serializer, so the element name is one ReadXml can resolve, and
        /// items that fail are logged and left out.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            var nameSpace = new XmlSerializerNamespaces();
            nameSpace.Add("", "");
            foreach (TValue value in this)
            {
                try
                {
                    Serializer.GetXmlSerializerFor(value.GetType()).Serialize(writer, value, nameSpace);
                }
                catch (InvalidOperationException ex)
                {
                    Trace.WriteLine($"MTConfigList.WriteXml - ERROR:\n{MiscUtil.CleanStackTrace(ex)}", MTLogging.WARN);
                }

            }
        }
    }

    /// <summary>
    /// Lookups that may add and every change run under this list's own ConfigLock. ValueChanged is
    /// raised after the lock is released, so handlers run without it held.
    /// </summary>
    public class MTConfigListLocked<TValue> : MTConfigList<TValue> where TValue : MTConfigRecBase, IDisposable, new()
    {


        /// <summary>
        /// Takes the write lock even for a lookup because a miss with AutoCreate on adds a record.
        /// </summary>
        public override TValue this[string id, Type AutoCreateValueType]
        {
            get
            {
                ConfigLock.EnterWriteLock();
                try
                {
                    return base[id, AutoCreateValueType];
                }
                finally
                {
                    ConfigLock.ExitWriteLock();
                }
            }
        }


        public override TValue Add(string id)
        {
            TValue newItem;

            ConfigLock.EnterWriteLock();
            try
            {
                newItem = base.Add(id);
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }

            OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Added, newItem.NodeID));
            return newItem;
        }

        /// <summary>
        /// Remove, RemoveAll, RemoveRange and RemoveAt hide the non-virtual List&lt;T&gt; members,
        /// so calls through a List&lt;TValue&gt; or MTConfigList reference take neither the lock
        /// nor the event.
        /// </summary>
        public bool Remove(TValue item)
        {
            bool retValue = false;

            ConfigLock.EnterWriteLock();
            try
            {
                retValue = base.Remove(item);
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }

            // Fires only when an item was actually removed, carrying its NodeID.
            if (retValue) OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Removed, item.NodeID));

            return retValue;
        }

        public int RemoveAll(Predicate<TValue> match)
        {
            int count = 0;

            ConfigLock.EnterWriteLock();
            try
            {
                count = base.RemoveAll(match);
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }
            // Bulk removals report a null id because several records may be gone.
            if (count > 0) OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Removed, null));

            return count;
        }


        public void RemoveRange(int index, int count)
        {

            ConfigLock.EnterWriteLock();
            try
            {
                base.RemoveRange(index, count);
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }
            // Raised even when count is 0; an invalid range throws inside the lock and no event
            // follows.
            OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Removed, null));
        }

        public void RemoveAt(int index)
        {
            ConfigLock.EnterWriteLock();
            try
            {
                base.RemoveAt(index);
            }
            finally
            {
                ConfigLock.ExitWriteLock();
            }
            OnValueChanged(new ValueChangedEventArgs<string>(ValueChangeType.Removed, null));
        }

        #region Event OnValueChanged

        public event ValueChangedEventHandler<string> ValueChanged;

        /// <summary>
        /// The delegate is copied first so an unsubscribe on another thread cannot null it between
        /// the check and the call.
        /// </summary>
        public virtual void OnValueChanged(ValueChangedEventArgs<string> e)
        {
            ValueChangedEventHandler<string> handler = ValueChanged;
            handler?.Invoke(this, e);
        }

        #endregion


        /// <summary>
        /// Separate from MTConfigBase's lock; the list shares no lock with its owner unless one is
        /// assigned through ConfigLock.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim _configLock = null;
        private System.Threading.ReaderWriterLockSlim _tempLock = null;       // default non-shared lock.  Use only if _lock is null

        /// <summary>
        /// The value returned will lock the entire configuration list so keep it locked as short as possible
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public System.Threading.ReaderWriterLockSlim ConfigLock
        {
            get
            {
                if (_configLock == null)
                {
                    if (_tempLock == null)
                    {
                        _tempLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
                    }
                    return _tempLock;
                }
                return _configLock;
            }
            set
            {
                if (_configLock == null)
                {
                    _configLock = value;
                }
            }
        }


        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes only the private fallback lock, and only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_tempLock != null) _tempLock.Dispose();
                    _tempLock = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

    }

    /// <summary>
    /// Base class for configuration list items
    /// </summary>
    [Serializable()]
    public class MTConfigRecBase
    {
        #region Encryption

        /// <summary>
        /// One crypto object shared by every record type; while it is null, encryption returns null
        /// and decryption passes values through.
        /// </summary>
        internal static ICrypto _cryptoObj;
        [XmlIgnore]
        [JsonIgnore]
        public static ICrypto CryptoObj { get => _cryptoObj; set => _cryptoObj = value; }

        /// <summary>
        /// Returns null for a missing crypto object, null or empty input, or a failed encryption; a
        /// null result cannot tell these cases apart.
        /// </summary>
        public static string securePropertyEncrypt(string clearValue)
        {
            string retValue;
            try
            {
                if (CryptoObj == null || string.IsNullOrEmpty(clearValue))
                    retValue = null;
                else
                    retValue = CryptoObj.EncryptStr2Str(clearValue);
            }
            catch (Exception)
            {
                retValue = null;
            }

            return retValue;
        }

        /// <summary>
        /// With no crypto object or null input the value comes back unchanged; a decryption failure
        /// yields null.
        /// </summary>
        public static string securePropertyDecrypt(string cryptValue)
        {
            string retValue = null;
            if (CryptoObj == null || cryptValue == null)
            {
                retValue = cryptValue;
            }
            else
            {
                try
                {
                    retValue = CryptoObj.DecryptStr2Str(cryptValue);
                }
                catch (Exception)
                {
                }
            }
            return retValue;
        }

        #endregion

        /// <summary>
        /// That is the NodeID from the preferences id, should always be unique amongst the seam type of preferences.
        /// This should not be ued in app.  (Can be changed by config changes)  It is public so the config viewer/editor can change the ID
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string NodeID { get; set; }

        /// <summary>
        /// First read of an unset value stores the current UTC time, so every record reports a use
        /// time from that moment on.
        /// </summary>
        private System.DateTime _lastUsed;
        public DateTime LastUsed { get => _lastUsed == default ? (_lastUsed = DateTime.UtcNow) : _lastUsed; set => _lastUsed = value; }
        public virtual void UpdateLastUsed()
        {
            LastUsed = DateTime.UtcNow;
        }
    }
}

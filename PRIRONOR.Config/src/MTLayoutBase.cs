/*
 * Describes one saved window: which content-window class to open, its symbol, instance number,
 * screen placement and display options, kept as a record in a config list. The class is held both
 * as a name for the file and as a resolved Type, and only types implementing IContentWin are
 * accepted. CreateInstance hands the type and this layout to a factory delegate the host registers
 * with SetCreateInstanceDelegate. A link colour replaces the stored symbol with a shared link name
 * and changes how descriptions are built.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;

namespace PRIRONOR.Config
{
    // This is the base class for all saved window layouts
    [Serializable()]
    public class MTLayoutBase : MTConfigRecBase
    {
        /// <summary>
        /// Copied into AppVersion by GetXML and by serializers that run OnSerializing callbacks;
        /// until the host sets it, null is written.
        /// </summary>
        public static Version MainAppVersion;
        public delegate bool CreateInstanceDelegate(Type windowType, MTLayoutBase Layout, bool CatchThreadExceptions = true);

        public MTLayoutBase()
        {
        }

        [DefaultValue(null)]
        [XmlElement(Type = typeof(XmlVersion))]
        public virtual Version AppVersion { get; set; }

        /// <summary>
        /// XmlSerializer does not run OnSerializing callbacks, which is why GetXML sets AppVersion
        /// itself.
        /// </summary>
        [OnSerializing]
        internal void UpdateAppVersion(StreamingContext context)
        {
            AppVersion = MainAppVersion;
        }

        public virtual void VersionUpdateLayout()
        {
        }

        /// <summary>
        /// Fields equal to their DefaultValue are left out by XmlSerializer and by Json.NET with
        /// default values ignored, so only non-default settings reach the file.
        /// </summary>
        [DefaultValue(0)]
        public MTLinkColor SymbolLinkColor = MTLinkColor.None;

        [DefaultValue(false)]
        public bool IsLocked = false;

        /// <summary>
        /// 30 is the group in which a link colour takes over the symbol, as Symbol shows.
        /// </summary>
        [DefaultValue(30)]
        public int DisplayGroup = 30;

        private string _classType;
        public string ClassType
        {
            get => _classType;
            // Resolves the name through ObjectUtil.TryFindType and keeps the Type only if it
            // implements IContentWin; the stored name is then taken from the current Type.
            // Example: an unresolvable name with no Type yet leaves ClassType null, while the same
            // name after a valid Type keeps the earlier class name.
            set
            {
                Type type = null;
                if (ObjectUtil.TryFindType(value, out type, typeof(MTLayoutBase).Assembly))
                {
                    if (type.GetInterfaces().Contains(typeof(IContentWin)))
                    {
                        _type = type;
                    }
                }
                _classType = _type?.ToString();
            }
        }

        private Type _type = null;
        /// <summary>
        /// Content Window IContentWin Type.  SHOULD NOT SERIALIZE
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Type Type
        {
            get => _type;
            // A null value throws from GetInterfaces; any other type must implement IContentWin or
            // ArgumentOutOfRangeException is raised.
            set
            {
                if (!value.GetInterfaces().Contains(typeof(IContentWin)))
                {
                    var ex = new ArgumentOutOfRangeException("Invalid Class type");
                    ex.Source = "MTLayoutBase.Type";
                    throw ex;
                }
                _type = value;
                _classType = _type.ToString();
            }
        }

        private MTSymbol _symbol;
        public virtual MTSymbol Symbol
        {
            // When linked (any colour but None) and in group 30, each read builds a new MTSymbol
            // named "SymbolLink:" plus the colour. The stored symbol is untouched and is returned
            // again once the link is cleared.
            get => (SymbolLinkColor != MTLinkColor.None && DisplayGroup == 30) ?
                    (new MTSymbol($"SymbolLink:{SymbolLinkColor}")) : _symbol;
            set => _symbol = value;
        }

        [XmlIgnore]
        [JsonIgnore]
        public string StrSymbol { get => Symbol?.Symbol; }

        [DefaultValue(0)]
        public int InstanceID = 0;

        public WINDOWPLACEMENT WinPlacement;

        [XmlIgnore]
        [JsonIgnore]
        public WINDOWPLACEMENT WinPlacementRaw
        {
            // WinPlacement holds the position with the shadow offset applied; this getter removes
            // the offset and the setter adds it, so raw values round-trip while WinPlacement stays
            // in stored form.
            get
            {
                var retValue = WinPlacement;
                retValue.normalPosition = Win.WinShadowGetNoOffsetRect(retValue.normalPosition, false);
                return retValue;
            }
            set
            {
                WinPlacement = value;
                WinPlacement.normalPosition = Win.WinShadowGetOffsetRect(WinPlacement.normalPosition, false);
            }
        }

        public string ScreenDeviceName;
        public void UpdateLocationAndSize(WINDOWPLACEMENT newPlacement)
        {
            // Only normal and minimized positions change; showCmd and the other placement fields
            // keep their stored values.
            WinPlacement.normalPosition = newPlacement.normalPosition.Copy();
            WinPlacement.minPosition = newPlacement.minPosition.Copy();
        }
        public void UpdateWinSize(WINDOWPLACEMENT newPlacement)
        {
            // Size only; position and minimized position are kept.
            WinPlacement.normalPosition.Width = newPlacement.normalPosition.Width;
            WinPlacement.normalPosition.Height = newPlacement.normalPosition.Height;
        }

        public void UpdateWinLocation(WINDOWPLACEMENT newPlacement)
        {
            // Position and minimized position only; width and height are kept.
            WinPlacement.normalPosition.Top = newPlacement.normalPosition.Top;
            WinPlacement.normalPosition.Left = newPlacement.normalPosition.Left;
            WinPlacement.minPosition = newPlacement.minPosition.Copy();
        }
        /// <summary>
        /// Serializes current layout to XML string
        /// </summary>
        public string GetXML(bool Indent = false)
        {
            AppVersion = MainAppVersion;
            return (Serializer.Serialize(this, Indent));
        }

        [DefaultValue(255)]
        public int Translucency = 255;

        [DefaultValue(false)]
        public bool RibbonMinimized = false;

        [DefaultValue(true)]
        public bool RibbonShown = true;

        /// <summary>
        /// Static, so one factory serves every layout; until it is set, CreateInstance returns
        /// false.
        /// </summary>
        private static CreateInstanceDelegate _createInstance;
        public static void SetCreateInstanceDelegate(CreateInstanceDelegate newDelegate)
        {
            _createInstance = newDelegate;
        }

        /// <summary>
        /// Creates an instance of this Layout.  If Catch is true it will catch exceptions when starting up and special handle them
        /// </summary>
        public virtual bool CreateInstance(bool? CatchThreadExceptions = null)
        {
            // LastUsed is stamped even when no window is created. A null CatchThreadExceptions
            // reaches the factory as true. Returns false when Type or the factory is missing;
            // otherwise it returns the factory's result.
            var retValue = false;
            UpdateLastUsed();

            if (Type != null && _createInstance != null)
            {
                if (!CatchThreadExceptions.HasValue)
                    retValue = _createInstance(Type, this, true);
                else
                    retValue = _createInstance(Type, this, CatchThreadExceptions.Value);
            }
            return retValue;
        }


        public MTLayoutBase DeepClone()
        {
            return ObjectUtil.DeepClone(this);
        }
        public void CopyTo(MTLayoutBase target)
        {
            if (target == null) return;

            // NodeID, LastUsed, SymbolLinkColor, IsLocked and DisplayGroup are not copied. Symbol
            // is read through its getter, so a linked source gives the target a stored
            // "SymbolLink:..." symbol.
            target._classType = _classType;
            target._type = _type;
            target.Symbol = Symbol;
            target.InstanceID = InstanceID;
            target.WinPlacement = WinPlacement;
            target.ScreenDeviceName = ScreenDeviceName;
            target.RibbonShown = RibbonShown;
            target.RibbonMinimized = RibbonMinimized;
            target.Translucency = Translucency;
            target.AppVersion = AppVersion;
        }
        public MTLayoutBase DeepClone(System.Threading.ReaderWriterLockSlim objLock)
        {
            System.Diagnostics.Trace.Assert(objLock != null, "MTLayoutBase.Clone - objLock cannot be null");

            // Writers on the same lock are held off while the clone is taken; the exit in finally
            // runs even if cloning throws.
            objLock.EnterReadLock();
            try

            {
                return ObjectUtil.DeepClone(this);
            }
            finally
            {
                objLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Removes unique data, useful for preference sets that link with a new symbol
        /// </summary>
        public virtual void StripUniqueData()
        {
            NodeID = null; // This is unique so make sure it is set to none (force MTDataSymManger to generate one
            Symbol = null;
            InstanceID = 0;
        }


        /// <summary>the window was used on or after minLastUsed</summary>
        public bool HasBeenUsed(DateTime minLastUsed)
        {
            // LastUsed stamps the current time on first read, so a layout that was never used
            // counts as used for any minLastUsed up to now.
            return LastUsed >= minLastUsed;
        }

        public virtual string HistoryDescriptor(bool NoSymbol = false)
        {
            StringBuilder retValue = new StringBuilder();
            retValue.Append($"{MTUtil.WindowTypeToDesc(ClassType)} ");
            retValue.Append(WindowDescription());


            // Linked layouts drop everything from the first '(' to the last ')', because for most
            // classes the bracketed symbol would be the link name. Example: "Chart (X)" becomes
            // "Chart ".
            if (SymbolLinkColor != 0)
            {
                var tmpStr = retValue.ToString();
                tmpStr = Regex.Replace(tmpStr, @"\(.+\)", "");
                return tmpStr;
            }
            return retValue.ToString();
        }

        public virtual string WindowDescription()
        {

            // For this class the symbol text may be "symbol|account"; a linked layout takes it
            // from the NodeID, between the first and second '/'. Example: "XYZ|A1" gives "(XYZ)
            // Acct: A1", and "XYZ" alone gives "(XYZ)".
            if (ClassType == "PRIRONOR.LocateReserveWindow")
            {
                string symStr = StrSymbol;
                if (SymbolLinkColor != 0)
                    symStr = NodeID.SubstringAfter("/").SubstringBefore("/");

                string partsStr = null;
                if (symStr != null && symStr.Contains("|"))
                {
                    partsStr = symStr.SubstringAfter("|");
                    symStr = symStr.SubstringBefore("|");
                }

                StringBuilder retStr = new StringBuilder();
                if (!string.IsNullOrEmpty(symStr)) retStr.Append("(" + symStr + ")");
                if (!string.IsNullOrEmpty(partsStr)) retStr.Append(" Acct: " + partsStr);
                return retStr.ToString();
            }
            else
            {
                // Other classes always get parentheses, so a missing symbol yields "()".
                return $"({StrSymbol})";

            }
        }
        public override string ToString()
        {
            return CustToString();
        }

        /// <summary>
        /// Only showCmd and the normal position of the placement are included.
        /// </summary>
        public virtual string CustToString()
        {
            return $"ClassType={ClassType}, StrSymbol={StrSymbol}, InstanceID={InstanceID}, NodeID={NodeID}, SymbolLinkColor={SymbolLinkColor}, " +
                $"WinPlacement.showCmd={WinPlacement.showCmd} , WinPlacement.normalPosition={WinPlacement.normalPosition}";
        }


    }
}

/*
 * Defines two persisted settings classes on MTConfigBase. AppConfig holds application-wide values
 * such as sound, per-display pause values, history limits and update-check versions. LConfig holds
 * recent layout lists, window sizes, local API ports, proxy settings and print settings. Where a
 * public field has a DefaultValue attribute, the attribute equals the initializer, so
 * XmlSerializer leaves the field out of the saved XML while it still equals that value. LConfig
 * also copies its notification and proxy values into static members of the notification manager
 * and socket classes when it is opened for use.
 */
using System;
using System.Xml.Serialization;
using System.Net.Sockets;

using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public class AppConfig : PRIRONOR.Config.MTConfigBase
    {
        /// <summary>
        /// A DefaultValue argument must match the initializer in both value and type. If the
        /// attribute differs from the initializer, a field set to the attribute's value is omitted
        /// on save and then comes back as the initializer on load.
        /// </summary>
        [System.ComponentModel.DefaultValue(1000)]
        public int GlobalSoundVolume = 1000;
        [System.ComponentModel.DefaultValue(false)]
        public bool GlobalSoundMuted = false;

        /// <summary>
        /// These pause values are stored exactly as given, since nothing here bounds them, so a
        /// zero or negative value is saved and loaded unchanged.
        /// </summary>
        [System.ComponentModel.DefaultValue(200)]
        public int PERFORMANCE_CHART_SLEEP = 200;
        [System.ComponentModel.DefaultValue(350)]
        public int PERFORMANCE_INLINECHART_SLEEP = 350;
        [System.ComponentModel.DefaultValue(50)]
        public int PERFORMANCE_PORT_SLEEP = 50;
        [System.ComponentModel.DefaultValue(40)]
        public int PERFORMANCE_LEVELII_SLEEP = 40;
        [System.ComponentModel.DefaultValue(250)]
        public int PERFORMANCE_CUSTDEPTH_SLEEP = 250;
        [System.ComponentModel.DefaultValue(20)]
        public int PERFORMANCE_RAWDATA_SLEEP = 20;
        [System.ComponentModel.DefaultValue(700)]
        public int PERFORMANCE_NEWS_SLEEP = 700;

        [System.ComponentModel.DefaultValue(120)]
        public int MaxStoredDays = 120;

        [System.ComponentModel.DefaultValue(500000)]
        public int CHART_DetailedTickCount = 500000;

        /// <summary>
        /// Each Version field is written as the XmlVersion element type because Version exposes
        /// only read-only properties. A null value means no version has been recorded, and
        /// XmlSerializer writes no element for it.
        /// </summary>
        [XmlElement(Type = typeof(XmlVersion))]
        public Version LastFullVer = null;
        [XmlElement(Type = typeof(XmlVersion))]
        public Version LastQuietVer = null;
        [XmlElement(Type = typeof(XmlVersion))]
        public Version LastBetaVer = null;
        [XmlElement(Type = typeof(XmlVersion))]
        public Version LastCheckedAppVer = null;

        [System.ComponentModel.DefaultValue(false)]
        public bool ShowBetaUpdates = false;

        [System.ComponentModel.DefaultValue("AAPL")]
        public string LastReplaySymbol = "AAPL";
        /// <summary>
        /// LastReplayDateTime has no DefaultValue attribute, so it is always written, even when it
        /// still holds default(DateTime).
        /// </summary>
        public DateTime LastReplayDateTime = default(DateTime);
        [System.ComponentModel.DefaultValue(100)]
        public int LastReplaySpeed = 100;
    }

    public class LConfig : PRIRONOR.Config.MTConfigBase
    {
        /// <summary>
        /// When forStoreOnly is true nothing is copied, so opening a config just to store it leaves
        /// the live notification and proxy statics untouched. Because the targets are static, the
        /// most recent LConfig opened for use decides the process-wide popup location and proxy
        /// settings.
        /// </summary>
        protected override void PostOpen(bool forStoreOnly)
        {
            if (!forStoreOnly)
            {
                // The stored monitor ID is passed through MTSettings.GetScreenDeviceName rather
                // than assigned directly, while the corner is assigned unchanged.
                MTSettings.CurrentApp.NotifyManager.MonitorID = MTSettings.GetScreenDeviceName(NotifyPopupMonitorID);
                MTSettings.CurrentApp.NotifyManager.PopupCorner = NotifyPopupCorner;
                // Debug.WriteLine is compiled out of builds without the DEBUG symbol, so this
                // message appears only in debug output.
                if (MTLogging.Level(10))
                    System.Diagnostics.Debug.WriteLine(string.Format("NOTIFICATION POPUP - Default Popup location set to Monitor {0} {1} Corner", NotifyPopupMonitorID, NotifyPopupCorner));

                PRIRONOR.SocketHandler.WebSocketConnection.ProxyAddress = WSProxyAddress;
                PRIRONOR.SocketHandler.WebSocketConnection.ProxyPort = WSProxyPort;

                // The SOCKS group, including the login name and password, is copied from this one
                // instance. IgnoreProxyAddresses feeds SocksProxyIgnoreAddresses and defaults to
                // the loopback address.
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyAddress = SocksProxyAddress;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyPort = SocksProxyPort;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyType = SocksProxyType;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyLoginName = SocksProxyLoginName;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyLoginPassword = SocksProxyLoginPassword;
                PRIRONOR.SocketHandler.SocketConnection.SocksProxyIgnoreAddresses = IgnoreProxyAddresses;
            }
        }

        public MTConfigList<RecentFileItem> RecentLayouts = new MTConfigList<RecentFileItem>();
        public MTConfigList<RecentFileItem> RecentColLayouts = new MTConfigList<RecentFileItem>();
        public MTConfigList<RecentFileItem> RecentOptChainColLayouts = new MTConfigList<RecentFileItem>();
        public MTConfigList<RecentFileItem> RecentOptRiskLayouts = new MTConfigList<RecentFileItem>();
        public MTConfigList<RecentFileItem> RecentIntradayChartTemplates = new MTConfigList<RecentFileItem>();
        public MTConfigList<RecentFileItem> RecentHistoricalChartTemplates = new MTConfigList<RecentFileItem>();
        public MTConfigList<RecentFileItem> RecentCryptoArbLayouts = new MTConfigList<RecentFileItem>();

        public string UserSavePath = null;
        [System.ComponentModel.DefaultValue(0)]
        public int CHARTIND_Width = 0;
        [System.ComponentModel.DefaultValue(0)]
        public int CHARTIND_Height = 0;
        [System.ComponentModel.DefaultValue(0.0)]
        public double CHARTIND_SplitPosition = 0.0;

        [System.ComponentModel.DefaultValue(0)]
        public int CPATTERN_Width = 0;
        [System.ComponentModel.DefaultValue(0)]
        public int CPATTERN_Height = 0;

        [System.ComponentModel.DefaultValue(0.0)]
        public double TimeSyncOffset = 0;
        public DateTime LastTimeSync;
        [XmlElement(Type = typeof(XmlVersion))]
        public Version LastTimeSyncVersion = null;

        public DateTime LastSDATAClearExpired;
        public DateTime LastSDATAOrphanCheck;

        public string NotifyPopupMonitorID = null;
        [System.ComponentModel.DefaultValue(System.Drawing.ContentAlignment.BottomRight)]
        public System.Drawing.ContentAlignment NotifyPopupCorner = System.Drawing.ContentAlignment.BottomRight;

        [System.ComponentModel.DefaultValue(false)]
        public bool APIHTTPEnabled = false;
        [System.ComponentModel.DefaultValue(false)]
        public bool APIHTTPAllowLocal = false;
        /// <summary>
        /// The (ushort) cast is needed here. DefaultValue(16239) on its own would box an int, which
        /// never equals the ushort field, so the port would be written every time.
        /// </summary>
        [System.ComponentModel.DefaultValue((ushort)16239)]
        public ushort APIHTTPPort = 16239;

        [System.ComponentModel.DefaultValue(false)]
        public bool APIWSEnabled = false;
        [System.ComponentModel.DefaultValue(false)]
        public bool APIWSAllowLocal = false;
        [System.ComponentModel.DefaultValue((ushort)16400)]
        public ushort APIWSPort = 16400;

        [System.ComponentModel.DefaultValue(false)]
        public bool APIPASTEEnabled = false;

        public string WSProxyAddress = null;
        [System.ComponentModel.DefaultValue((ushort)0)]
        public ushort WSProxyPort = 0;

        public string SocksProxyAddress = null;
        [System.ComponentModel.DefaultValue((ushort)1080)]
        public ushort SocksProxyPort = 1080;
        [System.ComponentModel.DefaultValue(SocketHandler.ProxyTypes.Socks5)]
        public SocketHandler.ProxyTypes SocksProxyType = SocketHandler.ProxyTypes.Socks5;
        public string SocksProxyLoginName = null;
        public string SocksProxyLoginPassword = null;

        [System.ComponentModel.DefaultValue("127.0.0.1")]
        public string IgnoreProxyAddresses = "127.0.0.1";

        public string DefaultExportLocation = null;

        public SafeSerializableDictionary<string, MTPrintPreviewSettings> PrintSettings = new SafeSerializableDictionary<string, MTPrintPreviewSettings>();

        [System.ComponentModel.DefaultValue(false)]
        public bool PreventPCSleep = false;
    }
}

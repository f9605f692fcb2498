/*
 * Describes one saved window layout: its text fields, the list of layout windows and the monitors
 * attached when it was saved. PreOpenXREF cleans raw XML before opening, PostOpen then runs
 * VersionUpdateLayout over every window, and Save refreshes the monitor list through getScreenData
 * before the base class writes. FindPrimaryScreen combines the saved monitors with window
 * positions to pick one reference screen. The sample image helpers load a preview from a disk
 * cache keyed by the URL's hash code, and the async helper downloads the image on a miss.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public class ListParVal
    {
        public List<PRIRONOR.Charting.ParVal> m_value;
        public ListParVal() { }
        public ListParVal(List<PRIRONOR.Charting.ParVal> initValue) { m_value = initValue; }
        /// <summary>
        /// Both conversions map null to null. A non-null list is wrapped by reference, not copied.
        /// </summary>
        public static implicit operator List<PRIRONOR.Charting.ParVal>(ListParVal o) { return o == null ? null : o.m_value; }
        public static implicit operator ListParVal(List<PRIRONOR.Charting.ParVal> o) { return o == null ? null : new ListParVal(o); }
    }

    public class LayoutConfig : PRIRONOR.Config.MTConfigBase
    {
        public const string oldETRADEQuoteSourceID = "ETRADEUSQ";
        public const string newETRADEQuoteSourceID = "ETRADEUS";
        public const string oldETRADETradeSourceID = "ETRADEUST";
        public const string newETRADETradeSourceID = "ETRADEUS";
        public static readonly Version etradeUpdateVer = new Version(1, 1, 8671, 1);

        public const string oldMBTSourceID = "MBT";
        public const string newMBTSourceID = "TRADEKING";
        public static readonly Version mbtUpdateVer = new Version(1, 1, 8942, 7);

        public const string AMTDSourceID = "AMTD";
        public const string SCHWABSourceID = "SCHWAB";
        /// <summary>
        /// Layouts last saved by a version at or below ocUpdateVer are migrated in
        /// VersionUpdateLayout.
        /// </summary>
        public static readonly Version ocUpdateVer = new Version(1, 1, 9932, 151);

        /// <summary>
        /// A null input returns null. A leading run of "//" lines is skipped, then every
        /// TradeHideFilledTransArrows element is removed, whether it is self-closing or has a body.
        /// Singleline lets the lazy .*? span line breaks, and it stops at the first closing tag.
        /// Any failure is logged through MTError, and the text is returned as far as it had been
        /// processed.
        /// </summary>
        public static string PreOpenXREF(string xml)
        {
            try
            {
                if (xml == null) return null;

                if (xml.StartsWith("//"))
                {
                    MTPageReader mtpr = new MTPageReader(xml);

                    // The reader advances past each carriage return while its Exists check for
                    // "//" and "\r" holds, and only the text from the reader's position onward is
                    // kept.
                    while (mtpr.Exists("//", "\r"))
                    {
                        mtpr.SkipTo("\r", true);
                    }

                    xml = mtpr.GetSourceFromPosition();
                }

                xml = Regex.Replace(xml, @"<TradeHideFilledTransArrows\b[^>]*?/>|<TradeHideFilledTransArrows\b[^>]*>.*?</TradeHideFilledTransArrows\s*>", "", RegexOptions.Singleline);
                xml = xml.ReplaceAll("TradeHideFilledTransArrows", "");
            }
            catch (Exception ex)
            {
                MTErrorObj mtE = new MTErrorObj(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log,
                    null, null,
                    ex, null);
                MTError.AddError(mtE);
            }

            return xml;
        }

        protected override void PostOpen(bool forStoreOnly)
        {
            LayoutConfig.VersionUpdateLayout(this);
        }

        /// <summary>
        /// Nothing happens when there are no windows. Each window's VersionUpdateLayout runs when
        /// the layout has no recorded app version, when that version is at or below ocUpdateVer, or
        /// once UTC time passes MTSettings.AMTD_DepricateDate. Example: a layout saved by
        /// 1.1.9932.151 is migrated, while one saved by 1.1.9933.0 is migrated only after that
        /// date.
        /// </summary>
        public static void VersionUpdateLayout(LayoutConfig layout)
        {
            if (layout.CurrentLayout != null)
            {
                if (layout.LastAppVersion == null || layout.LastAppVersion <= ocUpdateVer || DateTime.UtcNow > MTSettings.AMTD_DepricateDate)
                {
                    foreach (MTLayoutBase lb in layout.CurrentLayout)
                    {
                        lb.VersionUpdateLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Screens are captured first so the saved AllScreens reflects the monitors attached at
        /// save time.
        /// </summary>
        public override void Save(ICrypto CryptObj, string FileName)
        {
            getScreenData();
            base.Save(CryptObj, FileName);
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string SampleImageURL { get; set; }
        public string PreferredSourceID { get; set; }

        /// <summary>
        /// The lock covers only the field access. The list that is returned is shared, so callers
        /// that enumerate it do so outside the lock.
        /// </summary>
        private MTConfigList<MTLayoutBase> _currentLayout = null;
        public MTConfigList<MTLayoutBase> CurrentLayout
        {
            get
            {
                ConfigLock.EnterReadLock();
                try
                {
                    return _currentLayout;
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
            set
            {
                ConfigLock.EnterReadLock();
                try
                {
                    _currentLayout = value;
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
        }

        public List<string> CurrentLayoutOrder = null;

        private List<MTScreen> _allScreens = null;
        public List<MTScreen> AllScreens
        {
            get
            {
                ConfigLock.EnterReadLock();
                try
                {
                    return _allScreens;
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
            set
            {
                ConfigLock.EnterReadLock();
                try
                {
                    _allScreens = value;
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns null when no screens are stored, and the only screen when there is exactly one.
        /// With several screens it returns null if CurrentLayout is null. Otherwise each window
        /// counts on the first screen whose working area contains the centre of its normal
        /// position, and among screens that hold windows, a later screen takes over when it starts
        /// at or above and at or left of the current pick, or lies wholly to its left. Example: A
        /// at (0,0) and B at (-1920,0), both with windows; B.Right of 0 is not past A.Left of 0, so
        /// B wins.
        /// </summary>
        public MTScreen FindPrimaryScreen()
        {
            MTScreen retVal = null;

            if (AllScreens == null)
                retVal = null;
            else if (AllScreens.Count == 1)
                retVal = AllScreens[0];
            else if (CurrentLayout != null)
            {
                foreach (MTScreen screen in AllScreens)
                {
                    // numWindows lives on the shared MTScreen objects, so it is reset on every
                    // call before counting.
                    screen.numWindows = 0;
                }

                foreach (MTLayoutBase lb in CurrentLayout)
                {
                    Point p = lb.WinPlacement.normalPosition.Center;
                    foreach (MTScreen screen in AllScreens)
                    {
                        if (screen.WorkingArea.Contains(p))
                        {
                            screen.numWindows++;
                            break;
                        }
                    }
                }

                retVal = null;
                foreach (MTScreen testScreen in AllScreens)
                {
                    if (testScreen.numWindows == 0) // This screen has 0 windows on it...
                        continue;

                    if (retVal == null) // First screen we hit with windows on it, default return screen
                        retVal = testScreen;
                    else if (testScreen.WorkingArea.Top <= retVal.WorkingArea.Top && testScreen.WorkingArea.Left <= retVal.WorkingArea.Left)
                        //  If the screen is above our current screen AND starts left, it's the new primary screen
                        retVal = testScreen;
                    else if (testScreen.WorkingArea.Right <= retVal.WorkingArea.Left)
                        // If the screen is totally to our left, it's the new primary screen
                        retVal = testScreen;

                    // I'm not concerning myself with a screen that start down and to the right. That's weird if you have >= 2 screens. Just will not look at 'em...
                }
            }
            return retVal;
        }

        /// <summary>
        /// The existing list is cleared and refilled from Screen.AllScreens, then replaced by a new
        /// list sorted by DeviceName. FindPrimaryScreen visits screens in this order.
        /// </summary>
        private void getScreenData()
        {
            if (AllScreens == null)
                AllScreens = new List<MTScreen>();

            List<MTScreen> tempScr = AllScreens;

            tempScr.Clear();

            Screen[] screens = Screen.AllScreens;
            if (screens != null)
            {
                foreach (Screen s in screens)
                {
                    tempScr.Add(s.GetMTScreen());
                }
            }
            AllScreens = tempScr.OrderBy(X => X.DeviceName).ToList();
        }

        /// <summary>
        /// This only reads the cache and never downloads, so an uncached URL returns null.
        /// Image.FromFile keeps the file open until the returned Image is disposed.
        /// </summary>
        public Image GetSampleImage()
        {
            if (string.IsNullOrWhiteSpace(SampleImageURL)) return null;

            string URLHash = SampleImageURL.GetHashCode().ToString(System.Globalization.CultureInfo.InvariantCulture);
            string cacheFile = Path.Combine(MTSettings.ImageCachePath, URLHash + ".tmp");

            if (File.Exists(cacheFile))
                return Image.FromFile(cacheFile);

            return null;
        }

        /// <summary>
        /// On a cache miss the bytes are downloaded, the cache folder is created if needed, and the
        /// file is written before the image is decoded. A null or empty download returns null and
        /// writes nothing.
        /// </summary>
        public async Task<Image> GetSampleImageAsync()
        {
            if (string.IsNullOrWhiteSpace(SampleImageURL)) return null;

            string URLHash = SampleImageURL.GetHashCode().ToString(System.Globalization.CultureInfo.InvariantCulture);
            string cacheFile = Path.Combine(MTSettings.ImageCachePath, URLHash + ".tmp");

            if (File.Exists(cacheFile))
                return Image.FromFile(cacheFile);

            using (MTWebClient wc = new MTWebClient())
            {
                byte[] imageBytes = await wc.DownloadDataTaskAsync(SampleImageURL).LogExceptions("MTLayoutConfig.GetSampleImageAsync: " + SampleImageURL, false).ConfigureAwait(false);

                if (imageBytes != null && imageBytes.Length > 0)
                {
                    if (!Directory.Exists(MTSettings.ImageCachePath))
                        Directory.CreateDirectory(MTSettings.ImageCachePath);

                    File.WriteAllBytes(cacheFile, imageBytes);

                    // The MemoryStream is left open because GDI+ needs the stream for the lifetime
                    // of an Image created by FromStream.
                    MemoryStream ms = new MemoryStream(imageBytes);

                    return Image.FromStream(ms);
                }
            }

            return null;
        }
    }
}

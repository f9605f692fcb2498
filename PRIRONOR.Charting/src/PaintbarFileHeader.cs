/*
 * PaintbarFileHeader holds a paintbar definition's metadata flags and turns them into a small
 * status icon. IndFileHeader holds an indicator's metadata. HasErrors is true if any of three
 * checks hold; the authorization check splits AuthorizableIndicators on '&' the first time it runs
 * and asks Indicator.IsAuthorizedIndicator about each name. GetFlagsImage collects a scan, alert
 * and error image according to the flags and the display options, then merges or combines them
 * against one background colour.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;
using PRIRONOR.Shared;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
    public class PaintbarFileHeader : MTFileInfoHeader, IPaintbarDef
    {
        public IndicatorHistOrIntraday IsHistOrIntraday;

        [XmlIgnore] public bool IsEncrypted = false;
        /// <summary>
        /// Encrypted definitions are the ones marked not to be shown.
        /// </summary>
        [XmlIgnore] public bool DoNotShow { get => IsEncrypted; }
        public bool ValidateAccess = false;
        [XmlIgnore][JsonIgnore] public string ScanStartedJSON { get; set; }
        [XmlIgnore][JsonIgnore] public string ScanNotifyJSON { get; set; }
        [XmlIgnore] public bool ShouldSendToAPI { get; set; }
        [XmlIgnore] public bool HasErrors { get => (HasCompileErrors || HasInvalidRules || HasUnauthorizedIndicators); }
        public bool HasCompileErrors { get; set; }
        public bool HasInvalidRules { get; set; }
        [XmlIgnore]
        public bool HasUnauthorizedIndicators
        {
            get
            {
                if (string.IsNullOrEmpty(AuthorizableIndicators))
                    return false;
                // The parsed list is kept in types after the first read, so a later change to
                // AuthorizableIndicators is not picked up by this check.
                if (types == null)
                    types = AuthorizableIndicators.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Count is 0 when the string holds only separators, for example "&&".
                if (types == null || types.Count == 0)
                    return false;
                // This walks the list from the end and stops at the first name that is not
                // authorized; "A&B" checks B, then A.
                for (int i = types.Count - 1; i >= 0; i--)
                {
                    if (!Indicator.IsAuthorizedIndicator(types[i]))
                    {
                        return true;
                    }
                }
                return false;

            }
        }
        [XmlIgnore] private List<string> types = null;
        public string AuthorizableIndicators { get; set; }
        public bool HasScanResult { get; set; }
        public bool HasAlerts { get; set; }
        public bool HasCloud { get; set; }
        public bool NeedsCandles { get; set; }
        public bool HasNamedColors { get; set; }
        public bool HasParameters { get; set; }

        public IPaintbarDef Save(bool userEncrypt)
        {
            return null;
        }

        public static Image GetAlertIndicator(bool Active, Color BGColor)
        {
            // The alert image is placed in the centre of a 16×16 canvas filled with BGColor.
            var img = MTUtil.GetAlertIndicator(true, 0).ResizeCanvasCentered(16, 16, BGColor);
            return img;
        }

        public Image GetFlagsImage(bool ShowScans, bool ShowAlerts, bool OverlayImages = false, Color BGColor = default(Color))
        {
            // Returns null when there is nothing to show. Errors count even if scans and alerts
            // are hidden.
            if (!((ShowScans && HasScanResult) || (ShowAlerts && HasAlerts) || HasErrors))
                return null;

            List<Image> lst = new List<Image>();

            // The scan image always comes first in the list.
            if (ShowScans && HasScanResult)
                lst.Add(new Bitmap(Properties.Resources.radar16blue));
            


            // With overlay and alerts shown, the error image goes in before the alert image; in
            // every other case the alert image goes first. The list order is what the merge or
            // combine call receives.
            if (OverlayImages & ShowAlerts)
            {
                if (HasErrors)
                    lst.Add(new Bitmap(Properties.Resources.ErrorTriangleSmall));
                if (ShowAlerts && HasAlerts)
                    lst.Add(GetAlertIndicator(true, BGColor));
            }
            else
            {
                if (ShowAlerts && HasAlerts)
                    lst.Add(GetAlertIndicator(true, BGColor));
                if (HasErrors)
                    lst.Add(Properties.Resources.ErrorTriangleSmall);
            }


            
            if (OverlayImages)
                return PRIRONOR.Util.WinAPI.ImageMerge(lst, BGColor);
            else
                return PRIRONOR.Util.WinAPI.ImageCombine(lst, BGColor);

        }
    }










    public class IndFileHeader : MTFileInfoHeader
    {
        public string ValueHint;
        public List<string> ValueNames = new List<string>();
        public List<int> ValueSeries = new List<int>();
        /// <summary>
        /// Defaults to true; Ind_Scan sets it to false.
        /// </summary>
        public bool CanBeUsedInPaintbar = true;
        public string AuthAccessID = null;
        public string UnauthorizedMessage = null;
    }

 


}

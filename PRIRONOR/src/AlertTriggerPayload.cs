using System;
using Newtonsoft.Json.Linq;
using System.Text;
using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using System.Drawing;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
    /// <summary>
    /// EventArgs for the alert triggered event (with custom payload).
    /// </summary>
    public class AlertTriggeredEventArgs : EventArgs
    {
        public AlertTriggeredEventArgs(AlertTriggerPayload payload, bool triggered = true)
        {
            this.TriggeredPayload = payload;
            this.Triggered = triggered;
        }

        public AlertTriggerPayload TriggeredPayload { get; private set; }
        public bool Triggered { get; private set; }
    }

    #region AlertTriggerPayload ***************************************************
    /// <summary>
    /// Specific payload instace used by triggered fill alert types.
    /// </summary>
    public class AlertTriggerPayloadFill : AlertTriggerPayload
    {
        // additional members specific to fill trigger...

        /// <summary>
        /// true if BUY order is fill
        /// </summary>
        public bool IsBuy { get; set; }

        /// <summary>
        /// A fill alert is down oriented when it is not a buy.
        /// </summary>
        public override bool IsDownAlert { get { return !this.IsBuy; } }
    }

    /// <summary>
    /// Denotes alert was fired from a PLOTBAR.  All PLOTBAR references are INTERNAL, so we cannot 
    /// use this to access them to send to broker.  But can be used to display.
    /// </summary>
    public class AlertTriggerPayloadPB : AlertTriggerPayload
    {
        public long PaintbarInstanceID { get; set; } //internal use to track PB
        public int PaintbarAlertIndex { get; set; }  //internal use to track PB
        public string PaintbarAlertName { get; set; } //PB alert name to display
        public string PaintbarName { get; set; }  //name of originating PB, for user notification
        public string AlertMessage { get; set; }  //all other PB alert data (volume , %change, color, etc)

        /// <summary>
        /// Chart we are created in.  Can occur after a new symbol or period is selected.
        /// </summary>
        public string ChartStoredID { get; set; }

        /// <summary>
        /// Set if alert is from scan and not the live chart.
        /// </summary>
        public IScanOne Scan { get; set; }
    }

    /// <summary>
    /// Generic payload to hand to the main alert manager notification site.  
    /// Instance of this is triggered by each handler along with ref to generated alert response.
    /// Dervied classes used by PLOTBAR triggers and FILL alerts.
    /// </summary>
    public class AlertTriggerPayload : ISharableObject
    {
        public string Key; //symbol or gettype key for symbol or key property for cross alerts
        public MTAlertBase AlertDef;  //what we used to trigger
        public MTAlertType AlertType; //what was triggered
        public MTSymbol Symbol; //symbol triggered
        public TickQuote TriggerQuote; //quote triggered, if applicable and dialog still open (ticks may be trimmed later)
        public double TriggerValue; //trigger level
        public TickQuote RefQuote; //reference quote triggered, if applicable and dialog still open or symbol pairing
        public double RefValue;  //ref quote or value if applicable
        public int NewsItemID;  //id of news if that triggered the alert
        public object Tag;  //unspec other info needed to fire on main thread
        public DateTime TriggerDT; //actual dt from quote/news/delta/etc
        public string TriggeredSoundID = null; //Alert Sound Id that was used to trigger the notifications

        #region Props

        public string SymbolStr
        {
            get
            {
                // Null when no symbol is attached; ShareContentIdentifier turns that into an empty
                // string.
                return (Symbol == null ? null : Symbol.Symbol);
            }
        }

        public MTColor NotifyColor
        {
            get
            {
                // The up/down colour choice follows IsDownAlert, so a fill payload picks its
                // colour by buy or sell, not by alert type.
                if (IsDownAlert)
                    return AlertDef.NotifyDownColor;
                else
                    return AlertDef.NotifyUpColor;
            }
        }

        public string NotifyAudioCustPath
        {
            get
            {
                string path = null;
                if (IsDownAlert)
                {
                    // The down sound falls back to the up custom path when no down path is set, so
                    // a down alert still plays a sound.
                    if (String.IsNullOrWhiteSpace(AlertDef.NotifyDownAudioCustPath)) // use up custom path if down not set
                        path = AlertDef.NotifyAudioCustPath;
                    else
                        path = AlertDef.NotifyDownAudioCustPath;
                }
                else
                    path = AlertDef.NotifyAudioCustPath;
                return MTAlertBase.GetSoundsFullPath(path);
            }
        }

        /// <summary>
        /// Is this alert type DOWN oriented?
        /// </summary>
        public virtual bool IsDownAlert
        {
            get
            {
                // Only the listed types count as down alerts; every other type, including any new
                // one, is treated as up unless added here.
                switch (AlertType)
                {
                    case MTAlertType.PriceDown:
                    case MTAlertType.MovingDown:
                    case MTAlertType.MovingDownPT:
                    case MTAlertType.NewLow:
                    case MTAlertType.NewLow52:
                    case MTAlertType.CrossingDown:
                    case MTAlertType.TrendlineDown:
                    case MTAlertType.FibRetracementDown:
                    case MTAlertType.TrailingStopDown:
                    case MTAlertType.FibExpansionDown:
                        return true;
                    default:
                        return false;
                }
            }
        }

        // If the AlertDef is null, the alert condition has been removed and this payload has no refernce to the
        // alert that has triggered.
        public bool IsValid { get { return (AlertDef != null); } }

        #endregion

        #region Json methodds

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Trigger and reference values are left out of the text when zero, so a genuine zero
            // level never shows.
            sb.Append(AlertType.GetEnumString());
            if (Symbol != null)
                sb.Append($" for {Symbol.DisplaySymbol}");
            if (TriggerValue != 0)
                sb.Append($" triggered Price {TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)}");
            if (RefValue != 0)
                sb.Append($" relative to {RefValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture)}");
            return sb.ToString();
        }

        // Returns a JSON object with the payload data.
        public JObject ToJSON()
        {
            JObject retObup = new JObject();
            // Like the description line, the ID becomes a JSON null when the alert definition has
            // been removed.
            retObup["alertID"] = AlertDef?.ID;
            retObup["alertType"] = AlertType.ToString();
            retObup["alertDesc"] = AlertType.GetEnumString();
            retObup["alertLongDesc"] = AlertType.GetEnumLongDescription();
            if (!String.IsNullOrEmpty(SymbolStr))
                retObup["sym"] = SymbolStr;
            retObup["timeStamp"] = TriggerDT;
            if (TriggerValue != 0)
            {
                // Numbers go out as float, so values with more than about seven significant digits
                // lose precision in the JSON.
                retObup["triggerValue"] = (float)TriggerValue;
            }
            if (RefValue != 0)
            {
                retObup["refValue"] = (float)RefValue;
            }

            //trigger quote
            if (TriggerQuote.Price != 0)
            {
                JObject jtq = new JObject();
                jtq["price"] = (float)TriggerQuote.Price;
                jtq["bid"] = (float)TriggerQuote.Bid;
                jtq["ask"] = (float)TriggerQuote.Ask;
                jtq["size"] = (float)TriggerQuote.Volume;
                jtq["timeStamp"] = TriggerQuote.QuoteTime;
                retObup["triggerQuote"] = jtq;
            }

            //ref quote
            if (RefQuote.Price != 0)
            {
                JObject jrq = new JObject();
                jrq["price"] = (float)RefQuote.Price;
                jrq["bid"] = (float)RefQuote.Bid;
                jrq["ask"] = (float)RefQuote.Ask;
                jrq["size"] = (float)RefQuote.Volume;
                jrq["timeStamp"] = RefQuote.QuoteTime;
                retObup["refQuote"] = jrq;
            }

            if (NewsItemID != 0)
            {
                // The news item is fetched by ID and its fields are read directly, so it has to be
                // found when NewsItemID is nonzero.
                NewsItem ni = MTSettings.CurrentApp.SNEWS.GetNewsItem(NewsItemID, false);
                JObject jni = new JObject();
                var syms = ni.SymbolsList;
                jni["newsItemID"] = (float)NewsItemID;
                if (syms != null && syms.Count > 0)
                    jni["syms"] = new JArray(syms);
                jni["title"] = ni.Title;
                jni["timeStamp"] = ni.TimeStamp;
                jni["received"] = ni.Fetched;
                jni["source"] = ni.Source;
                jni["URL"] = ni.URL;
                retObup["newsItem"] = jni;
            }
            // Null-conditional here, so the description becomes a JSON null when the alert
            // definition has been removed.
            retObup["description"] = AlertDef?.GetTriggeredDesc(this, false);

            //for PAINTBAR alert we need to send the name back to the agent
            if (this is AlertTriggerPayloadPB)
            {
                AlertTriggerPayloadPB payPB = this as AlertTriggerPayloadPB;
                retObup["alertName"] = payPB.PaintbarAlertName;
                retObup["alertString"] = payPB.AlertMessage;
                // Lets a receiver tell a scan alert from a live chart alert, since the Scan object
                // is not serialised.
                retObup["fromScan"] = (payPB.Scan != null);
            }
            return retObup;
        }
        #endregion

        #region ISharableObject

        public string GetShareText(ShareAction shareParams)
        {
            return AlertDef?.GetTriggeredDesc(this, false);
        }

        public Image GetShareImage(ShareAction shareParams)
        {
            return null;
        }

        public ShareFlags SupportedSharing { get { return ShareFlags.SocialMedia | ShareFlags.Message; } }
        public string ShareFileBaseName { get { return "ALERT"; } }
        public string ShareContentIdentifier
        {
            get
            {
                return SymbolStr ?? "";
            }
        }

        public string ShareCaptionText
        {
            get
            {
                // With no AlertDef, the caption is just the "ALERT: " prefix.
                return "ALERT: " + AlertDef?.AlertType.GetEnumString();
            }
        }

        #endregion

    }
    #endregion AlertTriggerPayload
}

using System;
using System.Drawing;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// One hotkey or saved order: its names, where it is active, its button, and the JSON it runs
    /// ({"Vars": {...}, "Command": [ {"Hotkey": {"Hotkey": "Ctrl+B"}}, {"Order": {...}}, ... ]}).
    /// The record with UniqueID "GLOBALVARS" holds the variables every hotkey sees.
    /// </summary>
    public class MTHotkeyRec
    {
        public const string GLOBALVARS_ID = "GLOBALVARS";

        private string _uniqueID = null;

        /// <summary>The record's ID; reading it while it is null allocates a new one.</summary>
        public string UniqueID
        {
            get => _uniqueID ?? (_uniqueID = "HK" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant());
            set => _uniqueID = value;
        }
        public string ShortDesc { get; set; }
        public string LongDesc { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsSavedOrder { get; set; }
        public MTHotkeyWinType ActiveWinType { get; set; } = MTHotkeyWinType.None;
        public string ButtonText { get; set; }

        [XmlIgnore, JsonIgnore]
        public Color ButtonColor { get; set; } = Color.Empty;

        /// <summary>The button colour as ARGB, for the file.</summary>
        [XmlElement("ButtonColor"), JsonProperty("ButtonColor")]
        public int ButtonColorArgb
        {
            get => ButtonColor.ToArgb();
            set => ButtonColor = value == 0 ? Color.Empty : Color.FromArgb(value);
        }

        [XmlIgnore]
        public JObject JSON { get; set; } = new JObject();

        /// <summary>The JSON as text, for the XML form of the file.</summary>
        [JsonIgnore]
        public string JSONText
        {
            get => JSON?.ToString(Formatting.None);
            set => JSON = string.IsNullOrWhiteSpace(value) ? new JObject() : JSONUtil.JObjectParse(value);
        }

        public MTHotkeyRec()
        {
        }

        public MTHotkeyRec(string uniqueID, string shortDesc, JObject json)
        {
            UniqueID = uniqueID;
            ShortDesc = shortDesc;
            JSON = json ?? new JObject();
        }

        /// <summary>A deep copy: edits to it (or to its JSON) leave this record as it is.</summary>
        public MTHotkeyRec Copy()
        {
            MTHotkeyRec rec = (MTHotkeyRec)MemberwiseClone();
            rec.JSON = JSON == null ? null : (JObject)JSON.DeepClone();
            return rec;
        }

        /// <summary>The key texts of the "Hotkey" commands of the JSON ("--None--" and disabled ones left out).</summary>
        public System.Collections.Generic.List<string> GetKeyTexts()
        {
            var list = new System.Collections.Generic.List<string>();
            JToken cmd = JSON?["Command"];
            var items = cmd is JArray arr ? (System.Collections.Generic.IEnumerable<JToken>)arr : cmd != null ? new JToken[] { cmd } : new JToken[0];
            foreach (JToken t in items)
            {
                if (!(t is JObject jo) || !(jo["Hotkey"] is JObject hk)) continue;
                if (!JSONUtil.GetJPropertyBoolean(hk, "Enabled", true)) continue;
                string key = JSONUtil.GetJPropertyString(hk, "Hotkey", "--None--");
                if (!string.IsNullOrWhiteSpace(key) && key != "--None--") list.Add(key);
            }
            return list;
        }

        public override string ToString() => ShortDesc ?? UniqueID;
    }
}

/*
 * Holds the IQXP window's copy-click handler and its static cursor fields, and defines the
 * serializable layout record that stores the window's view, streamer, symbol table, sound
 * settings, color scheme, font size and selected tab. The parameterless constructor keeps the
 * field-initializer defaults, while the other one passes the new layout to a base layout's CopyTo.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.ChartPattern
{
    public partial class IQXPWindow : MTContentWindow, ISharableObject
    {
        static Cursor[] pinCursor = null;
        static object CursorLock = new object();

        /// <summary>
        /// Ignores the sender and event arguments and always calls Copy with true and null.
        /// </summary>
        private void Copy_Click(object sender, EventArgs e) => this.Copy(true, null);
    }

    [Serializable]
    public class MTLayoutIQXP : MTLayoutBase, IColorSchemeLayout
    {
        public ColumnView CurrentView;
        public string StreamerID;
        public SerializableDictionary<string, IQXPRec> Symbols;
        public string LastSymbol;
        public IQXPInfo LastSymbolInfo;
        public IQXPColorSet ColorSet;
        public int SoundVolume;
        public bool PlaySoundBid;
        public bool PlaySoundAsk;
        public bool PlaySoundMid;
        public string sSoundBid;
        public string sSoundAsk;
        public string sSoundMid;

        public decimal NumVol = 100;

        public int SoundDelay = 10;

        public float FontSizeIncrease = 0;
        public override string WindowDescription()
        {
            return "";
        }

        private string _colorSchemeID = "DEFTRADELOG";
        public string ColorSchemeID { get => _colorSchemeID; set => _colorSchemeID = value; }
        /// <summary>
        /// Serializers and designers that honor DefaultValue treat true as the unchanged value, and
        /// the initializer gives the same true when nothing is stored.
        /// </summary>
        [DefaultValue(true)]
        public bool QuotesActive { get; set; } = true;
        public int SelectedTab = 1;


        public MTLayoutIQXP()
        {
        }

        /// <summary>
        /// Field initializers run before this body, so any value CopyTo writes replaces those
        /// defaults.
        /// </summary>
        public MTLayoutIQXP(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }
    }

}

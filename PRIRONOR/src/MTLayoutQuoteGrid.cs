/*
 * Serializable layout settings for a quote grid: the column view, colour scheme, inline chart
 * period and history flag, font size increase, display type and tile and imbalance options. Each
 * DefaultValue attribute matches its field's initializer, so serializers that honour the attribute
 * can omit unchanged values. The display type is stored as the string _displayType, and
 * DisplayType converts to and from the enum.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using PRIRONOR.Config;
using PRIRONOR.Util;
using MTShortcuts = PRIRONOR.MTShortcuts;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	[Serializable]
    public class MTLayoutQuoteGrid : MTLayoutBase, IColorSchemeLayout
    {
        public ColumnView CurrentView;
        private string _colorSchemeID = "Sunny";
        [System.ComponentModel.DefaultValueAttribute(18000000000L)]
        public long InlineChartPeriod = 18000000000L;
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool InlineChartHist = false;
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool TrendShowUnchanged = false;
        [System.ComponentModel.DefaultValueAttribute(0f)]
        public float FontSizeIncrease = 0f;

        #region BASE GRID CLASS MEMBERS
        [System.ComponentModel.DefaultValueAttribute("Grid")]
        public string _displayType = BaseQuoteGridDisplayType.Grid.ToString();
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool TileBackgroundBasedOnChange = false;

        #endregion
        #region QUOTE GRID CLASS MEMBERS
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ImbalancesSortBySide = true;

        #endregion

        #region CONSTRUCTORS AND CLONE METHODS
        public MTLayoutQuoteGrid()
        { }

        /// <summary>
        /// Copies the shared base layout fields from baseParams into this instance; fields specific
        /// to this class keep their initial values.
        /// </summary>
        public MTLayoutQuoteGrid(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }
        #endregion

        public string ColorSchemeID
        {
            get => _colorSchemeID;
            set => _colorSchemeID = value;
        }

		#region methods to implement local enum properties using string values
        /// <summary>
        /// Excluded from XML and JSON so only the _displayType string is persisted.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
		public BaseQuoteGridDisplayType DisplayType
        {
            get
            {
				BaseQuoteGridDisplayType	tempval= BaseQuoteGridDisplayType.Grid;
                // TryParse overwrites tempval even on failure, so a string that does not parse
                // yields the enum member with value zero rather than the initializer.
                Enum.TryParse<BaseQuoteGridDisplayType>(_displayType, out tempval);
				return tempval;
            }
            set { _displayType = value.ToString(); }
        }

		#endregion

    }
}

/*
 * Holds the chain type and side state. Changing the chain type pushes it into CurrentChainStrategy
 * and reruns the full rebuild: sides, strategy recalculation, center columns and rows. The side
 * setter keeps the strategy's side in step with the window.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using DevComponents.DotNetBar;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIRONOR.StoredData;
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using WinFormTimers = System.Windows.Forms.Timer;
using PRIRONOR.HelpProvider;
using System.Collections.Concurrent;
using Timer = System.Threading.Timer;

namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        private OptionChainType _chainType = OptionChainType.Undefined;
        public OptionChainType ChainType
        {
            get { return _chainType; }
            set
            {
                // While a layout load is pending the value is dropped, not stored, so a later read
                // still returns the old type.
                if (_chainType == value || IsLayoutLoadPending)
                    return;
                SetChainType(value, false);
            }
        }
        /// <summary>
        /// The strategy's type is set before the sides, recalculation and columns that follow, and
        /// the current side is pushed into the strategy after PopulateSides. Both grids'
        /// LastUpdateRowSort is reset to MinValue before rows are repopulated. Removing DataChanged
        /// before adding it means repeated calls leave a single subscription.
        /// </summary>
        private void SetChainType(OptionChainType value, bool collapseMost)
        {
            _chainType = value;
            CurrentChainStrategy.ChainType = value;
            PopulateSides();
            CurrentChainStrategy.Side = ChainSide;
            UpdateSide();
            StrategyRecalc(CurrentChainStrategy, false);
            PopulateColumnsCenter();
            LeftGridUC.LastUpdateRowSort = DateTime.MinValue;
            RightGridUC.LastUpdateRowSort = DateTime.MinValue;
            PopulateRowsAsync(true, collapseMost);
            quotePanel.DataChanged -= QuotePanel_DataChanged;
            quotePanel.DataChanged += QuotePanel_DataChanged;
        }

        /// <summary>
        /// There is no equality check; every assignment is also copied into
        /// CurrentChainStrategy.Side.
        /// </summary>
        private OptionSide ChainSide
        {
            get { return _chainSide; }
            set
            {
                _chainSide = value;
                CurrentChainStrategy.Side = value;
            }
        }
    }
}

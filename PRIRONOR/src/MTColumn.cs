/*
 * Describes one grid column by an ID string and derives from that ID how the column is named,
 * formatted, resized and sorted. MTColumn keeps English names and looks up translated ones through
 * MTTranslate when the current language is not English. Its format properties map the ID to a
 * format string, mostly taken from MTSettings. GetSortComparer picks one of the four comparer
 * classes below, or null, from the grid column's name. Each comparer reads one cell from each
 * C1FlexGrid Row and takes its direction either from the column's sort flags or from the caller;
 * the string and PRESSURE comparers put missing cells last in both directions, while the other two
 * count them as zero.
 */
#define USE_TRACE
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows.Forms;
using PRIRONOR.Util;
using C1.Win.C1FlexGrid;

namespace PRIRONOR
{

    /// <summary>
    /// The debugger shows each column with its ID, data type, localized full name and the three
    /// formatting flags, so columns can be told apart in watch windows without expanding them.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("MTColumn={ColumnID} type-{DataType.FullName} name={FullName} AlignmentDigits={AlignmentDigits} IsPercent={IsPercent} ForceSign={ForceSign}")]
    public class MTColumn
    {
        /// <summary>
        /// Key that every switch in this class matches exactly and case-sensitively, so IDs such as
        /// "PORTpt" and "POSDaySTartQTY" only match with that exact casing.
        /// </summary>
        public readonly string ColumnID;
        public readonly MTColumnListType ListType;
        /// <summary>
        /// Enum name plus an underscore, built in the constructor and placed between the columns
        /// prefix and the ID in each translation key.
        /// </summary>
        public string SListType;
        /// <summary>
        /// English names as passed to the constructor; the public getters return them directly only
        /// when the current language is English.
        /// </summary>
        private string _fullName;
        private string _shortName;
        private string _shortestName;
        public readonly Type DataType;

        public bool InstanceExists = false;

        public string ColNameOverride = null;
        /// <summary>
        /// Null unless the longer constructor supplies a value.
        /// </summary>
        public readonly int? AlignmentDigits = null;
        /// <summary>
        /// When true, DisplayFormat and NodeDisplayFormat wrap their format in explicit sign
        /// sections.
        /// </summary>
        public readonly bool ForceSign = false;
        /// <summary>
        /// Set only by the constructor's ID switch; no constructor parameter sets it.
        /// </summary>
        public readonly bool IsPercent = false;

        /// <summary>
        /// Stores the names and type, then sets IsPercent for the IDs listed in the switch; any
        /// other ID keeps IsPercent false.
        /// </summary>
        public MTColumn(MTColumnListType listType, string id, string fullName, string shortName, string shortestName, Type dataType)
        {
            this.ColumnID = id;
            this.ListType = listType;
            // For a list type value named X this yields "X_", the middle part of every translation
            // key built in the name getters.
            this.SListType = Enum.GetName(typeof(MTColumnListType), listType) + "_";
            this.FullName = fullName;
            this.ShortName = shortName;
            this.ShortestName = shortestName;
            this.DataType = dataType;
            // The match is exact and case-sensitive, so only these fourteen IDs set the flag.
            switch (this.ColumnID)
            {
                case "GAINPT":
                case "PORTpt":
                case "CHANGEOPPT":
                case "CHANGEHIGH52PT":
                case "CHANGELOW52PT":
                case "CHANGEHIGHPT":
                case "CHANGELOWPT":
                case "CHANGEPT":
                case "TURNOVERPT":
                case "SPREADPT":
                case "GAPPT":
                case "RANGE52PT":
                case "DAYRANGEPT":
                case "VOLPT":
                    {
                        this.IsPercent = true;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Chains to the base constructor first, so the names, type and IsPercent are set before
        /// the alignment digits and sign flag are stored; callers that omit forceSign get unsigned
        /// formats.
        /// </summary>
        public MTColumn(MTColumnListType listType, string id, string fullName, string shortName, string shortestName, Type dataType, int? alignmentDigits, bool forceSign = false) : this(listType, id, fullName, shortName, shortestName, dataType)
        {
            this.AlignmentDigits = alignmentDigits;
            this.ForceSign = forceSign;
        }

        // returning as instance method on MTColumn to be able to perform localizations
        public string FullName
        {
            get
            {
                // The English shortcut skips the lookup, so English text always comes straight
                // from the constructor arguments.
                if (MTTranslate.Main.CurrentLanguage == MTLanguages.English) return this._fullName;

                // needed for support in translation
                return MTTranslate.Main.GetString(MTTranslate.Prefix_Columns + this.SListType + this.ColumnID + ":0",MTLanguages.Current, this._fullName);
            }
            // Private setter: within this class only the constructor assigns the names.
            private set => _fullName = value;
        }
        /// <summary>
        /// Same lookup as FullName but with key suffix ":1"; ShortestName uses ":2", so a column's
        /// three names share one key stem and differ only in the suffix.
        /// </summary>
        public string ShortName
        {
            get
            {
                if (MTTranslate.Main.CurrentLanguage == MTLanguages.English) return this._shortName;
                // For ColumnID "BID" the key is Prefix_Columns, then SListType, then "BID:1"; the
                // stored English short name is passed as the last argument.
                return MTTranslate.Main.GetString(MTTranslate.Prefix_Columns + this.SListType + this.ColumnID + ":1", MTLanguages.Current, this._shortName);
            }
            private set => _shortName = value;
        }
        public string ShortestName
        {
            get
            {
                if (MTTranslate.Main.CurrentLanguage == MTLanguages.English) return this._shortestName;
                return MTTranslate.Main.GetString(MTTranslate.Prefix_Columns + this.SListType + this.ColumnID + ":2", MTLanguages.Current, this._shortestName);
            }
            private set => _shortestName = value;
        }

        /// <summary>
        /// Adds explicit sign sections to RawDisplayFormat when ForceSign is set. With a raw format
        /// of "#,##0.00" the result is "+#,##0.00;-#,##0.00": .NET uses the second section for
        /// negatives without the value's own minus sign, so 1.5 shows "+1.50", -1.5 shows "-1.50",
        /// and zero uses the first section and shows "+0.00".
        /// </summary>
        public string DisplayFormat
        {
            get
            {
                // Computed on each get, so a change to the settings used by RawDisplayFormat shows
                // up without recreating the column.
                var format = this.RawDisplayFormat;
                if (ForceSign)
                {
                    format = $"+{format};-{format}";
                }
                return format;
            }
        }

        /// <summary>
        /// Maps the column ID to a format string with no sign handling; IDs not listed fall to the
        /// default branch.
        /// </summary>
        public string RawDisplayFormat
        {
            get
            {
                string displayFormat = null;

                // C# forbids duplicate case labels, so each ID belongs to exactly one group and
                // the order of the groups does not matter.
                switch (this.ColumnID)
                {
                    case "BID":
                    case "ASK":
                    case "LAST":
                    case "MIDPOINT":
                    case "LOW":
                    case "HIGH":
                    case "PREVDAYLOW":
                    case "PREVDAYHIGH":
                    case "LOW52W":
                    case "HIGH52W":
                    case "PREVCLOSE":
                    case "OPEN":
                    case "PAID":
                    case "DAYRANGE":
                    case "PREVDAYRANGE":
                    case "RANGE52":
                    case "DIVIDEND":
                    case "SPREAD":
                    case "LIMITPRICE":
                    case "STOPPRICE":
                    case "POSPAID":
                    case "STRIKEPRICE":
                    case "PRICE":
                    case "TRIGGERVALUE":
                    case "VWAP":
                    case "LULDHIGH":
                    case "LULDLOW":
                    case "CHLULDHIGH":
                    case "CHLULDLOW":
                    case "IMB_CLOSCLR":
                    case "IMB_BOOKCLR":
                    case "IMB_FILINGPR":
                    case "IMB_INDPRICE":
                        // Price, change, size and count formats are read from MTSettings at each
                        // get rather than cached.
                        displayFormat = MTSettings.PriceFormat;
                        break;
                    
                    case "CHANGE":
                    case "CHANGEOP":
                    case "OPENTOLOW":
                    case "OPENTOHIGH":
                    case "EARN":
                    case "GAP":
                    case "IMB_INDCHANGE":
                        displayFormat = MTSettings.ChangeFormat;
                        break;

                    case "AVGTRADE":
                    case "BIDSIZE":
                    case "ASKSIZE":
                    case "LASTVOL":
                    case "QUANTITY": 
                    case "POSCurrent":
                    case "POSPending":
                    case "POSBought":
                    case "POSSold":
                    case "POSDaySTartQTY":
                    case "REMAININGQTY":
                    case "POSQTY":
                    case "TA_OpenShLong":
                    case "TA_OpenShShort":
                    case "TA_OpenShTotal":
                        displayFormat = MTSettings.QuantityFormat;
                        break;

                    case "ROWNUM":
                    case "VOLUME":
                    case "VOLUME24":
                    case "AVGVOL":
                    case "PREVVOL":
                    case "TURNOVER":
                    case "NUMTRADES":
                    case "OPENINTEREST":
                    case "IMB_MATCHVOL":
                    case "IMB_TOTIMB":
                    case "ZVR":
                    case "HIGHLOWCOUNT":
                    case "HIGHLOWCOUNTREPEAT":
                    case "HIGHTOTALCOUNT":
                    case "HIGHTOTALCOUNTREPEAT":
                    case "LOWTOTALCOUNT":
                    case "LOWTOTALCOUNTREPEAT":
                        displayFormat = MTSettings.IntegerFormat;
                        break;

                    case "IQXPVOL":
                    case "IQXPBID":
                    case "IQXPASK":
                    case "IQXPMID":
                    case "IQXPTOT":
                        displayFormat = MTSettings.IntegerFormat;
                        break;

                    case "QUOTEDATE":
                    case "EXDIVDATE":
                    case "TIFDATE":
                    case "PURCHASEDATE":
                        displayFormat = MTSettings.DateFormat;
                        break;
                    // Fixed pattern independent of settings: abbreviated month name, two-digit day
                    // and four-digit year, with month names following the culture used when the
                    // value is formatted.
                    case "EXPDATE":
                        displayFormat = "MMM dd, yyyy";
                        break;
                    case "QUOTETIME":
                    case "BIDTIME":
                    case "ASKTIME":
                    case "IMB_TIMESTAMP":
                    case "TIMESTAMPDT":
                        displayFormat = MTSettings.LongTimeFormat; 
                        break;

                    case "LOGDATE":
                    case "ORDERDATE":
                    case "FILLDATE":
                    case "CANCELDATE":
                    case "RECEIVED":
                    case "TIMESTAMP":
                        displayFormat = MTSettings.DateTimeFormat;
                        break;

                    case "DAYRANGEPT":
                    case "RANGE52PT":
                    case "VOLPT":
                        displayFormat = MTSettings.Dec0Format;
                        break;

                    case "PORTpt":
                        displayFormat = MTSettings.Dec1Format;
                        break;

                    case "MAINTREQUIREMENT":
                    case "CHANGEPT":
                    case "GAINPT":
                    case "UnrealizedGAINPT":
                    case "CHANGEOPPT":
                    case "CHANGEHIGH52PT":
                    case "CHANGELOW52PT":
                    case "CHANGEHIGHPT":
                    case "CHANGELOWPT":
                    case "GAPPT":
                    case "PE":
                    case "YIELD":
                    case "YIELDCOST":
                    case "TIMEVALUEPT":
                    case "TA_TotalBP":
                    case "TA_AvailBP":
                    case "TA_UsedBP":
                    case "TA_Equity":
                    case "TA_EquityRPNL":
                    case "TA_RPNL":
                    case "TA_PosExp":
                    case "TA_PosExpLong":
                    case "TA_PosExpShort":
                    case "TA_OrdExp":
                    case "TA_CombExp":
                    case "POSUnrealizedPLShare":
                        displayFormat = MTSettings.Dec2Format;
                        break;

                    case "SPREADPT":
                    case "TURNOVERPT":
                        displayFormat = MTSettings.Dec3Format;
                        break;

                    case "VALUE":
                    case "TOTALCOST":
                    case "GAINDLR":
                    case "UnrealizedGAINDLR":
                    case "RealizedGAINDLR":
                    case "CHANGEDLR":
                    case "POSRealizedPL":
                    case "POSUnrealizedPL":
                    case "POSTotalPL":
                        // Money totals switch between two decimals and whole numbers on the
                        // ShowDecimalsOnTotals setting, read at each get.
                        if (MTSettings.ShowDecimalsOnTotals)
                            displayFormat = MTSettings.Dec2Format;
                        else
                            displayFormat = MTSettings.IntegerFormat;
                        break;
                    case "MKTCAP":
                    case "BIDVOLDLR":
                    case "ASKVOLDLR":
                        displayFormat = MTSettings.IntegerFormat;
                        break;

                    case "VOLATILITY":
                    case "TIMEVALUE":
                    case "DELTA":
                    case "GAMMA":
                    case "THETA":
                    case "VEGA":
                    case "RHO":
                    case "INOUTOFMONEY":
                        // Between two and four decimals with thousands separators: 0.123456 shows
                        // as "0.1235" and 1.5 as "1.50".
                        displayFormat = "#,##0.00##";
                        break;
                    
                    default:
                        // Any ID beginning with SCANRESULTDATE, whatever follows, uses the long
                        // time format; every other unlisted ID gets an empty string as its format.
                        if (this.ColumnID.StartsWith("SCANRESULTDATE"))
                        {
                            displayFormat = MTSettings.LongTimeFormat;
                            break;
                        }
                        displayFormat = "";
                        break;
                }
                return displayFormat;
            }
        }

        /// <summary>
        /// A coarser variant of the display format: null for the IDs listed first, two decimals for
        /// DIVIDEND, the integer format (signed when ForceSign is set) when the raw format is one
        /// of the price, change or fixed-decimal formats, and null otherwise.
        /// </summary>
        public string NodeDisplayFormat
        {
            get
            {
                string displayFormat = null;

                switch (this.ColumnID)
                {
                    // These IDs leave displayFormat null, which is what this getter returns for
                    // them.
                    case "CHANGEPT":
                    case "CHANGEOPPT":
                    case "CHANGEHIGH52PT":
                    case "CHANGELOW52PT":
                    case "CHANGEHIGHPT":
                    case "CHANGELOWPT":
                    case "GAPPT":
                    case "GAINPT":
                    case "PORTpt":
                    case "UnrealizedGAINPT":
                    case "POSUnrealizedPLShare":
                    case "YIELD":
                        break;
                    // DIVIDEND would otherwise reach the default branch through PriceFormat and
                    // get the integer format; this case keeps two decimals.
                    case "DIVIDEND":
                        displayFormat = MTSettings.Dec2Format;
                        break;
                    default:
                        string format = this.RawDisplayFormat;
                        // Comparison is by string value, so a column whose raw format text equals
                        // any of these settings is rounded, whatever its ID; for example BID,
                        // which uses PriceFormat, gets the integer format here.
                        if (format == MTSettings.PriceFormat
                            || format == MTSettings.ChangeFormat
                            || format == MTSettings.Dec1Format
                            || format == MTSettings.Dec2Format
                            || format == MTSettings.Dec3Format)
                        {
                            displayFormat = MTSettings.IntegerFormat;
                            // Same sign wrapping as DisplayFormat, but applied to the integer
                            // format rather than the raw one.
                            if (ForceSign)
                            {
                                displayFormat = $"+{displayFormat};-{displayFormat}";
                            }
                        }
                        break;
                }
                return displayFormat;
            }
        }

        /// <summary>
        /// Returns false for the listed IDs; every other ID, including unknown ones, returns true.
        /// </summary>
        public bool AllowAutoResizing
        {
            get
            {
                switch (this.ColumnID)
                {
                    case "SEPARATOR":
                    case "PRESSURE":
                    case "QUOTETREND":
                    case "CHART":
                    case "HEADLINE":
                    case "SYMBOLS":
                    case "SOURCE":
                    case "LOGDATE":
                    case "TRADEDESC":
                    case "ACTIVITY":
                    case "BROKER":
                    case "ACCOUNTID":
                    case "ACCOUNTNAME":
                    case "ORDERID":
                    case "NAME":
                    case "COMMAND":
                    case "RowChecked":
                    case "BUYSELL":
                    case "CALLPUT":
                    case "TRD_COMMAND":
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Picks a custom row comparer for the given grid column or returns null. The switch reads
        /// the grid column's Name, not this column's ColumnID, so the result depends on how the
        /// grid named the column at columnIndex.
        /// </summary>
        public System.Collections.IComparer GetSortComparer(C1FlexGrid grid, int columnIndex, SortFlags order = SortFlags.UseColSort)
        {
            // Any exception, for example from an index outside grid.Cols or a failing comparer
            // constructor, is swallowed and the method returns null.
            try
            {
                switch (grid.Cols[columnIndex].Name)
                {
                    case "IMB_SIDE":
                    case "IMB_TYPE":
                    case "IMB_EXCHANGE":
                    case "EXCHANGE":
                        return new IMBStringNullLastComparer(grid, columnIndex, order);
                    case "PRESSURE":
                        return new DoubleNullLastComparer(grid, columnIndex, order);
                    case "CHANGE":
                    case "CHANGEDLR":
                    case "CHANGEOP":
                    case "CHANGEOPPT":
                    case "CHANGEHIGH52PT":
                    case "CHANGELOW52PT":
                    case "CHANGEHIGHPT":
                    case "CHANGELOWPT":
                    case "CHANGEPT":
                    case "POSRealizedPL":
                    case "POSUnrealizedPL":
                    case "POSUnrealizedPLShare":
                    case "POSTotalPL":
                    case "TURNOVERPT":
                    case "OPENTOLOW":
                    case "OPENTOHIGH":
                        // With GRID_SortNullsAtEnd off, missing cells in these columns sort as
                        // zero; with it on, the case breaks and null is returned, so no custom
                        // comparer is used.
                        if (!MTSettings.GRID_SortNullsAtEnd)
                            return new DoubleNullZeroComparer(grid, columnIndex, order);
                        break;
                    // IMB_INDCHANGE always counts missing cells as zero, whatever the setting.
                    case "IMB_INDCHANGE":
                        return new DoubleNullZeroComparer(grid, columnIndex, order);
                    case "IMB_TOTIMB":
                        // Only when the grid's parent is a BaseQuoteGridUC with
                        // ImbalancesSortBySide set do values sort by magnitude; any other or null
                        // parent falls through to the signed comparer.
                        if ((grid.Parent as BaseQuoteGridUC)?.ImbalancesSortBySide ?? false)
                            return new DoubleNullZeroAbsComparer(grid, columnIndex, order);
                        return new DoubleNullZeroComparer(grid, columnIndex, order);
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Overload for a sort event: passes the event's column and order flags through.
        /// </summary>
        public System.Collections.IComparer GetSortComparer(C1FlexGrid grid, SortColEventArgs e)
        {
            return GetSortComparer (grid, e.Col, e.Order);
        }
    }

    /// <summary>
    /// Orders rows by a string cell and puts cells equal to NullValue (null by default) after all
    /// others in both directions: ascending "B", null, "A" gives "A", "B", null, and descending
    /// gives "B", "A", null.
    /// </summary>
    public class IMBStringNullLastComparer : System.Collections.IComparer
    {
        C1FlexGrid Grid;
        SortFlags Order;
        int ColIndex;
        /// <summary>
        /// Value treated as missing; compared with == before any direction is applied.
        /// </summary>
        string NullValue;

        public IMBStringNullLastComparer(C1FlexGrid grid, SortColEventArgs e, string nullValue = null) : this(grid, e.Col, e.Order, nullValue) { }
        /// <summary>
        /// Column index used to break ties; 0 when the grid's parent is not a BaseQuoteGridUC or
        /// has no colSymbol.
        /// </summary>
        private int defaultSortIndex = 0;
        public IMBStringNullLastComparer(C1FlexGrid grid, int colIndex, SortFlags order = SortFlags.UseColSort, string nullValue = null)
        {
            this.Grid = grid;
            // UseColSort takes the direction from the column's own Sort flags, masked to Ascending
            // and Descending so other flag bits cannot reach the descending test in Compare. The
            // direction is fixed here, so later changes to the column's flags do not affect this
            // instance.
            if (order == SortFlags.UseColSort)
            {
                this.Order = grid.Cols[colIndex].Sort & (C1.Win.C1FlexGrid.SortFlags.Ascending | C1.Win.C1FlexGrid.SortFlags.Descending);
            }
            else
            {
                this.Order = order;
            }
            this.ColIndex = colIndex;
            this.NullValue = nullValue;
            defaultSortIndex = (grid.Parent as BaseQuoteGridUC)?.colSymbol?.Index ?? 0;
        }

        int IComparer.Compare(object o1, object o2)
        {
            C1.Win.C1FlexGrid.Row r1 = o1 as C1.Win.C1FlexGrid.Row;
            C1.Win.C1FlexGrid.Row r2 = o2 as C1.Win.C1FlexGrid.Row;
            // Non-string cells become null through the as cast and so compare as missing when
            // NullValue is left null.
            string v1 = r1[ColIndex] as string;
            string v2 = r2[ColIndex] as string;
            int num;
            // Equal cells, including two nulls, fall back to the symbol column's text so ties keep
            // a stable order. That tie-break is never reversed for descending, and a null symbol
            // cell sorts before any text.
            if (v1 == v2)
            {
                int c = string.Compare(r1[defaultSortIndex] as string, r2[defaultSortIndex] as string);
                return c;
            }
            // These two returns bypass the descending flip below, which is what keeps missing
            // cells last in both directions.
            if (v1 == NullValue)
                return 1;
            if (v2 == NullValue)
                return -1;
            // string.CompareTo compares using the current culture, not ordinally.
            num = v1.CompareTo(v2);

            // Only the comparison of two present values is reversed for descending.
            if ((Order & C1.Win.C1FlexGrid.SortFlags.Descending) != 0) num = -num;
            return num;
        }
    }

    /// <summary>
    /// Same missing-last rule as the string comparer, but for double cells and with no secondary
    /// key: equal cells return 0.
    /// </summary>
    public class DoubleNullLastComparer : System.Collections.IComparer
    {
        C1FlexGrid Grid;
        SortFlags Order;
        int ColIndex;
        double? NullValue;

        public DoubleNullLastComparer(C1FlexGrid grid, SortColEventArgs e, double? nullValue = null) : this(grid, e.Col, e.Order, nullValue) { }

        /// <summary>
        /// Direction is resolved once here, as in the string comparer, so later changes to the
        /// column's Sort flags do not affect this instance.
        /// </summary>
        public DoubleNullLastComparer(C1FlexGrid grid, int colIndex, SortFlags order = SortFlags.UseColSort, double? nullValue = null)
        {
            this.Grid = grid;
            if (order == SortFlags.UseColSort)
            {
                this.Order = grid.Cols[colIndex].Sort & (C1.Win.C1FlexGrid.SortFlags.Ascending | C1.Win.C1FlexGrid.SortFlags.Descending);
            }
            else
            {
                this.Order = order;
            }
            this.ColIndex = colIndex;
            this.NullValue = nullValue;
        }

        int IComparer.Compare(object o1, object o2)
        {
            C1.Win.C1FlexGrid.Row r1 = o1 as C1.Win.C1FlexGrid.Row;
            C1.Win.C1FlexGrid.Row r2 = o2 as C1.Win.C1FlexGrid.Row;
            // Cells boxed as other numeric types, such as int or decimal, do not unbox to double?
            // and therefore count as null.
            double? v1 = r1[ColIndex] as double?;
            double? v2 = r2[ColIndex] as double?;
            int num;
            // Lifted equality: two nulls are equal, and null never equals a value.
            if (v1 == v2)
                return 0;
            if (v1 == NullValue)
                return 1;
            if (v2 == NullValue)
                return -1;
            // Equality was ruled out above, so strictly less gives -1 and everything else 1.
            num = v1.Value < v2.Value ? -1 : 1;

            if ((Order & C1.Win.C1FlexGrid.SortFlags.Descending) != 0) num = -num;
            return num;
        }
    }

    /// <summary>
    /// Compares double cells with missing values counted as 0, so they sort among the numbers
    /// rather than at one end: ascending -1, null, 2 stays in that order, and a missing cell ties
    /// with an actual 0.
    /// </summary>
    public class DoubleNullZeroComparer : System.Collections.IComparer
    {
        C1FlexGrid Grid;
        SortFlags Order;
        int ColIndex;
        double? NullValue;

        public DoubleNullZeroComparer(C1FlexGrid grid, SortColEventArgs e, double? nullValue = null) : this(grid, e.Col, e.Order, nullValue) { }

        /// <summary>
        /// Direction is resolved once at construction; NullValue is only stored, since Compare
        /// reads missing cells as 0.
        /// </summary>
        public DoubleNullZeroComparer(C1FlexGrid grid, int colIndex, SortFlags order = SortFlags.UseColSort, double? nullValue = null)
        {
            this.Grid = grid;
            if (order == SortFlags.UseColSort)
            {
                this.Order = grid.Cols[colIndex].Sort & (C1.Win.C1FlexGrid.SortFlags.Ascending | C1.Win.C1FlexGrid.SortFlags.Descending);
            }
            else
            {
                this.Order = order;
            }
            this.ColIndex = colIndex;
            this.NullValue = nullValue;
        }

        int IComparer.Compare(object o1, object o2)
        {
            C1.Win.C1FlexGrid.Row r1 = o1 as C1.Win.C1FlexGrid.Row;
            C1.Win.C1FlexGrid.Row r2 = o2 as C1.Win.C1FlexGrid.Row;
            // GetValueOrDefault turns null and non-double cells into 0.0.
            double v1 = (r1[ColIndex] as double?).GetValueOrDefault();
            double v2 = (r2[ColIndex] as double?).GetValueOrDefault();
            int num;
            if (v1 == v2)
                return 0;
            num = v1 < v2 ? -1 : 1;

            // Unlike the missing-last comparers, every unequal result is reversed here, so missing
            // cells have no fixed place and move with the zeros.
            if ((Order & C1.Win.C1FlexGrid.SortFlags.Descending) != 0) num = -num;
            return num;
        }
    }

    /// <summary>
    /// Like DoubleNullZeroComparer but by absolute value, so sign is ignored: ascending, 3 comes
    /// before -5, and -5 ties with 5.
    /// </summary>
    public class DoubleNullZeroAbsComparer : System.Collections.IComparer
    {
        C1FlexGrid Grid;
        SortFlags Order;
        int ColIndex;
        double? NullValue;

        public DoubleNullZeroAbsComparer(C1FlexGrid grid, SortColEventArgs e, double? nullValue = null) : this(grid, e.Col, e.Order, nullValue) { }

        /// <summary>
        /// Direction is resolved once at construction, the same way as in the other comparers.
        /// </summary>
        public DoubleNullZeroAbsComparer(C1FlexGrid grid, int colIndex, SortFlags order = SortFlags.UseColSort, double? nullValue = null)
        {
            this.Grid = grid;
            if (order == SortFlags.UseColSort)
            {
                this.Order = grid.Cols[colIndex].Sort & (C1.Win.C1FlexGrid.SortFlags.Ascending | C1.Win.C1FlexGrid.SortFlags.Descending);
            }
            else
            {
                this.Order = order;
            }
            this.ColIndex = colIndex;
            this.NullValue = nullValue;
        }

        int IComparer.Compare(object o1, object o2)
        {
            C1.Win.C1FlexGrid.Row r1 = o1 as C1.Win.C1FlexGrid.Row;
            C1.Win.C1FlexGrid.Row r2 = o2 as C1.Win.C1FlexGrid.Row;
            // Null becomes 0 before Math.Abs, so a missing cell sorts with the smallest
            // magnitudes.
            double v1 = Math.Abs((r1[ColIndex] as double?).GetValueOrDefault());
            double v2 = Math.Abs((r2[ColIndex] as double?).GetValueOrDefault());
            int num;
            if (v1 == v2)
                return 0;
            num = v1 < v2 ? -1 : 1;

            // Descending reverses the magnitude order, so the largest absolute values, of either
            // sign, come first.
            if ((Order & C1.Win.C1FlexGrid.SortFlags.Descending) != 0) num = -num;
            return num;
        }
    }
}

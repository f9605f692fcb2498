/*
 * Holds one trading account's settings under a TradeSettingsUser parent. These cover identity
 * (name, account ID, node ID), enabled and read-only flags, price peg and bracket offsets,
 * quantity and price spin lists, and per-symbol-type preference entries. SetOrderDefaults is the
 * main consumer: it fills the missing parts of an order leg (order type, TIF, routing, side,
 * price, stop and limit prices, quantity) from those preferences, from live or stored quotes and
 * from the account's open positions. GetBracketDefaultHigh/Low turn a base price into bracket
 * prices. Update copies settings between accounts, and Init resets the price and quantity values
 * to their defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// AccountID is excluded from JSON and XML serialization. NodeID's setter can rebuild it from
    /// the '~'-separated node text, and SiteID and AccountKey are always derived rather than
    /// stored.
    /// </summary>
    [Serializable()]
    [DebuggerDisplay("ColParams: NodeID={NodeID} Name={Name} AccountID={AccountID} AccountKey={AccountKey}")]
    public class TradeAccount : MTConfigRecBase
    {
        /// <summary>
        /// A blank value means "no custom name": the Name getter then falls back to AccountID.
        /// </summary>
        string _name = "";
        string _accountID = "";
        /// <summary>
        /// Owning settings object; it is not serialized, so it stays null until assigned. SiteID,
        /// NodeID, AccountKey and the default quote source in SetOrderDefaults all read through it.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public TradeSettingsUser Parent = null;

        /// <summary>
        /// Starts as FIFO, matching the DefaultValue declared on PLCalcMethod.
        /// </summary>
        PLMethod _plCalcMethod = PLMethod.FIFO;

        /// <summary>
        /// Only Enabled is set here. DefaultValue attributes do not assign values, so peg, bracket
        /// and spin settings stay zero or null until Init or Update fills them.
        /// </summary>
        public TradeAccount()
        {
            Enabled = true;
        }

        /// <summary>
        /// The flag is ignored; this behaves exactly like the parameterless constructor.
        /// </summary>
        public TradeAccount(bool IsNew) : this()
        {
        }

        public string DisplayName
        {
            get { return MTSettings.GetAccountDisplayName(AccountKey); }
        }


        /// <summary>
        /// Resets peg and bracket values and rebuilds both spin lists. Name, AccountID, Enabled,
        /// ReadOnly and TA_TypePrefs are left untouched. With these defaults and a price of 20, the
        /// low bracket offset is max(0.50, 20*1/100=0.20)=0.50 and the high offset is max(1.00,
        /// 0.40)=1.00.
        /// </summary>
        public void Init()
        {
            TA_PRICE_Peg = false;
            TA_PRICE_PegUnchanged = false;
            TA_PRICE_PegOffsetFromLast = 0.01m;
            TA_PRICE_BracketLow = 0.50m;
            TA_PRICE_BracketHigh = 1.00m;
            TA_PRICE_BracketLowPT = 1m;
            TA_PRICE_BracketHighPT = 2m;
            PLCalcMethod = PLMethod.FIFO;
            InitPriceSpins();
            InitQTYSpins();
        }

        /// <summary>
        /// Each default entry is copied into a new KeyVal in a new list, so editing this account's
        /// spins does not alter the shared defaults.
        /// </summary>
        public void InitPriceSpins()
        {
            TA_PRICE_Spins = new List<KeyVal>();
            foreach (KeyVal KK in MTSettings.DEFAULT_PRICE_Spins)
            {
                TA_PRICE_Spins.Add(new KeyVal(KK.K, KK.V));
            }
        }

        public void InitQTYSpins()
        {
            TA_QTY_Spins = new List<KeyVal>();
            foreach (KeyVal KK in MTSettings.DEFAULT_QTY_Spins)
            {
                TA_QTY_Spins.Add(new KeyVal(KK.K, KK.V));
            }
        }


        /// <summary>
        /// The getter returns AccountID whenever the stored name is null or blank, so an unnamed
        /// account displays its ID.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_name)) return AccountID;
                else return _name;
            }
            // A value equal to AccountID is stored as null so the name keeps following the ID.
            // Other non-null values are trimmed, and an unchanged value returns early without
            // calling UpdateLastUsed. Example: with AccountID "123", setting "123" stores null and
            // the getter yields "123". The AccountID comparison happens before trimming, so " 123"
            // is stored as "123".
            set
            {
                if (value == AccountID) _name = null;
                else if (value != null)
                {
                    value = value.Trim();
                    if (value.Equals(_name)) return;
                }
                _name = value;
                UpdateLastUsed();
            }
        }

        /// <summary>
        /// Applies newDefault only when no custom name is set, and returns whether it did. If
        /// newDefault equals AccountID, the Name setter stores null, so the account stays unnamed
        /// and a later default can still be applied.
        /// </summary>
        public bool UpdateDefaultName(string newDefault)
        {
            if (string.IsNullOrWhiteSpace(_name) && _name != newDefault)
            {
                Name = newDefault;
                return true;
            }
            else
                return false;
        }




        /// <summary>
        /// Null when the account has no parent.
        /// </summary>
        [JsonIgnore, XmlIgnore]
        public string SiteID
        {
            get
            {
                if (Parent == null) return null;
                return Parent.SiteID;
            }
        }


        [JsonIgnore, XmlIgnore]
        public string AccountID
        {
            get
            {
                return _accountID;
            }
            // Null is accepted as is; other values are trimmed first. An unchanged value returns
            // without calling UpdateLastUsed.
            set
            {
                if (value == null)
                {
                    if (_accountID == null) return;
                }
                else
                {
                    value = value.Trim();
                    if (value.Equals(_accountID)) return;
                }
                _accountID = value;
                UpdateLastUsed();
            }
        }

        /// <summary>
        /// Key built from site and account ID. SetOrderDefaults uses it to fetch this account's
        /// positions from MTTradeManager.
        /// </summary>
        [JsonIgnore, XmlIgnore]
        public string AccountKey => MTTradeManager.GetAccountKey(SiteID, AccountID);

        public override string NodeID
        {
            // Example: parent NodeID "P1" and account "A7" give "P1~A7"; without a parent the
            // result is "~A7".
            get => $"{(Parent == null ? "" : Parent.NodeID)}~{_accountID ?? ""}";
            // Takes the text after the last '~' as the account ID, writing the field directly. It
            // skips the trimming and UpdateLastUsed done by the AccountID setter. A value with no
            // '~' leaves the account ID unchanged.
            set
            {
                if (value == null) _accountID = null;
                else
                {
                    var idx = value.LastIndexOf('~');
                    if (idx >= 0) _accountID = value.Substring(idx + 1);
                }
            }
        }

        /// <summary>
        /// The constructor sets true; the attribute alone would not.
        /// </summary>
        [DefaultValue(true)]
        public bool Enabled { get; set; }

        [DefaultValue(false)]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Returns false for a null or read-only account, otherwise true. The high-severity
        /// translated error is logged only when actionName is given, so silent checks pass null.
        /// </summary>
        public static bool AllowTrading(TradeAccount account, string actionName = null)
        {
            if (account == null) return false;
            if (account.ReadOnly)
            {
                if (!string.IsNullOrWhiteSpace(actionName))
                {
                    var msg = PRIRONOR.Util.MTTranslate.Main.GetMiscString("ACCOUNTREADONLY", $"Account \"{account.Parent.Name}: {account.Name}\" is set as Read-Only. {actionName} is not permitted unless you first turn off the Read-Only flag on SETTINGS / TRADING / ACCOUNTS", true);
                    var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, msg);
                    MTError.AddError(err);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A same-account update copies identity, flags, price settings, spin lists and replaces
        /// the type-prefs list. With fromDifferentAccount, identity, Enabled and ReadOnly are kept
        /// and type prefs are merged instead. A null source changes nothing.
        /// </summary>
        public void Update(TradeAccount source, bool fromDifferentAccount = false)
        {
            if (source == null) return;
            if (!fromDifferentAccount)
            {
                Name = source.Name;
                AccountID = source.AccountID;
                Enabled = source.Enabled;
                ReadOnly = source.ReadOnly;
            }

            TA_PRICE_Peg = source.TA_PRICE_Peg;
            TA_PRICE_PegUnchanged = source.TA_PRICE_PegUnchanged;
            TA_PRICE_PegOffsetFromLast = source.TA_PRICE_PegOffsetFromLast;
            TA_PRICE_BracketLow = source.TA_PRICE_BracketLow;
            TA_PRICE_BracketHigh = source.TA_PRICE_BracketHigh;
            TA_PRICE_BracketLowPT = source.TA_PRICE_BracketLowPT;
            TA_PRICE_BracketHighPT = source.TA_PRICE_BracketHighPT;
            PLCalcMethod = source.PLCalcMethod;
            
            // New KeyVal instances are created so the two accounts never share spin entries. A
            // null list in the source nulls ours.
            if (source.TA_QTY_Spins == null) TA_QTY_Spins = null;
            else
            {
                TA_QTY_Spins = new List<KeyVal>();
                foreach (var item in source.TA_QTY_Spins) TA_QTY_Spins.Add(new KeyVal(item.K, item.V));
            }
            if (source.TA_PRICE_Spins == null) TA_PRICE_Spins = null;
            else
            {
                TA_PRICE_Spins = new List<KeyVal>();
                foreach (var item in source.TA_PRICE_Spins) TA_PRICE_Spins.Add(new KeyVal(item.K, item.V));
            }

            // Merge: each source entry replaces the first entry of the same SymType, and entries
            // for types the source lacks survive. Example: ours has Option and Any and the source
            // has Option; the result is Any followed by a copy of the source Option.
            if (fromDifferentAccount)
            {
                if (source.TA_TypePrefs != null)
                {
                    if (TA_TypePrefs == null) TA_TypePrefs = new List<TradeAccountTypePrefs>();
                    foreach (var item in source.TA_TypePrefs)
                    {
                        var findItem = TA_TypePrefs.FirstOrDefault(X => X.SymType == item.SymType);
                        if (findItem != null) TA_TypePrefs.Remove(findItem);
                        TA_TypePrefs.Add(new TradeAccountTypePrefs(item));
                    }
                }
            }
            else
            {
                // A same-account update replaces the whole list with copies, dropping any entries
                // the source lacks.
                if (source.TA_TypePrefs == null) TA_TypePrefs = null;
                else
                {
                    TA_TypePrefs = new List<TradeAccountTypePrefs>();
                    foreach (var item in source.TA_TypePrefs) TA_TypePrefs.Add(new TradeAccountTypePrefs(item));
                }
            }
        }


        public virtual TradeAccount Copy()
        {
            return ObjectUtil.DeepClone(this);
        }


        /// <summary>
        /// Key/value pairs seeded by InitQTYSpins/InitPriceSpins. Either list may be null until
        /// Init runs, or after Update copies a null.
        /// </summary>
        public List<KeyVal> TA_QTY_Spins { get; set; }
        public List<KeyVal> TA_PRICE_Spins { get; set; }

        [DefaultValue(false)]
        public bool TA_PRICE_Peg { get; set; }

        [DefaultValue(false)]
        public bool TA_PRICE_PegUnchanged { get; set; }
        /// <summary>
        /// Init sets 0.01 even though the attribute says 0. The attribute only marks what
        /// serializers treat as the default value.
        /// </summary>
        [DefaultValue(0)]
        public decimal TA_PRICE_PegOffsetFromLast { get; set; }
        /// <summary>
        /// Fixed bracket offsets in price units. The matching PT properties are percentages of the
        /// price, and GetBracketDefaultHigh/Low use whichever offset is larger.
        /// </summary>
        [DefaultValue(0)]
        public decimal TA_PRICE_BracketLow { get; set; }
        [DefaultValue(0)]
        public decimal TA_PRICE_BracketHigh { get; set; }
        [DefaultValue(0)]
        public decimal TA_PRICE_BracketLowPT { get; set; }
        [DefaultValue(0)]
        public decimal TA_PRICE_BracketHighPT { get; set; }
        /// <summary>
        /// Lookups take the first entry matching a SymType, and an Any entry acts as the final
        /// fallback in GetTypePrefs.
        /// </summary>
        public List<TradeAccountTypePrefs> TA_TypePrefs { get; set; }

        /// <summary>
        /// Creates the list if needed, then asks the account's trade streamer for the symbol-type
        /// mask it supports. A default entry is added for each supported type not yet present, and
        /// ALL_TYPES is skipped. Existing entries are never replaced. Without a streamer, the list
        /// is only created. Example: if the mask covers Option and FutureOpt and an Option entry
        /// exists, only a FutureOpt entry is added.
        /// </summary>
        public void InitTypePrefs()
        {
            if (TA_TypePrefs == null) TA_TypePrefs = new List<TradeAccountTypePrefs>();
            var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(this, null);
            if (streamer != null)
            {
                var ticketSettings = streamer.GetTradeTicketSettings(AccountID, SymbolType.Any);
                var supportedSymType = ticketSettings.SettingsSymbolType;
                foreach (SymbolType symType in Enum.GetValues(typeof(SymbolType)))
                {
                    if ((supportedSymType & symType) == 0 || TA_TypePrefs.Exists(X => X.SymType == symType) ||
                            symType == SymbolType.ALL_TYPES)
                        continue;
                    var newTypePrefs = new TradeAccountTypePrefs(symType);
                    TA_TypePrefs.Add(newTypePrefs);
                }
            }
        }

        /// <summary>
        /// A non-blank symbol is classified with MTSymbolContract.GetSymbolType before the same
        /// fallback lookup.
        /// </summary>
        public TradeAccountTypePrefs GetTypePrefs(string symbol)
        {
            // A blank symbol is looked up as SymbolType.Any, the general fallback entry.
            if (string.IsNullOrWhiteSpace(symbol)) return GetTypePrefs(SymbolType.Any);
            else return GetTypePrefs(MTSymbolContract.GetSymbolType(symbol));
        }

        /// <summary>
        /// Lookup order: the exact type, then Option for FutureOpt, then Any. Returns null if none
        /// match or the list is null. Example: a FutureOpt request with only Option and Any entries
        /// yields the Option entry.
        /// </summary>
        public TradeAccountTypePrefs GetTypePrefs(SymbolType symType)
        {
            if (TA_TypePrefs == null) return null;
            var typePrefs = TA_TypePrefs.FirstOrDefault(X => X.SymType == symType);
            if (typePrefs == null && symType == SymbolType.FutureOpt) typePrefs = TA_TypePrefs.FirstOrDefault(X => X.SymType == SymbolType.Option);
            if (typePrefs == null) typePrefs = TA_TypePrefs.FirstOrDefault(X => X.SymType == SymbolType.Any);
            return typePrefs;
        }


        [DefaultValue(PLMethod.FIFO)]
        public PLMethod PLCalcMethod
        {
            get => _plCalcMethod;
            set
            {
                _plCalcMethod = value;
            }
        }



        /// <summary>
        /// Fills blank fields of the order's leg in a fixed order. Price comes first, because stop
        /// prices and derived quantities need it. Then order type, TIF, instructions and routing,
        /// then side, a second price attempt, type-specific stop and limit prices, and finally
        /// quantity. Returns false when there is no leg, or when neither a quantity nor a price to
        /// derive one from is available. currentPegMode picks which quote supplies the price.
        /// </summary>
        public bool SetOrderDefaults(IOrder order, string QuoteStreamerID = null, PRIRONOR.Trading.PricePegMode currentPegMode = PricePegMode.None, bool OnlyInitialized=false)
        {
            var leg = order.GetLeg(-1);
            if (leg == null) return false;
            PRIRONOR.Shared.MTSymbolContract symContract;

            // Without an explicit quote source, the parent's quote source is used; it stays null
            // when there is no parent.
            if (string.IsNullOrWhiteSpace(QuoteStreamerID)) QuoteStreamerID = Parent?.QuoteSourceID;

            bool retVal = true;
            // A blank symbol still gets a default contract, so symbol-type lookups and price
            // rounding have something to work with.
            if (string.IsNullOrWhiteSpace(leg.Symbol)) symContract = new PRIRONOR.Shared.MTSymbolContract();
            else symContract = new PRIRONOR.Shared.MTSymbolContract(leg.Symbol);

            // Direction for PriceRound: -1 when the last update carries both BidCorrect and
            // BidChange, 1 when it carries both AskCorrect and AskChange, otherwise 0. Only
            // concrete Order instances carry update flags; other IOrder types keep None.
            int isBuy = 0;
            OrderUpdateType updateType = OrderUpdateType.None;
            if (order is Order)
            {
                updateType = (order as Order)._lastUpdateType;
                if ((updateType & (OrderUpdateType.BidCorrect | OrderUpdateType.BidChange)) == (OrderUpdateType.BidCorrect | OrderUpdateType.BidChange)) isBuy = -1;
                else if ((updateType & (OrderUpdateType.AskCorrect | OrderUpdateType.AskChange)) == (OrderUpdateType.AskCorrect | OrderUpdateType.AskChange)) isBuy = 1;
            }

            // fill all from prefs if no prefs default to account level prefs

            if (TA_TypePrefs == null) InitTypePrefs();
            // If no entry matches even through fallback, a fresh default entry is used without
            // being added to the list. typePrefs is therefore never null below, and the TA_QTY_*
            // reads depend on that.
            var typePrefs = GetTypePrefs(symContract.SymbolType);
            if (typePrefs == null) typePrefs = new TradeAccountTypePrefs(symContract.SymbolType);

            // A quote is looked up only when the leg has no limit price and has a symbol. Live L1
            // data from the quote streamer is tried first, then stored symbol data.
            decimal price = leg.LimitPrice;
            SymbolData symData = null;
            if (price == 0 && !string.IsNullOrWhiteSpace(leg.Symbol))
            {
                var quoteStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(QuoteStreamerID, null, null, OnlyInitialized, "TradeSettingUser.SetOrderDefaults");
                if (quoteStreamer != null)
                {
                    symData = quoteStreamer.GetSymbolDataForL1(leg.Symbol);
                }
                if (symData == null)
                {
                    symData = SData.Current.FindSymbolItem(leg.Symbol, true);
                    if (symData != null)
                    {
                        // Stored quotes older than four days before the synced UTC time are
                        // discarded rather than priced from.
                        if (symData.QuoteDate < MTSettings.UtcNowSynced.AddDays(-4)) symData = null;
                    }
                }
                if (symData != null)
                {
                    try
                    {
                        // A peg mode picks its quote directly. Otherwise the masked update flags
                        // must equal a single flag to choose a quote. Example:
                        // BidCorrect|BidChange matches no case, so price stays 0 and falls through
                        // to Last below.
                        switch (currentPegMode)
                        {
                            case PricePegMode.Bid: price = (decimal)symData.Bid; break;
                            case PricePegMode.Ask:
                                price = (decimal)symData.Ask;
                                break;
                            case PricePegMode.Last: price = (decimal)symData.Last; break;
                            default:

                                switch (updateType & (OrderUpdateType.BidCorrect | OrderUpdateType.BidChange | OrderUpdateType.AskChange | OrderUpdateType.AskCorrect | OrderUpdateType.LastChange))
                                {
                                    case OrderUpdateType.BidCorrect: price = (decimal)symData.Bid; break;
                                    case OrderUpdateType.AskCorrect: price = (decimal)symData.Ask; break;
                                    case OrderUpdateType.LastChange: price = (decimal)symData.Last; break;
                                }
                                break;
                        }
                        // A zero or negative choice falls back to the last trade price.
                        if (price <= 0) price = (decimal)symData.Last;
                    }
                    catch (Exception exx)
                    {
                        // A failed conversion is logged with the quote values. Price keeps
                        // whatever it held before the failure and execution continues.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                            details: $"currentPegMode={currentPegMode}, updateType={updateType}, Bid={symData.Bid}, Ask={symData.Ask}, Last={symData.Last}",
                            exception: exx);
                    }
                }
            }
            // Runs even when price is still 0. The second price attempt further down is not
            // rounded this way.
            price = PRIRONOR.Shared.MTUtil.PriceRound(price, isBuy, symContract);



            // The leg's quantity counts as available only when the update carries the Quantity
            // flag; otherwise it starts at 0 so the quantity block can derive one. Flattening
            // applies only to a positive leg quantity.
            var avail = (updateType & OrderUpdateType.Quantity) == 0 ? 0 : leg.Quantity;
            MTTradePosition actPosition = null;
            var isForFlatten = updateType.HasFlag(OrderUpdateType.Flatten);
            bool doFlatten = leg.Quantity > 0 & isForFlatten;


            // Order type comes from prefs, with Limit as the final fallback when prefs give None.
            if (leg.OrderType == OrderType.None)
            {
                if (typePrefs != null)
                {
                    leg.OrderType = typePrefs.DefOrderType;
                }
                if (leg.OrderType == OrderType.None) leg.OrderType = OrderType.Limit;
            }

            if (leg.TIF == OrderTimeInForce.None && typePrefs != null) leg.TIF = typePrefs.DefOrderTIF;

            // Special instructions are overwritten unless the leg marks them as explicitly set.
            if (!leg.SpInstructionsSET && typePrefs != null) leg.SpInstructions = typePrefs.DefOrderSpInst;
            // For a flatten, routing is cleared unless prefs keep the selected route, so the
            // default route below takes over.
            if (isForFlatten && typePrefs != null && !typePrefs.L2SetRouteToSelectedID) leg.Routing = null;
            if (string.IsNullOrWhiteSpace(leg.Routing) && typePrefs != null)
            {
                leg.Routing = typePrefs.DefRoute;
            }

            OrderUpdateType actOrderType = 0;
           

            bool isBid = false, isAsk = false;
            if (order is Order)
            {
                // Same flags as above; isBid corresponds to isBuy == -1 and isAsk to isBuy == 1.
                actOrderType = (order as Order)._lastUpdateType;
                isBid = (actOrderType & (OrderUpdateType.BidCorrect | OrderUpdateType.BidChange)) == (OrderUpdateType.BidCorrect | OrderUpdateType.BidChange);
                isAsk = (actOrderType & (OrderUpdateType.AskCorrect | OrderUpdateType.AskChange)) == (OrderUpdateType.AskCorrect | OrderUpdateType.AskChange);
            }
            // The side is recomputed on a bid or ask click even if already set, unless the update
            // carries its own action (a dropped position); otherwise it is only filled when missing.
            if (((isAsk || isBid) && (actOrderType & OrderUpdateType.Action) == 0) || leg.Action == OrderAction.None)
            {
                // actPosition is always null here, so the account's positions are fetched and the
                // first with an exactly matching symbol is used.
                if (actPosition == null)
                {
                    var positions = MTTradeManager.Current.GetPositions(AccountKey);
                    if (positions != null) actPosition = positions.Items.FirstOrDefault(X => X.Symbol == leg.Symbol);
                }

                // Only the branch with no bid or ask click reads this flag; clicks use actPosition
                // directly.
                var useAccountPos = actPosition != null && typePrefs.TA_QTY_UseAccountPos;
                switch (symContract.SymbolType)
                {
                    // Options: a bid click gives BuyOpen when short or flat, otherwise BuyClose,
                    // including when there is no position. An ask click gives SellClose when
                    // short, otherwise SellOpen. Example: long 5 contracts plus a bid click gives
                    // BuyClose.
                    case SymbolType.Option:
                        {
                            if (isBid)
                            {
                                if (actPosition != null && (actPosition.IsShort || actPosition.QTY == 0)) leg.Action = OrderAction.BuyOpen;
                                else leg.Action = OrderAction.BuyClose;
                            }
                            else if (isAsk)
                            {
                                if (actPosition != null && actPosition.IsShort) leg.Action = OrderAction.SellClose;
                                else leg.Action = OrderAction.SellOpen;
                            }
                            else
                            {
                                if (useAccountPos && (actPosition.IsShort || actPosition.QTY == 0)) leg.Action = OrderAction.BuyOpen;
                                else leg.Action = OrderAction.SellOpen;
                            }
                        }
                        break;
                    // Other types: a bid click gives Buy when short or flat, otherwise Cover. An
                    // ask click gives Short when short, otherwise Sell. With no click, a non-zero
                    // position with account-position use enabled gives Short when short or Cover
                    // when long; anything else gives Sell.
                    default:
                        {
                            if (isBid)
                            {
                                if (actPosition != null && (actPosition.IsShort || actPosition.QTY == 0)) leg.Action = OrderAction.Buy;
                                else leg.Action = OrderAction.Cover;
                            }
                            else if (isAsk)
                            {
                                if (actPosition != null && actPosition.IsShort) leg.Action = OrderAction.Short;
                                else leg.Action = OrderAction.Sell;
                            }
                            else
                            {
                                if (useAccountPos && actPosition.QTY != 0)
                                {
                                    if (actPosition.IsShort) leg.Action = OrderAction.Short;
                                    else leg.Action = OrderAction.Cover;
                                }
                                else leg.Action = OrderAction.Sell;
                            }
                        }
                        break;
                }
            }



            // Second attempt when no price was found. Live L1 is fetched again only if nothing was
            // found before. Here peg Bid takes the ask and peg Ask takes the bid, and without a
            // peg buys take the ask, sells the bid and others the last price.
            if (price == 0)
            {
                if (symData == null)
                { 
                    var quoteStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(QuoteStreamerID, null, null, OnlyInitialized, "SetOrderDefaults2");
                    if (quoteStreamer != null)
                    {
                        symData = quoteStreamer.GetSymbolDataForL1(leg.Symbol);
                    }
                }

                if (symData != null)
                {
                    switch (currentPegMode)
                    {
                        case PricePegMode.Bid: price = symData.Ask.ToDecimal(); break;
                        case PricePegMode.Ask: price = symData.Bid.ToDecimal(); break;
                        case PricePegMode.Last: price = symData.Last.ToDecimal(); break;
                        default:
                            if (leg.IsBuy) price = symData.Ask.ToDecimal();
                            else if (leg.IsSell) price = symData.Bid.ToDecimal();
                            else price = symData.Last.ToDecimal();
                            break;
                    }
                }
            }
            switch (leg.OrderType)
            {
                // Stop defaults to the high bracket on an ask click, otherwise the low bracket.
                // Example: price 20, BracketHigh 1.00, HighPT 2 gives 20+max(1.00, 0.40)=21.00
                // before tick snapping.
                case OrderType.StopLimit:
                    {
                        if (leg.StopPrice == 0)
                        {
                            if (isAsk)
                                leg.StopPrice = GetBracketDefaultHigh(symData, leg.Symbol, price);
                            else
                                leg.StopPrice = GetBracketDefaultLow(symData, leg.Symbol, price);
                        }
                    }
                    break;
                // When the stop was unset, it is derived as for StopLimit and also copied into
                // LimitPrice.
                case OrderType.Market:
                    {
                        if (leg.StopPrice == 0)
                        {
                            if (isAsk)
                                leg.StopPrice = GetBracketDefaultHigh(symData, leg.Symbol, price);
                            else
                                leg.StopPrice = GetBracketDefaultLow(symData, leg.Symbol, price);
                            leg.LimitPrice = leg.StopPrice;
                        }
                    }
                    break;
                // Stop defaults to the low bracket and the limit to the high bracket, each only if
                // it is zero.
                case OrderType.StopMarket:
                    {
                        if (leg.StopPrice == 0)
                        {
                            leg.StopPrice = GetBracketDefaultLow(symData, leg.Symbol, price);
                        }
                        if (leg.LimitPrice == 0) leg.LimitPrice = GetBracketDefaultHigh(symData, leg.Symbol, price);
                    }
                    break;
                // StopPrice holds a trailing distance rather than a price: the gap between the
                // bracket price and price. Buys use the high bracket, others the low. Passing null
                // symData makes the bracket helpers look up tick size from stored symbol data.
                // Example: price 20 with low 0.50/1% gives 19.50, a distance of 0.50.
                case OrderType.TStop:
                    {
                        decimal price2, price3;

                        if (leg.StopPrice == 0)
                        {
                            if (leg.IsBuy)
                            {
                                price2 = GetBracketDefaultHigh(null, leg.Symbol, price);
                                price3 = price2 - price;
                            }
                            else
                            {
                                price2 = GetBracketDefaultLow(null, leg.Symbol, price);
                                price3 = price - price2;
                            }
                            // The distance is set only when both values are non-zero; the limit
                            // price is cleared either way.
                            if (price2 != 0 && price3 != 0)
                                leg.StopPrice = price3;
                            leg.LimitPrice = 0;
                        }
                    }
                    break;
                case OrderType.Limit:
                    {
                        // Overwrites any existing limit price with the computed price. Display
                        // size comes from prefs only if unset.
                        leg.LimitPrice = price;
                        if (!leg.DisplaySize.HasValue) leg.DisplaySize = typePrefs.DefDisplaySize;
                    }
                    break;
                default:
                    leg.LimitPrice = price;
                    break;
            }


            // A Reverse update moves the leg's quantity into aval and zeroes the leg so the block
            // below runs. If portfolio-position use is enabled, aval then skips the portfolio
            // search and becomes the available quantity.
            decimal aval = 0;

            if ((updateType & OrderUpdateType.Reverse) != 0)
            {
                aval = leg.Quantity;
                leg.Quantity = 0;
            }

            // Runs when the leg has no quantity or is being flattened.
            if (leg.Quantity == 0 || doFlatten)
            {
                if (!string.IsNullOrWhiteSpace(leg.Symbol))
                {
                    if (avail == 0 && typePrefs.TA_QTY_UseAccountPos)
                    {
                        if (actPosition == null)
                        {
                            var positions = MTTradeManager.Current.GetPositions(AccountKey);
                            if (positions != null) actPosition = positions.Items.FirstOrDefault(X => X.Symbol == leg.Symbol);
                        }
                    }
                    // The position's absolute size is used, and its cost multiplier is copied to
                    // the leg for later value calculations.
                    if (avail == 0 && typePrefs.TA_QTY_UseAccountPos)
                    {
                        if (actPosition != null)
                        {
                            avail = Math.Abs(Convert.ToDecimal(actPosition.QTY));
                            leg.CostMultiplier = actPosition.CostMultiplier;
                        }
                    }

                    // Searches the open portfolio windows holding the symbol; the first non-zero
                    // holding wins.
                    if (avail == 0 && typePrefs.TA_QTY_UsePortfolioPos)
                    {
                        if (aval == 0)
                        {
                            decimal aval2;
                            aval2 = 0;

                            var portArr = MTSettings.CurrentApp.FindOpenPort(leg.Symbol);
                            if (portArr != null && portArr.Count > 0)
                            {
                                foreach (var item in portArr)
                                {
                                    if (!(item is PortfolioWindow)) continue;
                                    var port = (item as PortfolioWindow).Portfolio;
                                    if (port == null) continue;
                                    var portItem = port.GetSymbol(leg.Symbol);
                                    if (portItem != null && portItem.QTY != 0)
                                    {
                                        aval = (decimal)portItem.QTY;
                                        break;
                                    }
                                }
                                if (aval == 0 && aval2 != 0) aval = aval2;
                            }
                        }
                        avail = Math.Abs(aval);
                    }
                }
                // With no available quantity, one is derived from the trade value: value / price /
                // cost multiplier. Example: 10000 / 37 / 1 = 270.27. With a rounding step of 100,
                // Lower gives 200, Upper gives 300, and Auto gives 300, since 29.73 is nearer than
                // 70.27. The result is then clamped to [QtyMin, QtyMax]. A TransValue of 0 leaves
                // 0, which becomes QtyMin.
                if (avail == 0 && price > 0)
                {
                    if (price > 0 && typePrefs.TA_QTY_TransValue > 0) avail = typePrefs.TA_QTY_TransValue / price / (decimal)leg.CostMultiplier;

                    {
                        // The step is floored at 0.000001 so a zero setting cannot cause a
                        // divide-by-zero in the modulo.
                        var roundTo = Math.Max(0.000001m, typePrefs.TA_QTY_RoundingToValue);
                        var modVal = avail % roundTo;
                        if (modVal != 0)
                        {
                            switch (typePrefs.TA_QTY_RoundingType)
                            {
                                case OrderQtyRounding.LowerRounding: avail = (long)(avail / roundTo) * roundTo; break;
                                case OrderQtyRounding.UpperRounding: avail = ((long)(avail / roundTo) + 1) * roundTo; break;
                                case OrderQtyRounding.AutoRounding:
                                    var lowRes = (long)(avail / roundTo) * roundTo;
                                    var hiRes = ((long)(avail / roundTo) + 1) * roundTo;
                                    // Ties go to the upper value because the comparison is strict.
                                    if (Math.Abs(avail - lowRes) < Math.Abs(avail - hiRes)) avail = lowRes;
                                    else avail = hiRes;
                                    break;
                            }
                        }
                    }
                    avail = Math.Max(avail, typePrefs.TA_QTY_QtyMin);
                    avail = Math.Min(avail, typePrefs.TA_QTY_QtyMax);
                }
                else
                if (avail == 0)
                {
                    // No price and no quantity source: false is returned and the leg's quantity is
                    // left unchanged.
                    retVal = false;
                }
            }
            // A flatten never exceeds the leg's own size. Example: leg 100 with a position of 250
            // gives 100.
            if (doFlatten) avail = Math.Min(Math.Abs(leg.Quantity), Math.Abs(avail));
            // A zero quantity is never written, and the global switch suppresses writing entirely
            // without changing the return value.
            if (!MTSettings.TRADE_DoNotDefaultQTY && avail != 0) leg.Quantity = avail;
            return retVal;

        }

        /// <summary>
        /// Reports which offset GetBracketDefaultHigh would use: Offset when the fixed amount is
        /// larger, otherwise OffsetPT, including ties. Example: last 100, High 1.00, HighPT 2: 2.00
        /// beats 1.00, so OffsetPT.
        /// </summary>
        public PricePegMode GetBracketDefaultHighOffsetType(decimal lastPrice)
        {

            if (TA_PRICE_BracketHigh > lastPrice * TA_PRICE_BracketHighPT / 100)
                return PricePegMode.Offset;
            else
                return PricePegMode.OffsetPT;
        }

        /// <summary>
        /// Same choice for the low side, using BracketLow and BracketLowPT.
        /// </summary>
        public PricePegMode GetBracketDefaultLowOffsetType(decimal lastPrice)
        {
            if (TA_PRICE_BracketLow > lastPrice * TA_PRICE_BracketLowPT / 100)
                return PricePegMode.Offset;
            else
                return PricePegMode.OffsetPT;
        }


        /// <summary>
        /// Adds the larger of the fixed and percentage offsets to lastPrice. Tick size comes from
        /// the argument, else symData, else a stored symbol lookup. The result is truncated toward
        /// zero to a tick multiple. Example: 21.10 with tick 0.25 gives 21.00. Any snapping
        /// exception is swallowed and the unsnapped price is returned.
        /// </summary>
        public decimal GetBracketDefaultHigh(SymbolData symData, string symbol, decimal lastPrice, decimal MinTickSize = 0)
        {
            decimal newPrice = lastPrice + Math.Max(TA_PRICE_BracketHigh, lastPrice * TA_PRICE_BracketHighPT / 100);
            if (MinTickSize == 0)
            {
                if (symData == null && !string.IsNullOrWhiteSpace(symbol)) symData = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbol, true);
                if (symData != null) MinTickSize = (decimal)symData.MinTickSize;
            }
            if (MinTickSize != 0)
            {
                try
                {
                    newPrice = (long)(newPrice / MinTickSize) * MinTickSize;
                }
                catch (Exception exx)
                {
                }
            }
            return newPrice;
        }

        public decimal GetBracketDefaultLow(SymbolData symData, string symbol, decimal lastPrice, decimal MinTickSize = 0)
        {
            // The result never drops below half of lastPrice. Example: last 0.60 with a 0.50
            // offset gives 0.10, which is raised to 0.30. The tick snapping then truncates exactly
            // as in GetBracketDefaultHigh.
            decimal newPrice = lastPrice - Math.Max(TA_PRICE_BracketLow, lastPrice * TA_PRICE_BracketLowPT / 100);
            if (newPrice < lastPrice / 2) newPrice = lastPrice / 2;
            if (MinTickSize == 0)
            {
                if (symData == null && !string.IsNullOrWhiteSpace(symbol)) symData = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbol, true);
                if (symData != null) MinTickSize = (decimal)symData.MinTickSize;
            }
            if (MinTickSize != 0)
            {
                try
                {
                    newPrice = (long)(newPrice / MinTickSize) * MinTickSize;
                }
                catch (Exception exx)
                {
                }
            }
            return newPrice;
        }
    }
}

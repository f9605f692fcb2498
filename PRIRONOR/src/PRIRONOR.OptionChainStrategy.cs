/*
 * Turns an option chain into left and right columns of grouped contracts for display as listings,
 * vertical or calendar spreads, straddles, strangles or buy-writes, and supplies the center-column
 * captions and values shown between the two columns. Callers set the filter properties (chain
 * type, side, strike range, expirations, spread width, near-money count) and then call Recalc.
 * Recalc narrows the chain's contracts in stages and rebuilds the two shared group lists while
 * holding a lock on the instance. Each row index pairs the left group's contract with the right
 * group's contract at the same index, and GetCenterStaticValue and GetCenterDynamicValue take such
 * a pair. GetSpreads, GetStrikes and GetExpirations read the whole unfiltered chain to offer
 * choices for those properties.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
    /// <summary>
    /// Recalc, Clear, the group readers and the center-value methods lock on the instance around
    /// the group lists, so they cannot interleave with a rebuild; the settings fields and
    /// properties are read and written without that lock.
    /// </summary>
    public class OptionChainStrategy
    {
        /// <summary>
        /// One titled column block. Options holds one contract per row and may hold nulls where a
        /// row has a contract only on the other side, so left and right groups built together stay
        /// aligned by index.
        /// </summary>
        public class SideGroup
        {
            public List<MTSymbolContract> Options = new List<MTSymbolContract>();
            /// <summary>
            /// Placeholder title; every group that Recalc builds gets its own header before it is
            /// added.
            /// </summary>
            public string Header = "---";
        }

        /// <summary>
        /// Index 0 is the left column and index 1 the right. Recalc fills both, and at its end it
        /// may replace index 1 with a new list when the right side came out empty.
        /// </summary>
        List<SideGroup>[] sideList = new List<SideGroup>[2];
        /// <summary>
        /// Holds the last sorted result of GetSpreads; it is the same list object that GetSpreads
        /// returned.
        /// </summary>
        List<decimal> _Spreads = new List<decimal>();

        /// <summary>
        /// Strike format for dictionary keys: up to five decimals, no trailing zeros and no group
        /// separators, so 100m gives "100" and 2.50m gives "2.5". It is applied without a culture
        /// argument, so the current culture's decimal separator is used; this is consistent because
        /// keys and lookups are built in the same run.
        /// </summary>
        private string DictPriceFormat = "#.#####";
        /// <summary>
        /// Date format for the ListByStrike center column, set to "MMM dd, yy" by Recalc. While it
        /// is still null, GetCenterStaticValue formats with the culture's general date-and-time
        /// pattern.
        /// </summary>
        private string LongDateFormatYY = null;

        /// <summary>
        /// When false, weekly expirations are dropped, except where Recalc forces weeklies back in:
        /// a specific chosen date, the leaps filter, and calendar spreads, which apply this setting
        /// per leg instead.
        /// </summary>
        public bool IncludeWeeklies { get; set; } = true;

        /// <summary>
        /// Strike filter. Center needs a nonzero StrikeValue; Near and NM keep NearMoneyNumStrikes
        /// strikes on each side of the underlying price.
        /// </summary>
        public OptionStrikeRange StrikeRange = OptionStrikeRange.All;
        public decimal StrikeValue = 0;
        /// <summary>
        /// First expiration filter. None means only ExpirationValue, and Recalc refuses None while
        /// ExpirationValue is still DateTime.MinValue.
        /// </summary>
        public OptionExpirationType ExpirationType = OptionExpirationType.All;
        public DateTime ExpirationValue = DateTime.MinValue;
        /// <summary>
        /// Second-leg expiration filter, read only for CalendarSpreads. If it is left as None with
        /// no date, Recalc copies the first filter into it.
        /// </summary>
        public OptionExpirationType ExpirationType2 = OptionExpirationType.All;
        public DateTime ExpirationValue2 = DateTime.MinValue;
        /// <summary>
        /// Strike distance between the legs for vertical spreads and strangles. Recalc replaces 0
        /// with 1 and keeps that value in the field.
        /// </summary>
        public decimal SpreadValue = 0;
        /// <summary>
        /// Number of strikes kept on each side of the underlying for Near and NM. Recalc raises any
        /// value below 1 to 1 and keeps it.
        /// </summary>
        public int NearMoneyNumStrikes = 0;
        /// <summary>
        /// Source of all contracts. When it is null, Recalc returns false and the Get list methods
        /// return empty lists.
        /// </summary>
        public readonly OptionChain Chain = null;

        /// <summary>
        /// Creates both side lists up front, because Clear and Recalc index into them directly. The
        /// chain argument may be null.
        /// </summary>
        public OptionChainStrategy(OptionChain chain)
        {
            IncludeNSOptions = false;
            Chain = chain;
            sideList[0] = new List<SideGroup>();
            sideList[1] = new List<SideGroup>();
        }

        /// <summary>
        /// Selects how Recalc groups contracts and which captions and values the center columns
        /// show.
        /// </summary>
        public OptionChainType ChainType { get; set; }

        /// <summary>
        /// Chooses which contracts appear in listings and spreads. Recalc turns CallAndPut into
        /// Call for vertical and calendar spreads, buy-writes always use calls, and straddles and
        /// strangles are not filtered by it.
        /// </summary>
        public OptionSide Side { get; set; }

        /// <summary>
        /// When true, non-standard contracts stay in ListByCalendar and ListByStrike results and
        /// get a " *" mark in the center column. Every other chain type keeps standard contracts
        /// only.
        /// </summary>
        public bool IncludeNSOptions { get; set; }

        /// <summary>
        /// Returns a copy of the left group list taken under the lock, so a later Recalc does not
        /// empty the returned list. The group objects inside are the same instances that Recalc
        /// built.
        /// </summary>
        public List<SideGroup> GetOptionsLeft()
        {
            lock (this) return sideList[0]?.ToList();
        }

        public List<SideGroup> GetOptionsRight()
        {
            lock (this) return sideList[1]?.ToList();
        }

        /// <summary>
        /// True when the left column holds at least one group. After Recalc it is false whenever
        /// everything ended up on the right, as happens for single-side listings and buy-writes.
        /// </summary>
        public bool HasLeft
        {
            get
            {
                lock (this) return sideList[0] != null && sideList[0].Count > 0;
            }
        }

        public bool HasRight
        {
            get
            {
                lock (this) return sideList[1] != null && sideList[1].Count > 0;
            }
        }

        /// <summary>
        /// Reports, as combined flags, which sides can be chosen for the current chain type.
        /// Listings allow calls, puts or both, and vertical and calendar spreads allow calls or
        /// puts. All other types return the zero value, since they choose their sides themselves.
        /// </summary>
        public OptionSide GetSides()
        {
            switch (ChainType)
            {
                case OptionChainType.ListByCalendar: case OptionChainType.ListByStrike: return OptionSide.Call | OptionSide.Put | OptionSide.CallAndPut;
                case OptionChainType.VerticalSpreads: case OptionChainType.CalendarSpreads: return OptionSide.Call | OptionSide.Put;
                default: return default(OptionSide);
            }
        }

        /// <summary>
        /// Collects every distinct strike difference found within a single expiration across the
        /// whole unfiltered chain, sorts the widths ascending and caches them in _Spreads. Every
        /// pair of strikes is compared, so the work grows with the square of the strike count per
        /// expiration. Example: strikes 100, 105 and 110 in one expiration give 5, 10 and 5, which
        /// the set reduces to 5 and 10.
        /// </summary>
        public List<decimal> GetSpreads()
        {
            lock (this)
            {
                // Without a chain there is nothing to compute, and _Spreads keeps its previous
                // contents.
                if (Chain == null) return new List<decimal>();
                var effectiveExpirations = Chain.Options
                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                HashSet<decimal> spreads = new HashSet<decimal>();

                foreach (DateTime Exp in effectiveExpirations)
                {
                    var strikes = Chain.Options.Where(O => O.ExpireDate == Exp).OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();
                    // Pairs each strike with every higher strike. Because the list is sorted and
                    // distinct, every difference is positive.
                    for (int i = 0; i < strikes.Count - 1; ++i)
                    {
                        for (int j = i + 1; j < strikes.Count; ++j)
                        {
                            spreads.Add(strikes[j] - strikes[i]);
                        }
                    }
                }

                // The caller receives the cached field itself, so any change the caller makes to
                // the returned list also changes _Spreads.
                _Spreads = spreads.ToList();
                _Spreads.Sort();
                return _Spreads;
            }
        }

        /// <summary>
        /// Returns every distinct strike in the chain in ascending order, ignoring all filter
        /// settings.
        /// </summary>
        public List<decimal> GetStrikes()
        {
            lock (this)
            {
                if (Chain == null) return new List<decimal>();
                var effectiveStrikes = Chain.Options
                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();
                return effectiveStrikes;
            }
        }

        /// <summary>
        /// Returns every distinct expiration in the chain in ascending order, ignoring all filter
        /// settings, including IncludeWeeklies.
        /// </summary>
        public List<DateTime> GetExpirations()
        {
            lock (this)
            {
                if (Chain == null) return new List<DateTime>();
                var effectiveExpirations = Chain.Options
                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                return effectiveExpirations;
            }
        }

        /// <summary>
        /// Rebuilds both side lists from the chain and the current settings. It returns true when
        /// it runs to the end, and false when the chain is missing, the settings are incomplete or
        /// an exception is caught. It works in stages: it filters the flat contract list by
        /// standard status, strike range, expiration and side, then indexes the remaining contracts
        /// in a dictionary. It then walks strikes, expirations and symbols to build index-aligned
        /// left and right groups for the chosen chain type. A true result can still leave both
        /// lists empty when nothing matched.
        /// </summary>
        public bool Recalc()
        {
            // This check runs before the lock is taken and before Clear, so a missing chain
            // returns without touching the existing groups.
            if (Chain == null) return false;
            // Done before the lock and written back to the field, so a near-money count of 0 or
            // less behaves as 1 and stays 1.
            if (NearMoneyNumStrikes < 1) NearMoneyNumStrikes = 1;
            lock (this)
            {
                // Used only to decide whether expiration headers get the " (W)" mark.
                bool isUsOption = false;
                if (!String.IsNullOrWhiteSpace(Chain.Symbol))
                {
                    isUsOption = new MTSymbolContract(Chain.Symbol).IsUS;
                }
                MTSymbolContract contract = null;
                try
                {
                    // Yields "MMM dd, yy". It is set on every run, so the ListByStrike center
                    // column shows two-digit years from the first Recalc on.
                    LongDateFormatYY = "MMM dd, yyyy".Replace("yyyy", "yy");
                    // Clears before validation, so a rejected configuration leaves both columns
                    // empty instead of keeping the previous result.
                    Clear();
                    if (Chain == null || ChainType == OptionChainType.Unknown || ((StrikeRange == OptionStrikeRange.Center) && StrikeValue == (decimal)0) || (ExpirationType == OptionExpirationType.None && ExpirationValue == DateTime.MinValue))
                    {
                        return false;
                    }
                    // With no second-leg filter, the second leg uses the first one's filter. The
                    // pairing loop later skips equal dates, so a single specific date on both legs
                    // produces no groups.
                    if (ChainType == OptionChainType.CalendarSpreads && ExpirationType2 == OptionExpirationType.None && ExpirationValue2 == DateTime.MinValue)
                    {
                        ExpirationType2 = ExpirationType;
                        ExpirationValue2 = ExpirationValue;
                    }
                    // Spread keys carry no call/put part, so each spread needs a single side, and
                    // "both" becomes calls. This changes the Side property itself.
                    if (ChainType == OptionChainType.VerticalSpreads || ChainType == OptionChainType.CalendarSpreads)
                        if (Side == OptionSide.CallAndPut) Side = OptionSide.Call;

                    // Copy of the chain's contracts. Each step below replaces it with a narrower
                    // list, and the per-type branches index into its final form by position.
                    var effectiveOptions = Chain.Options.ToList();
                    // Decimal copy of the underlying price, used by the strike filters in steps 2
                    // and in the VerticalSpreads branch; ListByStrike and RestrictNearMoneyStrikes
                    // convert Chain.UnderlyingPrice themselves.
                    decimal UnderlyingPrice = Convert.ToDecimal(Chain.UnderlyingPrice);

                    // STEP 1 - Standard/non-standard options
                    if (IncludeNSOptions == false || (ChainType != OptionChainType.ListByCalendar && ChainType != OptionChainType.ListByStrike))
                    {
                        // Non-standard contracts survive only when IncludeNSOptions is set and the
                        // type is a listing. Spreads, straddles, strangles and buy-writes always
                        // drop them.
                        effectiveOptions = effectiveOptions.Where(O => O.IsStandard == true).ToList();
                    }

                    // STEP 2 - Strike price near-ness (but do not reduce the Vertical Spread options)
                    if (ChainType != OptionChainType.VerticalSpreads)
                    {
                        // Vertical spreads skip this step, so the second leg, found at a strike
                        // offset by SpreadValue, stays in the list even when it lies outside the
                        // range. Their range is applied to the first leg's strikes later. CallPut
                        // true marks a call and false a put.
                        switch (StrikeRange)
                        {
                            case OptionStrikeRange.All:
                                // All strikes, do not eliminate anyything
                                break;
                            case OptionStrikeRange.Center:
                                // Exact match only; a StrikeValue of 0 with Center was already
                                // rejected above.
                                effectiveOptions = effectiveOptions.Where(O => O.StrikePrice == StrikeValue).ToList();
                                break;
                            case OptionStrikeRange.ITM:
                                // In the money means calls at or below the underlying and puts at
                                // or above it. With the underlying at 101.5, a 100 call and a 102
                                // put stay, while a 102 call and a 100 put are removed.
                                effectiveOptions = effectiveOptions.Where(O =>
                                    ((O.StrikePrice <= UnderlyingPrice && O.CallPut == true) ||
                                    (O.StrikePrice >= UnderlyingPrice && O.CallPut == false))).ToList();
                                break;
                            case OptionStrikeRange.ATM:
                                // Keeps strikes at or above the underlying price for calls and
                                // puts alike.
                                effectiveOptions = effectiveOptions.Where(O => O.StrikePrice >= UnderlyingPrice).ToList();
                                break;
                            case OptionStrikeRange.Near:
                            // Near-money trimming works on built rows, not on contracts.
                            // ListByStrike limits its strikes itself, and the other types call
                            // RestrictNearMoneyStrikes after building each group.
                            case OptionStrikeRange.NM:
                                break;
                            case OptionStrikeRange.OTM:
                                // Out of the money means calls strictly above the underlying and
                                // puts strictly below it, so a strike exactly at the price is kept
                                // for neither side.
                                effectiveOptions = effectiveOptions.Where(O =>
                                    ((O.StrikePrice > UnderlyingPrice && O.CallPut == true) ||
                                    (O.StrikePrice < UnderlyingPrice && O.CallPut == false))).ToList();
                                break;
                            case OptionStrikeRange.ATTM:
                                // Keeps strikes at or below the underlying price for both sides,
                                // the mirror of ATM.
                                effectiveOptions = effectiveOptions.Where(O => O.StrikePrice <= UnderlyingPrice).ToList();
                                break;
                        }
                    }

                    // STEP 3 - Proper expiration dates:
                    bool includeWeeklies = IncludeWeeklies;
                    // Calendar spreads choose their two expiration lists later, one per leg. Here
                    // they only switch weeklies on, so that weekly dates stay available to those
                    // lists.
                    if (ChainType != OptionChainType.CalendarSpreads)
                    {
                        // ChainType is not CalendarSpreads
                        switch (ExpirationType)
                        {
                            case OptionExpirationType.AllLeaps:
                                // All dates, do not eliminate anything
                                break;
                            case OptionExpirationType.None:
                                // Only the specific date
                                includeWeeklies = true;
                                // Exact date match. Weeklies are forced on first, so a chosen
                                // weekly date is not removed by the weekly filter below.
                                effectiveOptions = effectiveOptions.Where(O => O.ExpireDate == ExpirationValue).ToList();
                                break;
                            case OptionExpirationType.All:
                                // Not leaps
                                effectiveOptions = effectiveOptions.Where(O => !O.IsLeap).ToList();
                                break;
                            case OptionExpirationType.Leaps:
                                // Just leaps
                                effectiveOptions = effectiveOptions.Where(O => O.IsLeap).ToList();
                                // The leaps filter keeps weeklies regardless of IncludeWeeklies.
                                includeWeeklies = true;
                                break;
                        }
                    }
                    else
                    {
                        includeWeeklies = true;
                    }

                    if (includeWeeklies == false)
                    {
                        // Applied after the expiration switch, because that switch decides whether
                        // weeklies may be dropped at all.
                        effectiveOptions = effectiveOptions.Where(O => !O.IsWeekly).ToList();
                    }

                    // STEP 3 - Call and/or Put options:
                    if (ChainType == OptionChainType.ListByCalendar || ChainType == OptionChainType.ListByStrike || ChainType == OptionChainType.VerticalSpreads || ChainType == OptionChainType.CalendarSpreads || ChainType == OptionChainType.BuyWrite)
                    {
                        // Buy-writes always use calls, whatever Side says. Straddles and strangles
                        // are not in the outer condition, so they keep both sides for pairing.
                        switch (ChainType == OptionChainType.BuyWrite ? OptionSide.Call : Side)
                        {
                            case OptionSide.CallAndPut:
                                // Both
                                break;
                            case OptionSide.Call:
                                // Cheat, filter by CallPut Property  of contract
                                effectiveOptions = effectiveOptions.Where(O => O.CallPut == true).ToList();
                                break;
                            case OptionSide.Put:
                                // Cheat, filter by CallPut Property of contract
                                effectiveOptions = effectiveOptions.Where(O => O.CallPut == false).ToList();
                                break;
                        }

                    }

                    // Label for left-group headers. Any side other than Put reads as "Calls", so
                    // with CallAndPut the left headers say "Calls" while the right headers say
                    // "Puts".
                    string CallPut = Side == OptionSide.Put ? "Puts" : "Calls";
                    // Distinct contract symbols in sorted order. Each symbol is looked up
                    // separately, so contracts with different symbols at the same strike and date
                    // get separate rows.
                    var uniqueSymbols = effectiveOptions.OrderBy(O => O.Symbol).Select(O => O.Symbol).Distinct().ToList();

                    switch (ChainType)
                    {
                        case OptionChainType.ListByStrike:
                            {
                                // Maps each contract's composite key to its position in
                                // effectiveOptions, so the nested loops below find a contract by
                                // date, strike, side, standard status and symbol without scanning
                                // the list.
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    try
                                    {
                                        // Key is expiry hash + strike + "1"/"0" for call/put + "S"
                                        // for standard or "N", plus symbol. The lookups below must
                                        // build the key the same way.
                                        allOptions.Add(contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat) + (contract.CallPut ? "1" : "0") + (contract.IsStandard ? "S" : "N") + contract.Symbol, i);
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.WriteLine($"Exception LbS OptionChainStrategy.Recalc - Dup Key: ExpireDate={contract.ExpireDate}, StrikePrice={contract.StrikePrice}, CallPut={contract.CallPut}, IsStandard={contract.IsStandard}");
                                        break;
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveExpirations = effectiveOptions
                                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();

                                // Limit strikes in the front and back
                                int NumNmStrikes = int.MaxValue;
                                // When StrikeRange shares a bit with NM or Near, the strikes are
                                // limited to NearMoneyNumStrikes on each side of the price.
                                // Otherwise int.MaxValue lets every strike through.
                                if ((StrikeRange & (OptionStrikeRange.NM | OptionStrikeRange.Near)) != 0) NumNmStrikes = NearMoneyNumStrikes;
                                // Takes the N nearest strikes at or below the underlying and the N
                                // nearest above it, then merges them in ascending order. Example:
                                // with the underlying at 101, strikes 95, 97, 99, 100, 102, 104,
                                // 106 and N = 2, the strikes 100 and 99 are taken below and 102
                                // and 104 above, leaving 99, 100, 102, 104.
                                IEnumerable<decimal> StrikesBelow = EffectiveStrikes.Where(price => price <= (decimal)Chain.UnderlyingPrice).OrderByDescending(price => price).Take(NumNmStrikes);
                                IEnumerable<decimal> StrikesAbove = EffectiveStrikes.Where(price => price > (decimal)Chain.UnderlyingPrice).OrderBy(price => price).Take(NumNmStrikes);
                                EffectiveStrikes = StrikesBelow.Union(StrikesAbove).OrderBy(X => X).ToList();

                                // Create the groups
                                foreach (decimal Strike in EffectiveStrikes)
                                {
                                    // One group per strike. The left header uses the side label,
                                    // and the right header always says Puts because the right
                                    // group is kept only for CallAndPut.
                                    SideGroup left = new SideGroup();
                                    left.Header = $"{CallPut}: Strike: " + Strike.ToString(MTSettings.AppCulture);
                                    SideGroup right = new SideGroup();
                                    right.Header = "Puts: Strike: " + Strike.ToString(MTSettings.AppCulture);
                                    foreach (DateTime Exp in EffectiveExpirations)
                                    {
                                        // Prefix shared by the call and put lookups for this date
                                        // and strike. It must match the first two parts of the
                                        // dictionary key.
                                        string hashKey = Exp.GetHashCode().ToString() + Strike.ToString(DictPriceFormat);
                                        foreach (string Symbol in uniqueSymbols)
                                        {
                                            // Pass 0 looks for the standard contract and pass 1
                                            // for the non-standard one, so one strike and date can
                                            // yield two rows.
                                            for (int streamerType = 0; streamerType < 2; streamerType++)
                                            {
                                                int whichOne = 0;
                                                int leftI = -1;
                                                int rightI = -1;
                                                if (Side == OptionSide.Call || Side == OptionSide.CallAndPut)
                                                {
                                                    if (allOptions.TryGetValue(hashKey + "1" + (streamerType == 0 ? "S" : "N") + Symbol, out whichOne))
                                                    {
                                                        leftI = whichOne;
                                                    }
                                                }

                                                if (Side == OptionSide.Put || Side == OptionSide.CallAndPut)
                                                {
                                                    if (allOptions.TryGetValue(hashKey + "0" + (streamerType == 0 ? "S" : "N") + Symbol, out whichOne))
                                                    {
                                                        // With Put only, the put takes the left column,
                                                        // which holds whichever single side is shown.
                                                        if (Side == OptionSide.Put) leftI = whichOne; else rightI = whichOne;
                                                    }
                                                }
                                                // A row is added when either side was found. The
                                                // missing side gets a null, so left and right stay
                                                // aligned by index.
                                                if (leftI >= 0 || rightI >= 0)
                                                {
                                                    if (leftI == -1) left.Options.Add(null); else left.Options.Add(effectiveOptions[leftI]);
                                                    if (rightI == -1) right.Options.Add(null); else right.Options.Add(effectiveOptions[rightI]);
                                                }
                                            };
                                        }
                                    }
                                    if (left.Options.Count + right.Options.Count > 0)
                                    {
                                        if (left.Options.Count > 0) sideList[0].Add(left);
                                        // The right group is kept only when both sides are shown.
                                        // Single-side results stay on the left until the move at
                                        // the end of Recalc.
                                        if (right.Options.Count > 0 && Side == OptionSide.CallAndPut) sideList[1].Add(right);
                                    }
                                }
                            }
                            break;
                        case OptionChainType.ListByCalendar:
                            {
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    // Unlike ListByStrike, duplicates are skipped quietly rather
                                    // than ending the loop.
                                    string hash = contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat) + (contract.CallPut ? "1" : "0") + (contract.IsStandard ? "S" : "N") + contract.Symbol;
                                    try
                                    {
                                        if (!allOptions.ContainsKey(hash)) allOptions.Add(hash, i);
                                    }
                                    catch (Exception exp)
                                    {
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveExpirations = effectiveOptions
                                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();

                                // One group per expiration, with a row for each strike, symbol and
                                // standard status; this is the transpose of ListByStrike.
                                foreach (DateTime Exp in EffectiveExpirations)
                                {
                                    SideGroup left = new SideGroup();
                                    left.Header = $"{CallPut}: Exp. Date: {Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture)}";
                                    // For US options, an expiration that differs from the date
                                    // returned by its FindDay(DayOfWeek.Friday, 3) call gets the "
                                    // (W)" mark; the right header is checked the same way.
                                    if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) left.Header += " (W)";
                                    SideGroup right = new SideGroup();
                                    right.Header = "Puts: Exp. Date: " + Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture);
                                    if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) right.Header += " (W)";
                                    foreach (decimal Strike in EffectiveStrikes)
                                    {
                                        string hashKey = Exp.GetHashCode().ToString() + Strike.ToString(DictPriceFormat);
                                        foreach (string Symbol in uniqueSymbols)
                                        {
                                            for (int streamerType = 0; streamerType < 2; streamerType++)
                                            {
                                                int whichOne = 0;
                                                int leftI = -1;
                                                int rightI = -1;
                                                if (Side == OptionSide.Call || Side == OptionSide.CallAndPut)
                                                {
                                                    if (allOptions.TryGetValue(hashKey + "1" + (streamerType == 0 ? "S" : "N") + Symbol, out whichOne))
                                                    {
                                                        leftI = whichOne;
                                                    }
                                                }
                                                if (Side == OptionSide.Put || Side == OptionSide.CallAndPut)
                                                {
                                                    if (allOptions.TryGetValue(hashKey + "0" + (streamerType == 0 ? "S" : "N") + Symbol, out whichOne))
                                                    {
                                                        if (Side == OptionSide.Put) leftI = whichOne; else rightI = whichOne;
                                                    }
                                                }
                                                if (leftI >= 0 || rightI >= 0)
                                                {
                                                    if (leftI == -1) left.Options.Add(null); else left.Options.Add(effectiveOptions[leftI]);
                                                    if (rightI == -1) right.Options.Add(null); else right.Options.Add(effectiveOptions[rightI]);
                                                }
                                            };
                                        }
                                    }
                                    // Near and NM trimming works on these rows, which are in
                                    // ascending strike order because EffectiveStrikes is sorted
                                    // and is the outer loop here.
                                    RestrictNearMoneyStrikes(left.Options, right.Options);
                                    if (left.Options.Count + right.Options.Count > 0)
                                    {
                                        if (left.Options.Count > 0) sideList[0].Add(left);
                                        if (right.Options.Count > 0 && Side == OptionSide.CallAndPut) sideList[1].Add(right);
                                    }
                                }
                            }
                            break;
                        case OptionChainType.VerticalSpreads:
                            {
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    try
                                    {
                                        // The key is the expiry hash plus the strike formatted
                                        // with DictPriceFormat followed by the symbol, all as one
                                        // format string. It has no call/put part, which the single
                                        // side left by the filters permits, and the vertical
                                        // lookups below build their keys the same way.
                                        allOptions.Add(contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat + contract.Symbol), i);
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.WriteLine($"Exception VS OptionChainStrategy.Recalc - Dup Key: ExpireDate={contract.ExpireDate}, StrikePrice={contract.StrikePrice}, CallPut={contract.CallPut}, IsStandard={contract.IsStandard}");
                                        break;
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveExpirations = effectiveOptions
                                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();

                                // Walks backwards so RemoveAt does not shift strikes that are
                                // still to be checked. Only the first leg's strike is trimmed.
                                // ATM, ATTM, Near and NM are not handled here; Near and NM rows
                                // are trimmed after grouping.
                                for (int i = EffectiveStrikes.Count - 1; i >= 0; --i)
                                {
                                    switch (StrikeRange)
                                    {
                                        case OptionStrikeRange.All:
                                            break;
                                        case OptionStrikeRange.Center:
                                            if (EffectiveStrikes[i] != StrikeValue) EffectiveStrikes.RemoveAt(i);
                                            break;
                                        case OptionStrikeRange.ITM:
                                            // For the ITM range, call strikes above the underlying
                                            // are removed and put strikes below it are removed.
                                            if ((EffectiveStrikes[i] > UnderlyingPrice && Side == OptionSide.Call) ||
                                                (EffectiveStrikes[i] < UnderlyingPrice && Side == OptionSide.Put))
                                                EffectiveStrikes.RemoveAt(i);
                                            break;
                                        case OptionStrikeRange.OTM:
                                            // For the OTM range, call strikes strictly above the
                                            // underlying are kept and put strikes strictly below
                                            // it are kept.
                                            if ((EffectiveStrikes[i] <= UnderlyingPrice && Side == OptionSide.Call) ||
                                                (EffectiveStrikes[i] >= UnderlyingPrice && Side == OptionSide.Put))
                                                EffectiveStrikes.RemoveAt(i);
                                            break;
                                    }
                                }

                                // Create the groups
                                foreach (DateTime Exp in EffectiveExpirations)
                                {
                                    SideGroup left = new SideGroup();
                                    left.Header = $"{CallPut}: Exp. Date: {Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture)}";
                                    if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) left.Header += " (W)";
                                    SideGroup right = new SideGroup();
                                    // Both legs share the same expiration, so the right group
                                    // reuses the left title.
                                    right.Header = left.Header;
                                    string hashKey = Exp.GetHashCode().ToString();
                                    // A zero width becomes 1 and is written back to SpreadValue.
                                    if (SpreadValue == 0) SpreadValue = 1;
                                    foreach (string streamerKey in uniqueSymbols)
                                    {
                                        foreach (decimal Strike in EffectiveStrikes)
                                        {
                                            int leftI = -1;
                                            int rightI = -1;
                                            // Pairs the first-leg strike with the contract at
                                            // Strike + SpreadValue in the same expiration and
                                            // symbol. Example: with SpreadValue 5 and strike 100,
                                            // the lookup is for 105. If both exist, a row holds
                                            // the 100 contract on the left and the 105 contract on
                                            // the right, shown as "100 / 105".
                                            if (allOptions.TryGetValue(hashKey + Strike.ToString(DictPriceFormat + streamerKey), out leftI))
                                            {
                                                if (SpreadValue != 0)
                                                {
                                                    if (allOptions.TryGetValue(hashKey + (Strike + SpreadValue).ToString(DictPriceFormat + streamerKey), out rightI))
                                                    {
                                                        left.Options.Add(effectiveOptions[leftI]);
                                                        right.Options.Add(effectiveOptions[rightI]);
                                                    }
                                                }
                                                else
                                                {
                                                    for (int i = 0; i < _Spreads.Count; ++i)
                                                    {
                                                        if (allOptions.TryGetValue(hashKey + (Strike + _Spreads[i]).ToString(DictPriceFormat + streamerKey), out rightI))
                                                        {
                                                            left.Options.Add(effectiveOptions[leftI]);
                                                            right.Options.Add(effectiveOptions[rightI]);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    RestrictNearMoneyStrikes(left.Options, right.Options);
                                    if (left.Options.Count > 0)
                                    {
                                        // For calls the lower-strike group goes to the left list.
                                        // For puts the lists are swapped, so the higher-strike
                                        // legs end up on the left.
                                        if (Side == OptionSide.Call)
                                        {
                                            sideList[0].Add(left);
                                            sideList[1].Add(right);
                                        }
                                        else
                                        {
                                            sideList[1].Add(left);
                                            sideList[0].Add(right);
                                        }
                                    }
                                }
                            }
                            break;
                        case OptionChainType.CalendarSpreads:
                            {
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    try
                                    {
                                        // Same key shape as vertical spreads: expiry hash plus
                                        // strike and symbol, with no call/put part.
                                        allOptions.Add(contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat + contract.Symbol), i);
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.WriteLine($"Exception CS OptionChainStrategy.Recalc - Dup Key: ExpireDate={contract.ExpireDate}, StrikePrice={contract.StrikePrice}, CallPut={contract.CallPut}, IsStandard={contract.IsStandard}");
                                        break;
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();
                                // Each leg's dates come from its own expiration setting, and the
                                // weekly rule is applied here because step 3 kept weeklies in for
                                // calendar spreads. None gives the single chosen date, AllLeaps
                                // every date, All the non-leap dates and Leaps the leap dates
                                // only. Leaps keep weeklies regardless of IncludeWeeklies.
                                var EffectiveExpirations = new List<DateTime>();
                                switch (ExpirationType)
                                {
                                    case OptionExpirationType.None:
                                        EffectiveExpirations.Add(ExpirationValue);
                                        break;
                                    case OptionExpirationType.AllLeaps:
                                        if (IncludeWeeklies)
                                            EffectiveExpirations = effectiveOptions
                                                .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        else
                                            EffectiveExpirations = effectiveOptions
                                                .Where(O => !O.IsWeekly).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        break;
                                    case OptionExpirationType.All:
                                        if (IncludeWeeklies)
                                            EffectiveExpirations = effectiveOptions
                                                .Where(O => !O.IsLeap).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        else
                                            EffectiveExpirations = effectiveOptions
                                                .Where(O => !O.IsLeap && !O.IsWeekly).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        break;
                                    case OptionExpirationType.Leaps:
                                        EffectiveExpirations = effectiveOptions
                                            .Where(O => O.IsLeap).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        break;
                                }
                                // Built the same way as the first list, but from the second-leg
                                // settings.
                                var EffectiveExpirations2 = new List<DateTime>();
                                switch (ExpirationType2)
                                {
                                    case OptionExpirationType.None:
                                        EffectiveExpirations2.Add(ExpirationValue2);
                                        break;
                                    case OptionExpirationType.AllLeaps:
                                        if (IncludeWeeklies)
                                            EffectiveExpirations2 = effectiveOptions
                                                .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        else
                                            EffectiveExpirations2 = effectiveOptions
                                                .Where(O => !O.IsWeekly).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        break;
                                    case OptionExpirationType.All:
                                        if (IncludeWeeklies)
                                            EffectiveExpirations2 = effectiveOptions
                                                .Where(O => !O.IsLeap).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        else
                                            EffectiveExpirations2 = effectiveOptions
                                                .Where(O => !O.IsLeap && !O.IsWeekly).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        break;
                                    case OptionExpirationType.Leaps:
                                        EffectiveExpirations2 = effectiveOptions
                                            .Where(O => O.IsLeap).OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                        break;
                                }

                                // Create the groups
                                foreach (string streamerKey in uniqueSymbols)
                                {
                                    foreach (DateTime Exp1 in EffectiveExpirations)
                                    {
                                        SideGroup left = null;
                                        SideGroup right = null;
                                        // Every ordered pair of distinct dates becomes a group
                                        // pair, so the same two dates can appear twice with the
                                        // legs swapped. Example: with All on both legs and three
                                        // expirations A, B and C, six pairs are tried: A/B, A/C,
                                        // B/A, B/C, C/A and C/B.
                                        foreach (DateTime Exp2 in EffectiveExpirations2)
                                        {
                                            if (Exp1 == Exp2) continue;
                                            left = new SideGroup();
                                            left.Header = $"{CallPut}: Exp. Date: {Exp1.ToString("MMM dd, yyyy", MTSettings.AppCulture)}";
                                            if (isUsOption && Exp1 != Exp1.FindDay(DayOfWeek.Friday, 3)) left.Header += " (W)";
                                            right = new SideGroup();
                                            right.Header = $"{CallPut}: Exp. Date: {Exp2.ToString("MMM dd, yyyy", MTSettings.AppCulture)}";
                                            if (isUsOption && Exp2 != Exp2.FindDay(DayOfWeek.Friday, 3)) right.Header += " (W)";
                                            string hashKeyExp1 = Exp1.GetHashCode().ToString();
                                            string hashKeyExp2 = Exp2.GetHashCode().ToString();
                                            foreach (decimal Strike in EffectiveStrikes)
                                            {
                                                int leftI = -1;
                                                int rightI = -1;
                                                // A strike forms a row only when the same symbol has
                                                // a contract at that strike on both dates.
                                                if (allOptions.TryGetValue(hashKeyExp1 + Strike.ToString(DictPriceFormat + streamerKey), out leftI))
                                                {
                                                    if (allOptions.TryGetValue(hashKeyExp2 + Strike.ToString(DictPriceFormat + streamerKey), out rightI))
                                                    {
                                                        left.Options.Add(effectiveOptions[leftI]);
                                                        right.Options.Add(effectiveOptions[rightI]);
                                                    }
                                                }
                                            }
                                            RestrictNearMoneyStrikes(left.Options, right.Options);
                                            // Date pairs with no common strike are dropped. The
                                            // left and right groups are added together, so pair
                                            // order matches across both lists.
                                            if (left.Options.Count > 0)
                                            {
                                                sideList[0].Add(left);
                                                sideList[1].Add(right);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case OptionChainType.Straddles:
                            {
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    try
                                    {
                                        // The key adds a call/put digit, because straddles keep
                                        // both sides. The lookups below append "1" for the call
                                        // and "0" for the put after the date-and-strike prefix.
                                        allOptions.Add(contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat) + (contract.CallPut ? "1" : "0") + contract.Symbol, i);
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.WriteLine($"Exception Straddle OptionChainStrategy.Recalc - Dup Key:  ExpireDate={contract.ExpireDate}, StrikePrice={contract.StrikePrice}, CallPut={contract.CallPut}, IsStandard={contract.IsStandard}");
                                        break;
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveExpirations = effectiveOptions
                                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();

                                // Create the groups
                                foreach (string streamerKey in uniqueSymbols)
                                {
                                    foreach (DateTime Exp in EffectiveExpirations)
                                    {
                                        // Calls always fill the left group and puts the right,
                                        // with one pair of groups for each symbol and expiration.
                                        SideGroup left = new SideGroup();
                                        left.Header = "Calls: " + Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture);
                                        if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) left.Header += " (W)";
                                        SideGroup right = new SideGroup();
                                        right.Header = "Puts: " + Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture);
                                        if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) right.Header += " (W)";
                                        foreach (decimal Strike in EffectiveStrikes)
                                        {
                                            string hashKey = Exp.GetHashCode().ToString() + Strike.ToString(DictPriceFormat);
                                            int whichOne;
                                            int leftI = -1;
                                            int rightI = -1;
                                            if (allOptions.TryGetValue(hashKey + "1" + streamerKey, out whichOne)) leftI = whichOne;
                                            if (allOptions.TryGetValue(hashKey + "0" + streamerKey, out whichOne)) rightI = whichOne;
                                            // A row is added when either the call or the put
                                            // exists, and the missing one is null, keeping the
                                            // pair aligned.
                                            if (leftI >= 0 || rightI >= 0)
                                            {
                                                if (leftI == -1) left.Options.Add(null); else left.Options.Add(effectiveOptions[leftI]);
                                                if (rightI == -1) right.Options.Add(null); else right.Options.Add(effectiveOptions[rightI]);
                                            }
                                        }
                                        RestrictNearMoneyStrikes(left.Options, right.Options);
                                        if (left.Options.Count + right.Options.Count > 0)
                                        {
                                            if (left.Options.Count > 0) sideList[0].Add(left);
                                            if (right.Options.Count > 0) sideList[1].Add(right);
                                        }
                                    }
                                }
                            }
                            break;
                        case OptionChainType.Strangles:
                            {
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    try
                                    {
                                        // The key starts with the call/put digit, then the expiry
                                        // hash, then the strike formatted with the symbol inside
                                        // the format string. hashKeyC and hashKeyP below rebuild
                                        // the first two parts.
                                        allOptions.Add((contract.CallPut ? "1" : "0") + contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat) + contract.Symbol, i);
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.WriteLine($"Exception Strangle OptionChainStrategy.Recalc - Dup Key:  ExpireDate={contract.ExpireDate}, StrikePrice={contract.StrikePrice}, CallPut={contract.CallPut}, IsStandard={contract.IsStandard}");
                                        break;
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveExpirations = effectiveOptions
                                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();

                                // Create the groups
                                foreach (string streamerKey in uniqueSymbols)
                                {
                                    foreach (DateTime Exp in EffectiveExpirations)
                                    {
                                        SideGroup left = new SideGroup();
                                        left.Header = "Calls: " + Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture);
                                        if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) left.Header += " (W)";
                                        SideGroup right = new SideGroup();
                                        right.Header = "Puts: " + Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture);
                                        if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) right.Header += " (W)";
                                        string hashKeyC = "1" + Exp.GetHashCode().ToString();
                                        string hashKeyP = "0" + Exp.GetHashCode().ToString();
                                        // A zero width becomes 1 and is stored back in
                                        // SpreadValue.
                                        if (SpreadValue == 0) SpreadValue = 1;
                                        foreach (decimal Strike in EffectiveStrikes)
                                        {
                                            int leftI = -1;
                                            int rightI = -1;
                                            // Pairs the call at Strike with the put at Strike +
                                            // SpreadValue. Example: a width of 5 pairs the 100
                                            // call with the 105 put, shown as "100 / 105".
                                            if (allOptions.TryGetValue(hashKeyC + Strike.ToString(DictPriceFormat + streamerKey), out leftI))
                                            {
                                                if (SpreadValue != 0)
                                                {
                                                    if (allOptions.TryGetValue(hashKeyP + (Strike + SpreadValue).ToString(DictPriceFormat + streamerKey), out rightI))
                                                    {
                                                        left.Options.Add(effectiveOptions[leftI]);
                                                        right.Options.Add(effectiveOptions[rightI]);
                                                    }
                                                }
                                                else
                                                {
                                                    for (int i = 0; i < _Spreads.Count; ++i)
                                                    {
                                                        if (allOptions.TryGetValue(hashKeyP + (Strike + _Spreads[i]).ToString(DictPriceFormat + streamerKey), out rightI))
                                                        {
                                                            left.Options.Add(effectiveOptions[leftI]);
                                                            right.Options.Add(effectiveOptions[rightI]);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        RestrictNearMoneyStrikes(left.Options, right.Options);
                                        // Unlike the other spread types, these groups are added
                                        // even when empty, so every symbol and expiration gets a
                                        // pair of groups.
                                        sideList[0].Add(left);
                                        sideList[1].Add(right);
                                    }
                                }
                            }
                            break;
                        case OptionChainType.BuyWrite:
                            {
                                Dictionary<string, int> allOptions = new Dictionary<string, int>();
                                // Cache dictionary of all options
                                for (int i = 0; i < effectiveOptions.Count; ++i)
                                {
                                    contract = effectiveOptions[i];
                                    try
                                    {
                                        allOptions.Add(contract.ExpireDate.GetHashCode().ToString() + contract.StrikePrice.ToString(DictPriceFormat) + contract.Symbol, i);
                                    }
                                    catch (Exception exp)
                                    {
                                        Trace.WriteLine($"Exception BW OptionChainStrategy.Recalc - Dup Key: ExpireDate={contract.ExpireDate}, StrikePrice={contract.StrikePrice}, CallPut={contract.CallPut}, IsStandard={contract.IsStandard}");
                                        break;
                                    }
                                }

                                // Find out what our filter limits are
                                var EffectiveExpirations = effectiveOptions
                                    .OrderBy(O => O.ExpireDate).Select(O => O.ExpireDate).Distinct().ToList();
                                var EffectiveStrikes = effectiveOptions
                                    .OrderBy(O => O.StrikePrice).Select(O => O.StrikePrice).Distinct().ToList();

                                // Create the groups
                                foreach (string streamerKey in uniqueSymbols)
                                {
                                    foreach (DateTime Exp in EffectiveExpirations)
                                    {
                                        // Calls only, with one group per symbol and expiration and
                                        // no right group. The final move in Recalc puts these
                                        // groups on the right, which is why the center methods
                                        // read only the right contract and the right data for
                                        // buy-writes.
                                        SideGroup left = new SideGroup();
                                        left.Header = "Calls: Exp. Date: " + Exp.ToString("MMM dd, yyyy", MTSettings.AppCulture);
                                        if (isUsOption && Exp != Exp.FindDay(DayOfWeek.Friday, 3)) left.Header += " (W)";
                                        foreach (decimal Strike in EffectiveStrikes)
                                        {
                                            string hashKey = Exp.GetHashCode().ToString() + Strike.ToString(DictPriceFormat + streamerKey);
                                            int whichOne;
                                            if (allOptions.TryGetValue(hashKey, out whichOne))
                                            {
                                                left.Options.Add(effectiveOptions[whichOne]);
                                            }
                                        }

                                        // There is no right list, so trimming counts and removes
                                        // left contracts only.
                                        RestrictNearMoneyStrikes(left.Options, null);
                                        sideList[0].Add(left);
                                    }
                                }
                            }
                            break;
                    }

                    // When nothing landed on the right, the left groups become the right list and
                    // the left list is emptied. Single-side listings, buy-writes and any run that
                    // built no groups end up this way, and HasLeft is then false.
                    if (sideList[1].Count == 0)
                    {
                        sideList[1] = sideList[0].ToList();
                        sideList[0].Clear();
                    }
                    return true;
                }
                catch (Exception exp)
                {
                    // Any exception is logged at high severity and Recalc returns false. Groups
                    // added before the exception stay in the lists.
                    MTErrorObj err = new MTErrorObj(
                        MTErrorObj.ErrorTypes.Error,
                        MTErrorObj.Severities.High,
                        MTErrorObj.Actions.Log,
                        null, null, exp, null);
                    MTError.AddError(err);
                }
                return false;
            }
        } // Recalc

        /// <summary>
        /// Trims a group's rows to NearMoneyNumStrikes at or below the underlying and as many above
        /// it, but only when StrikeRange is exactly Near or NM. It relies on rows being in
        /// ascending strike order: the excess above is cut from the end and the excess below from
        /// the start. The right list is checked and trimmed in step only when it has the same count
        /// as the left, which keeps the pairs aligned; otherwise only the left list changes.
        /// </summary>
        private void RestrictNearMoneyStrikes(List<MTSymbolContract> LeftOptions, List<MTSymbolContract> RightOptions)
        {
            if (LeftOptions == null) return;
            bool sidesBalanced = RightOptions != null && RightOptions.Count == LeftOptions.Count;
            switch (StrikeRange)
            {
                case OptionStrikeRange.Near:
                case OptionStrikeRange.NM:
                    int belowCount = 0;
                    int aboveCount = 0;
                    decimal underlyingPrice = (decimal)Chain.UnderlyingPrice;
                    for (int i = 0; i < LeftOptions.Count; ++i)
                    {
                        // A row counts as below when either leg is at or under the price, and as
                        // above when either leg is over it, so a row whose legs lie on both sides
                        // counts in both. Example: with the underlying at 102, legs 100/105 add
                        // one to each count.
                        if ((LeftOptions[i] != null && LeftOptions[i].StrikePrice <= underlyingPrice) ||
                            (sidesBalanced && RightOptions[i] != null && RightOptions[i].StrikePrice <= underlyingPrice))
                            ++belowCount;
                        if ((LeftOptions[i] != null && LeftOptions[i].StrikePrice > underlyingPrice) ||
                            (sidesBalanced && RightOptions[i] != null && RightOptions[i].StrikePrice > underlyingPrice))
                            ++aboveCount;
                    }
                    // Example: N = 2, underlying 101, rows at 95, 97, 99, 100, 102, 104, 106.
                    // Above = 3 drops the last row (106), and below = 4 drops the first two (95,
                    // 97), leaving 99, 100, 102, 104.
                    if (aboveCount > NearMoneyNumStrikes)
                    {
                        int effectiveAboveCount = (aboveCount - NearMoneyNumStrikes);
                        if (sidesBalanced) RightOptions.RemoveRange(RightOptions.Count - effectiveAboveCount, effectiveAboveCount);
                        LeftOptions.RemoveRange(LeftOptions.Count - effectiveAboveCount, effectiveAboveCount);
                    }
                    if (belowCount > NearMoneyNumStrikes)
                    {
                        int effectiveBelowCount = (belowCount - NearMoneyNumStrikes);
                        // Math.Min keeps the removal within the rows still left after the top end
                        // was trimmed.
                        LeftOptions.RemoveRange(0, Math.Min(effectiveBelowCount, LeftOptions.Count));
                        if (sidesBalanced) RightOptions.RemoveRange(0, Math.Min(effectiveBelowCount, RightOptions.Count));
                    }
                    break;
            }
        }

        /// <summary>
        /// Empties both side lists in place. Lists already returned by GetOptionsLeft or
        /// GetOptionsRight are copies and keep their contents.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                sideList[0].Clear();
                sideList[1].Clear();
            }
        }

        /// <summary>
        /// Gives the title for a center column. Static columns come first and dynamic ones follow
        /// in the same numbering. For calendar spreads, columns 0 and 1 are the static Spread and
        /// Strike and columns 2 and 3 the dynamic Bid and Ask, matching GetNumCenterColumnsStatic
        /// and GetCenterDynamicValue. Listings return one caption for any column number; other
        /// unknown types or columns return null.
        /// </summary>
        public string GetCenterCaption(int ColumnNumber)
        {
            switch (ChainType)
            {
                case OptionChainType.ListByStrike:
                    return "Expiration";
                case OptionChainType.ListByCalendar:
                    return "Strike";
                case OptionChainType.VerticalSpreads:
                    switch (ColumnNumber)
                    {
                        case 0:
                            return "Strikes";
                        case 1:
                            return "Bid";
                        case 2:
                            return "Ask";
                    }
                    break;
                case OptionChainType.CalendarSpreads:
                    switch (ColumnNumber)
                    {
                        case 0:
                            return "Spread";
                        case 1:
                            return "Strike";
                        case 2:
                            return "Bid";
                        case 3:
                            return "Ask";
                    }
                    break;
                case OptionChainType.Straddles:
                    switch (ColumnNumber)
                    {
                        case 0:
                            return "Strike";
                        case 1:
                            return "Bid";
                        case 2:
                            return "Ask";
                    }
                    break;
                case OptionChainType.Strangles:
                    switch (ColumnNumber)
                    {
                        case 0:
                            return "Strikes";
                        case 1:
                            return "Bid";
                        case 2:
                            return "Ask";
                    }
                    break;
                case OptionChainType.BuyWrite:
                    switch (ColumnNumber)
                    {
                        case 0:
                            return "Strike";
                        case 1:
                            return "Close";
                        case 2:
                            return "Open";
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Gives the text for a static center column from a row's left and right contracts. It
        /// returns null when the type and column have no text or the contracts it needs are null.
        /// Listings read the left contract and fall back to the right one, since after Recalc's
        /// final move a single-side listing keeps its contracts on the right; " *" marks a
        /// non-standard contract.
        /// </summary>
        public string GetCenterStaticValue(int ColumnNumber, MTSymbolContract LeftContract, MTSymbolContract RightContract)
        {
            lock (this)
            {
                switch (ChainType)
                {
                    case OptionChainType.ListByStrike:
                        if (LeftContract != null)
                            return LeftContract.ExpireDate.ToString(LongDateFormatYY, MTSettings.AppCulture) + (LeftContract.IsStandard ? "" : " *"); ;
                        if (RightContract != null)
                            return RightContract.ExpireDate.ToString(LongDateFormatYY, MTSettings.AppCulture) + (RightContract.IsStandard ? "" : " *"); ;
                        break;
                    case OptionChainType.ListByCalendar:
                        if (LeftContract != null)
                            return LeftContract.StrikePrice.ToString(MTSettings.AppCulture) + (LeftContract.IsStandard ? "" : " *");
                        if (RightContract != null)
                            return RightContract.StrikePrice.ToString(MTSettings.AppCulture) + (RightContract.IsStandard ? "" : " *");
                        break;
                    case OptionChainType.VerticalSpreads:
                        switch (ColumnNumber)
                        {
                            case 0:
                                if (LeftContract != null && RightContract != null)
                                    return $"{LeftContract.StrikePrice.ToString(MTSettings.AppCulture)} / {RightContract.StrikePrice.ToString(MTSettings.AppCulture)}";
                                break;
                        }
                        break;
                    case OptionChainType.CalendarSpreads:
                        switch (ColumnNumber)
                        {
                            case 0:
                                // Shows the month and four-digit year of each leg, left leg first.
                                if (LeftContract != null && RightContract != null)
                                    return $"{LeftContract.ExpireDate.ToString("MMM yyyy", MTSettings.AppCulture)} / {RightContract.ExpireDate.ToString("MMM yyyy", MTSettings.AppCulture)}";
                                break;
                            case 1:
                                if (LeftContract != null)
                                    return LeftContract.StrikePrice.ToString(MTSettings.AppCulture);
                                break;
                        }
                        break;
                    case OptionChainType.Straddles:
                        switch (ColumnNumber)
                        {
                            case 0:
                                if (LeftContract != null)
                                    return LeftContract.StrikePrice.ToString(MTSettings.AppCulture);
                                break;
                        }
                        break;
                    case OptionChainType.Strangles:
                        switch (ColumnNumber)
                        {
                            case 0:
                                if (LeftContract != null && RightContract != null)
                                    return $"{LeftContract.StrikePrice.ToString(MTSettings.AppCulture)} / {RightContract.StrikePrice.ToString(MTSettings.AppCulture)}";
                                break;
                        }
                        break;
                    case OptionChainType.BuyWrite:
                        switch (ColumnNumber)
                        {
                            case 0:
                                // Buy-write contracts sit in the right list after Recalc, so the
                                // strike comes from the right contract.
                                if (RightContract != null)
                                    return RightContract.StrikePrice.ToString(MTSettings.AppCulture);
                                break;
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Computes a live price for a dynamic center column from quote data for a row's two legs.
        /// It returns 0 when required data is missing or when the type and column have no value.
        /// Buy-writes need only the right data, the call, because their other leg is the underlying
        /// quoted on the chain itself.
        /// </summary>
        public double GetCenterDynamicValue(int ColumnNumber, SymbolData LeftData, SymbolData RightData)
        {
            switch (ChainType)
            {
                case OptionChainType.BuyWrite:
                    if (RightData == null) return 0;
                    break;
                default:
                    if (LeftData == null || RightData == null) return 0;
                    break;
            }
            lock (this)
            {
                switch (ChainType)
                {
                    case OptionChainType.VerticalSpreads:
                        switch (ColumnNumber)
                        {
                            case 1:
                                // The bid is the left bid minus the right ask, and the ask is the
                                // left ask minus the right bid. Example: left 3.20/3.40 and right
                                // 1.10/1.25 give 1.95 and 2.30.
                                return LeftData.Bid - RightData.Ask;
                            case 2:
                                return LeftData.Ask - RightData.Bid;
                        }
                        break;
                    case OptionChainType.CalendarSpreads:
                        switch (ColumnNumber)
                        {
                            case 2:
                                // Same formulas as vertical spreads, moved to columns 2 and 3
                                // because calendar spreads have two static columns.
                                return LeftData.Bid - RightData.Ask;
                            case 3:
                                return LeftData.Ask - RightData.Bid;
                        }
                        break;
                    case OptionChainType.Straddles:
                        switch (ColumnNumber)
                        {
                            case 1:
                                // Straddle and strangle prices add both legs' bids, or both legs'
                                // asks.
                                return LeftData.Bid + RightData.Bid;
                            case 2:
                                return LeftData.Ask + RightData.Ask;
                        }
                        break;
                    case OptionChainType.Strangles:
                        switch (ColumnNumber)
                        {
                            case 1:
                                return LeftData.Bid + RightData.Bid;
                            case 2:
                                return LeftData.Ask + RightData.Ask;
                        }
                        break;
                    case OptionChainType.BuyWrite:
                        switch (ColumnNumber)
                        {
                            case 1:
                                // Column 1 is the underlying bid minus the call's ask, and column
                                // 2 is the underlying ask minus the call's bid; a zero quote on
                                // either side yields 0. Example: an underlying bid of 50.00 and a
                                // call ask of 1.20 give 48.80.
                                return Chain.UnderlyingBid == 0 || RightData.Ask == 0 ? 0 : Chain.UnderlyingBid - RightData.Ask;
                            case 2:
                                return Chain.UnderlyingAsk == 0 || RightData.Bid == 0 ? 0 : Chain.UnderlyingAsk - RightData.Bid;
                        }
                        break;
                }
                return 0;
            }
        }

        /// <summary>
        /// True when any contract in either column has a GetSystemSymbol equal to searchSymbol.
        /// Null row placeholders are skipped.
        /// </summary>
        public bool HasSymbol(string searchSymbol)
        {
            lock(this)
            {
                if (sideList[0] != null)
                {
                    if (sideList[0].Exists(X => X.Options != null && X.Options.Exists(Y => Y != null && searchSymbol == Y.GetSystemSymbol())))  
                    {
                        return true;
                    }
                }
                if (sideList[1] != null)
                {
                    if (sideList[1].Exists(X => X.Options != null && X.Options.Exists(Y => Y != null && searchSymbol == Y.GetSystemSymbol())))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Number of static center columns: 2 for calendar spreads (the date pair and the strike)
        /// and 1 otherwise, including listings, whose single column shows the expiration or the
        /// strike.
        /// </summary>
        public int GetNumCenterColumnsStatic()
        {
            switch (ChainType)
            {
                case OptionChainType.CalendarSpreads: return 2;
                default: return 1;
            }
        }

        /// <summary>
        /// Number of live center columns: none for listings, 2 for the spread, straddle, strangle
        /// and buy-write types, and 1 for any other type.
        /// </summary>
        public int GetNumCenterColumnsDynamic()
        {
            switch (ChainType)
            {
                case OptionChainType.ListByCalendar:
                case OptionChainType.ListByStrike:
                    return 0;
                case OptionChainType.VerticalSpreads:
                case OptionChainType.CalendarSpreads:
                case OptionChainType.Straddles:
                case OptionChainType.Strangles:
                case OptionChainType.BuyWrite:
                    return 2;
                default: return 1;
            }
        }

        /// <summary>
        /// Builds a one-line diagnostic summary of the chain and all filter settings. A zero
        /// StrikeValue, an unset expiration date and a zero SpreadValue are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Option Chain Strategy:");
            if (Chain == null) sb.AppendFormat(" CHAIN IS NULL", ChainType);
            else
            {
                sb.AppendFormat(" Chain.Count={0}, Chain.StreamerID={1}", Chain.Count, Chain.StreamerID);
            }

            sb.AppendFormat(" ChainType={0}", ChainType);
            sb.AppendFormat(" Side={0}", Side);
            sb.AppendFormat(" StrikeRange={0}", StrikeRange);
            if(StrikeValue != 0)
                sb.AppendFormat(" StrikeValue={0}", StrikeValue);
            sb.AppendFormat(" ExpirationType={0}", ExpirationType);
            if (ExpirationValue != DateTime.MinValue)
                sb.AppendFormat(" ExpirationValue={0}", ExpirationValue);
            sb.AppendFormat(" ExpirationType2={0}", ExpirationType2);
            if (ExpirationValue2 != DateTime.MinValue)
                sb.AppendFormat(" ExpirationValue2={0}", ExpirationValue2);
            if (SpreadValue != 0)
                sb.AppendFormat(" SpreadValue={0}", SpreadValue);
            sb.AppendFormat(" NearMoneyNumStrikes={0}", NearMoneyNumStrikes);
            sb.AppendFormat(" IncludeNSOptions={0}", IncludeNSOptions);

            return sb.ToString();
        }
    }
}

/*
 * Converts between a compact text form of a tradable contract and its separate fields, and derives
 * dates, codes, multipliers and classifications from those fields. The text form is a
 * one-character type code, then the symbol body, then an optional ':' exchange part, with optional
 * '$' currency and '*' multiplier parts after it. SetSystemSymbol first calls Clear, then slices
 * the text into public fields and decodes option dates, futures month letters and crypto pairs.
 * GetSystemSymbol rebuilds the text from the same fields and leaves out any part that matches its
 * default. Static helpers build a temporary contract from a string to answer one question, such as
 * its type or whether it is crypto, and static tables map futures roots to trading-hours IDs and
 * default exchanges.
 */
namespace PRIRONOR.Shared
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using System.Text;
  using System.Xml.Serialization;
  using PRIRONOR.Util;
  using Newtonsoft.Json;

  /// <summary>
  /// The serialized state is the public fields; members marked XmlIgnore/JsonIgnore are computed
  /// from them on each access. In the debugger a contract shows as its rebuilt system symbol.
  /// </summary>
  [Serializable]
  [DebuggerDisplay("SystemSymbol={GetSystemSymbol()}")]
  public class MTSymbolContract
  {
    [XmlIgnore]
    [JsonIgnore]
    public bool IsLeap
    {
      get
      {
        // Counts calendar months from the synced UTC now to ExpireDate and subtracts one when
        // today's day-of-month is past the expiration day. Example: now Mar 15 2024 and expiry Jan
        // 10 2025 gives 1 + 12 - 3 = 10, less one for 15 > 10, so 9 and not leap. A missing date
        // (DateTime.MinValue) gives a large negative count and so false.
        var expiration = ExpireDate;
        var now = MTUtil.UtcNowSynced;
        var monthsAway = expiration.Month + ((expiration.Year - now.Year) * 12) - now.Month;
        if (now.Day > expiration.Day) monthsAway--;
        return monthsAway > 9;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsCrypto
    {
      // SymbolType is tested with a bitwise AND, so this is true when the type shares any bit with
      // Crypto or CryptoFut.
      get { return (this.SymbolType & (SymbolType.Crypto | SymbolType.CryptoFut)) != default; }
    }

    public static bool IsCryptoCurrency(string systemSymbol)
    {
      // Blank input is never crypto and is never parsed.
      if (string.IsNullOrWhiteSpace(systemSymbol)) return false;
      // A full parse is needed because the type code alone cannot tell crypto apart: '#' also
      // means Cash and '@' also means Future, and only the parse reclassifies them.
      var sym = new MTSymbolContract(systemSymbol);
      return sym.IsCrypto;
    }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsStandard
    {
      get
      {
        // An option counts as non-standard when its parsed symbol ends in a digit or '!', has no
        // space, and is not on NSE or KSE. Example: Symbol "AAPL1" on SMART is non-standard, while
        // "AAPL" is standard. A null Exchange passes both "!=" tests. Every non-option type counts
        // as standard.
        if (SymbolType == SymbolType.Option
          && !string.IsNullOrWhiteSpace(Symbol)
          && (char.IsDigit(Symbol, Symbol.Length - 1) || (Symbol[Symbol.Length - 1] == '!'))
          && (Symbol.IndexOf(' ') < 0)
          && Exchange != "NSE"
          && Exchange != "KSE")
          return false;
        return true;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsUS
    {
      get
      {
        // A contract with no exchange counts as US. The listed codes are matched case-sensitively,
        // so "smart" is not US.
        if (string.IsNullOrWhiteSpace(Exchange)) return true;
        switch (Exchange)
        {
          case "SMART":
          case "AUTO":
          case "US":
          case "NAS":
          case "NASD":
          case "NASDAQ":
          case "NYSE":
          case "ISLAND":
            return true;
          default:
            return false;
        }
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsWeekly
    {
      get
      {
        // Only US options that have a symbol and a full expiration date can be weekly.
        if (SymbolType == SymbolType.Option
          && !string.IsNullOrWhiteSpace(Symbol)
          && IsUS)
        {
          var expiration = ExpireDate;
          if (expiration > DateTime.MinValue)
          {
            // Any expiration that differs from the date FindDay returns for Friday with argument 3
            // counts as weekly.
            var friday = expiration.FindDay(DayOfWeek.Friday, 3);
            return friday != expiration;
          }
        }
        return false;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsExpired
    {
      get
      {
        if (SymbolType == SymbolType.Option
          && !string.IsNullOrWhiteSpace(Symbol)
          && IsUS)
        {
          var expiration = ExpireDate;
          // The expiry is compared with yesterday's synced UTC date, so an option that expired
          // yesterday still counts as live. Example: today Jun 10, expiry Jun 9 is not expired,
          // expiry Jun 8 is. A missing date never counts as expired.
          return expiration > DateTime.MinValue && expiration.Date < MTUtil.UtcNowSynced.Date.AddDays(-1);
        }
        return false;
      }
    }

    public string GetDefaultTimeframeID()
    {
      // Used whenever no branch below returns early; also the result for a blank Symbol of any
      // type.
      var tradingID = "USMKT";
      if (!string.IsNullOrWhiteSpace(Symbol))
      {
        var baseSym = Symbol;
        // A trailing '#' is removed before the root comparisons below; the CBOE-index switch in
        // the default option branch still reads the raw Symbol.
        if (baseSym[baseSym.Length - 1] == '#') baseSym = baseSym.Substring(0, baseSym.Length - 1);
        switch (this.SymbolType)
        {
          case SymbolType.Option:
            // Options pick a session by exchange code. Exchanges that are not listed fall through
            // to USMKT unless a special case returns first.
            switch (Exchange)
            {
              case "BIT":
              case "MI":
              case "MTA":
              case "ITA":
                return "ITMKT";

              case "TSE":
              case "VENTURE":
              case "CA":
              case "CC":
              case "TO":
              case "CVE":
              case "V":
              case "VN":
              case "CN":
              case "CSE":
                return "CAMKT";

              case "ASX":
                return "AUMKT";

              case "KOSPI":
              case "KO":
              case "KOR":
              case "KS":
                return "KOSPI";

              case "CBOE":
                // On CBOE only the TNX and TYX roots get their own session; every other CBOE
                // option falls back to USMKT.
                if (baseSym == "TNX" || baseSym == "TYX") return "CBOTINTOPEN";
                break;

              default:
                // For US exchanges, including a blank exchange, the index options SPX, SPXW, VIX
                // and VIXW use the CBOE session.
                if (IsUS)
                  switch (Symbol)
                  {
                    case "SPX":
                    case "SPXW":
                    case "VIX":
                    case "VIXW":
                      return "CBOEMKT";
                  }
                break;
            }
            break;

          case SymbolType.Stock:
          case SymbolType.Index:
          case SymbolType.MutFund:
            // Stocks, indexes and mutual funds are mapped by exchange alone. Unlisted exchanges
            // keep USMKT.
            switch (Exchange)
            {
              case "BIT":
              case "MI":
              case "MTA":
              case "ITA":
                return "EUMKT";

              case "TSE":
              case "TSX":
              case "TSXV":
              case "VENTURE":
              case "V":
              case "CA":
              case "CC":
              case "TO":
              case "CVE":
              case "VN":
              case "CSE":
              case "CNSE":
                return "CAMKT";
              case "CN":
                // On "CN", a symbol that TryParse reads as a positive number goes to SHA, and any
                // other symbol goes to CAMKT. Example: "600000" gives SHA, "ABC" gives CAMKT.
                if (baseSym.TryParse(0L) > 0) return "SHA";
                return "CAMKT";

              case "SHA":
              case "SHE":
                return "SHA";

              case "HK":
              case "HKG":
                return "HSI";

              case "IN":
              case "BOM":
              case "BSE":
              case "NSE":
                return "INDMKT";

              case "DE":
              case "ETR":
              case "FRA":
                return "EUMKT";

              case "ASX":
              case "AU":
                return "AUMKT";

              case "KOSPI":
              case "KO":
              case "KOR":
              case "KS":
                return "KOSPI";

              case "SGX":
                return "SGXEQMKT";
            }
            break;

          case SymbolType.Future:
            // The per-root table wins over every exchange rule. Example: "ES" returns GLOBEX
            // whatever Exchange holds.
            if (lookupTFByFuturesSymbol.ContainsKey(baseSym)) return lookupTFByFuturesSymbol[baseSym];
            switch (Exchange)
            {
              case "ECBOT":
              case "CBOT":
                // The root is wrapped in '|' before the search, so "ZW" matches "|ZW|" but a
                // partial root like "Z" does not.
                if (TFSYMBOLS_CBOTAGR.Contains(string.Format("|{0}|", baseSym))) return "CBOTAGR";
                // Roots starting with "ER" that are not in the table go to CBOTAGR. Example: "ERX"
                // on CBOT gives CBOTAGR, while exactly "ER" was already mapped to GLOBEX by the
                // table.
                if (baseSym.StartsWith("ER")) return "CBOTAGR";
                return "GLOBEX";

              case "CME":
              case "GLOBEX":
                return "GLOBEX";

              case "CMECRYPTO":
                return "GLOBEX";

              case "NYMEX":
                return "NYMEX";

              case "NYBOT":
                // NYBOT roots other than OJ, DX and TF share NYBOTFUT1.
                switch (baseSym)
                {
                  case "OJ":
                    return "NYBOTFUT2";

                  case "DX":
                    return "NYBOTFUT3";

                  case "TF":
                    return "ICERUSSELL";

                  default:
                    return "NYBOTFUT1";
                }

              case "IPE":
                // On IPE only NGF is split out; every other root there uses ICEWTI.
                if (baseSym == "NGF") return "ICENGF";
                return "ICEWTI";

              case EXCHANGE_EUREXDTB:
                return "EUROSTOXX";

              case "HKFE":
                return "HKFE";

              case "SGX":
                return "SGXENIKKEI";
            }
            break;

          case SymbolType.FutureOpt:
            break;

          case SymbolType.Warrant:
            break;

          case SymbolType.Cmdty:
            // These types set tradingID and break instead of returning, so the shared return below
            // hands back the value.
            tradingID = "GLOBEXFX";
            break;

          case SymbolType.Cash:
          case SymbolType.CFD:
            tradingID = "FOREX";
            break;

          case SymbolType.Crypto:
          case SymbolType.CryptoFut:
            tradingID = "247";
            break;

          case SymbolType.Bond:
            break;
        }
      }
      return tradingID;
    }

    public static string GetRestrictedSymbol(string symbol, string allowedSymbols)
    {
      // Blank input, or a blank allowed list, returns symbol unchanged (null stays null).
      if (string.IsNullOrWhiteSpace(symbol) || string.IsNullOrWhiteSpace(allowedSymbols)) return symbol;
      var symUpper = symbol.ToUpper();
      string retval = null;
      // The "**NA**" marker always passes, returned in upper case.
      if (symUpper == "**NA**")
        retval = symUpper;
      else
      {
        // Options and futures are matched by type code plus root only, so any expiry or strike is
        // allowed. Example: "@ESZ24" parses to root "ES" and is checked as "@ES".
        var symType = GetSymbolType(symUpper);
        bool isFuture = false;
        switch (symType)
        {
          case SymbolType.Option:
          case SymbolType.Future:
          case SymbolType.FutureOpt:
            var shortSym = new MTSymbolContract(symUpper);
            // All other types are compared as the whole upper-cased string, exchange and currency
            // suffix included.
            symUpper = shortSym.SymbolTypeCode + shortSym.Symbol;
            isFuture = true;
            break;
        }
        // The allowed list is split by MTUtil.ParseSymbolsToArray, and Contains matches
        // case-sensitively against the upper-cased key.
        var syms = MTUtil.ParseSymbolsToArray(allowedSymbols);
        // A match returns the caller's original string, in its original case, not the upper-cased
        // key.
        if (syms.Contains(symUpper)) retval = symbol;
        else
          if (syms.Length > 0 && !isFuture) retval = syms[0];
      }
      return retval;
    }

    public static string GetDefaultFuturesExchange(string symbol)
    {
      // Exact key lookup with the root only; returns null for unknown roots.
      if (lookupExchangeByFuturesSymbol.ContainsKey(symbol)) return lookupExchangeByFuturesSymbol[symbol];
      return null;
    }

    /// <summary>
    /// Shared by the exchange table and the futures trading-hours switch, so both use the same
    /// exchange text.
    /// </summary>
    private const string EXCHANGE_EUREXDTB = "EUREX";
    /// <summary>
    /// Pipe-delimited so a "|root|" search matches whole roots only.
    /// </summary>
    private const string TFSYMBOLS_CBOTAGR = "|ZW|ZC|ZS|ZL|ZM|ZO|ZR|CZ||";

    /// <summary>
    /// Maps a futures root, after any trailing '#' is removed, to its trading-hours ID.
    /// GetDefaultTimeframeID consults it before any exchange rule.
    /// </summary>
    private static readonly Dictionary<string, string> lookupTFByFuturesSymbol = new Dictionary<string, string>
    {
      { "VX","GLOBEX" }, { "RTY","GLOBEX" }, { "6A","GLOBEXFX" }, { "6B","GLOBEXFX" }, { "6C","GLOBEXFX" }, { "6D","GLOBEXFX" }, { "6E","GLOBEXFX" },
      { "M6E","GLOBEXFX" }, { "6J","GLOBEXFX" }, { "ES","GLOBEX" }, { "NQ","GLOBEX" }, { "ER","GLOBEX" }, { "SPX","GLOBEX" }, { "SP","GLOBEX" },
      { "YM","GLOBEX" }, { "TF","GLOBEX" }, { "TO","GLOBEX" }, { "MES","GLOBEX" }, { "MNQ","GLOBEX" }, { "M2K","GLOBEX" }, { "MYM","GLOBEX" },
      { "AL","NYMEX" }, { "CL","NYMEX" }, { "GC","NYMEX" }, { "HG","NYMEX" }, { "HO","NYMEX" }, { "HU","NYMEX" }, { "NG","NYMEX" }, { "QG","NYMEX" },
      { "QM","NYMEX" }, { "SI","NYMEX" }, { "PA","NYMEX" }, { "BZ","NYMEX" }, { "ZG","CBOTMETALS" }, { "YG","CBOTMETALS" }, { "ZI","CBOTMETALS" },
      { "YI","CBOTMETALS" }, { "ZW","CBOTAGR" }, { "ZC","CBOTAGR" }, { "ZS","CBOTAGR" }, { "ZL","CBOTAGR" }, { "ZM","CBOTAGR" }, { "ZO","CBOTAGR" },
      { "ZR","CBOTAGR" }, { "CZ","CBOTAGR" }, { "ZB","CBOTINT" }, { "ZN","CBOTINT" }, { "UB","CBOTINT" }, { "ZF","CBOTINT" }, { "ZT","CBOTINT" },
      { "MGC","CBOTINT" }, { "TN","CBOTINT" }, { "TY","CBOTINTOPEN" }, { "US","CBOTINTOPEN" }, { "FV","CBOTINTOPEN" }, { "TU","CBOTINTOPEN" },
      { "XB","GLOBEXFX" }, { "XBT","GLOBEXFX" }, { "GXBT","GLOBEXFX" }, { "BTC","GLOBEXFX" }, { "ETH","GLOBEXFX" }, { "BRR","GLOBEXFX" },
      { "EU","GLOBEXFX" }, { "SF","GLOBEXFX" }, { "AD","GLOBEXFX" }, { "CD","GLOBEXFX" }, { "BP","GLOBEXFX" }, { "ED","GLOBEXFX" }, { "JY","GLOBEXFX" },
      { "RMB","GLOBEXFX" }, { "GE","GLOBEXFX" }, { "NZD","GLOBEXFX" }, { "GBP","GLOBEXFX" }, { "EUR","GLOBEXFX" }, { "CAD","GLOBEXFX" },
      { "JPY","GLOBEXFX" }, { "MXP","GLOBEXFX" }, { "AUD","GLOBEXFX" }, { "CHF","GLOBEXFX" }, { "GF","CMEMEATS" }, { "LE","CMEMEATS" }, { "HE","CMEMEATS" },
      { "GPB","CMEMEATS" }, { "CAC40","CAC40" },
    };

    /// <summary>
    /// Maps a futures root to its default exchange. SetSystemSymbol also uses its keys to decide
    /// that a dotted root such as "HHI.HK" is a listed future and not a crypto pair.
    /// </summary>
    private static readonly Dictionary<string, string> lookupExchangeByFuturesSymbol = new Dictionary<string, string>
    {
      { "VX","CFE" }, { "BRR","CME" }, { "ETHUSDRR","CME" }, { "MBT","CME" }, { "CAC40","MONEP" }, { "HSI","HKFE" }, { "MHI","HKFE" }, { "HHI.HK","HKFE" },
      { "IXY","CME" }, { "IXV","CME" }, { "IXU","CME" }, { "IXR","CME" }, { "IXT","CME" }, { "IXI","CME" }, { "IXM","CME" }, { "IXE","CME" },
      { "IXB","CME" }, { "WDC","CME" }, { "SVX","CME" }, { "SPX","CME" }, { "SML","CME" }, { "SMC","CME" }, { "SIR","CME" }, { "SGX","CME" },
      { "SFR","CME" }, { "SEK","CME" }, { "SDG","CME" }, { "RMB","CME" }, { "PLN","CME" }, { "NYM","CME" }, { "NQ","CME" }, { "NOK","CME" },
      { "NKD","CME" }, { "NDX","CME" }, { "MSF","CME" }, { "MJY","CME" }, { "MIR","CME" }, { "MIA","CME" }, { "MID","CME" }, { "MCD","CME" },
      { "M6E","CME" }, { "M6B","CME" }, { "M6A","CME" }, { "LE","CME" }, { "LB","CME" }, { "LAX","CME" }, { "LAV","CME" }, { "KRW","CME" }, { "J7","CME" },
      { "ILS","CME" }, { "IBV","CME" }, { "HUF","CME" }, { "HE","CME" }, { "GTB","CME" }, { "NF","CME" }, { "EM","CME" }, { "GF","CME" }, { "GE","CME" },
      { "GDK","CME" }, { "GSCI","CME" }, { "ES","CME" }, { "MNEA","CME" }, { "EMD","CME" }, { "EED","CME" }, { "E7","CME" }, { "DY","CME" }, { "DEN","CME" },
      { "DA","CME" }, { "CZK","CME" }, { "CUS","CME" }, { "CSC","CME" }, { "CHI","CME" }, { "CB","CME" }, { "BOS","CME" }, { "BQX","CME" }, { "ZAR","CME" },
      { "CHF","CME" }, { "RUR","CME" }, { "NZD","CME" }, { "MXP","CME" }, { "BRE","CME" }, { "JPY","CME" }, { "EUR","CME" }, { "CAD","CME" }, { "GBP","CME" },
      { "AUD","CME" }, { "36E","CME" }, { "16E","CME" }, { "GD","CME" }, { "GEK","CME" }, { "RTY","CME" }, { "MES","CME" }, { "MNQ","CME" }, { "M2K","CME" },
      { "2YY","CBOT" }, { "5YY","CBOT" }, { "10Y","CBOT" }, { "30Y","CBOT" }, { "AC","CBOT" }, { "ZR","CBOT" }, { "ZL","CBOT" }, { "ZQ","CBOT" }, { "ZT","CBOT" },
      { "Z3N","CBOT" }, { "ZF","CBOT" }, { "ZN","CBOT" }, { "AIGCI","CBOT" }, { "TN","CBOT" }, { "ZB","CBOT" }, { "UB","CBOT" }, { "DJUSRE","CBOT" },
      { "ZO","CBOT" }, { "ZM","CBOT" }, { "YC","CBOT" }, { "ZC","CBOT" }, { "YW","CBOT" }, { "ZW","CBOT" }, { "KE","CBOT" }, { "YK","CBOT" }, { "ZS","CBOT" },
      { "YM","CBOT" }, { "MYM","CBOT" }, { "GC","COMEX" }, { "HG","COMEX" }, { "HRC","COMEX" }, { "MGC","COMEX" }, { "QC","COMEX" }, { "QI","COMEX" },
      { "QO","COMEX" }, { "SI","COMEX" }, { "SIL","COMEX" }, { "UX","COMEX" }, { "BB","NYMEX" }, { "BZ","NYMEX" }, { "CL","NYMEX" }, { "HH","NYMEX" },
      { "HO","NYMEX" }, { "MCL","NYMEX" }, { "NG","NYMEX" }, { "PA","NYMEX" }, { "PL","NYMEX" }, { "QG","NYMEX" }, { "QM","NYMEX" }, { "RB","NYMEX" },
      { "DAX",EXCHANGE_EUREXDTB }, { "FDXM",EXCHANGE_EUREXDTB }, { "5AB",EXCHANGE_EUREXDTB }, { "ADS",EXCHANGE_EUREXDTB }, { "AGN",EXCHANGE_EUREXDTB },
      { "AI",EXCHANGE_EUREXDTB }, { "ALBK",EXCHANGE_EUREXDTB }, { "ALV",EXCHANGE_EUREXDTB }, { "ALO",EXCHANGE_EUREXDTB }, { "G",EXCHANGE_EUREXDTB },
      { "CS",EXCHANGE_EUREXDTB }, { "BAS",EXCHANGE_EUREXDTB }, { "BAYN",EXCHANGE_EUREXDTB }, { "BMW3",EXCHANGE_EUREXDTB }, { "BMW",EXCHANGE_EUREXDTB },
      { "BNP",EXCHANGE_EUREXDTB }, { "BN",EXCHANGE_EUREXDTB }, { "EN",EXCHANGE_EUREXDTB }, { "CA",EXCHANGE_EUREXDTB }, { "CBKG",EXCHANGE_EUREXDTB },
      { "CBK",EXCHANGE_EUREXDTB }, { "CGEF",EXCHANGE_EUREXDTB }, { "LG",EXCHANGE_EUREXDTB }, { "UCG",EXCHANGE_EUREXDTB }, { "DCX",EXCHANGE_EUREXDTB },
      { "DBK",EXCHANGE_EUREXDTB }, { "DBKG",EXCHANGE_EUREXDTB }, { "DBKH",EXCHANGE_EUREXDTB }, { "DEC",EXCHANGE_EUREXDTB }, { "DELB",EXCHANGE_EUREXDTB },
      { "DPW",EXCHANGE_EUREXDTB }, { "DTE",EXCHANGE_EUREXDTB }, { "DSM",EXCHANGE_EUREXDTB }, { "ELE1",EXCHANGE_EUREXDTB }, { "ENEL",EXCHANGE_EUREXDTB },
      { "ENI",EXCHANGE_EUREXDTB }, { "EOA",EXCHANGE_EUREXDTB }, { "EUN2",EXCHANGE_EUREXDTB }, { "EXS1",EXCHANGE_EUREXDTB }, { "MDAX",EXCHANGE_EUREXDTB },
      { "BTM",EXCHANGE_EUREXDTB }, { "BTP",EXCHANGE_EUREXDTB }, { "BTS",EXCHANGE_EUREXDTB }, { "FBUT",EXCHANGE_EUREXDTB }, { "DJUBS",EXCHANGE_EUREXDTB },
      { "CEF",EXCHANGE_EUREXDTB }, { "CEP",EXCHANGE_EUREXDTB }, { "CPF",EXCHANGE_EUREXDTB }, { "CUF",EXCHANGE_EUREXDTB }, { "FD3D",EXCHANGE_EUREXDTB },
      { "DDAX",EXCHANGE_EUREXDTB }, { "FDVD",EXCHANGE_EUREXDTB }, { "FDXD",EXCHANGE_EUREXDTB }, { "DJSD",EXCHANGE_EUREXDTB }, { "EO1",EXCHANGE_EUREXDTB },
      { "FEPP",EXCHANGE_EUREXDTB }, { "ESA",EXCHANGE_EUREXDTB }, { "SX7E",EXCHANGE_EUREXDTB }, { "SX4E",EXCHANGE_EUREXDTB }, { "ESE",EXCHANGE_EUREXDTB },
      { "ESF",EXCHANGE_EUREXDTB }, { "SXNE",EXCHANGE_EUREXDTB }, { "SXDE",EXCHANGE_EUREXDTB }, { "ESI",EXCHANGE_EUREXDTB }, { "ESM",EXCHANGE_EUREXDTB },
      { "SXOE",EXCHANGE_EUREXDTB }, { "SX3E",EXCHANGE_EUREXDTB }, { "SXRE",EXCHANGE_EUREXDTB }, { "SXPE",EXCHANGE_EUREXDTB }, { "SXKE",EXCHANGE_EUREXDTB },
      { "ESU",EXCHANGE_EUREXDTB }, { "SXTE",EXCHANGE_EUREXDTB }, { "ESTX50",EXCHANGE_EUREXDTB }, { "SX8E",EXCHANGE_EUREXDTB }, { "SXQE",EXCHANGE_EUREXDTB },
      { "EU3",EXCHANGE_EUREXDTB }, { "FEXD",EXCHANGE_EUREXDTB }, { "FOX",EXCHANGE_EUREXDTB }, { "GBL",EXCHANGE_EUREXDTB }, { "GBM",EXCHANGE_EUREXDTB },
      { "GBS",EXCHANGE_EUREXDTB }, { "GBX",EXCHANGE_EUREXDTB }, { "XAUUSD",EXCHANGE_EUREXDTB }, { "GTI",EXCHANGE_EUREXDTB }, { "FHOG",EXCHANGE_EUREXDTB },
      { "FCA",EXCHANGE_EUREXDTB }, { "DJESL",EXCHANGE_EUREXDTB }, { "DJ200L",EXCHANGE_EUREXDTB }, { "DJESM",EXCHANGE_EUREXDTB }, { "DJ200",EXCHANGE_EUREXDTB },
      { "FME",EXCHANGE_EUREXDTB }, { "MXJPUS",EXCHANGE_EUREXDTB }, { "MXRU",EXCHANGE_EUREXDTB }, { "FO4G",EXCHANGE_EUREXDTB }, { "OAT",EXCHANGE_EUREXDTB },
      { "FPIG",EXCHANGE_EUREXDTB }, { "FRA",EXCHANGE_EUREXDTB }, { "RDXUSD",EXCHANGE_EUREXDTB }, { "DJESS",EXCHANGE_EUREXDTB }, { "DJ200S",EXCHANGE_EUREXDTB },
      { "XAGUSD",EXCHANGE_EUREXDTB }, { "EPL",EXCHANGE_EUREXDTB }, { "SXAP",EXCHANGE_EUREXDTB }, { "SX7P",EXCHANGE_EUREXDTB }, { "SX4P",EXCHANGE_EUREXDTB },
      { "SXEP",EXCHANGE_EUREXDTB }, { "SXFP",EXCHANGE_EUREXDTB }, { "SXNP",EXCHANGE_EUREXDTB }, { "SXDP",EXCHANGE_EUREXDTB }, { "SXIP",EXCHANGE_EUREXDTB },
      { "SX86P",EXCHANGE_EUREXDTB }, { "SXMP",EXCHANGE_EUREXDTB }, { "SXOP",EXCHANGE_EUREXDTB }, { "SX3P",EXCHANGE_EUREXDTB }, { "SXRP",EXCHANGE_EUREXDTB },
      { "SXPP",EXCHANGE_EUREXDTB }, { "SXKP",EXCHANGE_EUREXDTB }, { "SX6P",EXCHANGE_EUREXDTB }, { "SXTP",EXCHANGE_EUREXDTB }, { "STX",EXCHANGE_EUREXDTB },
      { "SX8P",EXCHANGE_EUREXDTB }, { "SXQP",EXCHANGE_EUREXDTB }, { "TDX",EXCHANGE_EUREXDTB }, { "FTE",EXCHANGE_EUREXDTB }, { "FVS",EXCHANGE_EUREXDTB },
      { "4GLD",EXCHANGE_EUREXDTB }, { "DJES",EXCHANGE_EUREXDTB }, { "DJ600",EXCHANGE_EUREXDTB }, { "SGO",EXCHANGE_EUREXDTB }, { "GSZ",EXCHANGE_EUREXDTB },
      { "HEID",EXCHANGE_EUREXDTB }, { "HEN3",EXCHANGE_EUREXDTB }, { "HEN",EXCHANGE_EUREXDTB }, { "ISP",EXCHANGE_EUREXDTB }, { "IFX",EXCHANGE_EUREXDTB },
      { "ING",EXCHANGE_EUREXDTB }, { "ABI",EXCHANGE_EUREXDTB }, { "KCO",EXCHANGE_EUREXDTB }, { "LHA",EXCHANGE_EUREXDTB }, { "LIN",EXCHANGE_EUREXDTB },
      { "OR",EXCHANGE_EUREXDTB }, { "LANX",EXCHANGE_EUREXDTB }, { "MAN3",EXCHANGE_EUREXDTB }, { "MAN",EXCHANGE_EUREXDTB }, { "MEO3",EXCHANGE_EUREXDTB },
      { "MEO",EXCHANGE_EUREXDTB }, { "MC",EXCHANGE_EUREXDTB }, { "MUV2",EXCHANGE_EUREXDTB }, { "NDAF",EXCHANGE_EUREXDTB }, { "NOA3",EXCHANGE_EUREXDTB },
      { "NO3F",EXCHANGE_EUREXDTB }, { "NO3G",EXCHANGE_EUREXDTB }, { "RI",EXCHANGE_EUREXDTB }, { "PHI",EXCHANGE_EUREXDTB }, { "POR3",EXCHANGE_EUREXDTB },
      { "RDSA",EXCHANGE_EUREXDTB }, { "RHM",EXCHANGE_EUREXDTB }, { "RNO",EXCHANGE_EUREXDTB }, { "RWE",EXCHANGE_EUREXDTB }, { "SAP",EXCHANGE_EUREXDTB },
      { "SCR",EXCHANGE_EUREXDTB }, { "SDF",EXCHANGE_EUREXDTB }, { "GLE",EXCHANGE_EUREXDTB }, { "SIEF",EXCHANGE_EUREXDTB }, { "SIE",EXCHANGE_EUREXDTB },
      { "SU",EXCHANGE_EUREXDTB }, { "SRG",EXCHANGE_EUREXDTB }, { "SAN",EXCHANGE_EUREXDTB }, { "SOLB",EXCHANGE_EUREXDTB }, { "DG",EXCHANGE_EUREXDTB },
      { "SZG",EXCHANGE_EUREXDTB }, { "TEC",EXCHANGE_EUREXDTB }, { "TKA",EXCHANGE_EUREXDTB }, { "FP",EXCHANGE_EUREXDTB }, { "TIT",EXCHANGE_EUREXDTB },
      { "TUI",EXCHANGE_EUREXDTB }, { "UN",EXCHANGE_EUREXDTB }, { "VOW",EXCHANGE_EUREXDTB }, { "VIV",EXCHANGE_EUREXDTB }, { "ACA",EXCHANGE_EUREXDTB },
      { "TF","NYBOT" }, { "STXSME","SMFE" },
    };

    /// <summary>
    /// Standard futures month letters, F for January through Z for December. Slot 0 is empty so
    /// Month indexes directly, and the setter search starts at 1 so an empty code never matches.
    /// </summary>
    private static string[] _monthCodes = new string[] { "", "F", "G", "H", "J", "K", "M", "N", "Q", "U", "V", "X", "Z" };
    /// <summary>
    /// Text-form layout: root, then ':' exchange, then '$' currency, then '*' multiplier, in that
    /// order; '_' marks an encoded date inside the root.
    /// </summary>
    const char SEPARATOR_Symbol = ':';
    const char SEPARATOR_Currency = '$';
    const char SEPARATOR_Multiplier = '*';
    const char SEPARATOR_Option = '_';
    /// <summary>
    /// Futures-option roots whose month letter is shifted by the given number of months. With
    /// offset 1, Month 3 is written as "J" (April) and "J" reads back as Month 3.
    /// </summary>
    private static readonly Dictionary<string, int> lookupFutOptMonthOffset = new Dictionary<string, int>
    {
      { "ONG",1 },
    };
    /// <summary>
    /// Raw text from the last SetSystemSymbol call. It is stored before Clear, so it is kept even
    /// for blank or "SymbolLink" input.
    /// </summary>
    public string OrigPassedSymbol;

    /// <summary>
    /// Zero means no multiplier was set; CostMultiplier then falls back to DefaultCostMultiplier.
    /// </summary>
    [DefaultValue(0)]
    public double _costMultiplier = 0;
    [DefaultValue("")]
    public string Exchange;
    public string Symbol;
    [DefaultValue("")]
    public string Currency;
    /// <summary>
    /// Switches MonthCode to the A-X option letter scheme. It is assigned only in the futures
    /// branch of SetSystemSymbol (true for exchange "ITA"), and Clear leaves it as it is.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public bool UseOptionMonthCodes = false;
    [DefaultValue(SymbolType.Stock)]
    public SymbolType SymbolType = SymbolType.Stock;
    public int Month;
    public int Day;
    public int Year;
    public decimal StrikePrice;
    /// <summary>
    /// Exchange and currency equal to these defaults are left out of GetSystemSymbol.
    /// </summary>
    [DefaultValue("")]
    public string DefaultExchange = "";
    [DefaultValue("USD")]
    public string DefaultCurrency = "USD";
    /// <summary>
    /// A new instance starts as a put, but Clear sets calls, so any contract parsed from text
    /// starts as a call.
    /// </summary>
    [DefaultValue(false)]
    public bool CallPut = false;
    /// <summary>
    /// Stocks have no prefix; any first character that is not a known code is read as a stock and
    /// kept as part of the symbol.
    /// </summary>
    public const string TYPECODE_Stock = "";
    public const string TYPECODE_Option = ".";
    public const string TYPECODE_Index = "$";
    public const string TYPECODE_MutFund = "_";
    public const string TYPECODE_Future = "@";
    /// <summary>
    /// CryptoFut shares '@' with Future and Crypto shares '#' with Cash, so these two types can
    /// only be told apart by parsing the rest of the string.
    /// </summary>
    public const string TYPECODE_CryptoFut = TYPECODE_Future;
    public const string TYPECODE_FutureOpt = "^";
    public const string TYPECODE_Warrant = "!";
    public const string TYPECODE_Cash = "#";
    public const string TYPECODE_Crypto = TYPECODE_Cash;
    public const string TYPECODE_Bond = "&";
    public const string TYPECODE_Cmdty = "%";
    public const string TYPECODE_CFD = "~";
    public const string TYPECODE_GlobalIndex = "*";

    /// <summary>
    /// Leaves every field at its initializer, so CallPut is false here, unlike a parsed contract.
    /// </summary>
    public MTSymbolContract() { }

    /// <summary>
    /// Parses the text form at once; see SetSystemSymbol.
    /// </summary>
    public MTSymbolContract(string symbol)
    {
      SetSystemSymbol(symbol);
    }

    /// <summary>
    /// Parses the Symbol text of the given MTSymbol.
    /// </summary>
    public MTSymbolContract(MTSymbol symbol)
    {
      SetSystemSymbol(symbol.Symbol);
    }

    public void SetSystemSymbol(string passedSymbol)
    {
      OrigPassedSymbol = passedSymbol;
      // Clear must run before parsing so fields from a previous symbol do not leak into this one.
      Clear();
      // Blank or "SymbolLink" input leaves the contract cleared, as a stock with no symbol.
      if (string.IsNullOrWhiteSpace(passedSymbol)
        || passedSymbol.StartsWith("SymbolLink"))
        return;
      // Setting the code also sets SymbolType; a stock has no prefix, so its symbol starts at
      // index 0 and every other type at 1.
      SymbolTypeCode = passedSymbol.Substring(0, 1);
      var startpos = SymbolType == SymbolType.Stock ? 0 : 1;
      // Without ':' the rest of the string is the symbol and exchange, currency and multiplier
      // stay cleared.
      var separatorpos = passedSymbol.IndexOf(SEPARATOR_Symbol);
      if (separatorpos < 0)
      {
        Symbol = passedSymbol.Substring(startpos, passedSymbol.Length - startpos);
      }
      else
      {
        Symbol = passedSymbol.Substring(startpos, separatorpos - startpos);
        // Both markers are searched only after the ':', so '$' or '*' inside the root are ignored.
        var currencypos = passedSymbol.IndexOf(SEPARATOR_Currency, separatorpos);
        var multiplypos = passedSymbol.IndexOf(SEPARATOR_Multiplier, separatorpos);
        int lastpos = -1;
        // The exchange ends at the currency marker if present, otherwise at the multiplier marker.
        // Example: ".AAPL_240621C190:SMART$USD*100" gives Exchange "SMART", Currency "USD",
        // multiplier text "100".
        if (currencypos >= 0) lastpos = currencypos;
        else if (multiplypos >= 0) lastpos = multiplypos;
        if (lastpos < 0)
        {
          Exchange = passedSymbol.Substring(separatorpos + 1, passedSymbol.Length - separatorpos - 1);
        }
        else
        {
          Exchange = passedSymbol.Substring(separatorpos + 1, lastpos - separatorpos - 1);
          if (multiplypos < 0)
            Currency = passedSymbol.Substring(currencypos + 1, passedSymbol.Length - currencypos - 1);
          else
          {
            if (currencypos >= 0) Currency = passedSymbol.Substring(currencypos + 1, multiplypos - currencypos - 1);
            var multipliertext = passedSymbol.Substring(multiplypos + 1, passedSymbol.Length - multiplypos - 1);
            // Text that does not parse gives 0, which leaves the multiplier unset so the default
            // applies.
            if (multipliertext != null) CostMultiplier = multipliertext.TryParse(0.0);
          }
        }
      }

      switch (this.SymbolType)
      {
        case SymbolType.Option:
        case SymbolType.FutureOpt:
        case SymbolType.Warrant:
          // Encoded option body is root '_' YYMMDD, then C or P, then strike. For
          // "AAPL_240621C190": root "AAPL", Year 2024, Month 6, Day 21, call, strike 190.
          var underlyingpos = Symbol.IndexOf(SEPARATOR_Option);
          if (underlyingpos > 0
            && Symbol.Length > underlyingpos + 8)
          {
            var ul = Symbol.Substring(0, underlyingpos);
            // Fixed-width fields after the '_'; the length check above ensures at least one strike
            // character follows.
            var y = Symbol.Substring(underlyingpos + 1, 2).TryParse(0);
            var m = Symbol.Substring(underlyingpos + 3, 2).TryParse(0);
            var d = Symbol.Substring(underlyingpos + 5, 2).TryParse(0);
            // Any letter other than 'C' is read as a put.
            bool cp = Symbol[underlyingpos + 7] == 'C';
            var sp = Symbol.Substring(underlyingpos + 8, Symbol.Length - underlyingpos - 8).TryParse(0M);
            // Fields are replaced only when month, day, year and strike are all positive;
            // otherwise Symbol keeps the whole encoded text.
            if (m > 0 && d > 0 && y > 0 && sp > 0)
            {
              Symbol = ul;
              Month = m;
              Day = d;
              Year = 2000 + y;
              CallPut = cp;
              StrikePrice = sp;
            }
          }
          break;

        case SymbolType.Future:
        case SymbolType.CryptoFut:
          // Roots shorter than four characters are left unparsed, which keeps short roots like
          // "ES" whole.
          if (Symbol.Length >= 4)
          {
            var hasDate = false;
            underlyingpos = Symbol.IndexOf(SEPARATOR_Option);
            // The '_' date form needs six digits after the '_'. The date is stored only when all
            // parts are positive, but the root is cut with SubstringBefore at the '_' in either
            // case.
            if (underlyingpos > 0
              && Symbol.Length >= underlyingpos + 3 + 4)
            {
              hasDate = true;
              var y = Symbol.Substring(underlyingpos + 1, 2).TryParse(0);
              var m = Symbol.Substring(underlyingpos + 3, 2).TryParse(0);
              var d = Symbol.Substring(underlyingpos + 5, 2).TryParse(0);
              if (m > 0 && d > 0 && y > 0)
              {
                Month = m;
                Day = d;
                Year = 2000 + y;
              }
              Symbol = Symbol.SubstringBefore(underlyingpos);
            }
            // A '.' in a futures root marks a crypto future, unless the root is a listed futures
            // root, and the text after the dot is taken as its currency. Example: "BTC.USD"
            // becomes CryptoFut, Symbol "BTC", Currency "USD".
            underlyingpos = Symbol.IndexOf('.');
            if (underlyingpos > 0)
            {
              var currencysymbol = Symbol.Substring(underlyingpos + 1, Symbol.Length - underlyingpos - 1);
              var szSymbol = Symbol.Substring(0, underlyingpos);
              // The dot stays part of a listed root, checked both as written and with its last
              // three characters (month letter plus two-digit year) removed. Example: "HHI.HKZ24"
              // without "Z24" is "HHI.HK", a listed key, so it stays a Future.
              var isCrypto = !lookupExchangeByFuturesSymbol.ContainsKey(Symbol)
                && !(Symbol.Length > 3 && lookupExchangeByFuturesSymbol.ContainsKey(Symbol.Substring(0, Symbol.Length - 3)));
              if (isCrypto)
              {
                SymbolType = SymbolType.CryptoFut;
                Currency = currencysymbol;
                Symbol = szSymbol;
              }
            }
            // A suffix of month letter plus two-digit year is decoded only when no '_' date was
            // found. Example: "ESZ24" gives Month 12, Year 2024, Symbol "ES".
            if (!hasDate
              && Symbol.Length > 2)
            {
              var y = Symbol.Substring(Symbol.Length - 2, 2).TryParse(0);
              if (y > 0)
              {
                // ITA futures use the A-X option letters, so their month letter also sets CallPut.
                UseOptionMonthCodes = Exchange == "ITA";
                // The letter sits just before the two year digits; a letter that is not recognized
                // sets Month to 0.
                MonthCode = Symbol.Substring(Symbol.Length - 3, 1);
                // Only a recognized month letter strips the three suffix characters and sets the
                // year; otherwise Symbol is left whole.
                if (Month > 0)
                {
                  YearCode2 = y.ToString(CultureInfo.InvariantCulture);
                  Symbol = Symbol.Substring(0, Symbol.Length - 3);
                }
              }
            }
          }
          break;
        case SymbolType.Cash:
        case SymbolType.Crypto:
        case SymbolType.CFD:
          // Pairs are written base '.' quote. Example: "#EUR.USD" gives Symbol "EUR", Currency
          // "USD".
          var dotPos = this.Symbol.IndexOf('.');
          if (dotPos > 0)
          {
            Currency = this.Symbol.Substring(dotPos + 1, this.Symbol.Length - dotPos - 1);
            Symbol = this.Symbol.Substring(0, dotPos);
          }
          // '#' always parses as Cash first, so a crypto pair only becomes Crypto here. Example:
          // "#BTC.USD" becomes Crypto because BTC is in the base list.
          if (this.SymbolType == SymbolType.Cash)
          {
            if (_isCrypto(Symbol, Currency))
              this.SymbolType = SymbolType.Crypto;
          }
          break;
      }
    }

    private static bool _isCrypto(string symbol, string currency)
    {
      // A pair is crypto when its quote currency is one of the listed coins, or when there is a
      // quote currency and the base is a listed coin.
      switch (currency)
      {
        case "USDT":
        case "USDC":
        case "BNB":
        case "BUSD":
        case "BTC":
        case "ETH":
        case "LTC":
        case "DASH":
        case "XRP":
        case "DAI":
          return true;
        default:
          // With no quote currency nothing counts as crypto, so "#BTC" with no dot stays Cash.
          if (string.IsNullOrWhiteSpace(currency)) return false;
          switch (symbol)
          {
            case "AAVE":
            case "ADA":
            case "ALGO":
            case "ANKR":
            case "ATOM":
            case "BAL":
            case "BAND":
            case "BAT":
            case "BATC":
            case "BCH":
            case "BNB":
            case "BNT":
            case "BTC":
            case "BTCC":
            case "BURGER":
            case "CGLD":
            case "COMP":
            case "CVC":
            case "CVCC":
            case "CVP":
            case "CRV":
            case "DAI":
            case "DAIC":
            case "DASH":
            case "DNT":
            case "DNTC":
            case "DOGE":
            case "DSH":
            case "EOS":
            case "ETC":
            case "ETH":
            case "ETHC":
            case "FIL":
            case "GNT":
            case "GNTC":
            case "GRT":
            case "IOT":
            case "KNC":
            case "LINK":
            case "LOOM":
            case "LOOMC":
            case "LRC":
            case "LTC":
            case "MANA":
            case "MANAC":
            case "MATIC":
            case "MKR":
            case "NEO":
            case "NMR":
            case "NU":
            case "OMG":
            case "OXT":
            case "REN":
            case "REP":
            case "SKL":
            case "SNX":
            case "SPARTA":
            case "STORJ":
            case "SUSHI":
            case "UMA":
            case "UNI":
            case "WBTC":
            case "XLM":
            case "XRP":
            case "XTZ":
            case "YFI":
            case "ZEC":
            case "ZECC":
            case "ZRX":
              return true;
          }
          return false;
      }
    }


    /// <summary>
    /// Same parse as the string overload; returns this so calls can be chained.
    /// </summary>
    public MTSymbolContract SetSystemSymbol(MTSymbol symbol)
    {
      SetSystemSymbol(symbol.Symbol);
      return this;
    }

    public string GetSystemSymbol()
    {
      // CryptoFut writes '@' and Crypto writes '#', the same prefixes their parse starts from.
      var symbol = new StringBuilder(SymbolTypeCode);
      // Currency is written only when it differs from DefaultCurrency and is not blank.
      var includeCurrency = Currency != DefaultCurrency && !string.IsNullOrWhiteSpace(Currency);
      switch (this.SymbolType)
      {
        case SymbolType.Cash:
        case SymbolType.Crypto:
        case SymbolType.CryptoFut:
        case SymbolType.CFD:
          // These types already carry their currency after the dot in the body, so the '$' part is
          // suppressed.
          includeCurrency = false;
          break;
      }
      // Exchange is written only when it differs from DefaultExchange and is not blank.
      var includeExchange = Exchange != DefaultExchange && !string.IsNullOrWhiteSpace(Exchange);
      bool needCostMultiplier = false;
      switch (this.SymbolType)
      {
        case SymbolType.Option:
        case SymbolType.FutureOpt:
        case SymbolType.Warrant:
          symbol.Append(Symbol);
          // A warrant without a full date is written as the bare root; options and futures options
          // always get the '_' date part.
          if (this.SymbolType != SymbolType.Warrant || ExpireDate > DateTime.MinValue)
          {
            symbol.Append(SEPARATOR_Option);
            symbol.Append(YearCode2);
            symbol.Append(MonthCode2);
            symbol.Append(DayCode2);
            symbol.Append(CallPutCode);
            // Strike is written with up to four decimals and no trailing zeros, so 190.50 becomes
            // "190.5".
            symbol.Append(StrikePrice.ToString("####0.####", CultureInfo.InvariantCulture));
            // The multiplier is written only when it differs from the type's default. Example: a
            // SMART option with multiplier 100 drops "*100", so ".AAPL_240621C190:SMART$USD*100"
            // rebuilds as ".AAPL_240621C190:SMART" when the defaults are "" and "USD".
            needCostMultiplier = CostMultiplier != DefaultCostMultiplier;
          }
          break;

        case SymbolType.Future:
          // Futures use the month letter plus two-digit year, with no day, which matches the
          // suffix the parser decodes. Example: Month 12, Year 2024 gives "@ESZ24".
          symbol.Append(Symbol);
          symbol.Append(this.MonthCode);
          symbol.Append(YearCode2);
          needCostMultiplier = CostMultiplier != DefaultCostMultiplier;
          break;

        case SymbolType.Cash:
        case SymbolType.Crypto:
        case SymbolType.CFD:
          symbol.Append(Symbol);
          symbol.Append('.');
          symbol.Append(Currency);
          break;

        case SymbolType.CryptoFut:
          symbol.Append(Symbol);
          symbol.Append('.');
          symbol.Append(Currency);
          // The '_' date part is written only when a year is set; it has no call/put letter or
          // strike.
          if (Year != 0)
          {
            symbol.Append(SEPARATOR_Option);
            symbol.Append(YearCode2);
            symbol.Append(MonthCode2);
            symbol.Append(DayCode2);
          }
          break;

        default:
          symbol.Append(Symbol);
          break;
      }
      // A set NeedMultiplier overrides the default comparison in either direction.
      if (this.NeedMultiplier.HasValue)
        needCostMultiplier = NeedMultiplier.Value;
      // The ':' part is written whenever currency or multiplier is needed even without an
      // exchange, giving for example "AAPL:$EUR"; the parser then reads an empty exchange.
      if (includeCurrency || includeExchange || needCostMultiplier)
      {
        symbol.Append(SEPARATOR_Symbol);
        symbol.Append(Exchange);
        if (includeCurrency)
        {
          symbol.Append(SEPARATOR_Currency);
          symbol.Append(Currency);
        }
        if (needCostMultiplier)
        {
          symbol.Append(SEPARATOR_Multiplier);
          // Written with up to three decimals and no trailing zeros.
          symbol.Append(CostMultiplier.ToString("#######0.###", CultureInfo.InvariantCulture));
        }
      }
      return symbol.ToString();
    }

    /// <summary>
    /// Null keeps the default-comparison rule of GetSystemSymbol; Clear leaves it as it is.
    /// </summary>
    public bool? NeedMultiplier { get; set; }

    /// <summary>
    /// Same text as the debugger display, so logging a contract shows its system symbol.
    /// </summary>
    public override string ToString()
    {
      return GetSystemSymbol();
    }

    /// <summary>
    /// Resets only the parsed fields. Defaults, UseOptionMonthCodes, NeedMultiplier and
    /// OrigPassedSymbol keep their values.
    /// </summary>
    public void Clear()
    {
      Symbol = null;
      SymbolType = SymbolType.Stock;
      Exchange = null;
      Currency = null;
      Year = 0;
      Month = 0;
      Day = 0;
      StrikePrice = 0M;
      // Parsed contracts default to call, so an option that does not decode stays a call.
      CallPut = true;
      CostMultiplier = 0D;
    }

    public string BuildDescription()
    {
      switch (this.SymbolType)
      {
        case SymbolType.Option:
        case SymbolType.FutureOpt:
          // Example: "AAPL JUN 21 2024 190.00 Call weekly". The month comes from MonthCode3, so a
          // root with a futures-option month offset shows the shifted month.
          return string.Format("{0} {1} {2} {3} {4:0.00##} {5}{6}", Symbol, MonthCode3, Day, Year, this.StrikePrice, CallPutCode3, IsWeekly ? " weekly" : "");

        case SymbolType.Future:
          // The month name goes through ToTitle, and the type enum's name is appended.
          return string.Format("{0} {1} {2} {3}", Symbol, this.MonthCode3.ToTitle(), Year, this.SymbolType);
      }
      return string.Format("{0} {1}", this.Symbol, this.SymbolType);
    }

    public string GetOptionDescription(string dateFormat = null)
    {
      // Only plain options are described; every other type returns null.
      if (this.SymbolType != SymbolType.Option) return null;
      // The date uses the invariant culture with "MMM d, yyyy" by default, but the strike format
      // has no culture argument and follows the current culture. Example: "AAPL Jun 21, 2024
      // 1,234.5 Call". A missing date prints as DateTime.MinValue.
      return string.Concat(this.Symbol, " ", this.ExpireDate.ToString(dateFormat ?? "MMM d, yyyy", CultureInfo.InvariantCulture), " ",
        this.StrikePrice.ToString("#,###,##0.##"), " ", CallPutCode3);
    }

    public static SymbolType GetSymbolType(string systemSymbol)
    {
      var retVal = SymbolType.Stock;
      if (!string.IsNullOrWhiteSpace(systemSymbol))
      {
        // Blank input stays Stock; otherwise the first character decides the type.
        retVal = GetSymbolTypeFromCode(systemSymbol.Substring(0, 1));
        // Futures and cash need a full parse because a dotted root can turn them into CryptoFut or
        // Crypto.
        switch (retVal)
        {
          case SymbolType.Future:
          case SymbolType.Cash:
          case SymbolType.Crypto:
            var symbolContract = new MTSymbolContract(systemSymbol);
            return symbolContract.SymbolType;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Slices the exchange part out without building a contract, using the same markers as
    /// SetSystemSymbol.
    /// </summary>
    public static string GetSymbolExchange(string systemSymbol)
    {
      if (string.IsNullOrWhiteSpace(systemSymbol)) return null;
      var separatorpos = systemSymbol.IndexOf(SEPARATOR_Symbol);
      // Null when there is no ':' part. Example: "AAPL:NASDAQ$USD" gives "NASDAQ", and "AAPL"
      // gives null.
      if (separatorpos < 0) return null;
      var currencypos = systemSymbol.IndexOf(SEPARATOR_Currency, separatorpos);
      var multiplypos = systemSymbol.IndexOf(SEPARATOR_Multiplier, separatorpos);
      var lastpos = -1;
      if (currencypos >= 0) lastpos = currencypos;
      else if (multiplypos >= 0) lastpos = multiplypos;
      string retval = null;
      if (lastpos < 0)
        retval = systemSymbol.Substring(separatorpos + 1, systemSymbol.Length - separatorpos - 1);
      else
        retval = systemSymbol.Substring(separatorpos + 1, lastpos - separatorpos - 1);
      return retval;
    }

    public static bool IsUSStockSymbol(string systemSymbol)
    {
      if (string.IsNullOrWhiteSpace(systemSymbol)) return false;
      var symbolContract = new MTSymbolContract(systemSymbol);
      // Stocks with no exchange pass, because IsUS treats a blank exchange as US.
      if (symbolContract.SymbolType == SymbolType.Stock && symbolContract.IsUS) return true;
      return false;
    }

    [XmlIgnore]
    [JsonIgnore]
    public double CostMultiplier
    {
      get
      {
        // Only a positive stored value is used; zero or negative falls back to the default for the
        // type.
        if (_costMultiplier > 0) return _costMultiplier;
        return DefaultCostMultiplier;
      }
      set { _costMultiplier = value; }
    }

    public bool CostMultiplierSet
    {
      // True for any non-zero stored value.
      get { return _costMultiplier != 0; }
    }

    [XmlIgnore]
    [JsonIgnore]
    public double DefaultCostMultiplier
    {
      get
      {
        // Defaults depend on type and root; types with no case here use 1.
        switch (this.SymbolType)
        {
          case SymbolType.Option:
            // The contains-'7' rule below applies only to options with a blank, SMART, AUTO or US
            // exchange.
            var DoLogic = false;
            if (string.IsNullOrWhiteSpace(Exchange)) DoLogic = true;
            else
              switch (Exchange)
              {
                case "SMART":
                case "AUTO":
                case "US":
                  DoLogic = true;
                  break;

                case "NSE":
                  return 1;
              }
            // A null symbol cannot be searched, so it gets the plain 100.
            if (DoLogic && Symbol == null) return 100;
            // Example: ".AAPL7" on SMART gets 10, while the same symbol on CBOE gets 100.
            if (DoLogic && Symbol.Contains('7')) return 10;
            return 100;
          case SymbolType.FutureOpt:
            // Futures options use per-root values, 1 for unlisted roots.
            switch (Symbol)
            {
              case "CL":
                return 1000;

              case "ES":
                return 50;

              default:
                return 1;
            }

          case SymbolType.Future:
            // Futures use per-root values matched on the exact parsed root, so a root that kept
            // its month suffix falls to 1.
            switch (Symbol)
            {
              case "MES":
                return 5;

              case "MNQ":
                return 2;

              case "MYM":
                return 0.5;

              case "M2K":
                return 5;

              case "ES":
                return 50;

              case "FDAX":
              case "DAX":
                return 25;

              case "FDXM":
                return 5;

              case "ZT":
                return 2000;

              case "COIL":
                return 1000;

              case "ZB":
                return 1000;

              case "YM":
                return 5;

              case "QM":
                return 500;

              case "GC":
              case "PA":
                return 100;

              case "TF":
                return 50;

              case "HG":
                return 25000;

              case "HO":
                return 42000;

              case "CL":
                return 1000;

              case "EUR":
                return 125000;

              case "GBP":
                return 62500;

              case "GE":
                return 2500;

              case "JPY":
                return 12500000;

              case "NQ":
                return 20;

              case "CAC40":
                return 10;

              case "VX":
                return 1000;

              case "UB":
                return 1000;

              case "STXSME":
                return 100;

              case "HHI.HK":
                return 50;

              case "MHI":
                return 10;

              case "ZN":
                return 1000;

              case "MCL":
                return 100;

              case "2YY":
                return 1000;

              case "ZW":
                return 50;

              case "ZL":
                return 600;

              case "ZM":
                return 100;

              case "ZS":
                return 50;

              case "RB":
                return 42000;

              case "GBL":
              case "GBM":
                return 1000;

              case "SIL":
                return 1000;

              case "SI":
                return 5000;

              case "MGC":
                return 10;

              case "RTY":
                return 50;

              case "PL":
                return 50;

              case "TN":
                return 1000;

              case "NG":
                return 10000;

              default:
                return 1;
            }
        }
        return 1;
      }
    }

    /// <summary>
    /// 0-11 are Calls, Jan-Dec
    /// 12-23 are Puts
    /// </summary>
    public void SetOptionMonthCode(string code)
    {
      // The position in the 24-letter string encodes both parts: letters A-L are calls and M-X are
      // puts for January to December.
      var i = "ABCDEFGHIJKLMNOPQRSTUVWX".IndexOf(code);
      if (i == -1)
      {
        // An unknown code clears the month but leaves CallPut unchanged.
        Month = 0;
      }
      else
      {
        // Example: "O" is index 14, giving Month 3 and a put.
        Month = i % 12 + 1;
        CallPut = i < 12;
      }
    }

    public string GetOptionMonthCode(bool Call)
    {
      // Months outside 1-12 give an empty code. Example: Month 3 gives "C" for a call and "O" for
      // a put.
      if (Month < 1 || Month > 12)
        return "";
      else if (Call)
        return ((char)('A' + Month - 1)).ToString();
      else return ((char)('M' + Month - 1)).ToString();
    }

    [XmlIgnore]
    [JsonIgnore]
    public string MonthCode
    {
      get
      {
        if (Month < 1 || Month > 12) return "";
        // Futures options on offset roots shift the letter forward. Example: offset 1, Month 12
        // gives (12 + 1 + 11) % 12 + 1 = 1, so "F".
        if (this.SymbolType == SymbolType.FutureOpt
          && Symbol != null
          && lookupFutOptMonthOffset.ContainsKey(Symbol))
        {
          var offset = lookupFutOptMonthOffset[Symbol];
          return _monthCodes[(this.Month + offset + 11) % 12 + 1];
        }
        // With option codes on, the call letter is always used, whatever CallPut holds.
        return UseOptionMonthCodes ? GetOptionMonthCode(true) : _monthCodes[this.Month];
      }
      set
      {
        if (UseOptionMonthCodes)
        {
          // The option scheme also sets CallPut from the letter.
          SetOptionMonthCode(value);
        }
        else
        {
          // The search starts at 1 so the empty slot 0 never matches, and the shift is undone for
          // offset roots. Example: "J" (4) with offset 1 gives Month 3.
          for (var i = 1; i < _monthCodes.Length; i++)
            if (_monthCodes[i] == value)
            {
              if (this.SymbolType == SymbolType.FutureOpt
                && Symbol != null
                && lookupFutOptMonthOffset.ContainsKey(Symbol))
              {
                var offset = lookupFutOptMonthOffset[Symbol];
                this.Month = (i - offset + 11) % 12 + 1;
              }
              else
                Month = i;
              return;
            }
          // Unrecognized letters clear Month, which SetSystemSymbol then treats as no month
          // suffix.
          Month = 0;
        }
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string MonthCode1
    {
      get
      {
        if (Month == 0) return "";
        else if (this.SymbolType == SymbolType.FutureOpt
          && Symbol != null
          && lookupFutOptMonthOffset.ContainsKey(Symbol))
        {
          var offset = lookupFutOptMonthOffset[Symbol];
          // The same offset as MonthCode, in digits. Example: Month 2 with offset 1 gives "3".
          return ((this.Month + offset + 11) % 12 + 1).ToString("#0", CultureInfo.InvariantCulture);
        }
        return Month.ToString("#0", CultureInfo.InvariantCulture);
      }
      set
      {
        if (this.SymbolType == SymbolType.FutureOpt
          && Symbol != null
          && lookupFutOptMonthOffset.ContainsKey(Symbol))
        {
          var offset = lookupFutOptMonthOffset[Symbol];
          // Inverse of the getter, so "3" with offset 1 stores Month 2.
          Month = (value.TryParse(0) - offset + 11) % 12 + 1;
        }
        else
          Month = value.TryParse(0);
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string MonthCode2
    {
      // The getter formats Month directly with no offset, while the setter goes through MonthCode1
      // and so applies the offset for futures-option roots.
      get { return Month == 0 ? "" : Month.ToString("00", CultureInfo.InvariantCulture); }
      set { MonthCode1 = value; }
    }

    /// <summary>
    /// Months 1-12 map to upper-case abbreviations; anything else returns null.
    /// </summary>
    public static string GetMonthCode3(int value)
    {
      switch (value)
      {
        case 1: return "JAN";
        case 2: return "FEB";
        case 3: return "MAR";
        case 4: return "APR";
        case 5: return "MAY";
        case 6: return "JUN";
        case 7: return "JUL";
        case 8: return "AUG";
        case 9: return "SEP";
        case 10: return "OCT";
        case 11: return "NOV";
        case 12: return "DEC";
      }
      return null;
    }

    [XmlIgnore]
    [JsonIgnore]
    public string MonthCode3
    {
      // Reads the offset-adjusted month through MonthCode1 and gives "" when that month has no
      // name.
      get { return GetMonthCode3(MonthCode1.TryParse(0)) ?? ""; }
      set
      {
        string mO = null;
        // Month names are matched case-insensitively and stored through MonthCode1, so
        // futures-option offsets round-trip.
        switch (value.ToUpper())
        {
          case "JAN":
            mO = "1";
            break;

          case "FEB":
            mO = "2";
            break;

          case "MAR":
            mO = "3";
            break;

          case "APR":
            mO = "4";
            break;

          case "MAY":
            mO = "5";
            break;

          case "JUN":
            mO = "6";
            break;

          case "JUL":
            mO = "7";
            break;

          case "AUG":
            mO = "8";
            break;

          case "SEP":
            mO = "9";
            break;

          case "OCT":
            mO = "10";
            break;

          case "NOV":
            mO = "11";
            break;

          case "DEC":
            mO = "12";
            break;

          default:
            // An unknown name clears the month.
            Month = 0;
            return;
        }
        MonthCode1 = mO;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string DayCode2
    {
      // Two-digit day such as "05"; a day of 0 is written as "".
      get { return Day == 0 ? "" : Day.ToString("00", CultureInfo.InvariantCulture); }
      set { Day = value.TryParse(0); }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string DayCode1
    {
      get { return Day == 0 ? "" : Day.ToString("#0", CultureInfo.InvariantCulture); }
      set { Day = value.TryParse(0); }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string YearCode4
    {
      // Four-digit year; a year of 0 is written as "", and text that does not parse sets 0.
      get { return Year == 0 ? "" : Year.ToString("0000", CultureInfo.InvariantCulture); }
      set { Year = value.TryParse(0); }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string YearCode2
    {
      get { return Year == 0 ? "" : (Year % 100).ToString("00", CultureInfo.InvariantCulture); }
      set
      {
        // The two digits are placed in a window around the current UTC year, from 49 years back to
        // 50 ahead. Example in 2024: "99" becomes 2099, which is 75 years ahead, so it becomes
        // 1999, while "70" stays 2070.
        Year = DateTime.UtcNow.Year / 100 * 100 + value.TryParse(0);
        if (Year > DateTime.UtcNow.Year)
        {
          if (Year - DateTime.UtcNow.Year > 50) Year -= 100;
        }
        else if (Year < DateTime.UtcNow.Year)
          if (DateTime.UtcNow.Year - Year > 49) Year += 100;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string YearCode1
    {
      // Only the last digit of the year, such as "4" for 2024.
      get { return Year == 0 ? "" : (Year % 100).ToString("00", CultureInfo.InvariantCulture).Substring(1, 1); }
      set
      {
        // The digit is placed in a window from four years back to five ahead of the current UTC
        // year. Example in 2024: "9" gives 2029 and "0" gives 2020.
        Year = DateTime.UtcNow.Year / 10 * 10 + value.TryParse(0);
        if (Year > DateTime.UtcNow.Year)
        {
          if (Year - DateTime.UtcNow.Year > 5) Year -= 10;
        }
        else if (Year < DateTime.UtcNow.Year)
          if (DateTime.UtcNow.Year - Year > 4) Year += 10;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public DateTime ExpireDate
    {
      get
      {
        try
        {
          // A full date needs year, month and day all non-zero.
          if (Year != 0 && Month != 0 && Day != 0)
            return new DateTime(Year, Month, Day);
          // Futures with no day expire on the first of their month, so Z24 reads as Dec 1, 2024.
          if (this.SymbolType == SymbolType.Future
            && Year != 0 && Month != 0)
            return new DateTime(Year, Month, 1);
        }
        catch (Exception ex)
        {
          // Impossible parts such as Month 13 or Feb 30 make the constructor throw; the error is
          // logged and DateTime.MinValue returned.
          MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
            null, null, ex, $"MTSymbolContract.get_ExpireDate: Invalid Date: Year={Year}, Month={Month}, Day={Day}");
          Debug.WriteLine($"MTSymbolContract.get_ExpireDate: Invalid Date: Year={Year}, Month={Month}, Day={Day} STACKTRACE:\r\n{MiscUtil.GetStackTrace(6)}");
        }
        // DateTime.MinValue means no usable date, and callers test for it before using the value.
        return DateTime.MinValue;
      }
      set
      {
        // Only the date parts are stored; any time of day is dropped.
        this.Year = value.Year;
        this.Month = value.Month;
        this.Day = value.Day;
      }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string ExpireDateDescription
    {
      get
      {
        // Example: "JUN 21 2024", with the month taken from MonthCode3.
        return string.Format("{0}{1}{2} {3}", MonthCode3, Day == 0 ? "" : " ", Day, Year);
      }
    }

    public static SymbolType GetSymbolTypeFromCode(string code)
    {
      // Any code that is not listed, including an ordinary letter, maps to Stock. Crypto and
      // CryptoFut are never returned here because they share codes with Cash and Future.
      switch (code)
      {
        case TYPECODE_Option: return SymbolType.Option;
        case TYPECODE_Index: return SymbolType.Index;
        case TYPECODE_MutFund: return SymbolType.MutFund;
        case TYPECODE_Future: return SymbolType.Future;
        case TYPECODE_FutureOpt: return SymbolType.FutureOpt;
        case TYPECODE_Warrant: return SymbolType.Warrant;
        case TYPECODE_Cash: return SymbolType.Cash;
        case TYPECODE_Bond: return SymbolType.Bond;
        case TYPECODE_Cmdty: return SymbolType.Cmdty;
        case TYPECODE_CFD: return SymbolType.CFD;
        case TYPECODE_GlobalIndex: return SymbolType.GlobalIndex;
      }
      return SymbolType.Stock;
    }

    [XmlIgnore]
    [JsonIgnore]
    public string SymbolTypeCode
    {
      get
      {
        // Getter and setter are not exact inverses: Crypto and CryptoFut write '#' and '@', which
        // read back as Cash and Future.
        return GetSymbolTypeCode(SymbolType);
      }
      set
      {
        this.SymbolType = GetSymbolTypeFromCode(value);
      }
    }

    public static string GetSymbolTypeCode(SymbolType symType)
    {
      // Types with no case here get the stock code, an empty prefix.
      switch (symType)
      {
        case SymbolType.Stock: return TYPECODE_Stock;
        case SymbolType.Option: return TYPECODE_Option;
        case SymbolType.Index: return TYPECODE_Index;
        case SymbolType.MutFund: return TYPECODE_MutFund;
        case SymbolType.Future:
        case SymbolType.CryptoFut: return TYPECODE_Future;
        case SymbolType.FutureOpt: return TYPECODE_FutureOpt;
        case SymbolType.Warrant: return TYPECODE_Warrant;
        case SymbolType.Cash:
        case SymbolType.Crypto: return TYPECODE_Cash;
        case SymbolType.Bond: return TYPECODE_Bond;
        case SymbolType.Cmdty: return TYPECODE_Cmdty;
        case SymbolType.CFD: return TYPECODE_CFD;
        case SymbolType.GlobalIndex: return TYPECODE_GlobalIndex;
      }
      return TYPECODE_Stock;
    }

    [XmlIgnore]
    [JsonIgnore]
    public string CallPutCode
    {
      get { return CallPut ? "C" : "P"; }
      // Only "C" in any case sets a call; any other text, including null, sets a put.
      set { this.CallPut = "C".Equals(value, StringComparison.InvariantCultureIgnoreCase); }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string CallPutCode3
    {
      get { return CallPut ? "Call" : "Put"; }
      // Only "Call" in any case sets a call; anything else sets a put.
      set { this.CallPut = "Call".Equals(value, StringComparison.InvariantCultureIgnoreCase); }
    }

    public string Underlying
    {
      get
      {
        // Drops one trailing digit or '!', the same marker IsStandard uses to flag a non-standard
        // option. Example: "AAPL1" gives "AAPL", and "AAPL" is returned as it is.
        return !string.IsNullOrWhiteSpace(Symbol) && (char.IsDigit(Symbol, Symbol.Length - 1) || Symbol[Symbol.Length - 1] == '!') ?
          Symbol.Substring(0, Symbol.Length - 1) : Symbol;
      }
    }
  }
}

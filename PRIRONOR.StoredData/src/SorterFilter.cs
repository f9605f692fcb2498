/*
 * Decides whether a symbol's market data passes a sorter filter built from per-type numeric
 * criteria, and defines an exception that carries two file version numbers. SorterFilter keeps its
 * criteria in _filters, which its mutating members lock. New criteria are copied from static
 * defaults, and Add replaces any criterion of the same type. PrepFilter must run before
 * IsFiltered. It builds _filterGroups, where the two members of a group are OR-ed and the groups
 * are AND-ed, and it records whether imbalance data must be fetched. FilterCriterium.Filter turns
 * one SymbolData, and optionally an ImbalancesRecord, into a single value, then applies a sign
 * rule and a min/max range in which zero means unbounded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.StoredData {

	/// <summary>
	/// Callers add or replace criteria, call PrepFilter, then test symbols with IsFiltered; a Copy
	/// starts with no groups built.
	/// </summary>
	[Serializable]
	public class SorterFilter {
		/// <summary>
		/// Sentinel meaning no upper limit: as a double the literal rounds to 2^63, and SetMax and
		/// SetMinMax compare against this exact constant, so a max equal to it is stored or skipped
		/// without clamping.
		/// </summary>
		public const double MAXVALUE = 9223372036854775807;
		/// <summary>
		/// When non-null, IsFiltered rejects any symbol for which SData.Firehose.ScanIsTriggered
		/// returns false for this ID; Copy carries it over.
		/// </summary>
		public string filterScanID = null;
		/// <summary>
		/// Static lookup used only by ShortList criteria to classify a symbol; while it is null a
		/// ShortList criterion sees value 0.
		/// </summary>
		public static Func<string, MTSymbolImageCode> GetSymbolInfo = null;

		private string _name;
		public virtual string Name { get { return _name; } set { if (_name == value) return; _name = value; } }
		private string _nodeID;
		/// <summary>
		/// Generated on the first read while empty or whitespace, trimmed and upper-cased, then
		/// reused; assigning null or blank makes the next read generate a new one, and Copy does
		/// not carry it.
		/// </summary>
		public String NodeID {
			get {
				if (string.IsNullOrWhiteSpace(_nodeID)) {
					_nodeID = MTUtil.GenerateShortID().Trim().ToUpperInvariant();
				}
				return _nodeID;
			}
			set { _nodeID = value; }
		}

		/// <summary>
		/// Built by PrepFilter from _filters; each entry is a two-slot array whose slot 1 may be
		/// null, and it stays null until PrepFilter runs, which IsReady reports.
		/// </summary>
		private List<FilterCriterium[]> _filterGroups = null;

		/// <summary>
		/// Add replaces any criterion of the same type, so entries added through it are unique per
		/// type.
		/// </summary>
		public List<FilterCriterium> _filters = new List<FilterCriterium>();

		public TorrerenSecurityTypes _filterSecurityType = TorrerenSecurityTypes.None;
		public TorrerenShortTypes _filterShortList = TorrerenShortTypes.None;

		/// <summary>
		/// Templates for every type that Add(FilterCriteriaType) can create, exposed read-only.
		/// </summary>
		public static ReadOnlyCollection<FilterCriterium> AllCriteria {
			get { return _allCriteria.AsReadOnly(); }
		}
		private static List<FilterCriterium> _allCriteria = new List<FilterCriterium>();

		/// <summary>
		/// Arguments are type, value type, lower clamp Minimum, upper clamp Maximum, starting
		/// MinValue and starting MaxValue. Every starting max is MAXVALUE, so a fresh criterion has
		/// no upper bound; e.g. Last starts at MinValue 1 and rejects prices below 1. ShortList and
		/// the two TW types get no template here.
		/// </summary>
		static SorterFilter() {
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.Last, typeof(double), 0, 1000000000, 1, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.DayRange, typeof(double), 0, 100000, 0.5, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.PREVDayRange, typeof(double), 0, 100000, 0.5, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.Volume, typeof(long), 0, 1000000000, 50000, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.PREVolume, typeof(long), 0, 1000000000, 50000, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.AVGVol, typeof(long), 0, 1000000000, 50000, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.ChangeUp, typeof(double), 0, 9999999.0, 0.5, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.ChangeDwn, typeof(double), 0, 9999999.0, 0.5, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.PctChangeUp, typeof(double), 0, 100000, 0.5, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.PctChangeDwn, typeof(double), 0, 100000, 0.5, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.Spread, typeof(double), 0, 10000, 0.2, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.GAP, typeof(double), 0, 100000, 0.2, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.VolPct, typeof(double), 0, 100000, 0.2, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.SharesOut, typeof(long), 1000, 9999999999999, 10000000, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.CHLULDHIGH, typeof(double), 0, 100000, 0.2, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.CHLULDLOW, typeof(double), 0, 100000, 0.2, MAXVALUE));

			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.HLUpCount, typeof(long), 1, 100, 3, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.HLDwnCount, typeof(long), 1, 100, 3, MAXVALUE));
			// Int-typed templates make SetMin and SetMax round bounds through Convert.ToInt32.
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.TotalBuyImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.TotalSellImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.ARCBuyImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.ARCSellImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.AMXBuyImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.AMXSellImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.NSDBuyImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.NSDSellImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.NYSBuyImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
			_allCriteria.Add(new FilterCriterium(FilterCriteriaType.NYSSellImb, typeof(int), 0, 9999999.0, 100, MAXVALUE));
		}


		/// <summary>
		/// None means no restriction, and the description methods then return "ALL";
		/// FilterShortList also drives the ShortList criterion built in PrepFilter.
		/// </summary>
		public TorrerenSecurityTypes FilterSecurityTypes { get; set; }
		public TorrerenShortTypes FilterShortList { get; set; }

		/// <summary>
		/// Names the selected flags in Enum.GetValues order, showing at most two: on reaching a
		/// third selected flag it returns the first two followed by ", +". E.g. A|B|C gives "A, B,
		/// +" and A|B gives "A, B". A member counts when it shares any bit with the selection.
		/// </summary>
		public string GetSymbolTypeDesc() {
			if (FilterSecurityTypes == TorrerenSecurityTypes.None)
				return "ALL";

			List<string> allsecs = new List<string>();
			foreach (TorrerenSecurityTypes ast in Enum.GetValues(typeof(TorrerenSecurityTypes))) {
				if (ast == TorrerenSecurityTypes.None)
					continue;

				if ((FilterSecurityTypes & ast) == 0)
					continue;

				if (allsecs.Count == 2)
					return string.Join(", ", allsecs) + ", +";

				allsecs.Add(ast.ToString());

				if (allsecs.Count > 2)
					break;
			}
			return string.Join(", ", allsecs);
		}

		/// <summary>
		/// Unlike GetSymbolTypeDesc, lists every selected flag with no limit.
		/// </summary>
		public string GetShortListDesc() {
			if (FilterShortList == TorrerenShortTypes.None)
				return "ALL";

			List<string> all = new List<string>();
			foreach (TorrerenShortTypes ast in Enum.GetValues(typeof(TorrerenShortTypes))) {
				if (ast == TorrerenShortTypes.None)
					continue;

				if ((FilterShortList & ast) == 0)
					continue;

				all.Add(ast.ToString());
			}
			return string.Join(", ", all);
		}

		/// <summary>
		/// True when any enabled criterion is an exchange or total imbalance type, the two TW types
		/// included; PrepFilter copies the result into HasImbalances.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[Newtonsoft.Json.JsonIgnore]
		private bool HasImbalanceCriteria {
			get {
				lock (_filters) {
					foreach (var filter in _filters) {
						if (filter.Enabled == false)
							continue;

						switch (filter.FilterType) {
							case FilterCriteriaType.NYSBuyImb:
							case FilterCriteriaType.NYSSellImb:
							case FilterCriteriaType.NYSBUYIMBTW:
							case FilterCriteriaType.NYSSELLIMBTW:
							case FilterCriteriaType.NSDBuyImb:
							case FilterCriteriaType.NSDSellImb:
							case FilterCriteriaType.ARCBuyImb:
							case FilterCriteriaType.ARCSellImb:
							case FilterCriteriaType.AMXBuyImb:
							case FilterCriteriaType.AMXSellImb:
							case FilterCriteriaType.TotalBuyImb:
							case FilterCriteriaType.TotalSellImb:
								return true;
						}
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Removes every criterion, but _filterGroups keeps its references until PrepFilter runs
		/// again.
		/// </summary>
		public void Clear() {
			lock (_filters) {
				_filters.Clear();
			}
		}

		/// <summary>
		/// Removes the first criterion of the given type and returns true, or returns false when
		/// there is none.
		/// </summary>
		public bool Clear(FilterCriteriaType filterType) {
			lock (_filters) {
				var criterium = _filters.FirstOrDefault(X => X.FilterType == filterType);
				if (criterium != null) {
					_filters.Remove(criterium);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps the criteria but disables them all, so Copy(true) afterwards yields a filter with
		/// no criteria.
		/// </summary>
		public void DisableAll() {
			lock (_filters) {
				foreach (var f in _filters)
					f.Enabled = false;
			}
		}

		/// <summary>
		/// Drops any criterion of the same type before appending, keeping one per type; the new
		/// entry goes to the end.
		/// </summary>
		public void Add(FilterCriterium filter) {
			lock (_filters) {
				var criterium = _filters.FirstOrDefault(X => X.FilterType == filter.FilterType);
				if (criterium != null)
					_filters.Remove(criterium);
				_filters.Add(filter);
			}
		}

		/// <summary>
		/// Adds a copy of the static template so later edits leave the shared default untouched,
		/// and returns that copy, which starts disabled as the template does. A type with no
		/// template adds nothing and returns null.
		/// </summary>
		public FilterCriterium Add(FilterCriteriaType filterType) {
			FilterCriterium def = _allCriteria.FirstOrDefault(X => X.FilterType == filterType);
			if (def == null)
				return null;

			def = def.Copy();
			Add(def);
			return def;
		}

		public FilterCriterium Get(FilterCriteriaType filterType) {
			return _filters.FirstOrDefault(X => X.FilterType == filterType);
		}

		/// <summary>
		/// Returns true when the symbol passes. With imbalance criteria present, a symbol with no
		/// imbalance record fails at once. Each group passes when slot 0 passes, or when slot 1
		/// exists and passes. Any failing group rejects the symbol, and with no groups every symbol
		/// passes. _filterGroups is iterated directly, so PrepFilter must have run.
		/// </summary>
		public bool IsFiltered(SymbolData data) {
			ImbalancesRecord rec = null;

			if (HasImbalances) {
				rec = Imbalances.GetSymbolImbalanceRec(data.Symbol);
				if (rec == null)
					return false;
			}

			// Require a scan in progress?
			if (filterScanID != null) {
				if (!SData.Firehose.ScanIsTriggered(filterScanID, data.Symbol))
					return false;
			}

			// E.g. for group [ChangeUp, ChangeDwn] with both at the default 0.5, a change of -0.7
			// fails ChangeUp's sign test but gives ChangeDwn a value of 0.7, so the group passes.
			foreach (FilterCriterium[] pair in _filterGroups) {
				if (pair[0].Filter(data, rec) == false && (pair[1] == null || pair[1].Filter(data, rec) == false))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a new filter with the same flags and scan ID and independent criterion copies,
		/// skipping disabled ones when EnabledOnly is set. Name, NodeID and groups are not copied,
		/// so the result needs PrepFilter before IsFiltered.
		/// </summary>
		public SorterFilter Copy(bool EnabledOnly = false) {
			SorterFilter N1 = new SorterFilter();
			N1.FilterSecurityTypes = FilterSecurityTypes;
			N1.FilterShortList = FilterShortList;
			N1.filterScanID = filterScanID;

			lock (_filters) {
				foreach (var f in _filters) {
					if (EnabledOnly && f.Enabled == false)
						continue;
					FilterCriterium f1 = f.Copy();
					N1.Add(f1);
				}
			}
			return N1;
		}


		[System.Xml.Serialization.XmlIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public bool IsReady => (_filterGroups != null);

		/// <summary>
		/// Rebuilds _filterGroups in a fixed order, and a type with no criterion adds no group.
		/// Up/down and buy/sell pairs share a group so that either direction satisfies it. Grouping
		/// looks at type only, not at Enabled. Rerun after changing criteria.
		/// </summary>
		public void PrepFilter() {
			_filterGroups = new List<FilterCriterium[]>();
			_addGroup(FilterCriteriaType.DayRange, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.Last, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.SharesOut, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.DayRange, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.Volume, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.PREVolume, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.AVGVol, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.PREVDayRange, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.Spread, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.VolPct, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.GAP, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.CHLULDHIGH, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.CHLULDLOW, FilterCriteriaType.None);
			_addGroup(FilterCriteriaType.ChangeUp, FilterCriteriaType.ChangeDwn);
			_addGroup(FilterCriteriaType.PctChangeUp, FilterCriteriaType.PctChangeDwn);
			_addGroup(FilterCriteriaType.HLUpCount, FilterCriteriaType.HLDwnCount);

			_addGroup(FilterCriteriaType.NYSBuyImb, FilterCriteriaType.NYSSellImb);
			_addGroup(FilterCriteriaType.NYSBUYIMBTW, FilterCriteriaType.NYSSELLIMBTW);
			_addGroup(FilterCriteriaType.NSDBuyImb, FilterCriteriaType.NSDSellImb);
			_addGroup(FilterCriteriaType.ARCBuyImb, FilterCriteriaType.ARCSellImb);
			_addGroup(FilterCriteriaType.AMXBuyImb, FilterCriteriaType.AMXSellImb);
			_addGroup(FilterCriteriaType.TotalBuyImb, FilterCriteriaType.TotalSellImb);

			// Adds a ShortList criterion, replacing any earlier one, whose MinValue holds the
			// selected flags as a number that Filter reads back. With Minimum 0 and ValueType
			// null, SetMin stores the flags unchanged.
			if (FilterShortList != TorrerenShortTypes.None) {
				FilterCriterium sh1 = new FilterCriterium() { FilterType = FilterCriteriaType.ShortList };
				Add(sh1);
				sh1.Enabled = true;
				sh1.SetMin((int)FilterShortList);
				_addGroup(FilterCriteriaType.ShortList, FilterCriteriaType.None);
			}

			// Refreshed only here, so it reflects the criteria present at the last PrepFilter
			// call.
			HasImbalances = HasImbalanceCriteria;
		}

		[System.Xml.Serialization.XmlIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public bool HasImbalances { get; private set; }

		/// <summary>
		/// Pass None as BType for a one-member group. When only BType is found it moves into slot 0
		/// and slot 1 stays null, which is the case IsFiltered checks for.
		/// </summary>
		private void _addGroup(FilterCriteriaType AType, FilterCriteriaType BType) {
			FilterCriterium A = null;
			FilterCriterium B = null;
			A = _filters.FirstOrDefault(X => X.FilterType == AType);
			B = _filters.FirstOrDefault(X => X.FilterType == BType);
			if (A != null || B != null) {
				FilterCriterium[] G = new FilterCriterium[2];
				if (A != null) {
					G[0] = A;
					if (B != null)
						G[1] = B;
				}
				else
					G[0] = B;

				_filterGroups.Add(G);
			}
		}
	}

	/// <summary>
	/// Minimum and Maximum are hard clamps applied by the setters. MinDef and MaxDef are the
	/// starting bounds, and MinValue and MaxValue are the live bounds that Filter tests.
	/// </summary>
	[Serializable]
	public class FilterCriterium {
		public FilterCriteriaType FilterType;
		double _MinValue;
		double _MaxValue;

		public bool Enabled {
			get; set;
		}


		/// <summary>
		/// Decides whether SetMin and SetMax round bounds to int or long; XML and JSON skip it and
		/// carry _valueTypeXML instead.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Type ValueType {
			get;
			set;
		}

		/// <summary>
		/// The getter yields the full type name, or null when ValueType is null. The setter
		/// recognises only System.Double, System.Int64 and System.Int32, and any other name leaves
		/// ValueType unchanged.
		/// </summary>
		public string _valueTypeXML {
			get {
				return ValueType?.FullName;
			}
			set {
				switch (value) {
					case "System.Double":
						ValueType = typeof(double);
						break;
					case "System.Int64":
						ValueType = typeof(Int64);
						break;
					case "System.Int32":
						ValueType = typeof(int);
						break;
				}
			}
		}

		public double MinDef {
			get;
			set;
		}


		public double MaxDef {
			get;
			set;
		}

		public double Minimum {
			get;
			set;
		}

		public double Maximum {
			get;
			set;
		}
		/// <summary>
		/// Assigning a bound goes through SetMin or SetMax, so deserialized and user values are
		/// clamped and rounded.
		/// </summary>
		public double MinValue { get { return _MinValue; } set { SetMin(value); } }
		public double MaxValue { get { return _MaxValue; } set { SetMax(value); } }

		/// <summary>
		/// Writes the bound fields directly, bypassing clamping, and copies Enabled as well.
		/// </summary>
		public FilterCriterium Copy() {
			FilterCriterium N = new FilterCriterium();
			N.FilterType = FilterType;
			N.ValueType = ValueType;
			N._MinValue = _MinValue;
			N._MaxValue = _MaxValue;
			N.MinDef = MinDef;
			N.MaxDef = MaxDef;
			N.Minimum = Minimum;
			N.Maximum = Maximum;
			N.Enabled = Enabled;
			return N;
		}


		public string DisplayName {
			get {
				string name = EnumUtil.GetEnumString(FilterType);

				return name;
			}
		}

		public FilterCriterium() {
		}

		/// <summary>
		/// The live bounds start at the defaults without being clamped against Minimum and Maximum.
		/// </summary>
		public FilterCriterium(FilterCriteriaType _type, Type _vartype, double _Minimum, double _Maximum, double _MinDef, double _MaxDef = SorterFilter.MAXVALUE) {
			FilterType = _type;
			ValueType = _vartype;
			Minimum = _Minimum;
			Maximum = _Maximum;
			MinDef = _MinDef;
			MaxDef = _MaxDef;

			_MinValue = MinDef;
			_MaxValue = MaxDef;
		}

		/// <summary>
		/// Passing double.MinValue for min or MAXVALUE for max leaves that bound unchanged. E.g. on
		/// Volume (long, Minimum 0, Maximum 1000000000), SetMinMax(-5, 2e9) stores 0 and
		/// 1000000000.
		/// </summary>
		public void SetMinMax(double min = double.MinValue, double max = SorterFilter.MAXVALUE) {
			if (min != double.MinValue) {
				_MinValue = Math.Max(min, Minimum);
				// Convert.ToInt32 and ToInt64 round to the nearest integer with halves to even, so
				// 2.5 becomes 2 and 3.5 becomes 4.
				if (ValueType == typeof(int)) _MinValue = Convert.ToInt32(_MinValue);
				else if (ValueType == typeof(Int64)) _MinValue = Convert.ToInt64(_MinValue);
			}
			if (max != SorterFilter.MAXVALUE) {
				_MaxValue = Math.Min(max, Maximum);
				if (ValueType == typeof(int)) _MaxValue = Convert.ToInt32(_MaxValue);
				else if (ValueType == typeof(Int64)) _MaxValue = Convert.ToInt64(_MaxValue);
			}
		}

		/// <summary>
		/// Raises the bound to at least Minimum, so the default argument sets it to Minimum; e.g.
		/// SharesOut (Minimum 1000) given 500 stores 1000.
		/// </summary>
		public void SetMin(double min = double.MinValue) {
			_MinValue = Math.Max(min, Minimum);
			if (ValueType == typeof(int)) _MinValue = Convert.ToInt32(_MinValue);
			else if (ValueType == typeof(Int64)) _MinValue = Convert.ToInt64(_MinValue);
		}
		/// <summary>
		/// MAXVALUE is stored as-is to mean no upper bound, and any other value is lowered to
		/// Maximum and rounded. A MaxValue of 0 also disables the upper bound in Filter.
		/// </summary>
		public void SetMax(double max = SorterFilter.MAXVALUE ) {
			if (max == SorterFilter.MAXVALUE)
				_MaxValue = max;
			else {
				_MaxValue = Math.Min(max, Maximum);
				if (ValueType == typeof(int)) _MaxValue = Convert.ToInt32(_MaxValue);
				else if (ValueType == typeof(Int64)) _MaxValue = Convert.ToInt64(_MaxValue);
			}
		}

		/// <summary>
		/// Maps the criterion type to one value from data or imb, and clears bSign when the value's
		/// direction does not fit the type. It then applies the range test, and types not handled
		/// keep value 0.
		/// </summary>
		public bool Filter(SymbolData data, ImbalancesRecord imb = null) {
			double value = 0;
			bool bSign = true;

			switch (FilterType) {
				case FilterCriteriaType.SharesOut: value = data.SharesOutstanding; break;
				case FilterCriteriaType.Last: value = data.Last; break;
				// Each up/down pair reads the same field with opposite sign, so only a strictly
				// positive move in the named direction can pass.
				case FilterCriteriaType.ChangeUp: {
						value = data.Change;
						bSign = (value > 0);
					}
					break;
				case FilterCriteriaType.ChangeDwn: {
						value = -data.Change;
						bSign = (value > 0);
					}
					break;
				case FilterCriteriaType.PctChangeUp: {
						// ChangePT is scaled by 100, e.g. 0.03 becomes 3, to match percent bounds.
						value = data.ChangePT * 100;
						bSign = (value > 0);
					}
					break;
				case FilterCriteriaType.PctChangeDwn: {
						value = -data.ChangePT * 100;
						bSign = (value > 0);
					}
					break;
				case FilterCriteriaType.DayRange: value = data.DayRange; break;
				case FilterCriteriaType.Volume: value = data.Volume; break;
				// A positive HighLowCount feeds HLUpCount and a negative one feeds HLDwnCount as
				// its magnitude, so -4 gives up 0 and down 4.
				case FilterCriteriaType.HLUpCount: value = data.HighLowCount < 0 ? 0 : data.HighLowCount; break;
				case FilterCriteriaType.HLDwnCount: value = data.HighLowCount < 0 ? -data.HighLowCount : 0; break;
				case FilterCriteriaType.NYSBuyImb:
				case FilterCriteriaType.NYSSellImb:
				case FilterCriteriaType.NSDBuyImb:
				case FilterCriteriaType.NSDSellImb:
				case FilterCriteriaType.ARCBuyImb:
				case FilterCriteriaType.ARCSellImb:
				case FilterCriteriaType.AMXBuyImb:
				case FilterCriteriaType.AMXSellImb:
				case FilterCriteriaType.TotalBuyImb:
				case FilterCriteriaType.TotalSellImb: {
						value = 0;
						// Filter imbalances
						String exch = "";
						// Total types read the record's MainExch, while the others use a fixed
						// exchange code.
						switch (FilterType) {
							case FilterCriteriaType.TotalBuyImb:
							case FilterCriteriaType.TotalSellImb:
								exch = imb.MainExch;
								break;
							case FilterCriteriaType.NSDBuyImb:
							case FilterCriteriaType.NSDSellImb:
								exch = "NSDQ";
								break;
							case FilterCriteriaType.ARCBuyImb:
							case FilterCriteriaType.ARCSellImb:
								exch = "ARCA";
								break;
							case FilterCriteriaType.AMXBuyImb:
							case FilterCriteriaType.AMXSellImb:
								exch = "AMEX";
								break;
							case FilterCriteriaType.NYSBuyImb:
							case FilterCriteriaType.NYSSellImb:
								exch = "NYSE";
								break;
						}
						// With no entries or an empty exchange record, the value is 0 and the
						// break leaves the outer switch with bSign still true. The range test then
						// decides, and against the default MinValue of 100 the criterion fails.
						lock (imb) {
							if (imb.Count == 0) {
								value = 0;
								break;
							}
							var rec = imb.GetExchangeRecord(exch);
							if (rec.IsEmpty) {
								value = 0;
								break;
							}
							value = rec.TotalImbalance;
							// Buy types pass the sign check only for a positive total on side B,
							// and sell types only on side S; e.g. a total of 5000 on side S fails
							// NYSBuyImb but can pass NYSSellImb.
							switch (FilterType) {
								case FilterCriteriaType.NYSBuyImb:
								case FilterCriteriaType.NSDBuyImb:
								case FilterCriteriaType.ARCBuyImb:
								case FilterCriteriaType.AMXBuyImb:
								case FilterCriteriaType.TotalBuyImb:
									bSign = (value > 0 && rec.Side == "B");
									break;
								case FilterCriteriaType.NYSSellImb:
								case FilterCriteriaType.NSDSellImb:
								case FilterCriteriaType.ARCSellImb:
								case FilterCriteriaType.AMXSellImb:
								case FilterCriteriaType.TotalSellImb:
									bSign = (value > 0 && rec.Side == "S");
									break;
							}
						}
						break;
					}

				// The TW types compute nothing here, leaving value 0 with bSign true.
				case FilterCriteriaType.NYSBUYIMBTW:
					break;

				case FilterCriteriaType.NYSSELLIMBTW:
					break;

				case FilterCriteriaType.PREVolume: {
						value = data.PreviousVolume;
						break;
					}
				case FilterCriteriaType.AVGVol: {
						value = data.AvgVol;
						break;
					}
				case FilterCriteriaType.PREVDayRange: {
						value = data.PrevDayRange;
						break;
					}
				case FilterCriteriaType.Spread: {
						value = data.Spread;
						break;
					}
				case FilterCriteriaType.VolPct: {
						value = data.VolumePercent;
						break;
					}
				case FilterCriteriaType.GAP: {
						value = data.GapPercent;
						break;
					}
				case FilterCriteriaType.CHLULDHIGH: {
						value = data.CHLULDHigh;
						break;
					}
				case FilterCriteriaType.CHLULDLOW: {
						value = data.CHLULDLow;
						break;
					}
				// MinValue holds the selected flags. A symbol matching any selected class gets
				// 999, otherwise 0, and ETB matches every code except the four listed. With
				// MaxValue left at 0, the symbol then passes when 999 is at least that flags
				// number.
				case FilterCriteriaType.ShortList: {
						if (SorterFilter.GetSymbolInfo == null)
							break;
						var info = SorterFilter.GetSymbolInfo(data.Symbol);
						TorrerenShortTypes type = (TorrerenShortTypes)(int)MinValue;
						if ((type & TorrerenShortTypes.ETB) != 0) {
							switch (info) {
								case MTSymbolImageCode.HTB:
								case MTSymbolImageCode.DoublePlus:
								case MTSymbolImageCode.HTBPlus:
								case MTSymbolImageCode.NotShortable:
									break;
								default:
									value = 999;
									break;
							}
						}
						if ((type & TorrerenShortTypes.HTB) != 0) {
							switch (info) {
								case MTSymbolImageCode.HTB:
									value = 999;
									break;
							}
						}
						if ((type & TorrerenShortTypes.HTBPlus) != 0) {
							switch (info) {
								case MTSymbolImageCode.DoublePlus:
								case MTSymbolImageCode.HTBPlus:
									value = 999;
									break;
							}
						}
						break;
					}
			}

			if (!bSign)
				return false;

			// Zero in MinValue or MaxValue leaves that side unbounded, and a MaxValue at or below
			// a non-zero MinValue is ignored. E.g. MinValue 5 with MaxValue 3 passes 7, while
			// MinValue 1 with MaxValue 10 rejects both 12 and 0.5.
			if ((MinValue == 0 || value >= MinValue)
			&& ((MaxValue == 0 || value <= MaxValue) || (MinValue != 0 && MaxValue <= MinValue))) {
				return true;
			}

			return false;
		}
	}


	/// <summary>
	/// Carries the version found in a stored file and the version the code expects, and both
	/// numbers travel through binary serialization.
	/// </summary>
	[Serializable]
	public class StoredDataVersionException : Exception, System.Runtime.Serialization.ISerializable {
		public int FileVersion { get; set; }
		public int CurrentFileVersion { get; set; }

		public StoredDataVersionException() {
		}

		public StoredDataVersionException(string message)
			: base(message) {
		}

		/// <summary>
		/// Sets both version numbers after the message constructor runs.
		/// </summary>
		public StoredDataVersionException(string message, int CurrentVersion, int FileVersion)
			: this(message) {
			CurrentFileVersion = CurrentVersion;
			this.FileVersion = FileVersion;
		}

		public StoredDataVersionException(string message, Exception inner)
			: base(message, inner) {
		}

		// A constructor is needed for serialization when an
		// exception propagates from a remoting server to the client. 
		public StoredDataVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
			// Reads back the two values that GetObjectData writes under the same names.
			if (info != null) {
				FileVersion = info.GetInt16("FileVersion");
				CurrentFileVersion = info.GetInt16("CurrentFileVersion");
			}
		}

		/// <summary>
		/// Writes the base exception state first, then the two version numbers under the names the
		/// serialization constructor reads.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			base.GetObjectData(info, context);
			if (info != null) {
				info.AddValue("FileVersion", FileVersion);
				info.AddValue("CurrentFileVersion", CurrentFileVersion);
			}
		}
		
	}


}

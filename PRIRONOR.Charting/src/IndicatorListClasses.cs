/*
 * Holds the catalogue of available indicator types and the definitions and stored values of their
 * parameters. AvailableIndList keeps one IndicatorListMember per indicator class name. Each member
 * reads its ID, name, show type and version from its class through the static Indicator helpers.
 * IndParamCollection gathers IndParamDef entries, which the static factories build for each kind
 * of input control, and each def carries a ParVal default. ParVal keeps raw slots reached through
 * ValueIndexer, which grows the list on demand, plus optional text, and round-trips them as an
 * "ID:v0,v1,...:text" string that XML serialisation writes as element text.
 */
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Pairs a value with its label for combo and radio parameters; ToString returns Text, so
	/// anything that displays the item through ToString shows the label.
	/// </summary>
	[Serializable]
	public struct IndComboItem
	{
		public int ID;
		public string Text;

		public IndComboItem(int id, string text)
		{
			this.ID = id;
			this.Text = text;
		}

		public override string ToString()
		{
			return this.Text;
		}
	}

	public sealed class AvailableIndList : IEnumerable<IndicatorListMember>
	{
		/// <summary>
		/// Kept in insertion order; Add replaces an existing entry in place, so a replaced member
		/// keeps its position.
		/// </summary>
		private List<IndicatorListMember> Items = new List<IndicatorListMember>();
		public AvailableIndList() { }
		/// <summary>
		/// Entries added here skip the checks in Add, so duplicates by class name and null entries
		/// are kept as given; a null array makes AddRange throw ArgumentNullException.
		/// </summary>
		public AvailableIndList(IndicatorListMember[] arraylist)
		{
			this.Items.AddRange(arraylist);
		}

		IEnumerator<IndicatorListMember> IEnumerable<IndicatorListMember>.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		/// <summary>
		/// Ignores a null member or a blank Name; member.IndicatorClass must be non-null because
		/// its Name is read. The match on class name is exact and case-sensitive, unlike
		/// GetByClassName and RemoveByClassName.
		/// </summary>
		public void Add(IndicatorListMember member, bool ignoreVersions = false)
		{
			if (member == null || String.IsNullOrWhiteSpace(member.Name)) return;

			string newClassName = member.IndicatorClass.Name;
			int alreadyThere = this.Items.FindIndex(X => X.IndicatorClass.Name == newClassName);
			if (alreadyThere < 0) Items.Add(member);
			else
			{
				// Replaces the stored member when ignoreVersions is set, when the stored version
				// is null, or when the new version is strictly greater. For example, stored 1.2
				// and new 1.3 replaces, while new 1.2 or a null new version keeps the old entry.
				Version currentVer = this.Items[alreadyThere].CurrentVersion;
				Version newVer = member.CurrentVersion;
				if (ignoreVersions || currentVer == null || (newVer != null && newVer > currentVer)) this.Items[alreadyThere] = member;
			}
		}
		/// <summary>
		/// Overwrites by position without the class-name check in Add, so the caller keeps names
		/// unique; a null member is ignored and a bad index throws ArgumentOutOfRangeException.
		/// </summary>
		public void Update(int i, IndicatorListMember member)
		{
			if (member == null) return;
			this.Items[i] = member;
		}

		public IndicatorListMember this[int i]
		{
			get
			{
				return this.Items[i];
			}
		}
		/// <summary>
		/// Looks up by indicator ID with an exact, case-sensitive string match and returns the
		/// first hit, or null for a blank id or no match.
		/// </summary>
		public IndicatorListMember this[string id]
		{
			get
			{
				if (string.IsNullOrWhiteSpace(id)) return null;
				return this.Items.FirstOrDefault(X => X.ID == id);
			}
		}

		/// <summary>
		/// Case-insensitive match on the class name using invariant culture; members with no class
		/// are skipped; returns the first match or null.
		/// </summary>
		public IndicatorListMember GetByClassName(string className)
		{
			if (string.IsNullOrWhiteSpace(className)) return null;
			return this.Items.FirstOrDefault(X => X.IndicatorClass != null && className.Equals(X.IndicatorClass.Name, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Removes every match, not just the first, so duplicates added through the array
		/// constructor go too; a blank name removes nothing.
		/// </summary>
		public void RemoveByClassName(string className)
		{
			if (string.IsNullOrWhiteSpace(className)) return;
			this.Items.RemoveAll(X => X.IndicatorClass != null && className.Equals(X.IndicatorClass.Name, StringComparison.InvariantCultureIgnoreCase));
		}
	}

	/// <summary>
	/// ID, Name, ShowType and HistOrIntraday are copied from the class once, in the constructor;
	/// ShortName, the descriptions and CurrentVersion are read again from the class on each access.
	/// </summary>
	public class IndicatorListMember
	{
		private string _ID;
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				this._ID = value;
			}
		}

		public string Name { get; set; }

		/// <summary>
		/// Calls Indicator.GetMTFileInfoHeader on every access and gives null when the class has no
		/// header.
		/// </summary>
		public string ShortName
		{
			get
			{
				IndFileHeader mtHeader = Indicator.GetMTFileInfoHeader(this.IndicatorClass);
				if (mtHeader != null) return mtHeader.ShortName;
				return null;
			}
		}

		/// <summary>
		/// Description gives the header's HTML form, while RawDescription gives its plain
		/// Description.
		/// </summary>
		public string Description
		{
			get
			{
				IndFileHeader mtHeader = Indicator.GetMTFileInfoHeader(this.IndicatorClass);
				if (mtHeader != null) return mtHeader.HTMLDescription;
				return null;
			}
		}

		public string RawDescription
		{
			get
			{
				IndFileHeader mtHeader = Indicator.GetMTFileInfoHeader(this.IndicatorClass);
				if (mtHeader != null) return mtHeader.Description;
				return null;
			}
		}

		private IndicatorShowType _showtype = IndicatorShowType.OnMain;
		public IndicatorShowType ShowType
		{
			get
			{
				return this._showtype;
			}
			set
			{
				this._showtype = value;
			}
		}

		private IndicatorHistOrIntraday _histintra = IndicatorHistOrIntraday.Both;
		public IndicatorHistOrIntraday HistOrIntraday
		{
			get
			{
				return this._histintra;
			}
			set
			{
				this._histintra = value;
			}
		}

		/// <summary>
		/// Assigning a new class later does not refresh ID, Name, ShowType or HistOrIntraday, which
		/// keep the values read in the constructor.
		/// </summary>
		private Type _class;
		public Type IndicatorClass
		{
			get
			{
				return this._class;
			}
			set
			{
				this._class = value;
			}
		}

		///// C O N S T R U C T O R /////
		public IndicatorListMember(Type theclass)
		{
			// ID stays null when the class has no header, while Name, ShowType and HistOrIntraday
			// are always taken from the Indicator helpers; the class itself is stored last.
			IndFileHeader mtHeader = Indicator.GetMTFileInfoHeader(theclass);
			if (mtHeader != null) ID = mtHeader.ID;
			Name = Indicator.GetName(theclass);
			ShowType = Indicator.GetShowType(theclass);
			HistOrIntraday = Indicator.GetHistOrIntraday(theclass);
			this.IndicatorClass = theclass;
		}

		/// <summary>
		/// Recomputed on each read; AvailableIndList.Add compares this value to decide whether a
		/// newer member replaces an older one.
		/// </summary>
		public Version CurrentVersion
		{
			get
			{
				return Indicator.GetIndicatorVersion(this.IndicatorClass);
			}
		}


		public override string ToString()
		{
			return Name;
		}
	}


	/// <summary>
	/// An ordered list of parameter definitions looked up by parameter ID. The constructor seeds
	/// four common checkbox entries, so a new collection has Count 4, and Clear removes those as
	/// well.
	/// </summary>
	[Serializable]
	public class IndParamCollection : IEnumerable<IndParamDef>
	{
		List<IndParamDef> _list = new List<IndParamDef>();

		public IndParamCollection()
		{
			// Seeds Hide Indicator (off), Adjust Scale (off, shown only for main-chart
			// indicators), Show Current Value (on) and a hidden Hide All; checkbox state is stored
			// as IntValue 0 or 1.
			this.Add(IndParamDef.NewCheckBoxParam(IndParamDef.ID_HideOnChart, "Hide Indicator", 0));
			IndParamDef adjScaleParamDef = IndParamDef.NewCheckBoxParam(IndParamDef.ID_AdjustScale, "Adjust Scale", 0);
			adjScaleParamDef.AvailableOnChart = IndicatorShowType.OnMain;
			this.Add(adjScaleParamDef);
			this.Add(IndParamDef.NewCheckBoxParam(IndParamDef.ID_ShowCurrentValue, "Show Current Value", 1));
			// Shares the label of the ID_HideOnChart entry but is marked HideParam, so the two are
			// told apart only by ID.
			IndParamDef hideAll = IndParamDef.NewCheckBoxParam(IndParamDef.ID_HideAll, "Hide Indicator", 0);
			hideAll.HideParam = true;
			this.Add(hideAll);

		}

		public IEnumerator<IndParamDef> GetEnumerator()
		{
			return _list.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}
		/// <summary>
		/// Returns the collection so calls can be chained; there is no duplicate-ID check, so
		/// lookups by ID see only the first entry with that ID.
		/// </summary>
		public IndParamCollection Add(IndParamDef D)
		{
			_list.Add(D);
			return this;
		}

		/// <summary>
		/// The argument is a parameter ID, not a position; an unknown ID gives null.
		/// </summary>
		public IndParamDef this[int ID]
		{
			get
			{
				int index = _list.FindIndex(item => item.ID == ID);
				if (index > -1) return _list[index];
				return null;
			}
		}

		/// <summary>
		/// Replaces the first entry with that ID in place, keeping its position; with no match
		/// nothing is added.
		/// </summary>
		public void Reset(int ID, IndParamDef def)
		{
			int index = _list.FindIndex(item => item.ID == ID);
			if (index > -1) _list[index] = def;
		}

		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public void Clear()
		{
			_list.Clear();
		}
	}


	/// <summary>
	/// Describes one indicator parameter: control type, range, default value and layout hints. The
	/// ID constants split parameter IDs into ranges that the static Is... helpers test.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplayAttribute("ID={ID} Label={Label} ParamType={ParamType} Default={DefaultValue}")]
	public class IndParamDef
	{
		/// <summary>
		/// Inclusive range tests: common IDs are 100001 to 100199. Colour IDs are 100200 to 100298
		/// plus the paintbar colours 100300 to 100399, so ID_Paintbar_Default_Shape (100299) is not
		/// a colour ID.
		/// </summary>
		public static bool IsCommonID(int ID) { return ID >= commonIDsStart && ID <= commonIDsEnd; }
		public static bool IsColorID(int ID) { return (ID >= ID_Colors_Start && ID <= ID_Colors_End) || (ID >= ID_Paintbar_Dynamic_Start && ID <= ID_Paintbar_Colors_End); }
		public static bool IsPaintbarColorID(int ID) { return ID >= ID_Paintbar_Dynamic_Start && ID <= ID_Paintbar_Colors_End; }
		public static bool IsAlertID(int ID) { return ID >= ID_Alert_Start && ID <= ID_Alert_End; }
		/// <summary>
		/// Numeric paintbar IDs are 100500 to 100599. The dynamic paintbar range 100300 to 100599
		/// also takes in the alert range 100400 to 100499.
		/// </summary>
		public static bool IsNumericParamID(int ID) { return ID >= ID_PaintbarParameterStartNumeric && ID <= ID_PaintbarParameterEndNumeric; }
		public static bool IsPBDynamicParamID(int ID) { return ID >= ID_Paintbar_Dynamic_Start && ID <= ID_PaintbarParameterEndNumeric; }
		public const string PaintbarColorDefaultLabel = "ABCDEFGHIJKLMNO";
		public const string PaintbarAlertDefaultLabel = "IJKLMNOABCDEFGH";
		/// <summary>
		/// commonIDsStart equals ID_HideOnChart, and ID_Paintbar_Dynamic_Start equals
		/// ID_Paintbar_Colors_Start.
		/// </summary>
		public const int commonIDsStart = 100001;
		public const int ID_HideOnChart = 100001;
		public const int ID_AdjustScale = 100002;
		public const int ID_ShowCurrentValue = 100003;
		public const int ID_ColorPositionSameAsParams = 100004;
		public const int ID_ValuesPerRow = 100005;
		public const int ID_HideAll = 100006;
		public const int ID_PivotPeriod = 100010;
		public const int ID_PivotPeriodLabel = 100011;
		public const int ID_PivotShowFuture = 100012;
		public const int ID_PivotRegSession = 100013;
		public const int ID_CommonCustIDsStart = 100100;
		public const int commonIDsEnd = 100199;
		public const int ID_Colors_Start = 100200;
		public const int ID_Colors_End = 100298;
		public const int ID_Paintbar_Default_Shape = ID_Colors_End + 1;
		public const int ID_Paintbar_Colors_Start = 100300;
		public const int ID_Paintbar_Colors_End = 100399;
		public const int MaxPaintbarColors = 32;
		public const int ID_Alert_Start = 100400;
		public const int ID_Alert_End = 100499;
		public const int MaxPaintbarAlerts = 64;
		public const int ID_PaintbarParameterStartNumeric = 100500;
		public const int ID_PaintbarParameterEndNumeric = 100599;
		public const int MaxPaintbarNumerics = 32;
		public const int ID_Paintbar_Dynamic_Start = 100300;
		public const int ID_Paintbar_Dynamic_End = ID_PaintbarParameterEndNumeric;

		public int ID
		{
			get;
			set;
		}

		public string Label
		{
			get;
			set;
		}

		public IndParamTypes ParamType
		{
			get;
			set;
		}

		public double MinValue
		{
			get;
			set;
		}

		public double MaxValue
		{
			get;
			set;
		}

		public double SpinIncrement
		{
			get;
			set;
		}

		private IndicatorShowType _availableOnChart = IndicatorShowType.Any;
		public IndicatorShowType AvailableOnChart
		{
			get
			{
				return this._availableOnChart;
			}
			set
			{
				this._availableOnChart = value;
			}
		}

		/// <summary>
		/// Each def gets its own ParVal; its ID is 0 until the full constructor stamps it with the
		/// parameter ID.
		/// </summary>
		private ParVal _defaultValue = new ParVal();
		public ParVal DefaultValue
		{
			get
			{
				return this._defaultValue;
			}
			set
			{
				this._defaultValue = value;
			}
		}

		/// <summary>
		/// Only NewFloatParam sets this.
		/// </summary>
		public bool ForFloat = false;
		/// <summary>
		/// Decided by ParamType, not by ID range; ColorShadingNoCB is not in the list, so such
		/// parameters report false.
		/// </summary>
		public bool IsColor
		{
			get
			{
				switch (this.ParamType)
				{
					case IndParamTypes.Color:
					case IndParamTypes.ColorShading:
					case IndParamTypes.ColorThickness:
					case IndParamTypes.ColorStyleThickness:
						return true;
					default:
						return false;
				}
			}
		}

		public int MaxLength { get; set; }

		public string MinControlWidth { get; set; }

		public List<IndComboItem> ComboValues { get; set; }

		public bool HideParam { get; set; }

		public bool DisableParam { get; set; }

		/// <summary>
		/// The full constructor recomputes this from the ID, and the factories may override it
		/// again.
		/// </summary>
		public bool RelevantToPaintbars = true;
		public bool StretchAcross = false;

		public string HelpText = null;
		public string TipText;
		public bool NoAlign;

		/// <summary>
		/// Leaves ID 0, the default empty ParVal and RelevantToPaintbars true.
		/// </summary>
		public IndParamDef() { }
		/// <summary>
		/// The passed ParVal is stored by reference and its ID is set to the parameter ID, so its
		/// ValueXML prefix matches. Common and colour IDs are not relevant to paintbars: id 100250
		/// gives false, while id 5 gives true.
		/// </summary>
		public IndParamDef(int id, string label, IndParamTypes paramType, double min, double max, ParVal defaultValue, int charSize, string width)
		{
			this.ID = id;
			this.ParamType = paramType;
			this.Label = label;
			this.MinValue = min;
			this.MaxValue = max;
			this.DefaultValue = defaultValue;
			this.DefaultValue.ID = ID;
			this.MaxLength = charSize;
			this.MinControlWidth = width;
			this.HideParam = false;
			this.DisableParam = false;
			this.RelevantToPaintbars = !(IndParamDef.IsCommonID(id) || IndParamDef.IsColorID(id));
		}

		/////// S T A T I C S
		public static IndParamDef NewStringParam(int id, string label, string defaultValue, string width = "123456789012345", bool? PaintbarRelevant = null)
		{
			// The text default goes into StringValue, not into a slot, so ValueXML writes it after
			// a second colon.
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.StringText, 0, 0, new ParVal() { StringValue = defaultValue }, 0, width);
			ret.MaxLength = 0;
			// A null PaintbarRelevant keeps the value the constructor derived from the ID; any
			// other value replaces it.
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewIntegerParam(int id, string label, double min, double max, double defaultValue, string width = "12345678", bool? PaintbarRelevant = null)
		{
			// The integer default is held as a double in slot 0; MinValue and MaxValue are only
			// recorded here, not checked against the default.
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.IntegerText, min, max, new ParVal() { FloatValue = defaultValue }, 0, width);
			ret.MaxLength = 0;
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewFloatParam(int id, string label, double min, double max, double defaultValue, string width = "12345678", bool? PaintbarRelevant = null, bool ForFloat = false)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.FloatText, min, max, new ParVal() { FloatValue = defaultValue }, 0, width);
			ret.ForFloat = ForFloat;
			ret.MaxLength = 0;
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;

			return ret;
		}

		public static IndParamDef NewIntegerSpinParam(int id, string label, double min, double max, double defaultValue, double spinIncrement = 1, string width = "12345678", bool? PaintbarRelevant = null)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.IntegerSpin, min, max, new ParVal() { FloatValue = defaultValue }, 0, width);
			ret.MaxLength = 0;
			ret.SpinIncrement = spinIncrement;
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewFloatSpinParam(int id, string label, double min, double max, double defaultValue, double spinIncrement, string width = "12345678", bool? PaintbarRelevant = null)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.FloatSpin, min, max, new ParVal() { FloatValue = defaultValue }, 0, width);

			ret.MaxLength = 0;

			// Increments below about 0.001, including zero and negatives, are replaced by
			// MTUtil.CryptoTradeIncrement computed from the default value. For example, 0.0005 is
			// replaced, while 0.001 is kept.
			if (spinIncrement >= 0.0009999) ret.SpinIncrement = spinIncrement;
			else
			{
				ret.SpinIncrement = PRIRONOR.Shared.MTUtil.CryptoTradeIncrement(defaultValue, 0);
			}
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewCheckBoxParam(int id, string label, int defaultValue = 0, bool? PaintbarRelevant = null)
		{
			// Checkbox state is stored as IntValue in slot 0, and the width is left empty.
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.CheckBox, 0, 0, new ParVal() { IntValue = defaultValue }, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewDateParam(int id, string label, int defaultValue, bool? PaintbarRelevant = null)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.Date, 0, 0, new ParVal() { IntValue = defaultValue }, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		/// <summary>
		/// PaintbarRelevant defaults to false here, so colour parameters are left out of paintbars
		/// even when their ID is outside the colour ranges.
		/// </summary>
		public static IndParamDef NewColorParam(int id, string label, PRIRONOR.Shared.MTColor defaultColor, bool? PaintbarRelevant = false)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.Color, 0, 0, new ParVal() { ColorValue = defaultColor }, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewColorStyleThicknessParam(int id, string label, PRIRONOR.Shared.MTColor defaultColor = null, int defaultThick = 0, System.Drawing.Drawing2D.DashStyle lineStyle = System.Drawing.Drawing2D.DashStyle.Solid, bool? PaintbarRelevant = false)
		{
			// Slot layout is colour in slot 0, thickness in slot 1 and dash style as an int in
			// slot 2; a null colour falls back to System.Drawing.Color.Empty.
			ParVal defVal = new ParVal() { ColorValue = defaultColor ?? System.Drawing.Color.Empty, ExtraIntValue = defaultThick };
			defVal.Values[2].Int = (int)lineStyle;
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.ColorStyleThickness, 0, 0, defVal, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewColorThicknessParam(int id, string label, PRIRONOR.Shared.MTColor defaultColor = null, int defaultThick = 0, bool? PaintbarRelevant = false)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.ColorThickness, 0, 0, new ParVal() { ColorValue = defaultColor ?? System.Drawing.Color.Empty, ExtraIntValue = defaultThick }, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewColorShadingParam(int id, string label, PRIRONOR.Shared.MTColor defaultColor, double defaultOpacity = 100, bool defaultChecked = true, bool? PaintbarRelevant = false)
		{
			// Slot layout is colour in slot 0, opacity (default 100) in slot 1 and the checked
			// flag in slot 2.
			ParVal defVal = new ParVal();
			defVal.Values[0].Color = defaultColor;
			defVal.Values[1].Double = defaultOpacity;
			defVal.Values[2].Boolean = defaultChecked;
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.ColorShading, 0, 0, defVal, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewColorShadingParamNoCB(int id, string label, PRIRONOR.Shared.MTColor defaultColor, double defaultOpacity, bool defaultChecked = true, bool? PaintbarRelevant = false)
		{
			// Same slot layout as NewColorShadingParam, but with the ColorShadingNoCB type, and
			// the opacity must be given.
			ParVal defVal = new ParVal();
			defVal.Values[0].Color = defaultColor;
			defVal.Values[1].Double = defaultOpacity;
			defVal.Values[2].Boolean = defaultChecked;
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.ColorShadingNoCB, 0, 0, defVal, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewComboBoxParam(int id, string label, int defaultValue, IndComboItem[] comboitems, bool? PaintbarRelevant = null)
		{
			// ComboValues stays null when no items are passed; otherwise the items are copied into
			// a new list, so later changes to the array do not reach the def.
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.ComboBox, 0, 0, new ParVal() { IntValue = defaultValue }, 0, "");
			if (comboitems != null)
				ret.ComboValues = new List<IndComboItem>(comboitems);
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewShapeComboBoxParam(int id, string label, int defaultValue, bool? PaintbarRelevant = null)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.ShapeComboBox, 0, 0, new ParVal() { IntValue = defaultValue }, 0, "");
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewRadioButtonsParam(int id, string label, int defaultValue, IndComboItem[] comboitems, bool? PaintbarRelevant = null)
		{
			IndParamDef ret = new IndParamDef(id, label, IndParamTypes.RadioButtons, 0, 0, new ParVal() { IntValue = defaultValue }, 0, "");
			if (comboitems != null)
				ret.ComboValues = new List<IndComboItem>(comboitems);
			if (PaintbarRelevant != null) ret.RelevantToPaintbars = (bool)PaintbarRelevant;
			return ret;
		}

		public static IndParamDef NewMiscParam(int id, double placeholderWidth = 0)
		{
			// The label is null; Convert.ToInt32 rounds half to even, so a width of 2.5 gives 2.
			return new IndParamDef(id, null, IndParamTypes.Misc, 0, 0, new ParVal() { FloatValue = placeholderWidth, IntValue = Convert.ToInt32(placeholderWidth) }, 0, "");
		}

		public static IndParamDef NewLabel(int id, string text, System.Drawing.ContentAlignment align)
		{
			// The alignment is carried as MinValue (the enum cast to int), so readers must take it
			// from there.
			return new IndParamDef(id, text, IndParamTypes.Label, (int)align, 0, new ParVal() { FloatValue = 0 }, 0, "");
		}

		public static IndParamDef NewPaintBarSelectorParam(int id, string label)
		{
			List<IndComboItem> combos = new List<IndComboItem>();
			// Starts with IntValue -1 and an empty, non-null ComboValues list for callers to fill.
			IndParamDef pbparamdef = new IndParamDef(id, label, IndParamTypes.PaintBarSelector, 0, 0, new ParVal() { IntValue = -1 }, 0, "");
			pbparamdef.ComboValues = combos;
			return pbparamdef;
		}

		public static IndParamDef NewPaintBarAlertParam(int id, string label)
		{
			// The default ParVal has no slots until one is read through Values.
			IndParamDef pbparamdef = new IndParamDef(id, label, IndParamTypes.PaintBarAlert, 0, 0, new ParVal(), 0, "");
			return pbparamdef;
		}
	}

	/// <summary>
	/// Stores a parameter value as a list of raw long slots (ParValueType.Internal) plus optional
	/// text; the typed properties below view slot 0 or slot 1.
	/// </summary>
	[Serializable]
	public class ParVal
	{
		/// <summary>
		/// Marked as the element's XML text, so XML serialisation reads and writes the whole value
		/// through ValueXML.
		/// </summary>
		[System.Xml.Serialization.XmlText()]
		public string Default
		{
			get { return this.ValueXML; }
			set { this.ValueXML = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public string ValueXML
		{
			// Writes the ID, a colon, then each slot's raw value followed by a comma (the trailing
			// comma is kept), then a colon and the text if it is not blank. For example, ID 7 with
			// slots 5 and 0 and text "abc" gives "7:5,0,:abc", and ID 7 with no slots gives "7:".
			get
			{
				StringBuilder rets = new StringBuilder();
				rets.Append(this.ID); // to help identify value being placed into wrong box - corruption of some sort
				rets.Append(':');
				foreach (var v in this._values)
				{
					rets.Append(v.Internal.ToString());
					rets.Append(',');
				}
				if (!String.IsNullOrWhiteSpace(StringValue))
				{
					rets.Append(':');
					rets.Append(this.StringValue);
				}
				return rets.ToString();
			}
			// Clears the slots and text and then rebuilds them. Part 0 becomes the ID, with 0
			// passed as the parse fallback; part 1 is split on commas and stops at the first empty
			// piece, so the trailing comma ends the list. Any later parts are joined back with
			// colons, so "7:5,0,:a:b" gives ID 7, slots 5 and 0, and text "a:b". A null value
			// throws on Split.
			set
			{
				this._values.Clear();
				StringValue = null;

				string[] idAndValStr = value.Split(':');

				string[] valstrs = null;

				if (idAndValStr != null && idAndValStr.Count() > 0)
				{
					this.ID = idAndValStr[0].TryParse(0);
					if (idAndValStr.Count() > 1) valstrs = idAndValStr[1].Split(',');
					for (int i = 0; valstrs != null && i < valstrs.Count(); i++)
					{
						if (string.IsNullOrEmpty(valstrs[i]))
						{
							break;
						}
						this._values.Add(
							new ParValueType()
							{
								Internal = valstrs[i].TryParse(0L)
							}
						);
					}
				}

				if (idAndValStr.Length > 2) StringValue = string.Join(":", idAndValStr, 2, idAndValStr.Length - 2);
			}
		}

		/// <summary>
		/// Multiplies every raw slot by 100, skipping slot 0 when the ID is a colour, either by
		/// range or because the indicator declares it one. Slots [255, 3] become [25500, 300], or
		/// [255, 300] for a colour. Each call multiplies again, so a stored value must be upgraded
		/// only once.
		/// </summary>
		public void VersionUpgrade(string IndID)
		{
			int doublecount = 0;
			bool isColor = IndParamDef.IsColorID(ID);
			if (!isColor && !String.IsNullOrWhiteSpace(IndID)) isColor = Indicator.IsColorID(IndID, ID);
			if (isColor) doublecount = 1;
			for (int i = doublecount; i < this._values.Count; i++)
			{
				this._values[i].Internal *= 100;
			}
		}

		/// <summary>
		/// Checks only IDs that the indicator declares as colours outside the common colour ranges.
		/// Any exception while validating slot 0 counts as corruption, including the out-of-range
		/// error when there are no slots.
		/// </summary>
		public bool IsCorrupted(string IndID)
		{
			if (IndParamDef.IsColorID(ID)) return false;
			if (Indicator.IsColorID(IndID, ID))
			{
				try { _values[0].Color.GetColor("VALIDATE");  return false; } catch (Exception) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Skipped as its own XML and JSON member, but it still round-trips as the prefix inside
		/// ValueXML.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore()]
		public int ID
		{
			get;
			set;
		}


		/// <summary>
		/// Also round-trips only through ValueXML, after the second colon.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public string StringValue
		{
			get { return this._stringValue; }
			set { this._stringValue = value; }
		}

		/// <summary>
		/// These primary views all use slot 0, so a ParVal holds one main value under whichever
		/// view its parameter type uses; reading one creates slot 0 when it is missing.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public bool BooleanValue
		{
			get { return Values[0].Boolean; }
			set { Values[0].Boolean = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public long LongValue
		{
			get { return Values[0].Long; }
			set { Values[0].Long = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public int IntValue
		{
			get { return Values[0].Int; }
			set { Values[0].Int = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public double FloatValue
		{
			get { return Values[0].Double; }
			set { Values[0].Double = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public MTColor ColorValue
		{
			get { return Values[0].Color; }
			set { Values[0].Color = value; }
		}

		/// <summary>
		/// The Extra views use slot 1, so even reading one on an empty ParVal grows it to two
		/// slots, which changes ValueXML and the result of Equals.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public long ExtraValue
		{
			get { return Values[1].Long; }
			set { Values[1].Long = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public int ExtraIntValue
		{
			get { return Values[1].Int; }
			set { Values[1].Int = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public double ExtraFloatValue
		{
			get { return Values[1].Double; }
			set { Values[1].Double = value; }
		}
		/// <summary>
		/// Not serialised, not copied by the copy constructor and not part of Equals or
		/// GetHashCode.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public bool Disabled = false;

		/// <summary>
		/// Only ValueIndexer grows this list; the ValueXML setter clears and refills it.
		/// </summary>
		private List<ParValueType> _values = new List<ParValueType>();

		///// C O N S T R U C T O R /////
		public ParVal()
		{
			// Every constructor chains here, so Values is set up and bound to this instance before
			// any slot is touched.
			this.Values = new ValueIndexer(this);
		}

		public ParVal(int id) : this()
		{
			this.ID = id;
		}

		/// <summary>
		/// Copies each slot through ParValueType's copy constructor, so changing the copy's slot
		/// objects does not reach the original; Disabled is not copied.
		/// </summary>
		public ParVal(ParVal other) : this()
		{
			this.ID = other.ID;
			foreach (ParValueType v in other._values)
			{
				this._values.Add(new ParValueType(v));
			}
			this.StringValue = other.StringValue;
		}

		[System.Xml.Serialization.XmlIgnore()]
		[Newtonsoft.Json.JsonIgnore]
		public ValueIndexer Values = null;

		private string _stringValue = null;

		#region EQUALS AND FRIENDS - we need these to Catch Changes in Params
		/// <summary>
		/// Equal when the runtime type, ID, slot count and raw slot values in order all match;
		/// slots [5] and [5, 0] are unequal. After that, null, empty and whitespace text all count
		/// as equal, and other text is compared ordinally.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;    // for all types
			if (Object.ReferenceEquals(this, obj)) return true;
			if (this.GetType() != obj.GetType()) return false;
			ParVal V2 = (ParVal)obj;
			if (this.ID != V2.ID || this._values.Count != V2._values.Count) return false;
			for (int i = 0; i < this._values.Count; i++)
			{
				if (this._values[i].Internal != V2._values[i].Internal) return false;
			}

			// StringValue doesn't have internal, so just handle it separately.
			if (string.IsNullOrWhiteSpace(this.StringValue) || string.IsNullOrWhiteSpace(V2.StringValue))
				return string.IsNullOrWhiteSpace(this.StringValue) == string.IsNullOrWhiteSpace(V2.StringValue);
			return string.Equals(this.StringValue, V2.StringValue, StringComparison.Ordinal);
		}
		/// <summary>
		/// Combines with 17 and 23 over the ID, each slot and non-blank text; blank text is
		/// skipped, matching how Equals treats it.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + ID.GetHashCode();
			for (int i = 0; i < this._values.Count; i++)
			{
				hash = hash * 23 + this._values[i].GetHashCode();
			}
			if (!String.IsNullOrWhiteSpace(StringValue)) hash = hash * 23 + this.StringValue.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Casting to object avoids calling this operator again; a null right side reaches Equals,
		/// which returns false.
		/// </summary>
		public static bool operator ==(ParVal V1, ParVal V2)
		{
			if (((object)V1) == null)
				return ((object)V2) == null;
			return V1.Equals(V2);
		}
		public static bool operator !=(ParVal V1, ParVal V2)
		{
			return !(V1 == V2);
		}
		#endregion
		public override string ToString()
		{
			return this.ValueXML;
		}

		/// <summary>
		/// Gives index access to the parent's slots and adds empty slots until the requested index
		/// exists, up to index 10.
		/// </summary>
		[Serializable]
		public class ValueIndexer
		{
			private ParVal _parVal = null;
			private object _valuesLock = new object();

			public ValueIndexer(ParVal parentVals)
			{
				this._parVal = parentVals;
			}

			[System.Xml.Serialization.XmlIgnore()]
			[Newtonsoft.Json.JsonIgnore]
			public ParValueType this[int index]
			{
				get
				{
					// Only indexes 0 to 10 are allowed, so a ParVal can hold at most 11 slots.
					if (index < 0 || index > 10) // upper limit is arbitrary
					{
						throw new ArgumentOutOfRangeException(nameof(index));
					}
					// Reading Values[2] on an empty list adds three slots. The lock covers growth
					// through this indexer only; the ValueXML setter and the copy constructor
					// change the list without taking it.
					if (index > this._parVal._values.Count - 1)
					{
						lock (this._valuesLock)
						{
							while (index > this._parVal._values.Count - 1)
							{
								this._parVal._values.Add(new ParValueType()); // add a new one, don't care if multithreaded messes up the "flow" of the add loop
							}
						}
					}

					return this._parVal._values[index];
				}
			}
		}
	}
}

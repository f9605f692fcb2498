namespace PRIRONOR.Charting
{
    #region INDICATORS ENUMERATIONS

    /// <summary>
    /// The type of parameter
    /// </summary>
    public enum IndParamTypes 
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero value matches no parameter type.
        /// </summary>
        IntegerText = 1,            // parameter is an Integer 
        FloatText = 2,              //  "      "     "   Floating
        IntegerSpin = 3,            // Parameter is an Integer with a Spin Control
        FloatSpin = 4,              //  "      "     "   Floating with a Spin Control
        CheckBox = 5,               // the parameter is boolean
        ComboBox = 6,               // the parameter is a string chosen from a list
        RadioButtons = 7,           // the parameter is an integer value chosen from a list of N-values/options with each of the values associated with a Radio Button.
        Color = 8,                  // the parameter is a Serie Color
        ColorStyleThickness = 9,    // the parameter is a Serie Color + Dashing Style + Thickness
        ColorThickness = 10,        // the parameter is a Serie Color + Thickness
        ColorShading = 11,          // the parameter is a Serie Color and Shading
        StringText = 12,            // the parameter is a character string series
        ColorShadingNoCB = 13,      // the parameter is a Serie Color and Shading with no CheckBox

        ShapeComboBox = 14,         // the parameter is a Serie shape chosen from a list

        Label = 15,                 // the parameter is a label shown in the ParamScreen but not editable

        /// <summary>
        /// Values 17 to 21 are unassigned, so the numbering jumps from Date to Misc; keep explicit
        /// numbers when adding members so stored values keep their meaning.
        /// </summary>
        Date = 16,
        Misc = 22,

        PaintBarSelector = 23,             // PaintBar Parameter
        PaintBarAlert=24,                  // PaintBar Alert       
    }

    /// <summary>
    /// The type of shows associated with the indicator
    /// </summary>
    public enum IndicatorShowType
    {

        /// <summary>
        /// Any is zero, so an unset field of this type reads as Any.
        /// </summary>
        Any = 0,
        OnMain = 1,
        Separate = 2,
        OnlyOnMain = 3,
        OnlyOnSeparate = 4,
        OnMainLowerThird = 5,
        // Kinds the program's files name that no member above covers.
        Feature = 6,
        OnNewHorAxisRight = 7,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        MainOrStack = OnMain,
        SecondaryOrStack = Separate,
        Volume = OnMainLowerThird,
    }

    /// <summary>
    /// Whether the indicator applies to historical data, intraday data, both or none
    /// </summary>
    public enum IndicatorHistOrIntraday
    {
        Both = 0,
        HistOnly = 1,
        IntradayOnly = 2,
        /// <summary>
        /// None is 4 rather than 3, leaving 3 unused; compare against the named members, not
        /// against a count.
        /// </summary>
        None = 4,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Historical = HistOnly,
        Intraday = IntradayOnly,
    }

    /// <summary>
    /// The type of serie used for charting
    /// </summary>
    public enum IndSeriesTypes 
    { 
        /// <summary>
        /// These members have implicit values from 0 in declaration order, so inserting one shifts
        /// every later value.
        /// </summary>
        Line ,
        Bar ,
        Band ,
        Area ,
        Shape,
        Custom,
        Spline
    }

    #endregion
}

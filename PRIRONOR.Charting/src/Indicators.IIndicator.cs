using System.Collections.Generic;
using System.Globalization;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Interface to be implemented by any indicator
    /// </summary>
    public interface IIndicator
    {
        #region INDICATOR NAMING ELEMENTS

        /// <summary>
        /// The name of the indicator
        /// </summary>
        string Name{ get;}

        /// <summary>
        /// The name of the indicator with the specific parameter values
        /// </summary>
        string LongNameWithParams{ get;}

        /// <summary>
        /// The name of the indicator short version with the specific parameter values
        /// </summary>
        string ShortNameWithParams{ get;}

        /// <summary>
        /// Returns a string representing the indicator's parameter values such as "(10,close)"
        /// </summary>
        /// <param name="culture">[Optional] : culture when formatting numbers</param>
        string ParamsString(CultureInfo culture = null);

        /// <summary>
        /// the indicator's parameter definition
        /// </summary>
        IndParamCollection ParamDefinitions{ get;}

        /// <summary>
        /// the indicator's parameter values
        /// </summary>
        IndParamValueCollection ParamValues{ get; set;}

        #endregion

        #region DATA ELEMENTS

        /// <summary>
        /// The type of the indicator's series used for charting
        /// </summary>
        List<IndSeriesTypes> SeriesTypeList{ get;}

        /// <summary>
        /// The values of the indicator to show in the ToolTip
        /// </summary>
        double[] ValueToShow{ get;}

        /// <summary>
        /// The color of the indicator's values to show in the Summary Flyout
        /// </summary>
        int[] ColorForValueToShow{ get;}

        #endregion
    } // interface IIndicator
}

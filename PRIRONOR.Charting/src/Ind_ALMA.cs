/*
 * Computes a Gaussian-weighted moving average of each candle's chosen value and plots it as a
 * single line on the main chart. SetValues reads the parameters and precomputes the weight table
 * `alma`. ClearState sizes the value buffers from the `period` that SetValues stored.
 * DoCalcAndPlaceValue pushes each candle's value and plots the weighted mean of what is buffered.
 * SaveState and RestoreState copy the live buffer to and from a snapshot. Recalculate then picks
 * the last plotted point as the value to display.
 */
using PRIRONOR.Shared;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
	#region INDICATOR HEADER
	[Serializable]
	public class Ind_ALMA : Indicator
	{
		public const int ID_Period = 1;
		public const int ID_Sigma = 2;
		public const int ID_Sample = 3;
		public const int ID_BasedOn = 4;
		public const int ID_ColorThick = 100200;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeader = new IndFileHeader();

				IndFileHeader.ID = "ALMA";
				IndFileHeader.Name = "ALMA";
				IndFileHeader.ShortName = "ALMA";
				IndFileHeader.CompiledType = typeof(Ind_ALMA);
				IndFileHeader.Version = new System.Version(1, 0, 0, 0);
				IndFileHeader.Description = "Arnaud Legoux Moving Average";
				IndFileHeader.MoreInfoURL = "http://www.arnaudlegoux.com/img/ALMA-Arnaud-Legoux-Moving-Average.pdf";
				IndFileHeader.ValueNames = new List<string>() { "Line" };

				return IndFileHeader;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}
		#endregion

		#region CONSTRUCTOR
		public Ind_ALMA()
		{
			IndParamCollection pc = new IndParamCollection();
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_ALMA.ID_Period, "Period", 1, 20000, 20, 1));
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_ALMA.ID_Sigma, "Sigma", 1, 20, 6, 1));
			// Sample is the fraction of the window where the weight curve peaks: 0 puts the peak
			// at index 0 and 1 puts it at index period-1.
			pc.Add(IndParamDef.NewFloatSpinParam(Ind_ALMA.ID_Sample, "Sample", 0.05, 1, 0.5, 0.05));
			pc.Add(IndParamDef.NewComboBoxParam(Ind_ALMA.ID_BasedOn, "Based On", 0, StandardBasedOnItems));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_ALMA.ID_ColorThick, "Line", Color.Empty));
			this.ParamDefinitions = pc;

			this.SeriesTypeList.Add(IndSeriesTypes.Line);

			this.ValueToShow = new double[1];
			this.ColorForValueToShow = new int[1];
		}
		#endregion

		#region PROPERTIES
		public override string LongNameWithParams
		{
			get
			{
				return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("^1ALMA({0})", this.ParamsString());
			}
		}
		#endregion

		#region PUBLICS
		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			culture = culture ?? System.Globalization.CultureInfo.CurrentCulture;
			// Sample is formatted with one decimal place, so settings that differ only in the
			// second decimal can print alike.
			string sRet = string.Format("{0},{1},{2}",
				this.ParamValues[Ind_ALMA.ID_Period].LongValue.ToString(),
				this.ParamValues[Ind_ALMA.ID_Sigma].LongValue.ToString(),
				this.ParamValues[Ind_ALMA.ID_Sample].FloatValue.ToString("#######0.#", culture));
			return sRet;
		}
		#endregion

		#region PRIVATES
		/// <summary>
		/// SavedBuffer is a snapshot that RestoreState copies back into Buffer, dropping any values
		/// added since the last SaveState.
		/// </summary>
		FIFOQueue SavedBuffer;
		FIFOQueue Buffer;

		FastLine theSeries = null;
		int period;
		int sigma;
		int basedOn;
		double sample;

		double[] alma;
		#endregion

		#region CORE
		protected override void SetValues()
		{
			this.period = this.ParamValues[Ind_ALMA.ID_Period].IntValue;
			this.sigma = this.ParamValues[Ind_ALMA.ID_Sigma].IntValue;
			this.sample = this.ParamValues[Ind_ALMA.ID_Sample].FloatValue;
			this.basedOn = ParamValues[Ind_ALMA.ID_BasedOn].IntValue;
			this.theSeries = (FastLine)this.PassedSeries[0];
			this.SetColorThicknessStyle(this.theSeries, ID_ColorThick);

			// The table has one weight per buffer slot, and DoCalcAndPlaceValue pairs Buffer[i]
			// with alma[i].
			alma = new double[period];
			// The offset is truncated to a whole index; with period 20 and sample 0.5 it is
			// floor(9.5) = 9.
			double leveloffset = (int)Math.Floor(this.sample * (period - 1));
			// Sigma is at least 1, so this division is finite; period 20 and sigma 6 give about
			// 3.333, and a larger sigma narrows the curve.
			double ampvar = (double)(period) / (double)sigma;
			for (int w = 0; w < period; w++)
			{
				// The weight is 1 at w = leveloffset and falls off on both sides; with the example
				// values, w = 0 gives exp(-81 / 22.22), about 0.026.
				alma[w] = Math.Exp(-(w - leveloffset) * (w - leveloffset) / (2 * ampvar * ampvar));
			}
		}

		public override void ClearState()
		{
			// Both buffers hold at most period values, matching alma's length, so every index
			// below Buffer.Count is valid in alma.
			Buffer = new FIFOQueue(period);
			SavedBuffer = new FIFOQueue(period);
		}

		protected override void RestoreState()
		{
			SavedBuffer.CopyTo(Buffer);
		}

		protected override void SaveState()
		{
			Buffer.CopyTo(SavedBuffer);
		}

		public override int BarsNeededForAccurateValue()
		{
			// Reads the parameter rather than the period field, so the answer does not depend on
			// SetValues having run.
			return this.ParamValues[Ind_ALMA.ID_Period].IntValue;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double v = GetCandleValue(candle, basedOn);
			Buffer.Add(v);

			double sum = 0, sum1 = 0;
			// Until period values are buffered, only the first Count weights take part, and
			// dividing by their sum1 keeps the result a true weighted mean; with period 1 the
			// result is just v.
			for (int i = 0; i < Buffer.Count; i++)
			{
				sum += Buffer[i] * alma[i];
				sum1 += alma[i];
			}
			double r = sum / sum1;

			SetLinePoint(theSeries, xCoord, r);
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			//Assign first values to show on screen
			this.ValueToShow[0] = ((series.Count > 0) && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
			this.ColorForValueToShow[0] = Ind_ALMA.ID_ColorThick;
		}
		#endregion
	}
}

/*
 * Holds a symbol's persisted values in the in-memory form, with the same fields in the same order
 * as the packed struct, and copies them into that struct. It uses default packing, so when
 * marshalled its fields may be padded to their natural alignment, and its byte layout differs from
 * the packed record. The two CopyTo methods are the only bridge between the two forms, so a new
 * field must go into both structs and both methods together.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// The persisted numeric values of a symbol as held in memory (SymbolPersistentData._data).
	/// Written and read through SymbolPersistentDataStruct, which has the same fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SymbolPersistentDataStructNoPack
	{
		public double Last;
		public double Bid;
		public double Ask;
		/// <summary>
		/// No CharSet is given here, so the default applies if this struct is marshalled. Only the
		/// packed struct fixes these chars as two-byte Unicode.
		/// </summary>
		public char BidExch;
		public char AskExch;
		public long TimeStampTicks;
		public long ExDivDateTicks;
		public long Volume;
		public double VolumeDouble;
		public double High;
		public double Low;
		public double Open;
		public double PrevClose;
		public float BidSize;
		public float AskSize;
		public float LastVol;
		public int NumTrades;
		public double Volatility;
		public char ExchangeChar;
		/// <summary>
		/// In managed memory a bool occupies one byte. The 4-byte BOOL form applies only when a
		/// struct is marshalled, which is why the packed struct's offsets count it as four.
		/// </summary>
		public bool Marginable;
		public ShortableEnum Shortable;
		public double AvgVol;
		public double Low52;
		public double High52;
		public double PE;
		public double Earnings;
		public double NAV;
		public double Dividend;
		public double Yield;
		public long FloatShares;
		public long MarketCap;
		public long SharesOutstanding;
		public float MinTickSize;
		public int CostMultiplier;
		public long PreviousVolume;
		public char UPC;
		public double OpenInterest;
		public double TimeValue;
		public int DaysToExpiration;
		public double Delta;
		public double Gamma;
		public double Theta;
		public double Vega;
		public double Rho;
		public double IntrinsicValue;
		public float VWAP;
		public long LastBackfillDataDate;
		public long FirstBackfillDataDate;
		public int LastHistBackfillDataDate;
		public int FilterCriteriaHash;
		public SymbolDataFlag SymbolFlags;

		/// <summary>
		/// Dest is passed by reference, so the packed struct is filled in place without an extra
		/// copy of the whole struct. Any field of Dest not assigned below keeps its previous value
		/// and is not zeroed.
		/// </summary>
		public void CopyTo(ref SymbolPersistentDataStruct Dest)
		{
			Dest.Last = Last;
			Dest.Bid = Bid;
			Dest.Ask = Ask;
			Dest.BidExch = BidExch;
			Dest.AskExch = AskExch;
			Dest.TimeStampTicks = TimeStampTicks;
			Dest.ExDivDateTicks = ExDivDateTicks;
			Dest.Volume = Volume;
			Dest.VolumeDouble = VolumeDouble;
			Dest.High = High;
			Dest.Low = Low;
			Dest.Open = Open;
			Dest.PrevClose = PrevClose;
			Dest.BidSize = BidSize;
			Dest.AskSize = AskSize;
			Dest.LastVol = LastVol;
			Dest.NumTrades = NumTrades;
			Dest.Volatility = Volatility;
			Dest.ExchangeChar = ExchangeChar;
			Dest.Marginable = Marginable;
			Dest.Shortable = Shortable;
			Dest.AvgVol = AvgVol;
			Dest.Low52 = Low52;
			Dest.High52 = High52;
			Dest.PE = PE;
			Dest.Earnings = Earnings;
			Dest.NAV = NAV;
			Dest.Dividend = Dividend;
			Dest.Yield = Yield;
			Dest.FloatShares = FloatShares;
			Dest.MarketCap = MarketCap;
			Dest.SharesOutstanding = SharesOutstanding;
			Dest.MinTickSize = MinTickSize;
			Dest.CostMultiplier = CostMultiplier;
			Dest.PreviousVolume = PreviousVolume;
			Dest.UPC = UPC;
			Dest.OpenInterest = OpenInterest;
			Dest.TimeValue = TimeValue;
			Dest.DaysToExpiration = DaysToExpiration;
			Dest.Delta = Delta;
			Dest.Gamma = Gamma;
			Dest.Theta = Theta;
			Dest.Vega = Vega;
			Dest.Rho = Rho;
			Dest.IntrinsicValue = IntrinsicValue;
			Dest.VWAP = VWAP;
			Dest.LastBackfillDataDate = LastBackfillDataDate;
			Dest.FirstBackfillDataDate = FirstBackfillDataDate;
			Dest.LastHistBackfillDataDate = LastHistBackfillDataDate;
			Dest.FilterCriteriaHash = FilterCriteriaHash;
			Dest.SymbolFlags = SymbolFlags;
		}
	}
}

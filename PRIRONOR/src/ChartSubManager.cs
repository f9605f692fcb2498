namespace PRIRONOR
{
	/// <summary>
	/// App's keeper for the chart windows' streamer subscriptions (App._chartSubManager, made at
	/// start after the stored data is open). Each chart window keeps its own ChartSubRec records
	/// (ChartWindowHist.GetSymbolSubs) and nothing in the program asks this keeper for anything
	/// beyond its creation, so it holds no state of its own.
	/// </summary>
	public class ChartSubManager
	{
	}
}

/*
 * A FastLine chart series subclass that adds no behavior of its own.
 */
namespace PRIRONOR.Charting
{
	public class FakeSeries : Steema.TeeChart.Styles.FastLine
	{
		public FakeSeries()
		{
		}
	}
}

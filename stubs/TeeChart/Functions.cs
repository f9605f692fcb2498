// A stand-in for Steema TeeChart, which no registry here serves: the calculation a series may be fed by.
namespace Steema.TeeChart.Functions
{
	/// <summary>A calculation feeding a series; the program only clears it.</summary>
	public class Function
	{
	}
}

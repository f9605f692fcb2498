// A stand-in for Steema TeeChart, which no registry here serves: the tools namespace.
namespace Steema.TeeChart.Tools
{
	/// <summary>Base of the chart tools. The program adds no tools; its files only name this namespace.</summary>
	public abstract class Tool
	{
	}
}

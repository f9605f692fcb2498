using System;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace PRIRONOR.Tests.Charts
{
	[Collection("SData")]
	public class ProbeWin : IDisposable
	{
		readonly SignedIn user = new SignedIn();
		readonly ITestOutputHelper o;
		public ProbeWin(ITestOutputHelper o) { this.o = o; }
		public void Dispose() => user.Dispose();

		void Try(Func<Form> make)
		{
			try { var f = make(); o.WriteLine("OK " + f.GetType().Name); f.Dispose(); }
			catch (Exception ex) { o.WriteLine("FAIL " + ex); }
		}

		[Fact] public void Chart() => Try(() => new ChartWindowIntraday(new MTLayoutChart { Symbol = new MTSymbol("AAPL") }));
		[Fact] public void Hist() => Try(() => (Form)Activator.CreateInstance(Type.GetType("PRIRONOR.ChartWindowHist, PRIRONOR"), new MTLayoutChart()));
		[Fact] public void Dom() => Try(() => new DOMWindow(new MTLayoutDOM { Symbol = new MTSymbol("AAPL") }));
		[Fact] public void L2() => Try(() => new LevelIIWindow(new MTLayoutLevelII { Symbol = new MTSymbol("AAPL") }));
		[Fact] public void Chain() => Try(() => new OptionChainWindow(new MTLayoutOptionChain { Symbol = new MTSymbol("AAPL") }));
		[Fact] public void Risk() => Try(() => new OptionRiskWindow(new MTLayoutOptionRisk()));
		[Fact] public void Depth() => Try(() => new DepthChartWindow(new MTLayoutCustDepth { Symbol = new MTSymbol("AAPL") }));
	}
}

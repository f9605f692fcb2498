using System;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
	/// <summary>
	/// A developer's replay test (dashboard "REPLAY" tile): plays back the stored ticks of a symbol
	/// from a start time at a speed in percent of real time (100 = as they came), listing each
	/// tick as it is reached. The symbol, start and speed are kept as the last replay
	/// (MTSettings.LastReplaySymbol/DateTime/Speed).
	/// </summary>
	public class TESTReplay : Form
	{
		private readonly TextBox txtSymbol = new TextBox();
		private readonly DateTimePicker dtStart = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss" };
		private readonly NumericUpDown numSpeed = new NumericUpDown { Minimum = 1, Maximum = 100000, Increment = 50 };
		private readonly Button btnStart = new Button { Text = "Start" };
		private readonly Button btnStop = new Button { Text = "Stop", Enabled = false };
		private readonly ListBox list = new ListBox { IntegralHeight = false };
		private volatile bool stopRequested;
		private Thread replayThread;

		public TESTReplay()
		{
			Text = "Replay";
			Width = 620;
			Height = 420;
			var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			top.Controls.AddRange(new Control[] {
				new Label { Text = "Symbol", AutoSize = true, Margin = new Padding(3, 7, 3, 0) }, txtSymbol,
				new Label { Text = "From", AutoSize = true, Margin = new Padding(3, 7, 3, 0) }, dtStart,
				new Label { Text = "Speed %", AutoSize = true, Margin = new Padding(3, 7, 3, 0) }, numSpeed,
				btnStart, btnStop });
			dtStart.Width = 140;
			numSpeed.Width = 70;
			list.Dock = DockStyle.Fill;
			Controls.Add(list);
			Controls.Add(top);

			txtSymbol.Text = MTSettings.LastReplaySymbol;
			DateTime last = MTSettings.LastReplayDateTime;
			dtStart.Value = last < dtStart.MinDate ? DateTime.Today : last;
			numSpeed.Value = Math.Max(numSpeed.Minimum, Math.Min(numSpeed.Maximum, MTSettings.LastReplaySpeed));

			btnStart.Click += (s, e) => StartReplay();
			btnStop.Click += (s, e) => stopRequested = true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			stopRequested = true;
			base.OnFormClosing(e);
		}

		private void StartReplay()
		{
			string symbol = txtSymbol.Text.Trim().ToUpperInvariant();
			if (symbol.Length == 0) return;
			DateTime start = dtStart.Value;
			int speed = (int)numSpeed.Value;
			MTSettings.LastReplaySymbol = symbol;
			MTSettings.LastReplayDateTime = start;
			MTSettings.LastReplaySpeed = speed;

			SymbolData sd = MTSettings.CurrentApp?.SDATA?.FindSymbolItem(symbol);
			if (sd == null || sd.NumTicks == 0)
			{
				list.Items.Add($"No stored ticks for {symbol}.");
				return;
			}
			list.Items.Clear();
			stopRequested = false;
			btnStart.Enabled = false;
			btnStop.Enabled = true;
			replayThread = new Thread(() => Replay(sd, start, speed)) { IsBackground = true, Name = "TESTReplay" };
			replayThread.Start();
		}

		private void Replay(SymbolData sd, DateTime start, int speed)
		{
			int count = 0;
			try
			{
				DateTime prev = DateTime.MinValue;
				int numTicks = sd.NumTicks;
				for (int i = 0; i < numTicks && !stopRequested; i++)
				{
					TickQuote tick = sd.Ticks[i];
					DateTime t = tick.QuoteTime;
					if (t < start) continue;
					if (prev != DateTime.MinValue && t > prev)
					{
						// wait for the tick's time at the replay speed, in steps so Stop is quick
						double waitMS = (t - prev).TotalMilliseconds * 100.0 / speed;
						while (waitMS > 0 && !stopRequested)
						{
							int step = (int)Math.Min(waitMS, 200);
							Thread.Sleep(step);
							waitMS -= step;
						}
					}
					prev = t;
					count++;
					string line = tick.ToString();
					if (!IsDisposed) BeginInvoke((Action)(() => { list.Items.Add(line); list.TopIndex = list.Items.Count - 1; }));
				}
			}
			finally
			{
				int n = count;
				if (!IsDisposed) BeginInvoke((Action)(() =>
				{
					list.Items.Add($"Replay ended: {n} ticks.");
					btnStart.Enabled = true;
					btnStop.Enabled = false;
				}));
			}
		}
	}
}

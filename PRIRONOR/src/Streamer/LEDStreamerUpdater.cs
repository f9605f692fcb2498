using System;
using System.Threading;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	public class LEDChangedEventArgs : EventArgs
	{
		public LEDChangedEventArgs(StatusLEDType ledType, int fadeLevel)
		{
			LEDType = ledType;
			FadeLevel = fadeLevel;
		}
		public StatusLEDType LEDType { get; private set; }
		public int FadeLevel { get; private set; }
	}

	/// <summary>
	/// Drives a window's streamer LED: the colour follows the streamer's state (red: failed,
	/// yellow: logging in or idle, inactive: paused or stopped) and, while streaming, each
	/// UpdateLED (data arrived) lights it fully (fade level NumLevels - 1), after which it fades
	/// one level every FadeInterval. LEDChanged is raised when the colour or level changes.
	/// </summary>
	public class LEDStreamerUpdater : IDisposable
	{
		public delegate void LEDChangedHandler(object sender, LEDChangedEventArgs e);

		private Streamer.Streamer _streamer;
		private string _streamerID;
		private readonly Timer _fadeTimer;
		private readonly object _lock = new object();
		private event LEDChangedHandler _ledChanged;

		public LEDStreamerUpdater()
		{
			_fadeTimer = new Timer(FadeTick, null, FadeInterval, FadeInterval);
		}

		public int NumLevels { get; set; } = 6;
		/// <summary>milliseconds between two fade steps</summary>
		public int FadeInterval { get; set; } = 250;
		public StatusLEDType CurrentLEDType { get; private set; } = StatusLEDType.Inactive;
		public int LEDFadeLevel { get; private set; } = 0;
		public bool IsLEDChangedSubscribed => _ledChanged != null;

		public event LEDChangedHandler LEDChanged
		{
			add { lock (_lock) _ledChanged += value; }
			remove { lock (_lock) _ledChanged -= value; }
		}

		/// <summary>Follows the (quote) streamer of this site ID.</summary>
		public void SetStreamer(string streamerID)
		{
			_streamerID = streamerID;
			SetStreamer(string.IsNullOrWhiteSpace(streamerID) ? null : MTSettings.CurrentApp.StreamSys.GetStreamer(streamerID, null, null, true, "LEDStreamerUpdater", true));
		}

		/// <summary>Follows this streamer's state and status.</summary>
		public void SetStreamer(Streamer.Streamer streamer)
		{
			if (ReferenceEquals(_streamer, streamer)) { UpdateLED(null, true); return; }
			if (_streamer != null)
			{
				_streamer.StateChanged -= Streamer_StateChanged;
				_streamer.StatusChanged -= Streamer_StatusChanged;
			}
			_streamer = streamer;
			if (_streamer != null)
			{
				_streamerID = _streamer.StreamerID;
				_streamer.StateChanged += Streamer_StateChanged;
				_streamer.StatusChanged += Streamer_StatusChanged;
			}
			UpdateLED(null, true);
		}

		private void Streamer_StateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e) => UpdateLED(null, true);
		private void Streamer_StatusChanged(object sender, Streamer.Streamer.StatusChangedEventArgs e) => UpdateLED(null, true);

		/// <summary>
		/// Data arrived (source: what sent it, unused): a streaming LED lights fully. forceInvoke only
		/// re-reads the streamer's state and tells the listeners.
		/// </summary>
		public void UpdateLED(object source = null, bool forceInvoke = false)
		{
			StatusLEDType type = GetStateLED();
			int level = LEDFadeLevel;
			if (!forceInvoke && type == StatusLEDType.Active) level = Math.Max(0, NumLevels - 1);
			Set(type, level, forceInvoke);
		}

		private StatusLEDType GetStateLED()
		{
			Streamer.Streamer s = _streamer;
			if (s == null || s.IsKilled) return StatusLEDType.Inactive;
			switch (s.Status)
			{
				case StreamerStatus.PreStart:
				case StreamerStatus.Killing:
				case StreamerStatus.Killed:
					return StatusLEDType.Inactive;
			}
			switch (s.State)
			{
				case StreamerStates.Login_Failed:
				case StreamerStates.Faulted_Out:
					return StatusLEDType.Red;
				case StreamerStates.IdleOrStreaming:
					return StatusLEDType.Active;
				default:
					return s.Status == StreamerStatus.Paused ? StatusLEDType.Inactive : StatusLEDType.Yellow;
			}
		}

		private void FadeTick(object state)
		{
			if (CurrentLEDType == StatusLEDType.Active && LEDFadeLevel > 0) Set(CurrentLEDType, LEDFadeLevel - 1, false);
		}

		private void Set(StatusLEDType type, int level, bool force)
		{
			LEDChangedHandler h;
			lock (_lock)
			{
				if (!force && type == CurrentLEDType && level == LEDFadeLevel) return;
				CurrentLEDType = type;
				LEDFadeLevel = level;
				h = _ledChanged;
			}
			h?.Invoke(this, new LEDChangedEventArgs(type, level));
		}

		public void Dispose()
		{
			_fadeTimer.Dispose();
			SetStreamer((Streamer.Streamer)null);
			lock (_lock) _ledChanged = null;
		}
	}
}

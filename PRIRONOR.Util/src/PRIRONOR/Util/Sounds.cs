/*
 * Queued, throttled audio playback through MCI command strings. PlayAndForget builds a PlayRec,
 * starts worker threads up to NumThreads, queues the record in pendingList and signals
 * _queueWaitHandle. Each worker in BlockingPlay takes records in turn, waits for the start time,
 * checks expiry, volume and file type, and keeps a global SoundDelay gap between starts. It then
 * opens, plays, stops and closes the file under the record's alias and raises PlayStopped. Stop
 * finds a record in playRecList and cancels it, and Shutdown sets a flag the loops check. Every
 * MCI call is made under MCISendLock, and WavFileLength caches each file's duration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRONOR.Threaded;

namespace PRIRONOR.Util
{
	public static class Sounds
	{
		#region Private Data
		private static object MCISendLock = new object();
		/// <summary>
		/// Compared with the upper-cased file extension in BlockingPlay.
		/// </summary>
		private static string[] supportedTypes = { "WAV", "MID", "WMA", "MP3", "CDA", "WMV" };
		/// <summary>
		/// Time of the most recent start across all workers; claimed under LastPlayedLock and
		/// compared with SoundDelay.
		/// </summary>
		private static DateTime LastPlayed = default(DateTime);
		private static object LastPlayedLock = new object();
		/// <summary>
		/// Shared counter that makes unique MCI aliases: "wave{n}" for length queries and "pl{n}"
		/// for sound IDs.
		/// </summary>
		private static int AliasKnt = 0;
		/// <summary>
		/// Minimum gap in milliseconds between two starts from any threads; 0 lets sounds start
		/// back to back.
		/// </summary>
		public static int SoundDelay = 0;
		private static TDictionary<string, int> SoundWaveLength = new TDictionary<string, int>();
		/// <summary>
		/// Gets the duration in milliseconds by opening the file under a temporary alias and asking
		/// for its length. The result is cached per path, including 0 when the reply does not
		/// parse, so a failed lookup is not retried.
		/// </summary>
		public static int WavFileLength(string sfile)
		{
			int value = 0;
			if (SoundWaveLength.TryGetValue(sfile, out value))
				return value;

			StringBuilder returnString = new StringBuilder(32);
			string alias = $"wave{AliasKnt++}";

			lock (MCISendLock) 
			{
				WinAPI.mciSendString($"open \"{sfile}\" alias {alias}", IntPtr.Zero, 0, IntPtr.Zero);
			}
			lock (MCISendLock)
			{
				WinAPI.mciSendString($"set {alias} time format milliseconds", IntPtr.Zero, 0, IntPtr.Zero);
			}
			lock (MCISendLock)
			{
				WinAPI.mciSendString($"status {alias} length", returnString, returnString.Capacity, IntPtr.Zero);
			}
			lock (MCISendLock)
			{
				WinAPI.mciSendString($"close {alias}", IntPtr.Zero, 0, IntPtr.Zero);
			}

			int.TryParse(returnString.ToString(), out value);
			SoundWaveLength[sfile] = value;
			return value;
		}

		/// <summary>
		/// One queued play request. The cancellation source lets Stop cut short both the wait for
		/// the start time and the wait during playback.
		/// </summary>
		private class PlayRec
		{
			public CancellationToken CancelToken;
			public PlayRec()
			{
				CancelSource = new CancellationTokenSource();
				CancelToken = CancelSource.Token;
			}
			public event EventHandler PlayStopped;
			public void OnPlayStopped()
			{
				PlayStopped?.Invoke(this, EventArgs.Empty);
			}
			public string SoundID = null;
			public string LocationPath = null;
			public int Volume = 1000;
			public bool LogPlayStart = false;
			public CancellationTokenSource CancelSource = null;
			public DateTime MinStartTimeUTC = DateTime.MinValue;
			public DateTime ExpireTTL = DateTime.MaxValue;
		}

		/// <summary>
		/// PlayAndForget adds threads until threadList reaches this count; workers stay in the list
		/// even after they exit.
		/// </summary>
		public static int NumThreads { get; set; } = 20;
		private static int afterPlayDelay = 10;

		// Signaling object that indicates there are MP3s to play.
		private static AutoResetEvent _queueWaitHandle = new AutoResetEvent(false);
		private static TList<PlayRec> pendingList = new TList<PlayRec>(10);
		static private TList<PlayRec> playRecList = new TList<PlayRec>();
		static private TList<System.Threading.Thread> threadList = new TList<System.Threading.Thread>();
		static volatile bool isShutDown = false;

		private static void BlockingPlay()
		{
			while (!isShutDown)
			{
				// Waits 1 ms when items are pending and 10 ms otherwise; a timeout with an empty
				// queue loops back, anything else tries to dequeue.
				if (!_queueWaitHandle.WaitOne(pendingList.Count > 0 ? 1 : 10))
				{
					if (pendingList.Count == 0)
						continue;
				}
				// Can be null if another worker took the item first, in which case the inner loop
				// does not run.
				PlayRec p = pendingList.GetValueAndRemove(x => true);
				// Drains the queue: the finally block fetches the next record, so one worker keeps
				// playing until pendingList is empty.
				while (p != null)
				{
					try
					{
						// Waits until MinStartTimeUTC, or returns early when Stop cancels.
						while (!isShutDown && DateTime.UtcNow < p.MinStartTimeUTC && !p.CancelToken.WaitHandle.WaitOne(1))
						{
						}

						#region Validate Data
						// QUEUE TTL Expired
						if (DateTime.UtcNow > p.ExpireTTL)
						{
							if (p.LogPlayStart) Trace.WriteLine($"UTIL.Sounds PLAY START ABORTED - expired for {p.LocationPath}, MinStartTimeUTC={p.MinStartTimeUTC}, ExpireTTL={p.ExpireTTL}");
							// A continue inside the try still runs the finally block, so a skipped
							// record is removed, raises PlayStopped and the next one is fetched.
							continue;
						}

						// Vol @ Zero
						if (p.Volume == 0)
						{
							if (p.LogPlayStart) Trace.WriteLine("UTIL.Sounds PLAY START ABORTED - VOLUME is MUTED");
							continue;
						}

						// Not Supported Type
						string suffix = null;
						// When there is no '.' after the first character, the type check is
						// skipped and the file is played with the non-MP3 command.
						int index = p.LocationPath.LastIndexOf('.');
						if (index > 0)
						{
							suffix = p.LocationPath.SubstringAfter(index).ToUpper();
							if (!suffix.Contains(supportedTypes))
							{
								if (p.LogPlayStart) Trace.WriteLine("UTIL.Sounds PLAY START ABORTED - NOT SUPPORTED for " + p.LocationPath);
								continue;
							}
						}

						#endregion

						if (p.LogPlayStart) Trace.WriteLine($"UTIL.Sounds PLAY STARTING for {p.SoundID} {p.LocationPath} at vol: {p.Volume}, MinStartTimeUTC={p.MinStartTimeUTC}, ExpireTTL={p.ExpireTTL}");
						int waveLen = WavFileLength(p.LocationPath);

						// Block untill next time play is OK
						{
							while (!isShutDown)
							{
								// Spins outside the lock, then re-checks under LastPlayedLock so
								// only one thread claims each slot. For example, with
								// SoundDelay=200 and the last start 150 ms ago, the thread sleeps
								// about 50 ms; the first thread to take the lock sets LastPlayed
								// and the rest loop again.
								while ((DateTime.UtcNow - LastPlayed).Ticks / TimeSpan.TicksPerMillisecond < SoundDelay)
									System.Threading.Thread.Sleep(1);
								lock (LastPlayedLock)
								{
									if ((DateTime.UtcNow - LastPlayed).Ticks / TimeSpan.TicksPerMillisecond >= SoundDelay)
									{
										LastPlayed = DateTime.UtcNow;
										break;
									}
								}
							}
						}

						lock (MCISendLock)
						{
							WinAPI.mciSendString($"open \"{p.LocationPath}\" alias {p.SoundID}", IntPtr.Zero, 0, IntPtr.Zero);
						}
						lock (MCISendLock)
						{
							WinAPI.mciSendString($"setaudio {p.SoundID} volume to {p.Volume}", IntPtr.Zero, 0, IntPtr.Zero);
						}
						if (suffix == "MP3")
						{
							lock (MCISendLock)
							{
								WinAPI.mciSendString($"play {p.SoundID} from 48", IntPtr.Zero, 0, IntPtr.Zero);
							}
						}
						else
						{
							lock (MCISendLock)
							{
								WinAPI.mciSendString($"play {p.SoundID}", IntPtr.Zero, 0, IntPtr.Zero);
							}
						}
						// Blocks for the file length plus afterPlayDelay, e.g. 3000 + 10 = 3010
						// ms, or until Stop cancels; stop and close then release the alias.
						p.CancelToken.WaitHandle.WaitOne(waveLen + afterPlayDelay);
						lock (MCISendLock)
						{
							WinAPI.mciSendString($"stop {p.SoundID}", IntPtr.Zero, 0, IntPtr.Zero);
						}
						lock (MCISendLock)
						{
							WinAPI.mciSendString($"close {p.SoundID}", IntPtr.Zero, 0, IntPtr.Zero);
						}
						if (p.LogPlayStart) Trace.WriteLine($"UTIL.Sounds PLAY FINISHED for {p.SoundID} {p.LocationPath} at vol: {p.Volume}, MinStartTimeUTC={p.MinStartTimeUTC}, ExpireTTL={p.ExpireTTL}");
					}
					catch (Exception)
					{
					}
					finally
					{
						// Runs whether the record played, was skipped or threw.
						playRecList.Remove(p);
						p.OnPlayStopped();
						p = pendingList.GetValueAndRemove(x => true);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns the SoundID to pass to Stop, or null after Shutdown or for a blank path.
		/// expireTTL is milliseconds from now, and 0 means no expiry.
		/// </summary>
		public static string PlayAndForget(string sfile, int vol = 1000, long expireTTL = 10000, DateTime minStartTimeUTC = default(DateTime), EventHandler playStoppedEventHandler = null, bool logPlayStart = false)
		{
			if (isShutDown || string.IsNullOrWhiteSpace(sfile))
				return null;

			PlayRec p = new PlayRec() 
			{ 
				SoundID = $"pl{AliasKnt++}", 
				LocationPath = sfile, 
				Volume = vol, 
				LogPlayStart = logPlayStart
			};
			p.PlayStopped += playStoppedEventHandler;

			if (expireTTL != 0)
				p.ExpireTTL = DateTime.UtcNow.AddMilliseconds(expireTTL);

			// The requested start time is kept only when there is no expiry or it falls before the
			// expiry. For example, with expireTTL=10000 and a start 20 s away, MinStartTimeUTC
			// stays MinValue and the sound plays at once.
			if (expireTTL == 0 || minStartTimeUTC < p.ExpireTTL)
				p.MinStartTimeUTC = minStartTimeUTC;

			while (threadList.Count < NumThreads)
			{
				Thread thrd = new Thread(() => BlockingPlay());
				// Workers are STA and background threads, so they do not keep the process alive.
				thrd.SetApartmentState(ApartmentState.STA);
				threadList.Add(thrd);
				thrd.IsBackground = true;
				thrd.Start();
			}

			// Added to playRecList before it is queued, so Stop can find the record as soon as a
			// worker can see it.
			playRecList.Add(p);
			pendingList.Add(p);
			_queueWaitHandle.Set();
			return p.SoundID;
		}

		public static void Stop(string soundID)
		{
			if (string.IsNullOrWhiteSpace(soundID))
				return;
			var p = playRecList.FirstOrDefault(X => X.SoundID == soundID);
			if (p != null)
			{
				// Setting ExpireTTL to MinValue makes a record that has not started fail the
				// expiry check; Cancel wakes whichever wait the record is in.
				p.ExpireTTL = DateTime.MinValue;
				p.CancelSource.Cancel();
			}
		}

		public static void Shutdown()
		{
			// Workers leave their outer loop. Start-time and throttle waits end early, but a
			// playback wait still runs to its length or until cancelled.
			isShutDown = true;
		}
	}
}

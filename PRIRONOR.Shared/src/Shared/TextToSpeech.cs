/*
 * Queues text-to-speech requests and speaks them on a background thread with System.Speech. Queue
 * sorts each item into one of two queues by its Overlap flag, and both queues are guarded by a
 * single lock on queueOverlap. The loop in Run, started by Start, plays at most one
 * non-overlapping item at a time, and on each pass it also starts at most one overlapping item
 * alongside it. Every item gets its own synthesizer, which is disposed once its prompt completes.
 * Before speaking, ProcessString rewrites trading symbols into spoken phrases and separates runs
 * of capitals with commas so they are read letter by letter. Stop ends the loop, and the loop then
 * cancels all speech and empties both queues.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Speech.Synthesis;

using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
	public static class TextToSpeech
	{
		/// <summary>
		/// One speech request: Voice falls back to the first enabled voice when it is not
		/// installed, Speed becomes the synthesizer Rate, and synthesizer and prompt are filled in
		/// by Run while the item plays.
		/// </summary>
		public class TTSItem
		{
			public string Voice;
			public int Speed;
			public string Text;
			public bool Overlap;
			public SpeechSynthesizer synthesizer;
			public Prompt prompt;
		}

		static private bool AllowOverlap = false;
		/// <summary>
		/// Filled once by the static constructor; while it is empty, Queue drops items and Run
		/// idles.
		/// </summary>
		static public List<string> Voices = new List<string>();
		static private Queue<TTSItem> queueNonOverlap = new Queue<TTSItem>();
		static private Queue<TTSItem> queueOverlap = new Queue<TTSItem>();
		/// <summary>
		/// Overlapping items currently speaking; it is touched only by the Run thread, so it takes
		/// no lock.
		/// </summary>
		static private List<TTSItem> playing = new List<TTSItem>();
		static private TTSItem NonOverlap = null;
		static private Thread RunThread = null;
		static private bool Killed = false;
		/// <summary>
		/// Run divides this by 10 in integer arithmetic, so the default 100 gives a synthesizer
		/// Volume of 10, and any value below 10 gives 0.
		/// </summary>
		static public int GlobalVolume = 100;

		static TextToSpeech()
		{
			SpeechSynthesizer ss = new SpeechSynthesizer();
			System.Collections.ObjectModel.ReadOnlyCollection<InstalledVoice> voices = ss.GetInstalledVoices();
			foreach (InstalledVoice v in voices)
			{
				if (v.Enabled) Voices.Add(v.VoiceInfo.Name);
			}
		}

		/// <summary>
		/// Items are dropped silently when no enabled voice exists.
		/// </summary>
		static public void Queue(TTSItem item)
		{
			if (Voices.Count == 0) return;
			lock (queueOverlap)
			{
				if (item.Overlap) queueOverlap.Enqueue(item);
				else queueNonOverlap.Enqueue(item);
			}
		}

		/// <summary>
		/// Removes only waiting items; speech already started keeps playing.
		/// </summary>
		static public void Clear()
		{
			lock (queueOverlap)
			{
				queueOverlap.Clear();
				queueNonOverlap.Clear();
			}
		}

		/// <summary>
		/// Each call creates and starts a new thread running Run.
		/// </summary>
		static public void Start()
		{
			RunThread = new Thread(Run);
			RunThread.Start();
		}

		/// <summary>
		/// Only raises the flag; the loop sees it within about one 50 ms pass and then runs its
		/// cleanup.
		/// </summary>
		static public void Stop()
		{
			Killed = true;
		}

		public static string ProcessString(string S)
		{
			StringBuilder SB;
			// Each pattern needs a dot, two or more capitals, an underscore, six digits, then C or
			// P and digits; the first form also needs a decimal part and comes first in the
			// alternation, so the longer form is preferred.
			string p = @"[.][A-Z][A-Z]+_\d{6}[CP]\d+[.]\d+";
			string s = @"[.][A-Z][A-Z]+_\d{6}[CP]\d+";
			string reg = "(" + p + "|" + s + ")";
			Regex reContract = new Regex(reg);
			MatchCollection matches = reContract.Matches(S);
			foreach (Match match in matches)
			{
				string value = match.Value;
				MTSymbolContract c = new MTSymbolContract(value);
				if (c.SymbolType == SymbolType.Option)
				{
					SB = new StringBuilder();
					// Spells the underlying letter by letter, so "AB" becomes "A,B,", and then
					// appends the month name, the day with its suffix, a two-digit year only when
					// it differs from the current year, the strike, and call or put.
					foreach (char k in c.Underlying)
					{
						SB.Append(k);
						SB.Append(",");
					}
					SB.Append(c.ExpireDate.ToString("MMMM "));
					SB.Append(c.ExpireDate.Day.ToStringWithSuffix());
					SB.Append(" ");
					if (c.ExpireDate.Year != DateTime.Now.Year) SB.Append(c.ExpireDate.ToString("yy") + ",");
					SB.Append(c.StrikePrice.NiceFormat());
					if (c.CallPut) SB.Append(" call");
					else SB.Append(" put");
					// Later passes run on the rewritten string, so their patterns see the
					// replacements made here.
					S = S.ReplaceAll(value, SB.ToString());
				}
			}

			// Crypto
			reg = @"[#][A-Z][A-Z]+[.][A-Z][A-Z]+";
			reContract = new Regex(reg);
			matches = reContract.Matches(S);
			foreach (Match match in matches)
			{
				string value = match.Value;
				MTSymbolContract c = new MTSymbolContract(value);
				if (c.SymbolType == SymbolType.Crypto)
				{
					// Example output shape: underlying letters and currency letters each
					// comma-separated, joined by the spoken word "dot".
					SB = new StringBuilder("crypto ");
					foreach (char k in c.Symbol)
					{
						SB.Append(k);
						SB.Append(",");
					}
					SB.Append(" dot ");
					foreach (char k in c.Currency)
					{
						SB.Append(k);
						SB.Append(",");
					}
					S = S.ReplaceAll(value, SB.ToString());
				}
			}

			// Future HIRES
			reg = @"[@][0-9A-Z]+[FGHJKMNQUVXZ]\d\d";
			reContract = new Regex(reg);
			matches = reContract.Matches(S);
			foreach (Match match in matches)
			{
				string value = match.Value;
				MTSymbolContract c = new MTSymbolContract(value);
				if (c.SymbolType == SymbolType.Future)
				{
					SB = new StringBuilder();
					foreach (char k in c.Symbol)
					{
						SB.Append(k);
						SB.Append(",");
					}
					SB.Append(" futures ");
					SB.Append(new DateTime(c.Year, c.Month, 1).ToString("MMMM yy"));
					S = S.ReplaceAll(value, SB.ToString());
				}
			}

			// Future 2 digits
			reg = @"[@][0-9A-Z]+";
			reContract = new Regex(reg);
			matches = reContract.Matches(S);
			foreach (Match match in matches)
			{
				string value = match.Value;
				MTSymbolContract c = new MTSymbolContract(value);
				if (c.SymbolType == SymbolType.Future)
				{
					SB = new StringBuilder();
					foreach (char k in c.Symbol)
					{
						SB.Append(k);
						SB.Append(",");
					}
					SB.Append(" futures ");
					S = S.ReplaceAll(value, SB.ToString());
				}
			}

			//Add a extra special char to end of string
			SB = new StringBuilder(S);
			SB.Append(',');
			// Counts runs of capitals. At the first non-capital, or one past the end, a run longer
			// than one gets commas inserted from its last letter backwards. Example: "IBM x" ends
			// its run at j=3 with Count 3, giving "IB,M" and then "I,B,M". The loop bound is
			// re-read as SB grows.
			int Count = 0;
			for (int j = 0; j <= SB.Length; j++)
			{
				if (j < SB.Length && (SB[j] >= 'A' && SB[j] <= 'Z')) Count++;
				else
				{
					if (Count > 1)
					{
						int w = j - 1;
						while (Count > 1)
						{
							SB.Insert(w, ',');
							w--;
							Count--;
						}
					}
					Count = 0;
				}
			}
			S = SB.ToString();
			return S;
		}

		/// <summary>
		/// Counts every exception over the thread's whole life, not only consecutive ones; the loop
		/// stops once it passes 20.
		/// </summary>
		static int mainErrorCount = 0;

		static private void Run()
		{
			while (!Killed)
			{
				try
				{
					Thread.Sleep(50);
					if (Voices.Count == 0) //Voice could be disabled
					{
						continue;
					}

					//Exit non overlapping item if done
					if (NonOverlap != null)
					{
						// A null prompt means starting failed, so the item is released without
						// being spoken.
						if (NonOverlap.prompt == null || NonOverlap.prompt.IsCompleted)
						{
							NonOverlap.prompt = null;
							NonOverlap.synthesizer.Dispose();
							NonOverlap.synthesizer = null;
							NonOverlap = null;
						}
					}

					//Get next non-overlap to start playing
					if (NonOverlap == null)
					{
						lock (queueOverlap)
						{
							if (queueNonOverlap.Count > 0)
							{
								NonOverlap = queueNonOverlap.Dequeue();
							}
						}
						//Play non-overlapping item (start)
						if (NonOverlap != null)
						{
							try
							{
								NonOverlap.synthesizer = new SpeechSynthesizer();
								NonOverlap.synthesizer.Volume = GlobalVolume / 10;

								if (Voices.Contains(NonOverlap.Voice)) NonOverlap.synthesizer.SelectVoice(NonOverlap.Voice);
								else NonOverlap.synthesizer.SelectVoice(Voices[0]);
								NonOverlap.synthesizer.Rate = NonOverlap.Speed;

								string S = ProcessString(NonOverlap.Text);
								// Any '<' makes the text be treated as SSML wrapped in a speak
								// element, so plain text containing '<' also takes this path.
								if (S.Contains("<"))
								{
									S = "<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"zz\">" + S + "</speak>";
									NonOverlap.prompt = NonOverlap.synthesizer.SpeakSsmlAsync(S);
								}
								else NonOverlap.prompt = NonOverlap.synthesizer.SpeakAsync(S);
							}
							catch (Exception e)
							{
								MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, $"Error playing {NonOverlap.Voice} at {NonOverlap.Speed} {NonOverlap.Text}", null, e, null);
							}
						}
					}

					// Get next speech to play
					TTSItem N = null;
					// An overlapping item is started on every pass, even while a non-overlapping
					// item is speaking.
					lock (queueOverlap)
					{
						if (queueOverlap.Count > 0)
						{
							N = queueOverlap.Dequeue();
						}
					}

					// Play next overlapping speech (start)
					if (N != null)
					{
						try
						{
							N.synthesizer = new SpeechSynthesizer();
							if (Voices.Contains(N.Voice)) N.synthesizer.SelectVoice(N.Voice);
							else N.synthesizer.SelectVoice(Voices[0]);
							N.synthesizer.Volume = GlobalVolume / 10;
							N.synthesizer.Rate = N.Speed;

							string S = ProcessString(N.Text);
							if (S.Contains("<"))
							{
								S = "<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"zz\">" + S + "</speak>";
								N.prompt = N.synthesizer.SpeakSsmlAsync(S);
							}
							else N.prompt = N.synthesizer.SpeakAsync(S);
							// Reached only if starting succeeded; on failure the error is reported
							// and the item is dropped.
							playing.Add(N);
						}
						catch (Exception e)
						{
							MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, $"Error playing {N.Voice} at {N.Speed} {N.Text}", null, e, null);
						}

					}



					// Exit done overlapping speeches
					// Iterate the list backwards so we can remove without problem
					for (int j = playing.Count - 1; j >= 0; j--)
					{
						if (playing[j].prompt == null || playing[j].prompt.IsCompleted)
						{
							playing[j].prompt = null;
							playing[j].synthesizer.Dispose();
							playing[j].synthesizer = null;
							playing.RemoveAt(j);
						}
					}
				}
				catch (Exception MainError)
				{
					mainErrorCount++;
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, MainError, "TextToSpeach - MAIN RUN ERROR");
					if (mainErrorCount > 20)
					{
						//Error loop kill thread
						break;
					}
				}
			}

			// After the loop ends, any speech in progress is cancelled, its synthesizers are
			// disposed, and waiting items are discarded.
			try
			{
				//Exit non overlapping item if done
				if (NonOverlap != null)
				{
					NonOverlap.synthesizer.SpeakAsyncCancel(NonOverlap.prompt);
					NonOverlap.prompt = null;
					NonOverlap.synthesizer.Dispose();
					NonOverlap.synthesizer = null;
					NonOverlap = null;
				}
				//Exit any overlapping item
				//Iterate the list backwards so we can remove without problem
				for (int j = playing.Count - 1; j >= 0; j--)
				{
					playing[j].synthesizer.SpeakAsyncCancel(playing[j].prompt);
					playing[j].prompt = null;
					playing[j].synthesizer.Dispose();
					playing[j].synthesizer = null;
					playing.RemoveAt(j);
				}
				// Clear takes the shared lock, so callers of Queue are not raced.
				Clear();
			}
			catch (Exception ExitFail)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ExitFail, "TextToSpeach - RUN EXIT ERROR");
			}
		}
	}
}

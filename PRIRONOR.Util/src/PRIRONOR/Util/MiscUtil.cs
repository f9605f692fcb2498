/*
 * Helpers for readable stack traces, the application's culture and random strings. Trace text is
 * shortened by replacing a fixed root folder with a placeholder, and GetStackTrace cuts the
 * leading lines off the current trace.
 */
using PRIRONOR.Shared;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
	public static class MiscUtil
	{
		public static CultureInfo _appCulture = CultureInfo.InvariantCulture;
		private static Random _rand = new Random();

		public static string StackTrace
		{
			get { return GetStackTrace(); }
		}

		public static string CleanStackTrace(this Exception ex)
		{
			if (ex == null)
				return null;
			else
				return CleanStackTrace(ex.ToString());
		}

		public static string CleanStackTrace(this string value)
		{
			// Null, empty or whitespace input yields null rather than the input.
			if (string.IsNullOrWhiteSpace(value))
				return null;
			else
			{
				value = value.ReplaceAll("C:\\SelmezoTrader", "[ROOT]", StringComparison.InvariantCultureIgnoreCase);
				return value;
			}
		}

		public static string GetStackTrace(int numLines = 0)
		{
			string trace = CleanStackTrace(Environment.StackTrace);
			int startPos = 0;
			int endPos = 0;
			MTPageReader reader = new MTPageReader(trace);
			try
			{
				// Drops the first three lines of the trace; numLines 0 keeps everything after
				// them, otherwise only that many more lines are kept.
				reader.SkipToEOL();
				reader.SkipToEOL();
				reader.SkipToEOL();
				startPos = reader.Position;
				if (numLines == 0)
					reader.SkipToEOF();
				else
				{
					for (int n = 0; n < numLines; n++)
					{
						reader.SkipToEOL();
					}
				}
			}
			catch (EndOfStreamException) { }
			// If the trace ends before numLines lines, the end-of-stream exception is caught and
			// the substring runs to wherever the reader stopped.
			endPos = reader.Position;
			return trace.Substring(startPos, endPos - startPos);
		}

		public static System.Globalization.CultureInfo AppCulture
		{
			get { return _appCulture; }
		}

		public static string GetRandomString(int length)
		{
			// Each of the length characters is drawn independently from the 62 letters and digits
			// using the shared Random.
			return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length)
				.Select(s => s[_rand.Next(s.Length)]).ToArray());
		}
	}
}

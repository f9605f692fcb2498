using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using PRIRONOR.Util;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// This class is used to read a page source from any web site and help
	/// the caller walk through the source
	/// </summary>
	public class MTPageReader
	{
		private const RegexOptions reOptions =
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

		private int _position = 0;
		private string source;

		/// <summary>
		/// Constructor
		/// </summary>
		public MTPageReader()
		{
		}

		/// <summary>
		/// Constructor that takes a pageSource to read
		/// </summary>
		/// <param name="pageSource">Webpage source</param>
		public MTPageReader(string pageSource)
		{
			this.SetSource(pageSource);
		}

		/// <summary>
		/// Current read position in the source string
		/// </summary>
		public int Position
		{
			get => _position;

			// Every assignment is clamped into 0..source.Length, so Skip, SkipR and ReadR can
			// never push the position outside the string. This setter needs source to be set,
			// which both constructors leave to SetSource, except the parameterless one.
			set => _position = Math.Max(0, Math.Min(value, source.Length));
		}

		/// <summary>
		/// Length of the page source string
		/// </summary>
		public int Length
		{
			get { return source.Length; }
		}

		/// <summary>
		/// String returned from the last read operation
		/// </summary>
		public string LastReadResult { get; private set; }

		/// <summary>
		/// Flag indicating whether current read position is at EndOfFile
		/// </summary>
		public bool IsEOF
		{
			get { return Position == source.Length; }
		}

		/// <summary>
		/// Set a new source for the reader object
		/// </summary>
		/// <param name="pageSource">Page source date to read</param>
		public void SetSource(string pageSource)
		{
			this.source = pageSource;
			// A null source is stored as an empty string, so every later source.Length and
			// Substring call can count on a non-null value.
			if (this.source == null) this.source = "";
			this.Position = 0;
		}

		/// <summary>
		/// Determines whether the text exists at the current read position.
		/// Target can be a wildcard text eg: /admin/*login*
		/// </summary>
		/// <param name="target">String to search</param>
		/// <returns>true on success, false otherwise</returns>
		public bool Exists(string target)
		{
			if (IsEOF)
			{
				return false;
			}

			// The match may start anywhere at or after Position, not only at Position itself, so
			// this tests "found later in the source" rather than "found exactly here".
			Regex re = new Regex(WildcardToRegex(target), reOptions);
			Match m = re.Match(source, Position);
			return m.Success;
		}

		/// <summary>
		/// Determines whether the target exists at the current read position.
		/// </summary>
		/// <param name="target">String to search</param>
		/// <returns>true on success, false otherwise</returns>
		public bool ExistsS(string target)
		{
			if (IsEOF) return false;

			int idx = source.IndexOf(target, Position, StringComparison.InvariantCultureIgnoreCase);
			return (idx >= 0);
		}

		/// <summary>
		/// Determines whether the text exists within the given range of the source.
		/// </summary>
		/// <param name="target">String to search</param>
		/// <returns>true on success, false otherwise</returns>
		public bool ExistsS(string target, int sourceStart, int sourceLength)
		{
			int idx = source.IndexOf(target, sourceStart, sourceLength, StringComparison.InvariantCultureIgnoreCase);
			return (idx >= 0);
		}

		/// <summary>
		/// Determines whether any of the target strings exist at the current read position.
		/// Target can be a wildcard text eg: /admin/*login*
		/// </summary>
		/// <param name="targets">List of strings to search</param>
		/// <returns>true on success, false otherwise</returns>
		public bool Exists(IEnumerable<string> targets)
		{
			if (IsEOF)
			{
				return false;
			}

			foreach (string target in targets)
			{
				if (this.Exists(target)) return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether the target exists at the current read position
		/// before encountering Before.
		/// Target can be a wildcard text eg: /admin/*login*
		/// </summary>
		/// <param name="target">String to search</param>
		/// <param name="Before">Search should stop when this string is found</param>
		/// <returns>true on success, false otherwise</returns>
		public bool Exists(string target, string Before)
		{
			if (IsEOF)
			{
				return false;
			}

			// Before is located first, and the target is then searched only in the span from
			// Position up to the start of that match. If Before never occurs, the result is false
			// even when the target is present.
			Regex re = new Regex(WildcardToRegex(Before), reOptions);
			Match m = re.Match(source, Position);

			if (!m.Success) return false;
			else
			{
				Regex preTarget = new Regex(WildcardToRegex(target), reOptions);
				// The length m.Index - Position is never negative, because m was found at or after
				// Position. A length of zero leaves no text to match, so a target that is not
				// empty then yields false.
				Match mTarget = preTarget.Match(source, Position,
					m.Index - Position);
				return mTarget.Success;
			}
		}

		/// <summary>
		/// Determines whether any of the target strings exist at the current read position
		/// before encountering Before.
		/// Target can be a wildcard text eg: /admin/*login*
		/// </summary>
		/// <param name="targets">List of strings to search</param>
		/// <param name="Before">Search should stop when this string is found</param>
		/// <returns>true on success, false otherwise</returns>
		public bool Exists(IEnumerable<string> targets, string Before)
		{
			if (IsEOF)
			{
				return false;
			}

			foreach (string target in targets)
			{
				if (this.Exists(target, Before)) return true;
			}

			return false;
		}


		/// <summary>
		/// Resets the position to zero
		/// </summary>
		public void Rewind()
		{
			Position = 0;
		}

		/// <summary>
		/// Skips numChars positions ahead
		/// </summary>
		/// <param name="numChars">Number of chars to skip</param>
		public void Skip(int numChars)
		{
			// If the skip would pass the end, the position is first parked at the end and only
			// then is the exception thrown. A caller that catches it therefore sees IsEOF as true
			// rather than the old position.
			if (Position + numChars > source.Length)
			{
				Position = source.Length;
				throw new EndOfStreamException();
			}

			Position += numChars;
		}


		/// <summary>
		/// Skips numChars positions backwards
		/// </summary>
		/// <param name="numChars">Number of chars to skip</param>
		public void SkipR(int numChars)
		{
			Position = Math.Max(0, Position - numChars);
		}

		/// <summary>
		/// Skip ahead until the specified target is found
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <param name="ThrowIfNotFound">throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipTo(string target, bool ThrowIfNotFound = true)
		{
			if (IsEOF)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			Regex re = new Regex(WildcardToRegex(target), reOptions);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			Position = m.Index + m.Length;
			return true;
		}

		/// <summary>
		/// Skip backwards until the specified target is found
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <param name="ThrowIfNotFound">Throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipToR(string target, bool ThrowIfNotFound = true)
		{
			if (Position == 0)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			// With RightToLeft the search covers 0..Position and returns the match nearest to the
			// cursor. The position then lands on the start of that match, not after it, so a
			// following forward search sees the matched text again.
			Regex re = new Regex(WildcardToRegex(target), reOptions | RegexOptions.RightToLeft);
			Match m = re.Match(source, 0, Position);

			if (!m.Success)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			Position = m.Index;
			return true;
		}

		/// <summary>
		/// Skip ahead until the specified target is found
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <param name="ThrowIfNotFound">Throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipToS(string target, bool ThrowIfNotFound = true)
		{
			if (IsEOF)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			int idx = source.IndexOf(target, Position, StringComparison.InvariantCultureIgnoreCase);

			if (idx < 0)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			Position = idx + target.Length;
			return true;
		}

		/// <summary>
		/// Skip ahead until the end of a line is reached
		/// </summary>
		/// <param name="ThrowIfNotFound">Throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipToEOL(bool ThrowIfNotFound = true)
		{
			// With Multiline, '$' matches just before each '\n' and also at the very end of the
			// source, so this match never fails. It is zero-length, so m.Length adds nothing to
			// the position.
			Regex re = new Regex(@"$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			Position = m.Index + m.Length;
			// Only a '\n' is stepped over. For "\r\n" endings '$' stops before the '\n', with the
			// '\r' already behind it. Reaching the end of the source with no line break throws
			// even though the method would otherwise report success.
			if (Position < source.Length)
			{
				if (source[Position] == '\n') Position++;
			}
			else
			{
				throw new EndOfStreamException();
			}

			return true;
		}


		/// <summary>
		/// Skip forward until the end of the source is reached
		/// </summary>
		/// <returns>Always true</returns>
		public bool SkipToEOF()
		{
			Position = source.Length;
			return true;
		}

		/// <summary>
		/// Skip ahead until the specified target tag is found
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <param name="ThrowIfNotFound">Throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipToTag(string target, bool ThrowIfNotFound = true)
		{
			if (IsEOF)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			// This accepts "<tag>", "<tag ...>" and "<tag/>", but the attribute form needs a
			// literal space after the name, so a tab or newline there does not match. Because the
			// pattern is wildcard-built, "/FORM" matches a closing tag.
			Regex re = new Regex($@"<{WildcardToRegex(target)}>|<{WildcardToRegex(target)}\ .*?>|<{WildcardToRegex(target)}/>", reOptions);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			Position = m.Index + m.Length;
			return true;
		}

		/// <summary>
		/// Skip ahead to specified target tag but stop if before string is found first
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <param name="Before">Before string to search</param>
		/// <param name="ThrowIfNotFound">Throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipToTag(string target, string Before, bool ThrowIfNotFound = true)
		{
			if (IsEOF)
			{
				if (ThrowIfNotFound) throw new EndOfStreamException();
				return false;
			}

			// A Before that is null or only whitespace means there is no bound, so the call falls
			// back to the unbounded tag search.
			if (String.IsNullOrWhiteSpace(Before)) return SkipToTag(target, ThrowIfNotFound);

			else
			{
				Regex reB = new Regex(WildcardToRegex(Before), reOptions);
				Match mB = reB.Match(source, Position);

				if (!mB.Success)
				{
					if (ThrowIfNotFound) throw new EndOfStreamException();
					return false;
				}

				Regex re = new Regex($@"<{WildcardToRegex(target)}>|<{WildcardToRegex(target)}\ .*?>|<{WildcardToRegex(target)}/>", reOptions);
				Match m = re.Match(source, Position, mB.Index - Position);

				if (!m.Success)
				{
					if (ThrowIfNotFound) throw new EndOfStreamException();
					return false;
				}

				Position = m.Index + m.Length;
				return true;
			}
		}

		/// <summary>
		/// Skip to the <FORM> Tag with an optional form name
		/// </summary>
		/// <param name="formName">Name of the form (null for any)</param>
		/// <param name="ThrowIfNotFound">Throw an exception when EOF is encountered</param>
		/// <returns>true on success, false otherwise (or throw exception)</returns>
		public bool SkipToTagForm(string formName = null,
			bool ThrowIfNotFound = true)
		{
			if (String.IsNullOrWhiteSpace(formName)) return SkipToTag("FORM", ThrowIfNotFound);

			else
			{
				string arg1 = $"name=\"{formName}\"";
				string arg2 = $"name='{formName}'";
				string arg3 = $"name={formName}";

				while (true)
				{
					// Each pass moves to just after the next <FORM ...> and then back to its '<'.
					// The name test that follows therefore only looks inside that one tag, up to
					// its first '>'.
					if (!SkipToTag("FORM", ThrowIfNotFound)) return false;
					SkipToR("<FORM", ThrowIfNotFound);

					// The three variants cover a double-quoted, a single-quoted and an unquoted
					// name attribute. The unquoted form is a prefix test, so name=ab also matches
					// a form named "abc".
					if (!((Exists(arg1, ">") || Exists(arg2, ">")) || Exists(arg3, ">")))
					{
						// Moving past this tag's '>' before continuing ensures that the next
						// SkipToTag finds a later form, so the loop cannot spin on the same tag.
						// When no later form exists, the loop ends there through an exception or
						// by returning false.
						SkipTo(">", true);
						continue;
					}

					else
					{
						SkipTo(">", true);
						return true;
					}
				}
			}
		}


		/// <summary>
		/// Read the next numChars chars
		/// </summary>
		/// <param name="numChars">Number of chars to read</param>
		/// <returns>String read</returns>
		public string Read(int numChars)
		{
			if (IsEOF)
			{
				throw new EndOfStreamException();
			}

			// The length is capped at the characters that remain, so a numChars larger than what
			// is left returns a shorter string rather than throwing.
			string result = source.Substring(Position, Math.Min(numChars, source.Length - Position));
			Position += result.Length;

			return LastReadResult = result;
		}


		/// <summary>
		/// Reads numChars chars backwards (right To Left)
		/// </summary>
		/// <param name="numChars">Number of chars to read</param>
		/// <returns>String read</returns>
		public string ReadR(int numChars)
		{
			// The read is capped at the characters before the cursor. At position 0 it returns an
			// empty string instead of throwing.
			int num = Math.Min(Position, numChars);

			string result = source.Substring(Position - num, num);
			Position -= num;

			return LastReadResult = result;
		}


		/// <summary>
		/// Read ahead until the specified target is found (target is consumed)
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <returns>String read</returns>
		public string ReadTo(string target)
		{
			if (IsEOF)
			{
				throw new EndOfStreamException();
			}

			Regex re = new Regex(WildcardToRegex(target), reOptions);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				throw new EndOfStreamException();
			}

			int newPosition = m.Index;
			string result = source.Substring(Position, newPosition - Position);

			Position = newPosition + m.Length;
			return LastReadResult = result;
		}

		/// <summary>
		/// Read till the end of the current line
		/// </summary>
		/// <returns>Rest of line</returns>
		public string ReadToEOL()
		{
			string result = null;
			int newPosition = -1;

			Regex re = new Regex(@"$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				throw new EndOfStreamException();
			}

			newPosition = m.Index;
			// '\r' is removed from the line text itself. The cursor then moves past the '\n' just
			// as SkipToEOL does, and an unterminated last line throws after the line has been
			// computed but before it is returned.
			result = source.Substring(Position, newPosition - Position).Replace("\r", "");

			Position = newPosition;
			if (Position < source.Length)
			{
				if (source[Position] == '\n') Position++;
			}
			else
			{
				throw new EndOfStreamException();
			}

			return LastReadResult = result;
		}

		/// <summary>
		/// Read till the end of the source string
		/// </summary>
		/// <returns>The rest of source</returns>
		public string ReadToEOF()
		{
			string result = source.Substring(Position,
				source.Length - Position);

			Position = source.Length;

			return LastReadResult = result;
		}

		/// <summary>
		/// Read backwards until the specified target is found (target is consumed)
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <returns>String read</returns>
		public string ReadToR(string target)
		{
			if (Position == 0)
			{
				throw new EndOfStreamException();
			}

			Regex re = new Regex(WildcardToRegex(target), reOptions | RegexOptions.RightToLeft);
			Match m = re.Match(source, 0, Position);

			if (!m.Success)
			{
				throw new EndOfStreamException();
			}

			int newPosition = m.Index;
			// The returned text lies between the end of the match and the old position, so the
			// target itself is excluded. The cursor is left at the start of the target.
			string result = source.Substring(
				newPosition + m.Length, Position - newPosition - m.Length);
			Position = newPosition;

			return LastReadResult = result;
		}

		/// <summary>
		/// Read ahead until the specified target is found (target is consumed)
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <returns>String read</returns>
		public string ReadToS(string target)
		{
			if (IsEOF)
			{
				throw new EndOfStreamException();
			}

			int newPosition = source.IndexOf(target, Position,
				StringComparison.InvariantCultureIgnoreCase);

			if (newPosition < 0)
			{
				throw new EndOfStreamException();
			}

			string result = source.Substring(Position, newPosition - Position);
			Position = newPosition + target.Length;

			return LastReadResult = result;
		}

		/// <summary>
		/// Read ahead until the specified target is found (target is consumed)
		/// 
		/// NOTE: this is for reading in BINARY mode where the target
		/// can be a null value
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <returns>String read</returns>
		public string ReadToS(char target)
		{
			if (IsEOF)
			{
				throw new EndOfStreamException();
			}

			// This is an ordinal char search, so a '\0' target works in binary data, where the
			// culture-aware string search could misbehave.
			int newPosition = source.IndexOf(target, Position);

			if (newPosition < 0)
			{
				throw new EndOfStreamException();
			}

			string result = source.Substring(Position,
				newPosition - Position);

			Position = newPosition + 1;

			return LastReadResult = result;
		}

		/// <summary>
		/// Read till the end of the current line
		/// </summary>
		/// <returns>Rest of line (null on failure)</returns>
		public string PeekToEOL()
		{
			string result = null;

			int newPosition = -1;

			Regex re = new Regex(@"$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				return null;
			}

			newPosition = m.Index;
			result = source.Substring(Position, newPosition - Position).Replace("\r", "");

			return result;
		}

		/// <summary>
		/// Read till the end of the source string
		/// </summary>
		/// <returns>The rest of source</returns>
		public string PeekToEOF()
		{
			string result = source.Substring(Position,
				source.Length - Position);
			return result;
		}

		/// <summary>
		/// Read ahead until the specified target is found (target is consumed)
		/// </summary>
		/// <param name="target">Target to search</param>
		/// <returns>String read</returns>
		public string ReadToTag(string target)
		{
			if (IsEOF)
			{
				throw new EndOfStreamException();
			}

			Regex re = new Regex($@"<{WildcardToRegex(target)}>|<{WildcardToRegex(target)}\ .*?>|<{WildcardToRegex(target)}/>", reOptions);
			Match m = re.Match(source, Position);

			if (!m.Success)
			{
				throw new EndOfStreamException();
			}

			// The text before the tag has its inner tags removed and its entities decoded, and its
			// whitespace is collapsed.
			string result = RemoveTags(source.Substring(Position, m.Index - Position));

			Position = m.Index + m.Length;
			return LastReadResult = result;
		}

		/// <summary>
		/// Replaces the text at the current position with a new target
		/// </summary>
		/// <param name="search">Text to search</param>
		/// <param name="target">Text to insert</param>
		/// <returns>true on success, false otherwise</returns>
		public bool Replace(string search, string target)
		{
			int newPosition = source.IndexOf(search, Position, StringComparison.InvariantCultureIgnoreCase);

			if (newPosition >= 0)
			{
				// The first case-insensitive occurrence at or after Position is replaced, and
				// Position itself is left unchanged. If target differs in length from search,
				// offsets held from before now point elsewhere.
				source = source.Substring(0, newPosition)
					+ target
					+ source.Substring(newPosition + search.Length,
						source.Length - newPosition - search.Length);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Remove all tags from a string
		/// </summary>
		/// <param name="dirtyString">String to clean up</param>
		/// <param name="TagsOnly">Extract tags only</param>
		/// <returns>result string</returns>
		public static string RemoveTags(string dirtyString, bool TagsOnly = false)
		{
			string result = Regex.Replace(dirtyString, @"<[^>]*>", string.Empty);
			if (!TagsOnly) result = CleanUpString(result);

			return result;
		}

		/// <summary>
		/// Remove Linefeeds from a string
		/// </summary>
		/// <param name="dirtyString">String to clean up</param>
		/// <returns>result string</returns>
		public string RemoveLinefeeds(string dirtyString)
		{
			string result = Regex.Replace(dirtyString, @"[\r\n]", " ");
			return result;
		}

		/// <summary>
		/// Cleanup a string by decoding known Html Entities
		/// </summary>
		/// <param name="dirtyString">String to clean ups</param>
		/// <returns>result string</returns>
        public static string CleanUpString(string dirtyString)
		{
			string result = UrlHelper.HtmlDecode(dirtyString);

			result = Regex.Replace(result, @"[\r\t\n]", " ");
			result = Regex.Replace(result, @"\s+", " ");
			result = result.Trim();

			return result;
		}

		/// <summary>
		/// Extract all form vars, optionally from a particular form
		/// </summary>
		/// <param name="formName">Name of the form to extract from (null for any)</param>
		/// <returns>Dictionary of key<->value pairs</returns>
		public Dictionary<string, string> ExtractAllVars(
			string formName = null, bool firstFormOnly = false)
		{
			var result = new Dictionary<string, string>();

			string regInput = @"<input\s+.*?>";

			// A value is either quoted with one or more quote characters or runs up to whitespace
			// or '>'. The quotes are stripped later with Replace.
			string argAttribute = @"{0}=(?<argValue>(['""]+[^'""]*['""]+)|([^\s>]*))";
			string argName = string.Format(argAttribute, "name");
			string argValue = string.Format(argAttribute, "value");
			string argType = string.Format(argAttribute, "type");

			Regex reInput = new Regex(regInput, reOptions);
			Regex reName = new Regex(argName, reOptions);
			Regex reValue = new Regex(argValue, reOptions);
			Regex reType = new Regex(argType, reOptions);

			Match mInput = null;

			// By default the whole source is scanned, except that the last character is excluded
			// by Length - 1. When a form is requested, the scan is narrowed to the span from its
			// '<FORM' to the start of its '</FORM'.
			int nextMatchPosition = 0;
			int startPosition = 0,
				stopPosition = Math.Max(Length - 1, 0);

			try
			{
				if (firstFormOnly || !String.IsNullOrWhiteSpace(formName))
				{
					// Save position
					int originalPosition = Position;

					// If the form is not found this throws, and the catch below returns an empty
					// dictionary. The cursor is then not restored, because the catch skips the
					// restore.
					SkipToTagForm(formName, true);

					// Skip back to the start of the form tag
					SkipToR("<FORM", true);

					startPosition = Position;

					// Skip forward to the end of the form
					SkipToTag("/FORM", true);

					// Skip back to the start of the end form tag
					SkipToR("</FORM", true);

					stopPosition = Position;

					Position = originalPosition;
				}

				// If this is a nested form, start from the beginning of it
				nextMatchPosition = startPosition;

				// Parse all <INPUT> tags
				while (nextMatchPosition < stopPosition && (mInput = reInput.Match(source, nextMatchPosition,
					stopPosition - nextMatchPosition)).Success)
				{
					nextMatchPosition = mInput.Index + mInput.Length;

					// Extract Name= Value= and Type= arguments
					string strName = reName.Match(source, mInput.Index, mInput.Length)
						.Groups["argValue"].Value.Replace("'", "").Replace("\"", "");

					string strValue = reValue.Match(source, mInput.Index, mInput.Length)
						.Groups["argValue"].Value.Replace("'", "").Replace("\"", "");

					string strType = reType.Match(source, mInput.Index, mInput.Length)
						.Groups["argValue"].Value.Replace("'", "").Replace("\"", "");

					if (!String.IsNullOrWhiteSpace(strName) && !String.IsNullOrWhiteSpace(strValue))
					{
						// A checkbox or radio button counts only when the word CHECKED appears
						// somewhere inside its own tag, in any case.
						if ((strType.Contains("checkbox", StringComparison.InvariantCultureIgnoreCase) ||
							strType.Contains("radio", StringComparison.InvariantCultureIgnoreCase)) &&
							!ExistsS("CHECKED", mInput.Index, mInput.Length))
						{
							continue;
						}

						// When a name repeats, the later value overwrites the earlier one. Values
						// that are empty or whitespace never reach this point.
						if (result.ContainsKey(strName) && !String.IsNullOrEmpty(strValue))
						{
							result[strName] = strValue;
						}

						else
						{
							result.Add(strName, strValue);
						}
					}
				}

				// Parse all select > option tags
				regInput = @"<select\s+.*?</select>";
				reInput = new Regex(regInput, reOptions);

				// The lookahead requires the text "selected" to start right after "<option" and
				// any whitespace. An option whose other attributes come first is therefore not
				// taken as selected.
				string regOption = @"<option\s*?(?=selected).*?\s*?>";
				Regex reOption = new Regex(regOption, reOptions);
				Match mOption = null;

				for (nextMatchPosition = startPosition;
					nextMatchPosition < stopPosition && (mInput = reInput.Match(source, nextMatchPosition,
						stopPosition - nextMatchPosition)).Success; nextMatchPosition = mInput.Index +
						mInput.Length)
				{
					// Extract first selected option
					if ((mOption = reOption.Match(source, mInput.Index, mInput.Length)).Success)
					{
						// Extract Name="" value
						string strType = reName.Match(source, mInput.Index, mInput.Length)
							.Groups["argValue"].Value.Replace("'", "").Replace("\"", "");

						string strValue = reValue.Match(source, mOption.Index, mOption.Length)
							.Groups["argValue"].Value.Replace("'", "").Replace("\"", "");

						if (!String.IsNullOrWhiteSpace(strType) && !String.IsNullOrWhiteSpace(strValue))
						{
							if (result.ContainsKey(strType) && !String.IsNullOrEmpty(strValue))
							{
								result[strType] = strValue;
							}

							else
							{
								result.Add(strType, strValue);
							}
						}
					}
				}
			}

			catch (EndOfStreamException)
			{
				// Done parsing
			}

			return result;
		}

		/// <summary>
		/// Read the post back URL from a <FORM> tag
		/// </summary>
		/// <returns>Post back URL</returns>
			public string ReadFormAction(string currentURL = null)
		{
			return ReadFormAction(null, currentURL);
		}

		/// <summary>
		/// Read the post back URL from a specific <FORM> tag
		/// </summary>
		/// <returns>Post back URL</returns>
		public string ReadFormAction(string formName, string currentURL = null)
		{
			string result = null;

			SkipToTagForm(formName, true);

			// Skip back to the start of the form tag
			SkipToR("<FORM", true);

			// Find the action attribute
			SkipTo("action=", true);
			// The character just after "action=" decides how the value ends: a closing matching
			// quote, or else a space or '>'. An action attribute with whitespace around '=' is not
			// found.
			switch (source[Position])
			{
				case '"':
					Position++;
					result = ReadTo("\"");
					SkipToS(">", true);
					break;

				case '\'':
					Position++;
					result = ReadTo("'");
					SkipToS(">", true);
					break;

				default:
					if (Exists(" ", ">"))
					{
						result = ReadTo(" ");
						SkipToS(">", true);
					}

					else
						result = ReadTo(">");
					break;
			}

			// The value read from the page is passed to UrlHelper.BuildURL together with
			// currentURL, whose null default means no page address is supplied.
			result = UrlHelper.BuildURL(currentURL, result);
			return result;
		}

		/// <summary>
		/// Attempt to find a META refresh tag or javascript replace location tag
		/// </summary>
		/// <returns>Redirect URL or an empty string</returns>
		public string GetRedirect(bool CheckMETA = true, bool CheckLocationReplace = true)
		{
			// Check 'window.location.replace(' first
			if (CheckLocationReplace)
			{
				int position_before = Position;

				try
				{
					// The script check can return early, and the finally block still puts the
					// cursor back, so this method never moves the reader.
					if (Exists("window.location.replace("))
					{
						string redirURL = null;

						SkipToS("window.location.replace(");

						// A quote counts only when it appears before the next ')'. Otherwise
						// redirURL stays null and the META check runs next.
						if (Exists("'", ")"))
						{
							SkipToS("'");
							redirURL = ReadToS("'");
						}

						else if (Exists("\"", ")"))
						{
							SkipToS("\"");
							redirURL = ReadToS("\"");
						}

						if (!String.IsNullOrWhiteSpace(redirURL)) return redirURL;
					}
				}

				catch (EndOfStreamException)
				{
					// Ignore it
				}

				finally
				{
					Position = position_before;
				}
			}

			if (CheckMETA)
			{
				// Check if this is a refresh META tag
				string regMETA = @"<meta\s*http-equiv=""refresh"".*?URL=(?<redirURL>([^'""]*)|([^\s>]*))\s*?>";
				Regex reMETA = new Regex(regMETA, reOptions);
				Match mMETA = null;

				// The META search ignores Position and scans the whole source. Only the first
				// refresh tag found is used.
				if ((mMETA = reMETA.Match(source, 0, source.Length)).Success)
				{
					// Extract the URL value
					string strURL = mMETA.Groups["redirURL"].Value.Replace("'", "").Replace("\"", "");
					return strURL;
				}
			}

			return "";
		}

		/// <summary>
		/// Get the source piece the the current position
		/// </summary>
		/// <returns>Source up to the current position</returns>
		public string GetSourceToPosition()
		{
			return source.Substring(0, Position);
		}

		/// <summary>
		/// Get the source piece from the current position
		/// </summary>
		/// <returns>Source from the current position</returns>
		public string GetSourceFromPosition()
		{
			return source.Substring(Position);
		}

		/// <summary>
		/// Remove spaces
		/// </summary>
		/// <param name="var">String to clean up</param>
		/// <returns>String without spaces</returns>
		public string RemoveSpaces(string var)
		{
			if (string.IsNullOrEmpty(var))
				return var;
			else
				return var.Replace(" ", "");

		}

		/// <summary>
		/// Find the class attribute of the element of the given type that precedes the search text
		/// </summary>
		/// <param name="elementType">Tag name of the element</param>
		/// <param name="search">Text to search</param>
		/// <returns>Class name (null if not found)</returns>
		public string GetClassName(string elementType, string search)
		{
			string result = null;

			int position_before = Position;
			try
			{
				if (ExistsS(search))
				{
					SkipToS(search);
					// This moves back from the end of the search text to the nearest preceding
					// "<elementType". The class lookup then searches only up to that tag's first
					// '>'.
					SkipToR("<" + elementType);

					if (Exists("class", ">"))
					{
						SkipTo("class");

						if (Exists("\"", ">"))
						{
							SkipTo("\"");
							result = ReadTo("\"");
						}

						else if (Exists("'", ">"))
						{
							SkipTo("'");
							result = ReadTo("'");
						}
					}
				}
			}

			catch (EndOfStreamException)
			{
				// Ignore it
			}

			finally
			{
				Position = position_before;
			}

			return result;
		}

		/// <summary>
		/// Helper function to covert a wildcard text as a regular expression
		/// </summary>
		/// <param name="pattern">Wildcard text</param>
		/// <returns>Regular expression</returns>
		public static string WildcardToRegex(string pattern)
		{
			return Regex.Escape(pattern).Replace(@"\*", ".*?").Replace(@"\?", ".");
		}
    }
}

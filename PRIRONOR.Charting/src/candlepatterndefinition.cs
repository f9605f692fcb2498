/*
 * Loads candlestick pattern definitions once per process by reflecting over the public methods of
 * CandlePatternsBase that carry CandlePatternAttribute. Each definition takes images from the
 * resources by the naming scheme "pat_<Name>", "pat_<Name>_bear" and "pat_<Name>_bull". Its
 * summary and parameter texts come from the XML documentation file MTCharting.xml. The static
 * Patterns list is sorted by name, and lookups binary-search it with the same comparison, so
 * GetAllCandlePatterns must run before GetPatternNumber or GetPatternDefinition. Each definition
 * can render itself as a help-table row from resource templates with @TOKEN@ placeholders, or as a
 * description block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Xml;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
	
	
	// the pattern attribute.
	public class CandlePatternAttribute : System.Attribute
	{
		public int PatternLength = 0;
		/// <summary>
		/// Bullish and Bearish together give "Both" in the help row, and neither gives "Neither".
		/// </summary>
		public bool Bullish = false;
        public bool Bearish = false;
        public bool Reversal = false;
        public bool Continuation = false;

        public CandlePatternAttribute()
            : base()
        {

        }
    }


	public class CandlePatternDefinition
	{


		public string Name = null;

		/// <summary>
		/// Name with a space before each inner capital, for example "DarkCloudCover" becomes "Dark
		/// Cloud Cover"; set only when a summary is found.
		/// </summary>
		private string FullName = null;

		//-----------

		static private string XMLPath = "";

		public CandlePatternAttribute Attrib;

		public System.Drawing.Image pic;
		private string spicname;

		public System.Drawing.Image picbear;
		private string spicbearname;

		public System.Drawing.Image picbull;
		private string spicbullname;

		public System.Reflection.ParameterInfo[] Params;

		/// <summary>
		/// Parallel to Params by index; an entry stays null when the documentation has no matching
		/// param element.
		/// </summary>
		private string[] ParamDesc;

		public string Description;

		/// <summary>
		/// Holds the cleaned summary body without the generated pattern line; Description is this
		/// text with that line in front.
		/// </summary>
		public string DescSecondLine;

		private static System.Resources.ResourceManager resourceMan;

		private static System.Globalization.CultureInfo resourceCulture;

		//-----------

        public CandlePatternDefinition(string _name) {
            Name = _name;
        }

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					// the part's own resources, whose missing art comes back as placeholders
					System.Resources.ResourceManager manager = Properties.Resources.ResourceManager;
					resourceMan = manager;
				}
				return resourceMan;
			}
		}
            
        //--------------

        private static object LockObject = new object();
        public static List<CandlePatternDefinition> Patterns = null;

		/// <summary>
		/// Runs at most once: under the lock, any later call returns as soon as Patterns is
		/// non-null, even with a different xmlPath. If MTCharting.xml is missing, Patterns is left
		/// as an empty list and later calls still return early, so the list stays empty.
		/// </summary>
		public static void GetAllCandlePatterns(string xmlPath)
		{
			try
			{
				lock (LockObject)
				{
					if (Patterns != null)return;
					Patterns = new List<CandlePatternDefinition>();
					XMLPath = xmlPath;

					string path = XMLPath + "\\MTCharting.xml";

					XmlDocument doc = null;
					if(File.Exists(path))
					{
						doc = new XmlDocument();
						doc.Load(path);
					}
					else return;

					// GetMethods returns every public method, inherited ones included; only those
					// with CandlePatternAttribute become definitions.
					MethodInfo[] methods = typeof(CandlePatternsBase).GetMethods();

					// for each method
					foreach (MethodInfo method in methods)
					{
						// create a candledef
						CandlePatternDefinition def = new CandlePatternDefinition(method.Name);

						// if it has the attribute
						object[] attribs = method.GetCustomAttributes(typeof(CandlePatternAttribute), false);

						if (attribs.Length != 0)
						{
							def.Attrib = attribs[0] as CandlePatternAttribute;

							def.spicbearname = "pat_" + def.Name + "_bear";
							// An image name is kept only when the resource exists, because
							// ToHelpTableRowHTML drops the matching template span for a null name.
							def.picbear = ResourceManager.GetObject(def.spicbearname, resourceCulture) as System.Drawing.Bitmap;

							if (def.picbear == null)
								def.spicbearname = null;

							def.spicbullname = "pat_" + def.Name + "_bull";
							def.picbull = ResourceManager.GetObject(def.spicbullname, resourceCulture) as System.Drawing.Bitmap;

							if (def.picbull == null)
								def.spicbullname = null;

							def.spicname = "pat_" + def.Name;
							def.pic = ResourceManager.GetObject(def.spicname, resourceCulture) as System.Drawing.Bitmap;

							if (def.pic == null)
								def.spicname = null;
                                   
							if (def.picbear == null && def.picbull == null && def.pic == null)
							{
								Trace.WriteLine("ERROR: CandlePatterns: couldn't find the pic for " + def.Name + " in resources!");
							}

							// get the comments
							
							ResourceManager resManager = new ResourceManager("PRIRONOR.Charting.Properties.Resources", typeof(Properties.Resources).Assembly);

							def.Params = method.GetParameters();
							def.ParamDesc = new string[def.Params.Length];

							// Documentation ids for methods with parameters end in a bracketed
							// type list, so the member is matched by prefix and the first match is
							// used.
							string sName = "M:" + method.DeclaringType.FullName + "." + method.Name;
							XmlNode node = doc.SelectSingleNode("//member[starts-with(@name, '" + sName + "')]");

							if(node != null)
							{
								foreach(XmlNode childNode in node.ChildNodes)
								{
									if(childNode.Name == "summary")
									{
										// The documentation keeps the comment's line breaks and indents; they
										// are folded to single spaces, as the grid wraps the text itself.
										string sSum = Regex.Replace(childNode.InnerXml, @"\s+", " ").Trim();

										// Everything up to and including the first "</para>" (7
										// characters) is dropped. For example,
										// "<para>Title</para><para>Body</para>" becomes
										// "<para>Body</para>", then "Body<br>" after the tag swap,
										// and "Body" after the trailing "<br>" is cut at the end.
										int index = sSum.IndexOf("</para>");

										if(index >= 0)
											sSum = sSum.Remove(0, index + 7);

										sSum = sSum.Replace("<para>" , "" ).Replace("</para>" , "<br>");

										// -second line

										string sSecondLine = method.Name + " - " + def.Attrib.PatternLength.ToString() + "-candle ";
										if(def.Attrib.Bearish == false && def.Attrib.Bullish == false)
										{
											// do nothing
										}
										else if (!(def.Attrib.Bearish  &&  def.Attrib.Bullish))
										{
											sSecondLine += def.Attrib.Bearish ? "bearish " : "bullish ";
										}

										sSecondLine += def.Attrib.Reversal ? "reversal " : "";
										sSecondLine += def.Attrib.Continuation ? "continuation " : "";
										
										sSecondLine += " formation<br>";

										if(sSum.EndsWith("<br>"))
											sSum = sSum.Substring(0, sSum.Length - 4);

                                        string sfullname = def.Name;		
										StringBuilder newsfullname = new StringBuilder(sfullname);
										// Runs from the end down to index 1, so each insert leaves
										// the earlier positions unshifted, and a leading capital
										// gets no space.
										for(int i = sfullname.Length - 1; i > 0; i--)								
										{
											if(Char.IsUpper(sfullname[i]))									
												newsfullname.Insert(i, " ");	
										}
										
										def.FullName = newsfullname.ToString();

										def.DescSecondLine = sSum;
										sSum = sSecondLine + sSum;

										def.Description = sSum;
									}

									if(childNode.Name == "param")
									{
										// The first attribute of a param element is its name,
										// which is matched to the method's parameter name to fill
										// the same index of ParamDesc.
										string sParamName = childNode.Attributes[0].InnerXml;

										for(int i = 0; i < def.Params.Length; i++)
											if(sParamName == def.Params[i].Name)
												def.ParamDesc[i] = childNode.InnerText;
									}
								}
							}

							Patterns.Add(def);
						}
					}

					// Patterns is sorted with string.CompareTo, the same comparison
					// GetPatternNumber passes to BinarySearch; a different order here would make
					// lookups miss.
					Patterns.Sort((a, b) => a.Name.CompareTo(b.Name));

					torefactor();
				}
			}
			catch(Exception ex)	{
				// The trace shows how many patterns were added before the failure and the name of
				// the last one.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);

				Trace.WriteLine($"Patterns = {Patterns.Count}");

				if (Patterns.Count > 0)
					Trace.WriteLine("Last One is: " + Patterns[Patterns.Count - 1].Name);

			}
		}

        /// <summary>
        /// Builds the source text of the PatternIndex enum and of switch cases from the sorted
        /// list, numbering patterns by their position in it.
        /// </summary>
        private static void torefactor()
        {
            StringBuilder stb = new StringBuilder();
            foreach (CandlePatternDefinition cpd in Patterns)
                stb.Append(cpd.ToHelpTableRowHTML());

            string t = stb.ToString();
            stb.Clear();
            
            stb.Append("// this goes right here in CandlePatternDefinition\r\n");
			stb.Append("public enum PatternIndex\r\n{\r\n");

			for (int x = 0; x < Patterns.Count; x++)
			{
                stb.Append($"{Patterns[x].Name} = {x},\r\n");
			}
            stb.Append("}\r\n\r\n");
            t = stb.ToString();
                
            stb.Append("// this goes into Ind_Patterns\r\n");

			foreach (CandlePatternDefinition cpd in Patterns)
            {
                stb.Append("case CandlePatternDefinition.PatternIndex." + cpd.Name + ": \r\n");
                if (cpd.Attrib.Bullish && cpd.Attrib.Bearish)
                    stb.Append("BullBear = ");
                else
                    stb.Append("detected = ");
                StringBuilder arglist = new StringBuilder();
                foreach (ParameterInfo pf in cpd.Params)
                {

					switch (pf.Name)
					{
						case "TrendLength":
						case "RangeAveragePeriod":
						case "DojiPercent":
						case "LongWickPercent":
						case "SmallWickPercent":
						case "ShortPercent":
						case "NearPercent":
							{
								if (cpd.Name == "LongLeggedDoji" && pf.Name == "LongWickPercent")
									continue;
								if (cpd.Name == "GravestoneDoji" && pf.Name == "LongWickPercent")
									continue;
								if (cpd.Name == "DragonflyDoji" && pf.Name == "LongWickPercent")
									continue;
								arglist.Append(", " + pf.Name + ": " + pf.Name);
							}
							break;
                    }
                }
                if (arglist.Length > 0)
                    arglist.Remove(0, 2);
                stb.Append(" CandlePattern." + cpd.Name + "(" + arglist.ToString() + ");\r\n").Append(" break;\r\n");
            }
            t = stb.ToString();
        }

        /// <summary>
        /// Needs Patterns loaded. Returns the index in the sorted list, or a negative number (the
        /// complement of the insertion point) when no pattern has that name.
        /// </summary>
        public static int GetPatternNumber(string sPatternName)
		{
            int n = Patterns.BinarySearch(new CandlePatternDefinition(sPatternName), Comparer<CandlePatternDefinition>.Create((x, y) => x.Name.CompareTo(y.Name)));
			return n;
		}

		public static CandlePatternDefinition GetPatternDefinition(string sPatternName)
		{
			int n = GetPatternNumber(sPatternName);

			if (n >= 0)
				return Patterns[n];
			return null;

		}

		public string ToHelpTableRowHTML()
		{
			// Fills the resource row template. For each image kind with no resource,
			// RemoveMarkedSpan deletes the text between that kind's markers. Otherwise the
			// resource name is substituted and the markers are stripped.
			string t = Properties.Resources.HTMLPatternRowForHelp;

			if (string.IsNullOrEmpty(spicbearname))
				t = RemoveMarkedSpan(t, "@REMBEAR@");
			else
			{
				t = t.Replace("@BEAR@", spicbearname);
				t = t.Replace("@REMBEAR@", "");
				t = t.Replace("@REMBEAR@", "");
			}

			if (string.IsNullOrEmpty(spicbullname))
				t = RemoveMarkedSpan(t, "@REMBULL@");
			else
			{
				t = t.Replace("@BULL@", spicbullname);
				t = t.Replace("@REMBULL@", "");
				t = t.Replace("@REMBULL@", "");
			}

			if (string.IsNullOrEmpty(spicname))
				t = RemoveMarkedSpan(t, "@REMBOTH@");
			else
			{
				t = t.Replace("@BOTH@", spicname);
				t = t.Replace("@REMBOTH@", "");
				t = t.Replace("@REMBOTH@", "");
			}

			t = t.Replace("@CANDLES@", Attrib.PatternLength.ToString());

			t = t.Replace("@NAME@", Name);

			if (Attrib.Bearish && Attrib.Bullish)
				t = t.Replace("@BULLBEAR@", "Both");

			else if (Attrib.Bearish)
				t = t.Replace("@BULLBEAR@", "Bearish");

			else if (Attrib.Bullish)
				t = t.Replace("@BULLBEAR@", "Bullish");

			else
				t = t.Replace("@BULLBEAR@", "Neither");

			if (Attrib.Reversal)
				t = t.Replace("@REVERSE@", "Reversal");
			else
				t = t.Replace("@REVERSE@", "Continuation");

			t = t.Replace("@DESC@", DescSecondLine);
			t = t.Replace("@FULLNAME@", FullName);

			StringBuilder stPR = new StringBuilder();
			for(int p = 0; p < Params.Length; p++)
			{
				var pi = Params[p];

				string sPR = Properties.Resources.HTMLPatternParamRowForHelp;

				sPR = sPR.Replace("@PARAMNAME@", pi.Name);

				// The default value is formatted through dynamic, so this needs a type with a
				// ToString(string) overload. For example, 0.5 gives "0.5", 2 gives "2" and 0.12345
				// gives "0.123".
				dynamic o = pi.DefaultValue;
				string sd  = o.ToString("#0.###");
				sPR = sPR.Replace("@PARAMDEF@", sd);

				sPR = sPR.Replace("@PARAMDESC@", ParamDesc[p]);

				stPR.Append(sPR);
			}

			t = t.Replace("@PARAMROWS@", stPR.ToString());

			// One more than the parameter count; for example, 3 parameters give "4".
			t = t.Replace("@PARAMCOUNT@", (Params.Length + 1).ToString());


			return t;
		}

		/// <summary>
		/// The marker is used as a regex pattern, and ".*" is greedy without Singleline. The match
		/// therefore runs from the first marker to the last one on the same line, and both markers
		/// are removed with the text between them.
		/// </summary>
		internal static string RemoveMarkedSpan(string sStr, string sImg)
		{
			string sCmpBegin = sImg + ".*" + sImg;

			Regex re = new Regex(sCmpBegin);
			Match m = re.Match(sStr);

			if (m != null)
				sStr = sStr.Remove(m.Index, m.Length);

			return sStr;
		}



		public string ToHTML(bool FullHTML = false)
		{
			StringBuilder stb = new StringBuilder();

			if (FullHTML)
				stb.Append("<html><body>").Append("\r\n");

			stb.Append(Description).Append("\r\n");
			stb.Append("<br>").Append("\r\n");
			stb.Append("<br>Optional Parameters:").Append("\r\n");

			for (int i = 0; i < Params.Length; i++)
			{
				var pi = Params[i];

				dynamic o = pi.DefaultValue;
				string sd = o.ToString("#0.###");
				// The type name is shortened for display: "System.Int32" becomes "int" and
				// "System.Double" becomes "double".
				stb.Append($"<br><b>" + pi.Name + "</b> (" + pi.ParameterType.ToString().Replace("System.", "").ToLower().Replace("32", "") + ", default " + sd + ") - " + ParamDesc[i]);
			}

			if (FullHTML)
				stb.Append("</body></html>");

			return stb.ToString();
		}

        /// <summary>
        /// Values follow alphabetical name order, which is the order GetAllCandlePatterns sorts
        /// Patterns into and the numbering torefactor emits. A value can index Patterns only while
        /// the set of attributed methods gives the same list.
        /// </summary>
        public enum PatternIndex
        {
		AbandonedBaby = 0,
		AboveTheStomach = 1,
		AdvanceBlock = 2,
		BelowTheStomach = 3,
		BeltHold = 4,
		Breakaway = 5,
		ClosingMarubozu = 6,
		CollapsingDojiStar = 7,
		ConcealingBabySwallow = 8,
		DarkCloudCover = 9,
		Deliberation = 10,
		DescendingHawk = 11,
		Doji = 12,
		DownsideGapThreeMethods = 13,
		DownsideTasukiGap = 14,
		DragonflyDoji = 15,
		Engulfing = 16,
		EveningDojiStar = 17,
		EveningStar = 18,
		FallingThreeMethods = 19,
		FallingWindow = 20,
		FourPriceDoji = 21,
		FractalMaximum = 22,
		FractalMinimum = 23,
		GravestoneDoji = 24,
		Hammer = 25,
		HangingMan = 26,
		Harami = 27,
		HaramiCross = 28,
		HighPriceGappingPlay = 29,
		HighWave = 30,
		Hikkake = 31,
		HomingPigeon = 32,
		IdenticalThreeCrows = 33,
		InNeck = 34,
		InsideBar = 35,
		InvertedHammer = 36,
		Kicking = 37,
		LadderBottom = 38,
		LadderTop = 39,
		LastEngulfingBottom = 40,
		LastEngulfingTop = 41,
		LongLeggedDoji = 42,
		LowPriceGappingPlay = 43,
		Marubozu = 44,
		MatchingHigh = 45,
		MatchingLow = 46,
		MatHold = 47,
		MeetingLines = 48,
		MorningDojiStar = 49,
		MorningStar = 50,
		NorthernDoji = 51,
		OnNeck = 52,
		PiercingLine = 53,
		RickshawMan = 54,
		RisingThreeMethods = 55,
		RisingWindow = 56,
		SeparatingLines = 57,
		ShootingStar = 58,
		SideBySideWhiteLines = 59,
		SouthernDoji = 60,
		SpinningTop = 61,
		StickSandwich = 62,
		StrongLine = 63,
		TakuriLine = 64,
		TasukiLine = 65,
		ThreeBlackCrows = 66,
		ThreeInsideDown = 67,
		ThreeInsideUp = 68,
		ThreeLineStrike = 69,
		ThreeOutsideDown = 70,
		ThreeOutsideUp = 71,
		ThreeStarsInTheSouth = 72,
		ThreeWhiteSoldiers = 73,
		Thrusting = 74,
		TriStar = 75,
		TweezerBottom = 76,
		TweezerTop = 77,
		TwoBlackGapping = 78,
		TwoCrows = 79,
		UniqueThreeRiverBottom = 80,
		UpsideGapThreeMethods = 81,
		UpsideGapTwoCrows = 82,
		UpsideTasukiGap = 83,

        }
    }
}

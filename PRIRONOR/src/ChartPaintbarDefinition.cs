using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// One paintbar definition: the .Paintbar file and the C# class generated from it.
	///
	/// File layout (what Load/LoadHeader read and Save writes):
	///   - leading "//" lines: the definition's XML (MTFileInfoHeader.GetXML of this object): ID, Name,
	///     Description, the exposed colors with their defaults, the exposed alerts, the named
	///     parameters and the scan settings (number of results, their column names, days of data
	///     needed, API scan ID);
	///   - then the rule code: C# statements run once per completed bar (the body of MainCalculation
	///     of the generated class, with High[0], Close[1], SetColor("Main", ...), TriggerAlert("Main"),
	///     SetScanResult(...), PaintbarParametersResolved["Len"] ... from PaintbarBase);
	///   - an optional line "//#members" ends the statements: what follows is added to the class as
	///     members (helper methods, fields);
	///   - lines "#include NAME" (anywhere in the code) insert the text of NAME (a file in the user or
	///     global paintbar folder) as class members; a missing file is reported through
	///     IncludedFile.Error.
	/// A file without the XML header is a paintbar whose ID is its file name and whose whole text is
	/// the rule code. Files enveloped with the application key (the shipped, encrypted paintbars) are
	/// IsEncrypted: Load gives null for them when abortIfEncrypted is set.
	/// </summary>
	[Serializable]
	[XmlRoot("ChartPaintbarDefinition")]
	public class ChartPaintbarDefinition : PaintbarFileHeader, IPaintbarDef
	{
		public const string MembersMarker = "//#members";
		public const string IncludeDirective = "#include";

		#region Nested types

		/// <summary>A file named by an #include line.</summary>
		public class IncludedFile
		{
			public string Name;
			public string FileName;
			public string Source;
			/// <summary>Set when the file could not be read; App.CompilePaintbar reports it as an "IO" error.</summary>
			public string Error;
			public DateTime LoadedUTC;
			public override string ToString() { return Name; }
		}

		/// <summary>A named color of the paintbar (parameter slot 100300 + index).</summary>
		public class ExposedColorDef
		{
			[XmlAttribute] public string Name;
			/// <summary>HTML color ("Green", "#00FF00").</summary>
			[XmlAttribute] public string Default = "Green";
			public ExposedColorDef() { }
			public ExposedColorDef(string name, string def) { Name = name; Default = def; }
		}

		/// <summary>A named parameter (parameter slot 100500 + index), as PaintbarParameter.</summary>
		public class PaintbarParamDef
		{
			[XmlAttribute] public string ID;
			[XmlAttribute] public string Desc;
			[XmlAttribute] public bool IsInteger;
			[XmlAttribute] public bool IsCheckbox;
			[XmlAttribute] public double Minimum;
			[XmlAttribute] public double Maximum = 100;
			[XmlAttribute] public double Default = 1;
			[XmlAttribute] public double Inc = 1;
		}

		/// <summary>A function of the paintbar's rules (the rule language's user functions); the code format has none.</summary>
		public class PaintbarFuncParam
		{
			public string sName;
		}

		public class PaintbarDelegate
		{
			public string sName;
			public Point nStart;
			public List<PaintbarFuncParam> FuncParam = new List<PaintbarFuncParam>();
		}

		#endregion

		#region Definition (serialized in the header)

		[XmlArrayItem("Color")]
		public List<ExposedColorDef> Colors = new List<ExposedColorDef>();
		[XmlArrayItem("Alert")]
		public List<string> ExposedAlerts = new List<string>();
		[XmlArrayItem("Param")]
		public List<PaintbarParamDef> PaintbarParams = new List<PaintbarParamDef>();

		public int NumScanResults { get; set; }
		[XmlArrayItem("Name")]
		public string[] ScanResultColumnName { get; set; }
		/// <summary>Days of data a scan backfills (0 = the scan's default).</summary>
		public int NumDaysNeeded { get; set; }
		/// <summary>Scan ID reported to the local API; results go to the API only when set.</summary>
		public string APIScanID { get; set; }

		#endregion

		[XmlIgnore] public string Code { get; set; } = "";
		/// <summary>Line of the file where Code starts (1-based), for #line mapping of compile errors.</summary>
		[XmlIgnore] public int CodeStartLine { get; set; } = 1;
		[XmlIgnore] public List<string> ExposedColors { get { return Colors.Select(c => c.Name).ToList(); } }
		[XmlIgnore] public List<PaintbarDelegate> Delegates { get; } = new List<PaintbarDelegate>();

		#region Load / Save

		public static ChartPaintbarDefinition Load(string path, bool abortIfEncrypted = true)
		{
			if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
			bool encrypted;
			string content = ReadContent(path, out encrypted);
			if (content == null) return null;
			if (encrypted && abortIfEncrypted) return null;
			var def = Parse(content, path);
			if (def != null) def.IsEncrypted = encrypted;
			return def;
		}

		/// <summary>The header of a paintbar file for Indicator.AvailablePaintbars; null when unreadable.</summary>
		public static PaintbarFileHeader LoadHeader(string fname)
		{
			try
			{
				bool encrypted;
				string content = ReadContent(fname, out encrypted);
				if (content == null) return null;
				var def = Parse(content, fname);
				if (def == null) return null;
				def.IsEncrypted = encrypted;
				var h = new PaintbarFileHeader
				{
					ID = def.ID,
					Name = def.Name,
					ShortName = def.ShortName,
					Description = def.Description,
					MoreInfoURL = def.MoreInfoURL,
					Version = def.Version,
					FileName = fname,
					IsEncrypted = encrypted,
					IsHistOrIntraday = def.IsHistOrIntraday,
					ValidateAccess = def.ValidateAccess,
					AuthorizableIndicators = def.AuthorizableIndicators,
					HasCompileErrors = def.HasCompileErrors,
					HasInvalidRules = def.HasInvalidRules,
					HasScanResult = def.HasScanResult,
					HasAlerts = def.HasAlerts,
					HasCloud = def.HasCloud,
					NeedsCandles = def.NeedsCandles,
					HasNamedColors = def.HasNamedColors,
					HasParameters = def.HasParameters,
				};
				def.SetStoppedStarted();
				h.ScanStartedJSON = def.ScanStartedJSON;
				h.ScanNotifyJSON = def.ScanNotifyJSON;
				h.ShouldSendToAPI = def.ShouldSendToAPI;
				return h;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine($"Paintbar header {fname}: {ex.Message}", "~ERR~");
				return null;
			}
		}

		private static string ReadContent(string path, out bool encrypted)
		{
			encrypted = false;
			if (MTFiles.IsFileClear(path))
				return MTFiles.LoadAppFile(path, null, 1, true);
			// the user's own (account key) first, then the shipped ones (application key)
			try
			{
				if (MTSettings.AccountCryptObj != null)
					return MTFiles.LoadAppFile(path, MTSettings.AccountCryptObj, 1, false);
			}
			catch (Exception) { }
			encrypted = true;
			return MTFiles.LoadAppFile(path, MTSettings.AppCryptObj, 1, false);
		}

		/// <summary>Reads a definition from the text of a .Paintbar file.</summary>
		public static ChartPaintbarDefinition Parse(string content, string fileName)
		{
			content = (content ?? "").TrimStart('\uFEFF');
			string headerXml = MTFiles.ReadAppFileHeader(content);
			ChartPaintbarDefinition def = null;
			int headerLines = 0;
			if (!string.IsNullOrWhiteSpace(headerXml) && headerXml.TrimStart().StartsWith("<"))
			{
				def = Serializer.Deserialize<ChartPaintbarDefinition>(headerXml.Trim());
				using (var rd = new StringReader(content))
				{
					string line;
					while ((line = rd.ReadLine()) != null && line.StartsWith("//")) headerLines++;
					// the blank line GetFileText puts between the header and the code
					if (line != null && line.Length == 0) headerLines++;
				}
			}
			if (def == null)
			{
				def = new ChartPaintbarDefinition();
				headerLines = 0;
			}
			if (string.IsNullOrWhiteSpace(def.ID))
				def.ID = Path.GetFileNameWithoutExtension(fileName ?? "Paintbar");
			if (string.IsNullOrWhiteSpace(def.Name)) def.Name = def.ID;
			if (def.Version == null) def.Version = new Version(1, 0, 0, 0);
			def.FileName = fileName;
			def.CodeStartLine = headerLines + 1;
			// the code as written (line ends kept), after the header lines
			int pos = 0;
			for (int i = 0; i < headerLines && pos < content.Length; i++)
			{
				int nl = content.IndexOf('\n', pos);
				pos = nl < 0 ? content.Length : nl + 1;
			}
			def.Code = content.Substring(pos);
			def.UpdateFlags();
			return def;
		}

		/// <summary>The flags the paintbar lists show, from the definition itself.</summary>
		public void UpdateFlags()
		{
			if (NumScanResults < 0) NumScanResults = 0;
			if (NumScanResults > PaintbarBase.MaxScanResults) NumScanResults = PaintbarBase.MaxScanResults;
			HasScanResult = NumScanResults > 0;
			HasAlerts = ExposedAlerts.Count > 0;
			HasNamedColors = Colors.Count > 0;
			HasParameters = PaintbarParams.Count > 0;
			ShouldSendToAPI = !string.IsNullOrWhiteSpace(APIScanID);
		}

		/// <summary>The whole file text: the header lines and the code.</summary>
		public string GetFileText()
		{
			UpdateFlags();
			// a blank line ends the header, so code starting with a "//" comment stays code
			return GetXML() + "\r\n" + (Code ?? "");
		}

		/// <summary>
		/// Writes the file (FileName, else the user or global paintbar folder by ID), encrypted with the
		/// account key when userEncrypt is set. Returns this definition.
		/// </summary>
		public new IPaintbarDef Save(bool userEncrypt)
		{
			if (string.IsNullOrWhiteSpace(FileName))
			{
				bool isGlobal = ID.Contains(MTSettings.PaintbarGlobalIDPrefixes);
				FileName = Path.Combine(isGlobal ? MTSettings.PaintbarGlobalDefPath : MTSettings.PaintbarDefPath, ID + ".Paintbar");
			}
			MTFiles.SaveConfigFile(FileName, GetFileText(), userEncrypt ? MTSettings.AccountCryptObj : null, true);
			return this;
		}

		IPaintbarDef IPaintbarDef.Save(bool userEncrypt) { return Save(userEncrypt); }

		#endregion

		#region Scan / API

		/// <summary>
		/// Builds the JSON the local API gets when a scan of this paintbar starts (ScanStartedJSON) and
		/// with each start/stop notification (ScanNotifyJSON, ScanManager adds the Timestamp).
		/// </summary>
		public void SetStoppedStarted()
		{
			UpdateFlags();
			string id = string.IsNullOrWhiteSpace(APIScanID) ? ID : APIScanID;
			var cols = new List<string>();
			for (int i = 0; i < NumScanResults; i++)
				cols.Add(ScanResultColumnName != null && i < ScanResultColumnName.Length && !string.IsNullOrWhiteSpace(ScanResultColumnName[i])
					? ScanResultColumnName[i] : (NumScanResults == 1 ? ShortName : ShortName + " " + (i + 1)));
			ScanStartedJSON = JsonConvert.SerializeObject(new { ID = id, PaintbarID = ID, Name, Status = "Started", Results = cols });
			ScanNotifyJSON = JsonConvert.SerializeObject(new { ID = id, PaintbarID = ID, Name, Status = "Stopped" });
		}

		#endregion

		#region Source generation

		/// <summary>The class name of the generated paintbar.</summary>
		public string ClassName
		{
			get
			{
				var sb = new StringBuilder("PB_");
				foreach (char c in ID ?? "")
					sb.Append(char.IsLetterOrDigit(c) ? c : '_');
				return sb.ToString();
			}
		}

		/// <summary>
		/// The C# source of the paintbar class (a PaintbarBase, as Paintbar_Sample in 003). Includes
		/// collects the #include files (created when null; files already in it are reused unless
		/// reloadIncludes). lineDirectives maps the user's code to the lines of the .Paintbar file so
		/// compile errors point there.
		/// </summary>
		public string GeneratePaintbarInstanceSourceCode(ref Dictionary<string, IncludedFile> Includes, bool lineDirectives, bool reloadIncludes)
		{
			if (Includes == null) Includes = new Dictionary<string, IncludedFile>(StringComparer.InvariantCultureIgnoreCase);
			Delegates.Clear();

			// split the code: statements, members, includes
			var statements = new StringBuilder();
			var members = new StringBuilder();
			var includeNames = new List<string>();
			bool inMembers = false;
			int lineNo = CodeStartLine;
			int statementsLine = CodeStartLine, membersLine = -1;
			foreach (string raw in (Code ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				string t = raw.Trim();
				if (!inMembers && t.Equals(MembersMarker, StringComparison.InvariantCultureIgnoreCase))
				{
					inMembers = true;
					membersLine = lineNo + 1;
					lineNo++;
					continue;
				}
				if (t.StartsWith(IncludeDirective + " ", StringComparison.InvariantCultureIgnoreCase))
				{
					includeNames.Add(t.Substring(IncludeDirective.Length).Trim().Trim('"', '<', '>', ' '));
					(inMembers ? members : statements).AppendLine("");   // keeps the line numbers
				}
				else
					(inMembers ? members : statements).AppendLine(raw);
				lineNo++;
			}

			lock (Includes)
			{
				foreach (var name in includeNames)
				{
					if (!reloadIncludes && Includes.ContainsKey(name) && Includes[name].Error == null) continue;
					Includes[name] = LoadInclude(name);
				}
			}

			string file = (FileName ?? (ID + ".Paintbar")).Replace("\\", "\\\\");
			string cls = ClassName;
			var sb = new StringBuilder();
			sb.AppendLine("using System;");
			sb.AppendLine("using System.Collections.Generic;");
			sb.AppendLine("using System.Globalization;");
			sb.AppendLine("using System.Linq;");
			sb.AppendLine("using System.Drawing;");
			sb.AppendLine("using PRIRONOR.Util;");
			sb.AppendLine("using PRIRONOR.Shared;");
			sb.AppendLine("using PRIRONOR.Charting;");
			sb.AppendLine("using Steema.TeeChart.Styles;");
			sb.AppendLine();
			sb.AppendLine("namespace PRIRONOR.Charting");
			sb.AppendLine("{");
			sb.AppendLine("[Serializable]");
			sb.AppendLine($"public class {cls} : PaintbarBase, IIndicator");
			sb.AppendLine("{");
			sb.AppendLine("public static IndFileHeader CurrentIndFileHeaderREF { get {");
			sb.AppendLine("  IndFileHeader header = new IndFileHeader();");
			sb.AppendLine($"  header.ID = {Lit(ID)}; header.Name = {Lit(Name)}; header.ShortName = {Lit(ShortName)};");
			sb.AppendLine($"  header.Description = {Lit(Description)}; header.CompiledType = typeof({cls});");
			sb.AppendLine($"  header.Version = new Version({Lit((Version ?? new Version(1, 0, 0, 0)).ToString())});");
			sb.AppendLine("  header.ValueNames = new List<string> { \"-\" }; header.CanBeUsedInPaintbar = false;");
			sb.AppendLine("  return header; } }");
			sb.AppendLine($"public override string LongNameWithParams {{ get {{ return {Lit(Name)}; }} }}");
			sb.AppendLine($"public override string ShortNameWithParams {{ get {{ return {Lit(ShortName)}; }} }}");
			sb.AppendLine("public override string ParamsString(CultureInfo culture = null) { return \"\"; }");
			sb.AppendLine($"public static int NumExposedColors = {Colors.Count};");
			sb.AppendLine($"public static int NumPaintbarParams = {PaintbarParams.Count};");
			sb.AppendLine("public override List<string> GetPaintbarIndicators() { return new List<string>(); }");
			sb.AppendLine("public override bool SetUpIndexedProperties() { return base.SetUpIndexedProperties(); }");
			sb.AppendLine("protected override void SetValues() { SetUpIndexedProperties(); CurrentOffset = -1; }");
			sb.AppendLine("public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)");
			sb.AppendLine("{ if (FullRecalc) Open = null; base.Recalculate(candles, interval, series, FullRecalc); }");
			sb.AppendLine("protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)");
			sb.AppendLine("{");
			sb.AppendLine("  CurrentXCoord = xCoord; CurrentInterval = interval; CurrentCandle = candle; IsFullRecalc = FullRecalc;");
			sb.AppendLine("  try");
			sb.AppendLine("  {");
			sb.AppendLine("    BadValue = false;");
			sb.AppendLine("    if (onCandle)");
			sb.AppendLine("    {");
			sb.AppendLine("      if (!FullRecalc && PaintbarValues.Count > 0 && PaintbarValues[PaintbarValues.Count - 1].XPos == xCoord)");
			sb.AppendLine("        PaintbarValues.RemoveAt(PaintbarValues.Count - 1);");
			sb.AppendLine("      MainCalculation();");
			sb.AppendLine("    }");
			sb.AppendLine("  }");
			sb.AppendLine("  catch (Exception error)");
			sb.AppendLine("  {");
			sb.AppendLine("    MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Shutdown,");
			sb.AppendLine($"      String.Format(\"Error in user code of paintbar {{0}}, ID: {{1}}\", {Lit(Name)}, {Lit(ID)}), null, error, \"PaintbarError\"));");
			sb.AppendLine("  }");
			sb.AppendLine("}");

			// constructor: exposed colors, alerts, parameters and their parameter slots
			sb.AppendLine($"public {cls}()");
			sb.AppendLine("{");
			sb.AppendLine("  IndParamCollection list = new IndParamCollection();");
			sb.AppendLine("  ExposedColors = new List<string> { " + string.Join(", ", Colors.Select(c => Lit(c.Name))) + " };");
			sb.AppendLine("  List<MTColor> ColorDefaults = new List<MTColor> { " + string.Join(", ", Colors.Select(c => $"(MTColor)ColorTranslator.FromHtml({Lit(string.IsNullOrWhiteSpace(c.Default) ? "Green" : c.Default)})")) + " };");
			sb.AppendLine("  ExposedAlerts = new List<string> { " + string.Join(", ", ExposedAlerts.Select(Lit)) + " };");
			sb.AppendLine("  PaintbarParameters = new List<PaintbarParameter> {");
			foreach (var p in PaintbarParams)
				sb.AppendLine($"    new PaintbarParameter({Lit(p.ID)}, {Lit(p.Desc)}, {B(p.IsInteger)}, {B(p.IsCheckbox)}, {D(p.Minimum)}, {D(p.Maximum)}, {D(p.Default)}, {D(p.Inc)}),");
			sb.AppendLine("  };");
			sb.AppendLine("  for (int i = 0; i < PaintbarParameters.Count; i++)");
			sb.AppendLine("  {");
			sb.AppendLine("    PaintbarParameter parm = PaintbarParameters[i];");
			sb.AppendLine("    if (parm.IsCheckbox) list.Add(IndParamDef.NewCheckBoxParam(100500 + i, parm.Desc, (int)parm.Default));");
			sb.AppendLine("    else if (parm.IsInteger) list.Add(IndParamDef.NewIntegerSpinParam(100500 + i, parm.Desc, parm.Minimum, parm.Maximum, parm.Default, parm.Inc, \"9999999\", false));");
			sb.AppendLine("    else list.Add(IndParamDef.NewFloatSpinParam(100500 + i, parm.Desc, parm.Minimum, parm.Maximum, parm.Default, parm.Inc, \"9999999\", false));");
			sb.AppendLine("  }");
			sb.AppendLine("  for (int i = 0; i < ExposedColors.Count; i++) list.Add(IndParamDef.NewColorParam(100300 + i, ExposedColors[i], ColorDefaults[i], false));");
			sb.AppendLine("  for (int i = 0; i < ExposedAlerts.Count; i++) list.Add(IndParamDef.NewPaintBarAlertParam(100400 + i, ExposedAlerts[i]));");
			sb.AppendLine("  list.Add(IndParamDef.NewCheckBoxParam(100299, \"defshape\", 1));");
			sb.AppendLine("  ParamDefinitions = list;");
			if (NumScanResults > 0) sb.AppendLine($"  _setNumScanResults({NumScanResults});");
			if (HasCloud) sb.AppendLine("  HasCloud = true;");
			sb.AppendLine("}");

			// the rules
			sb.AppendLine("public void MainCalculation()");
			sb.AppendLine("{");
			if (lineDirectives) sb.AppendLine($"#line {statementsLine} \"{file}\"");
			sb.Append(statements);
			if (lineDirectives) sb.AppendLine("#line default");
			sb.AppendLine("}");
			if (membersLine > 0)
			{
				if (lineDirectives) sb.AppendLine($"#line {membersLine} \"{file}\"");
				sb.Append(members);
				if (lineDirectives) sb.AppendLine("#line default");
			}
			lock (Includes)
			{
				foreach (var name in includeNames)
				{
					var inc = Includes[name];
					if (inc.Error != null || inc.Source == null) continue;
					if (lineDirectives) sb.AppendLine($"#line 1 \"{(inc.FileName ?? name).Replace("\\", "\\\\")}\"");
					sb.AppendLine(inc.Source);
					if (lineDirectives) sb.AppendLine("#line default");
				}
			}
			sb.AppendLine("}");
			sb.AppendLine("}");
			return sb.ToString();
		}

		private static IncludedFile LoadInclude(string name)
		{
			var inc = new IncludedFile { Name = name, LoadedUTC = DateTime.UtcNow };
			try
			{
				if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || name.Contains(".."))
				{
					inc.Error = $"Invalid include file name: '{name}'";
					return inc;
				}
				foreach (var folder in new[] { MTSettings.PaintbarDefPath, MTSettings.PaintbarGlobalDefPath })
				{
					if (string.IsNullOrWhiteSpace(folder)) continue;
					string p = Path.Combine(folder, name);
					if (File.Exists(p))
					{
						inc.FileName = p;
						inc.Source = MTFiles.LoadAppFile(p, MTSettings.AccountCryptObj, 1, true);
						return inc;
					}
				}
				inc.Error = $"Include file not found: '{name}'";
			}
			catch (Exception ex)
			{
				inc.Error = $"Include file '{name}': {ex.Message}";
			}
			return inc;
		}

		private static string Lit(string s)
		{
			if (s == null) return "null";
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\r': sb.Append("\\r"); break;
					case '\n': sb.Append("\\n"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			return sb.Append('"').ToString();
		}

		private static string B(bool b) { return b ? "true" : "false"; }
		private static string D(double d) { return d.ToString("R", CultureInfo.InvariantCulture) + "D"; }

		#endregion
	}
}

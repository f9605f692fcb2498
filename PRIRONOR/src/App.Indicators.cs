/*
 * Loads and compiles user scripts at runtime and opens the stored quote data. Indicator source
 * files from the app data folder are read (decrypted or plain), compiled together as one batch,
 * and the types found with the "Ind_" prefix and IIndicator are registered in Indicator.Available.
 * Paintbar definitions are located by ID, turned into generated source, checked against count
 * limits and compiled one at a time; outside alert editing, the compiled source is cached in
 * MTUtil.CompiledScripts. Command-line parsing fills CommandLineArgs, and OpenSDATA opens the data
 * file, runs orphan checks, validation and consolidation, and offers recovery dialogs on failure.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1List;
using PRIRONOR.Charting;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using Task = System.Threading.Tasks.Task;

namespace PRIRONOR
{
	public partial class App : IActionQueue, IMainApp
	{
		/// <summary>
		/// The noEncryption flag picks the file kind and mode: plain "Ind_*.cs" files read with a
		/// clear crypto object, or encrypted "*.ind" files. Only the top level of the app data
		/// folder is searched.
		/// </summary>
		private void _initIndicators(bool noEncryption, bool ignoreVersions)
		{
			try
			{
				var sFilter = noEncryption ? "Ind_*.cs" : "*.ind";
				var files = Directory.GetFiles(MTSettings.AppDataPath, sFilter, SearchOption.TopDirectoryOnly);
				if (files != null && files.Length > 0)
				{
					// Sorting the paths keeps the batch order the same between runs, which matters
					// because compile errors are later mapped back to files by position.
					var fileList = files.OrderBy(X => X).ToList();
					CompileIndicators(fileList, noEncryption, ignoreVersions);
				}
			}
			finally
			{
				// The finally block resets the task field for this mode even when compilation
				// throws: InitIndicatorsTask2 for plain files, InitIndicatorsTask for encrypted
				// ones.
				if (noEncryption)
					InitIndicatorsTask2 = null;
				else
					InitIndicatorsTask = null;
			}

			// For testing purposes, to force a delay causing it to run in the background
			var sleepTime = CommandLineGetInt("/SLEEP", 0);
			// The delay applies only to the encrypted pass and happens after its task field has
			// already been cleared; with no /SLEEP value the default 0 skips it.
			if (sleepTime > 0 && !noEncryption) Thread.Sleep(sleepTime);
		}

		/// <summary>
		/// Runs the synchronous lookup on a thread-pool task. A missing file becomes a null result
		/// here, while other exceptions are not caught in this lambda.
		/// </summary>
		public static async Task<ChartPaintbarDefinition> GetPaintbarDefinitionAsync(string sID,
			bool NullIfNotFound = false, bool AbortIfEncrypted = true)
		{
			var task = Task.Factory.StartNew(() =>
			{
				try { return GetPaintbarDefinition(sID, NullIfNotFound, AbortIfEncrypted); }
				catch (FileNotFoundException) { return null; }
			}).LogExceptions();

			// Because of ConfigureAwait(false), the code after this await may run off the UI
			// thread. Reading Result afterwards does not block, since the task has already
			// completed.
			await task.ConfigureAwait(false);
			return task.Result;
		}

		/// <summary>
		/// GetPaintbarFilePath returns null for a blank ID or for an encrypted entry when
		/// AbortIfEncrypted is set. File.Exists(null) is false, so both cases fall into the
		/// not-found branch below.
		/// </summary>
		public static ChartPaintbarDefinition GetPaintbarDefinition(string sID, bool NullIfNotFound = false,
			bool AbortIfEncrypted = true)
		{
			var sPath = GetPaintbarFilePath(sID, AbortIfEncrypted);

			if (!File.Exists(sPath))
			{
				var PF = Indicator.AvailablePaintbars[sID];

				// An encrypted registered paintbar gives null instead of an exception whenever
				// aborting on encryption is requested, regardless of NullIfNotFound.
				if ((PF?.IsEncrypted ?? false) && AbortIfEncrypted)
					return null;

				if (NullIfNotFound) return null;
				throw new FileNotFoundException("Indicator file not found", sPath) { Source = "App.CompilePaintbar" };
			}

			return ChartPaintbarDefinition.Load(sPath, AbortIfEncrypted);
		}

		/// <summary>
		/// Registered IDs use their stored FileName. Unregistered IDs get a path built from the ID:
		/// for example, "MyBar" with no global prefix becomes PaintbarDefPath\MyBar.Paintbar, and
		/// an ID matching PaintbarGlobalIDPrefixes uses the global definition folder.
		/// </summary>
		public static string GetPaintbarFilePath(string sID, bool AbortIfEncrypted = true)
		{
			if (string.IsNullOrWhiteSpace(sID)) return null;

			var sPath = (string)null;
			var PF = Indicator.AvailablePaintbars[sID];

			if (PF == null)
			{
				if (sID.Contains(MTSettings.PaintbarGlobalIDPrefixes))
					sPath = MTSettings.PaintbarGlobalDefPath;
				else
					sPath = MTSettings.PaintbarDefPath;
				sPath = Path.Combine(sPath, sID + ".Paintbar");
			}
			else
			{
				if (PF.IsEncrypted && AbortIfEncrypted) return null;
				sPath = PF.FileName;
			}

			return sPath;
		}

		/// <summary>
		/// The delete path is always built from the ID and the two definition folders, never from a
		/// registered FileName. Global IDs can be deleted only by core developers; anyone else
		/// returns early with the registry entry left in place.
		/// </summary>
		public static void DeletePaintbarDefinition(string sID)
		{
			var sPath = (string)null;
			if (sID?.Contains(MTSettings.PaintbarGlobalIDPrefixes) ?? false)
			{
				if (!MTSettings.IsCoreDeveloper) return;
				sPath = MTSettings.PaintbarGlobalDefPath;
			}
			else
				sPath = MTSettings.PaintbarDefPath;

			sPath = Path.Combine(sPath, sID + ".Paintbar");

			if (File.Exists(sPath))
			{
				File.Delete(sPath);
			}

			// The registry entry is removed even when no file existed on disk.
			Indicator.AvailablePaintbars.Remove(sID);
		}

		/// <summary>
		/// The error list is discarded here. Problems that the full overload only appends to the
		/// list, such as the count limits, are lost, while compile failures still surface as
		/// exceptions.
		/// </summary>
		public Type CompilePaintbar(string sID)
		{
			var Errors = new List<CompilerError>();
			return CompilePaintbar(sID, null, null, ref Errors);
		}
		public string EditPaintbarAlert(bool ForScan = false, string alertXML = null, string alertName = null, IWin32Window owner = null)
		{
			try
			{
				var isEmpty = false;
				MTAlertPaintbar alert = null;

				if (string.IsNullOrWhiteSpace(alertXML))
				{
					isEmpty = true;
					alert = new MTAlertPaintbar();
				}
				else
				{
					// Line endings are normalised in two steps. A bare "\n" first becomes "\r\n".
					// The second Replace undoes the doubling that the first step causes on
					// existing "\r\n" pairs: "a\r\nb" becomes "a\r\r\nb" and then "a\r\nb" again.
					alert = Serializer.Deserialize<MTAlertPaintbar>(alertXML);
					if (alert.Note != null)
						alert.Note = alert.Note.Replace("\n", "\r\n").Replace("\r\r", "\r");
					if (alert.SpeechNote != null)
						alert.SpeechNote = alert.SpeechNote.Replace("\n", "\r\n").Replace("\r\r", "\r");
				}

				if (alert == null) return null;

				if (!String.IsNullOrWhiteSpace(alertName))
					alert.PBAlertName = alertName;


				// The scan flag and any supplied name are applied before the dialog opens, so the
				// editor sees them.
				alert.IsScan = ForScan;
				var isCancelled = false;

				var alertControl = new AlertEditor(alert);
				var dialogResult = alertControl.ShowDialog(owner);
				isCancelled = (dialogResult != DialogResult.OK);

				// Cancelling a brand-new alert gives null. Cancelling an existing alert still
				// serializes the object as it stands after the dialog.
				if (isCancelled && isEmpty) return null;

				return Serializer.Serialize(alert, false, false);
			}
			catch (Exception ex)
			{
				var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
					MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(err);
			}
			return null;
		}
		/// <summary>
		/// Passing PBDef selects alert mode. In that mode the temp files go to the compile-errors
		/// folder, compiler errors are appended to Errors instead of thrown, nothing is cached, and
		/// the result is null. Otherwise the definition is loaded with encryption allowed, and a
		/// missing file throws FileNotFoundException before the null check below.
		/// </summary>
		public Type CompilePaintbar(string sID, ChartPaintbarDefinition PBDef, Dictionary<string, ChartPaintbarDefinition.IncludedFile> Includes, ref List<CompilerError> Errors)
		{
			var isAlert = false;
			if (PBDef != null)
			{
				isAlert = true;
			}
			else
				PBDef = GetPaintbarDefinition(sID, false, false);

			if (PBDef == null)
				throw new FileLoadException("Paintbar could not be loaded: " + sID) { Source = "App.CompilePaintbar" };

			var code = PBDef.GeneratePaintbarInstanceSourceCode(ref Includes, false, !isAlert);
			foreach (var del in PBDef.Delegates)
			{
				// A delegate whose first parameter name starts with "000." gets an error
				// positioned at the delegate's start point, with Y used as the line and X as the
				// column.
				if (del.FuncParam != null && del.FuncParam.Count > 0 && del.FuncParam[0].sName.StartsWith("000."))
				{
					// it is an indexed variable as a 1st parameter !!
					var ce = new CompilerError("--", del.nStart.Y, del.nStart.X, "000",
						"'" + del.sName + "' function: no indexed variable in the expression");
					Errors.Add(ce);
				}
			}

			// The limits are 32 colours, 64 alerts and 32 named parameters. Going over a limit
			// only records an error, and compilation still goes ahead; for example, 33 colours
			// gives "Too many color names: 33, maximum allowed is 32".
			if (PBDef.ExposedColors.Count > 32)
			{
				var ce = new CompilerError("--", 1, 1, "000",
					string.Format("Too many color names: {0}, maximum allowed is {1}",
						PBDef.ExposedColors.Count, 32));
				Errors.Add(ce);
			}

			if (PBDef.ExposedAlerts.Count > 64)
			{
				var ce = new CompilerError("--", 1, 1, "000",
					string.Format("Too many alerts: {0}, maximum allowed is {1}",
						PBDef.ExposedAlerts.Count, 64));
				Errors.Add(ce);
			}

			if (PBDef.PaintbarParams.Count > 32)
			{
				var ce = new CompilerError("--", 1, 1, "000",
					string.Format("Too many named parameters: {0}, maximum allowed is {1}",
						PBDef.PaintbarParams.Count, 32));
				Errors.Add(ce);
			}

			var scriptObj = new RuntimeScript();

			// Both branches turn KeepFiles off; only the temp folder differs. The dev-environment
			// block below can turn KeepFiles back on.
			if (isAlert)
			{
				scriptObj.TempFilePath = MTSettings.SessionTempCompileErrorsPath;
				scriptObj.KeepFiles = false;
			}
			else
			{
				scriptObj.TempFilePath = MTSettings.SessionTempCompilePath;
				scriptObj.KeepFiles = false;
			}

			// Each reference is resolved from a loaded type's assembly location, so the generated
			// code compiles against the same assemblies the app is running.
			scriptObj.References.Add(typeof(object).Assembly.Location);
			scriptObj.References.Add(typeof(System.Xml.NameTable).Assembly.Location);
			scriptObj.References.Add(typeof(System.Linq.ParallelQuery).Assembly.Location);
			scriptObj.References.Add(typeof(System.Threading.Barrier).Assembly.Location);
			scriptObj.References.Add(typeof(Bitmap).Assembly.Location);
			scriptObj.References.Add(typeof(System.Numerics.BigInteger).Assembly.Location);
			scriptObj.References.Add(typeof(System.Diagnostics.Trace).Assembly.Location);
			scriptObj.References.Add(typeof(Newtonsoft.Json.Linq.JObject).Assembly.Location);
			scriptObj.References.Add(typeof(Steema.TeeChart.TChart).Assembly.Location);
			scriptObj.References.Add(typeof(PRIRONOR.Charting.Indicator).Assembly.Location);
			scriptObj.References.Add(typeof(PRIRONOR.Util.MTError).Assembly.Location);
			scriptObj.References.Add(typeof(PRIRONOR.MTSymbol).Assembly.Location);

			// In a developer setup the generated source is also written to a fixed file for
			// inspection. A failed write is caught and does not stop the compile.
			if (MTSettings.IsDeveloper && MTSettings.IsDevEnvironment)
			{
				try
				{
					File.WriteAllText(@"c:\\temp\\paintbar.cs", code);
				}
				catch (Exception ex)
				{
					var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				}
			}

			try
			{
				// The dev environment keeps temp files and compiles without optimisation.
				// Elsewhere the build is optimised and also carries debug information.
				if (MTSettings.IsDevEnvironment)
				{
					scriptObj.KeepFiles = true;
					scriptObj.Optimize = false;
				}
				else
				{
					scriptObj.IncludeDebugging = true; // pass debug info to compiler
					scriptObj.Optimize = true;
				}
				// The code is passed by reference, so the cached value below is whatever Compile
				// leaves in it. Temp files are named from the pattern "PB_" + ID + "*".
				scriptObj.Compile(ref code, "PB_" + sID + "*", true);
				if (!isAlert)
				{
					// The cache dictionary is locked for the write, and a later compile of the
					// same ID overwrites the earlier entry.
					lock (MTUtil.CompiledScripts)
					{
						MTUtil.CompiledScripts[sID] = code;
					}
				}
			}
			catch (RuntimeCompileException rex)
			{
				// In alert mode the compiler errors join the caller's list and execution carries
				// on, so the include errors below are still collected.
				if (!isAlert)
					throw new PaintbarRuntimeCompileException("Error compiling Paintbar: " + sID + ", errors:\r\n" + rex.CompileErrorsStr, rex.CompileErrors) { Source = "App.CompilePaintbar" };
				else
					foreach (CompilerError er in rex.CompileErrors) Errors.Add(er);
			}

			// Each include file that reported a load error is added as an "IO" error with line -1,
			// placed after any compiler errors.
			lock(Includes)
			{
				foreach (var file in Includes.Values)
				{
					if (!String.IsNullOrEmpty(file.Error))
					{
						var er = new CompilerError();
						er.ErrorText = file.Error;
						er.Line = -1;
						er.Column = 0;
						er.ErrorNumber = "IO";
						Errors.Add(er);
					}
				}
			}

			if (!isAlert)
			{
				// If no IIndicator class is found in the compiled output, InvalidProgramException
				// is thrown instead of returning null.
				var indiType = scriptObj.GetClass(null, typeof(IIndicator));
				if (indiType == null)
				{
					var sMsg = "Error in script for Indicator " + sID + ": bad interface";
					throw new InvalidProgramException(sMsg) { Source = "App.CompilePaintbar" };
				}


				if (MTLogging.Level(1)) Trace.WriteLine("COMPILE FINISHED Indicator: " + sID, "~INF~");

				return indiType;
			}

			return null;
		}

		/// <summary>
		/// All readable scripts are compiled as one batch, so a single bad script fails the whole
		/// batch. Such a failure is reported to the user and logged here rather than thrown to the
		/// caller.
		/// </summary>
		private void CompileIndicators(List<string> FileNames, bool noEncryption, bool ignoreVersions)
		{
			var scripts = new string[FileNames.Count];
			if (MTLogging.Level(1))
			{
				var sb = new StringBuilder($"Loading Indicators: {scripts.Length}");
				if (noEncryption)
				{
					sb.AppendLine();
					foreach (string fn in FileNames)
					{
						sb.AppendLine("\tFILE: " + fn);
					}
				}
				Trace.WriteLine(sb, "~INF~");
			}
			// index counts only the scripts kept and packs them at the front. For example, with
			// three files where the second contains the rejected marker, slot 1 is first set to
			// null and then overwritten by the third file, leaving index at 2.
			var index = 0;
			for (int i = 0; i < FileNames.Count; i++)
				try
				{
					ICrypto crypt = !noEncryption ? MTSettings.AppCryptObj : new CryptoCLEAR();
					scripts[index] = MTFiles.LoadAppFile(FileNames[i], crypt, 1, noEncryption);
					// A script containing this marker text is reported to the user and left out of
					// the batch.
					if (scripts[index].Contains("StandardBasedOnitems"))
					{
						var er = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
							MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null,
							"INIDCATOR: " + FileNames[i] + " contains 'StandardBasedOnitems' - which is invalid. SKIPPING");
						MTError.AddError(er);
						scripts[index] = null;
						continue;
					}
					index++;
				}
				catch (Exception ex)
				{
					var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				}

			// Trimming to index removes the unused trailing slots, so the compiler never receives
			// null entries.
			if (index < scripts.Length) // fix size of array
				Array.Resize(ref scripts, index);

			var scriptObj = new RuntimeScript();
			try
			{
				if (MTLogging.Level(1)) Trace.WriteLine($"Compiling Indicators: {scripts.Length}", "~INF~");
				scriptObj.TempFilePath = MTSettings.SessionTempCompilePath;
				// Framework assemblies are referenced by file name, and the app and library
				// assemblies by their loaded location.
				scriptObj.References.Add("System.dll");
				scriptObj.References.Add("System.Core.dll");
				scriptObj.References.Add("System.Data.dll");
				scriptObj.References.Add("System.Data.DataSetExtensions.dll");
				scriptObj.References.Add("System.Xml.dll");
				scriptObj.References.Add("System.Xml.Linq.dll");
				scriptObj.References.Add("System.Collections.dll");
				scriptObj.References.Add(Assembly.GetAssembly(typeof(SData)).Location);

				scriptObj.References.Add(Assembly.GetAssembly(typeof(Indicator)).Location);
				scriptObj.References.Add(Assembly.GetAssembly(typeof(EnumUtil)).Location);
				scriptObj.References.Add(Assembly.GetAssembly(typeof(MTUtil)).Location);
				scriptObj.References.Add(Assembly.GetAssembly(typeof(Steema.TeeChart.Chart)).Location);
				scriptObj.References.Add(Assembly.GetAssembly(typeof(C1List)).Location);
				scriptObj.References.Add(typeof(Newtonsoft.Json.Linq.JObject).Assembly.Location);
				scriptObj.References.Add("System.Drawing.dll");
				scriptObj.References.Add("System.Windows.Forms.dll");

				try
				{
					scriptObj.Optimize = true;
					scriptObj.Compile(ref scripts, "Indicators*", true);
				}
				catch (RuntimeCompileException rex)
				{
					// Error file names are mapped back to source paths. The extension is dropped,
					// the text after the last remaining dot is parsed as an index, and if that
					// index is in range the name is replaced; for example "Indicators1.4.cs"
					// becomes "Indicators1.4", then "4", giving FileNames[4]. Text that does not
					// parse yields -1 and is left unchanged.
					for (int i = 0; i < rex.CompileErrors.Count; i++)
					{
						var fn = rex.CompileErrors[i].FileName;
						var ix = fn.LastIndexOf('.');
						if (ix > 0)
						{
							fn = fn.Remove(ix);
							ix = fn.LastIndexOf('.');
							if (ix > 0)
							{
								fn = fn.Remove(0, ix + 1);
								ix = fn.TryParse(-1);
								if (ix >= 0 && ix < FileNames.Count)
									rex.CompileErrors[i].FileName = FileNames[ix];
							}
						}
					}
					// This is rethrown with a new Source and caught by the outer
					// RuntimeCompileException handler below, which shows the errors and logs every
					// input file name.
					var ex = new RuntimeCompileException("Error compiling Indicators", rex.CompileErrors)
					{ Source = "App.CompileIndicator" };
					throw ex;
				}

				// Only types found by the "Ind_" prefix and IIndicator lookup are registered. The
				// registry is locked for the whole loop, and ignoreVersions is passed through to
				// each Add call.
				var indiTypes = scriptObj.GetClasses("Ind_", typeof(IIndicator));

				lock (Indicator.Available)
				{
					foreach (Type scrType in indiTypes)
					{
						Indicator.Available.Add(new IndicatorListMember(scrType), ignoreVersions);
					}
				}
			}
			catch (RuntimeCompileException p)
			{
				var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
					MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null,
					p.CompileErrorsStr, p);
				MTError.AddError(err);
				var StrBld = new StringBuilder("ERROR Compiling Indicators in one of the following:");
				StrBld.AppendLine();
				foreach (var fn in FileNames)
				{
					StrBld.AppendLine(fn);
				}
				StrBld.AppendLine("END INDICATOR LIST");
				Trace.WriteLine(StrBld.ToString(), "~ERR~");
			}
			catch (Exception ex)
			{
				var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(err);
			}
			if (MTLogging.Level(1)) Trace.WriteLine($"Finished Indicators: {scripts.Length}", "~INF~");
		}

		/// <summary>
		/// Compiles a single indicator file, always read with the app crypto object. A blank or
		/// missing path throws FileNotFoundException, a compile failure is rethrown with the path
		/// in its message, and a result with no IIndicator class throws InvalidProgramException.
		/// </summary>
		private Type CompileIndicator(string FilePath)
		{
			if (string.IsNullOrWhiteSpace(FilePath))
				throw new FileNotFoundException("Indicator file not found", FilePath) { Source = "App.CompileIndicator" };

			if (MTLogging.Level(1)) Trace.WriteLine("Compiling Indicator: " + FilePath, "~INF~");

			var scriptObj = new RuntimeScript();
			scriptObj.TempFilePath = MTSettings.SessionTempCompilePath;

			var sCode = "none";

			// get the text of the indicator OR build the program
			if (!File.Exists(FilePath))
				throw new FileNotFoundException("Indicator file not found: " + FilePath, FilePath) { Source = "App.CompileIndicator" };

			sCode = MTFiles.LoadAppFile(FilePath, MTSettings.AppCryptObj);

			scriptObj.References.Add("System.dll");
			scriptObj.References.Add("System.Core.dll");
			scriptObj.References.Add("System.Data.dll");
			scriptObj.References.Add("System.Data.DataSetExtensions.dll");
			scriptObj.References.Add("System.Xml.dll");
			scriptObj.References.Add("System.Xml.Linq.dll");
			scriptObj.References.Add(typeof(PRIRONOR.StoredData.SData).Assembly.Location);
			scriptObj.References.Add(typeof(PRIRONOR.Charting.Indicator).Assembly.Location);
			scriptObj.References.Add(typeof(PRIRONOR.Util.MTError).Assembly.Location);
			scriptObj.References.Add(typeof(PRIRONOR.MTSymbol).Assembly.Location);
			scriptObj.References.Add(typeof(Steema.TeeChart.TChart).Assembly.Location);
			scriptObj.References.Add("System.Drawing.dll");
			scriptObj.References.Add("System.Windows.Forms.dll");
			scriptObj.References.Add("C1.Win.C1List.4.dll");

			try
			{
				// The temp-file pattern is the file name without its extension plus "*"; for
				// example, "Ind_Foo.ind" gives "Ind_Foo*".
				var fileNameRoot = Path.GetFileNameWithoutExtension(FilePath) + '*';
				if (MTSettings.IsDevEnvironment) scriptObj.KeepFiles = true;
				scriptObj.Optimize = true;
				scriptObj.Compile(ref sCode, fileNameRoot, true);
			}
			catch (RuntimeCompileException rex)
			{
				throw new RuntimeCompileException("Error compiling script: " + FilePath, rex.CompileErrors) { Source = "App.CompileIndicator" };
			}

			var scrType = scriptObj.GetClass(null, typeof(IIndicator));

			if (scrType == null)
			{
				var sMsg = "Error in script for Indicator " + FilePath + ": bad interface";
				throw new InvalidProgramException(sMsg) { Source = "App.CompileIndicator" };
			}

			if (MTLogging.Level(1)) Trace.WriteLine("COMPILE FINISHED Indicator: " + FilePath, "~INF~");
			return scrType;
		}

		/// <summary>
		/// args[0] is never parsed as an option; the loop starts at 1.
		/// </summary>
		private void GetCommandLine(string[] args)
		{
			if (args.Length < 1)
				return;

			var args2 = args;

			// A protocol-style second argument is replaced by its URL-decoded remainder, split on
			// spaces, with args[0] kept in front. For example, "<protocol>:/A=1%20/B" becomes the
			// arguments "/A=1" and "/B".
			if (args2.Length > 1 && args2[1].StartsWith(MTSettings.AppProtocolName + ":", StringComparison.InvariantCultureIgnoreCase))
			{
				// when clicking on a URL from a website, the caller can specify an empty string, or a path with no spaces
				// followed by a space and then the other parameters in the format /xxx=yyy
				var newArgs = (args2[0] + " " + UrlHelper.UrlDecode(args2[1].SubstringAfter(":"))).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				args2 = newArgs;
			}

			for (var i = 1; i < args2.Length; i++)
			{
				var tpa = args2[i];

				try
				{
					// Option keys keep their leading slash and are upper-cased, while values keep
					// their case; for example "/Sleep=500" stores "/SLEEP" = "500". '=' is
					// searched before ':', so "/X:a=b" gives the key "/X:A" and the value "b".
					if (tpa[0] == '/')
					{
						var ix = tpa.IndexOf('=');
						if (ix < 0) ix = tpa.IndexOf(':');
						if (ix > 0)
						{
							CommandLineArgs[tpa.Substring(0, ix).ToUpper()] = tpa.Substring(ix + 1);
							continue;
						}

					}
					// Options with no separator and bare arguments are stored as "TRUE". A bare
					// argument that names an existing file is also queued in _commandlineFiles.
					CommandLineArgs[tpa.ToUpper()] = "TRUE";
					if (File.Exists(tpa) && !_commandlineFiles.Contains(tpa.ToUpper()))
						_commandlineFiles.Add(tpa);
				}
				catch (Exception ex)
				{
					Trace.WriteLine($"Error reading commandline arguments: {args2}\n{ex.CleanStackTrace()}", "~ERR~");
				}
			}

		}


		/// <summary>
		/// Returns whether the data file ended up open. The file is closed and reopened, then
		/// orphan checks, validation, consolidation and backfill reset run in order, and
		/// ResetSavedProperly comes last. If opening fails, a dialog may offer to recreate the
		/// file.
		/// </summary>
		public bool OpenSDATA(IStatusUpdate statusUpdate = null)
		{
			if (MTLogging.Level(9)) Trace.WriteLine($"SDATA - OPEN Starting", "~INF~");
			// The stored-days setting is captured before opening and written back afterwards. If
			// it was 0 and the setting is still 0 after opening, it becomes 120.
			var MaxDays = MTSettings.MaxStoredDays;
			try
			{
				SDATA.CloseMMF();
				SDATA.AfterOpenMMF += SDATA_AfterOpenMMF;
				SDATA.OpenMMF();

				// The first run only stamps the current time. After that, orphan pages are checked
				// once the last check is more than 30 days old, or more than 7 days old when
				// orphans are suspected.
				if (MTSettings.LastSDATAOrphanCheck == DateTime.MinValue)
					MTSettings.LastSDATAOrphanCheck = DateTime.UtcNow;

				if (MTSettings.LastSDATAOrphanCheck < DateTime.UtcNow.AddDays(-30) ||
					(SDATA.HasPossibleOrphans && MTSettings.LastSDATAOrphanCheck < DateTime.UtcNow.AddDays(-7)))
				{
					if (MTLogging.Level(10))
						Trace.WriteLine(
							$"APPS.STARTUP - SDATA.CheckOrphanPages about to be called - HasPossibleOrphans={SDATA.HasPossibleOrphans}, LastSDATAOrphanCheck={MTSettings.LastSDATAOrphanCheck}");

					SDATA.CheckOrphanPages(true, false);
				}


				List<string> corruptSymbols = null;
				// check if we need to validate the symbol data files
				if ((SDATA.ValidateOnStartup || SDATA.ConsolidateOnStartup) ||
					SDATA.SavedProperly != SavedPropEnum.Yes)
				{

					statusUpdate?.Update("Validating stored data");
					corruptSymbols = SDATA.ValidateData(statusUpdate);
					if (corruptSymbols.Count > 0 && statusUpdate != null)
					{
						var title = "Data Validation Issue - ChartPattern Trader";
						var StrBld = new StringBuilder();
						if (SDATA.SavedProperly == SavedPropEnum.Yes)
							StrBld.Append("The ");
						else
							StrBld.Append("The data file was not closed properly. As a result, the ");
						StrBld.AppendFormat("validation check determined that the following symbols had corrupted data and had to have all or some of their data cleared\r\n{0}", string.Join(", ", corruptSymbols));
						var note = StrBld.ToString();
						if (MTLogging.Level(10))
						{
							Trace.WriteLine($"SDATA.ValidateData - Issues found. About to Prompt: {note} ");
						}
						// The notice is scheduled with a 5000 ms delay. It then polls once a
						// second until startup and layout reload have finished, windows are
						// enabled, and the user is loaded and has signed the EULA; it is dropped
						// if shutdown has begun.
						MTDelayedAction.DelayedAction(5000, () =>
						{

							while (InStartup || InLayoutReload || RWinManager.AllWindowsDisabled ||
								!MTSettings.IsUserLoaded || !MTSettings.EULASigned)
							{
								Thread.Sleep(1000);
							}

							if (InShutdown)
								return;

							var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
								MTErrorObj.Actions.ShowToUser, note);
							MTError.AddError(err);
						}, "OpenSDATA - corrupted symbols prompt");

					}
				}

				if (MaxDays != 0)
				{
					MTSettings.MaxStoredDays = MaxDays;
				}
				else if (MTSettings.MaxStoredDays == 0)
				{
					MTSettings.MaxStoredDays = 120;
				}

				// Consolidation also runs for files whose OldFileVersion is 9 or lower.
				if (SDATA.ConsolidateOnStartup || SDATA.OldFileVersion <= 9)
				{
					SDATA.Consolidate(statusUpdate);
				}

				if (SDATA.ClearBackfillTimeOnStartup)
					SDATA.ClearBackfillTime();

				SDATA.ResetSavedProperly();

				return SDATA.IsOpen;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SDATA - OPEN ERROR: {ex.CleanStackTrace()}", "~ERR~");
				var answer = DialogResult.No;
				// A file locked by another process gets an OK-only dialog, so the answer is never
				// Yes and the file is not recreated.
				if (ex is IOException && ex.Message?.Contains("being used by another") == true)
				{
					var content = "CPT needs exclusive access to the QUOTE data file and therefore cannot start.\r\n" +
						"This issue can be caused by security software or backup software. Please ensure that nothing else is accessing the CPT files and try again.\r\n" +
						"If you continue having this issue, rebooting the PC will usually resolve it.\r\n\r\n" +
						$"For further help, please contact <A href=\"mailto:{MTSettings.SupportEmail}?subject=ChartPattern Trader%20Support%20Version:{MTSettings.AppVersion}&body=Version:{MTSettings.AppVersion}\">ChartPattern Trader technical support</A> and provide the error details";

					answer = TaskDialog.TaskDialog.ShowTaskDialogBox(null, "ChartPattern Trader", "ChartPattern Trader QUOTE file is in use by another program.", content, ex.CleanStackTrace(), null, null, null, null,
						eTaskDialogButtons.OK, eSysIcons.Error, eSysIcons.Information);
				}
				else if (ex.Message?.Contains("multiple times") == true)
				{
					// For "multiple times" failures the answer is forced to Yes; the dialog is
					// informational and times out after 20 seconds.
					answer = DialogResult.Yes;
					TaskDialog.TaskDialog.ShowTaskDialogBox(new TaskDialogParams()
					{
						Title = "ChartPattern Trader",
						MainInstruction = "The data file has been corrupted and will be cleared. ",
						Content =
						"An error occurred while opening the QUOTES data file after multiple restarts. The file will need to be cleared and any quote data will need to be backfilled if needed.",
						Buttons = eTaskDialogButtons.OK,
						DefaultIndex = 1,
						MainIcon = eSysIcons.Error,
						PromptTimeoutSeconds = 20,
						PromptTimeoutAction = DialogResult.Yes
					});

				}
				else
				{
					answer = TaskDialog.TaskDialog.ShowTaskDialogBox(null, "ChartPattern Trader", "Do you want to delete it and start a new one?", "An error occurred while opening the QUOTES data file. ", ex.CleanStackTrace(), null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Error, eSysIcons.Information);
				}

				// The file is always closed before any recreation. With a Yes answer a new file is
				// created and the saved day count restored, and a creation failure is rethrown
				// with its original stack trace.
				SDATA.CloseMMF();
				if (answer == DialogResult.Yes)
				{
					try
					{
						SDATA.CreateMMF();
						MTSettings.MaxStoredDays = MaxDays;
						return SDATA.IsOpen;
					}
					catch (Exception nex)
					{
						var info = ExceptionDispatchInfo.Capture(nex);
						info.Throw();
					}
				}

			}
			finally
			{
				if (MTLogging.Level(9)) Trace.WriteLine($"SDATA - OPEN FINISHED. IsOpen={SDATA.IsOpen}", "~INF~");
			}

			return false;
		}
	}
}

/*
 * Serves a plain-text command API over HTTP for the trading application. Each request's query
 * string carries one command and its arguments; ProcessRequest splits them and dispatches to a
 * handler, which reads or changes shared application state: portfolios in MTSettings, quote and
 * tick data in SData.Current, symbol link groups and the trade ticket. Most successful replies
 * start with an "OK" line followed by comma-separated data lines, and problems come back as error
 * text with an HTTP status. Every handler except ENUMPORTS runs its work on the thread pool
 * through Task.Run and logs exceptions through MTError before answering with an error status.
 * Quote times are reported in Eastern time, and prices are written through FormatPrice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PRIRONOR.HTTPServer;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// This class has all of the methods that the C# HTTPServer class uses to respond to a request.
	/// </summary>


	public class APIHTTPHandler : IHttpAsyncHandler, IInitializationTrait, IConfigurationTrait
	{
		/// <summary>
		/// This method is executed the first time the handler is used in order to perform any initialization that needs to happen.
		/// </summary>
		/// <param name="context">This is not used and passed as null.</param>
		/// <returns>true if the initialization was successful and false if it is not to try again.</returns>
		public async Task<bool> Initialize(IHttpAsyncHostHandlerContext? context)
		{
			// Sets the shared ContentResponse default so that responses built here without an
			// explicit content type are sent as plain text; returning true reports that
			// initialization succeeded.
			ContentResponse.DefaultContentType = "text/plain";
			return true;
		}

		/// <summary>
		/// This method is executed to configure the class.  It is being passed the ConfigValues that are sent in .ini file of the listeners object.
		/// </summary>
		/// <param name="hostContext">The hostContext object.</param>
		/// <param name="configValues">The configValues object.</param>
		/// <returns>true if the configuration is successful and false if it is not to try again.</returns>
		public async Task<bool> Configure(IHttpAsyncHostHandlerContext? hostContext, ConfigurationDictionary configValues)
		{
			// Nothing in configValues is read, and configuration always reports success.
			return true;
		}

		public async Task<IHttpResponseAction?> Execute(IHttpRequestContext? context)
		{
			// Entry point called by the HTTP server; all routing and error handling happen in
			// ProcessRequest, and ConfigureAwait(false) lets the continuation run on any thread.
			return await ProcessRequest(context).ConfigureAwait(false);
		}

		/// <summary>
		/// Handles a request in three steps: the path must be REQ (any case) and must carry a
		/// query; the query is decoded and split into a command name plus arguments; the name then
		/// selects a handler. A malformed path gets 400, an empty one 404, and an unknown command
		/// 404.
		/// </summary>
		private async Task<IHttpResponseAction?> ProcessRequest(IHttpRequestContext context)
		{
			HttpListenerRequest request = context.Request;
			if (MTLogging.Level(10))
				Trace.WriteLine("API HTTP SERVER - RECEIVED: " + request.Url.PathAndQuery);

			// Drops the leading '/' from PathAndQuery, so "/req?ENUMPORTS,ALL" becomes
			// "req?ENUMPORTS,ALL"; the text before '?' is the path checked against REQ and the
			// text after it is the command.
			var sCommand = request.Url.PathAndQuery.Remove(0, 1);
			if (string.IsNullOrWhiteSpace(sCommand) || sCommand.Equals("/favicon.ico", StringComparison.InvariantCultureIgnoreCase))
				return new ContentResponse(404);

			// All commands come in the query string
			if (!sCommand.Contains("?")) return new ContentResponse(400, message:"Error: invalid request");
			string? sQuery = sCommand.SubstringAfter("?");
			// Spaces encoded as %20 are restored here; UrlDecode is also applied to the query
			// before it is split.
			sQuery = sQuery?.Replace("%20", " ");

			// Only the path part, upper-cased, stays in sCommand, so both "req" and "REQ" pass the
			// check that follows.
			sCommand = sCommand?.RemoveAfter("?").ToUpper();
			if (sCommand != "REQ") return new ContentResponse(400, message: "Error: invalid request \"" + sCommand + "\"");

			/**the Lines array will contain each element of the string, merely split on all the (, ), and , characters. 
			 * This means that sLines[0] is the command and the rest of the elements are the parameters. Because we only need to match
			 * sLines[0], our syntax rules for our commands are easier to process.*/

			var sLines = UrlHelper.UrlDecode(sQuery).Split(new string[] { ",", "(", ")" }, StringSplitOptions.None);
			// The split treats commas and both parentheses as separators and keeps empty entries,
			// so "GETLASTQUOTE(IBM,MSFT)" yields GETLASTQUOTE, IBM, MSFT and a trailing empty
			// string. Handlers therefore have to cope with blank arguments, and each one checks
			// sLines.Length for its own minimum before it indexes.
			if (sLines.Length == 0) return new ContentResponse(400, message: "Error: Invalid Command \"**none**\"!");

			// Command names are matched without regard to case; the arguments keep their original
			// case, and each handler normalizes them as it needs.
			switch (sLines[0].ToUpper())
			{
				case "ENUMPORTS":	// ENUMPORTS,<ALL or OPEN or GRAPHICAL>
					return processEnumPorts(context, sLines);

				case "ENUMPORTSYMBOLS":	// ENUMPORTSYMBOLS,<port UID or CURRENT>
					return await processEnumPortSymbols(context, sLines).ConfigureAwait(false);

				case "ENUMSYMBOLS":	// ENUMSYMBOLS,ALL
					return await processEnumSymbols(context, sLines).ConfigureAwait(false);

				case "REMOVESTOCKSFROMPORT":	// REMOVESTOCKSFROMPORT,UID,SYM1,SYM2,.....
					return await processRemoveStocksFromPort(context, sLines).ConfigureAwait(false);

				case "ADDSTOCKSTOPORT":	// ADDSTOCKSTOPORT,UID or NEW:PortName,SYM1,SYM2,.....
					return await processAddStocksToPort(context, sLines).ConfigureAwait(false);

				case "ADDDETAILEDSTOCKSTOPORT":	// ADDDETAILEDSTOCKSTOPORT,UID or NEW:PortName,<SYM,QTY,Paid,Comm>,<SYM,QTY,Paid,Comm>.....
					return await processAddDetailedStocksToPort(context, sLines).ConfigureAwait(false);

				case "GETADDATA":	// GETADDATA
					// Answers with a fixed reply and reads no data.
					return new ContentResponse(200, message:"OK\r\n 0.00, 0.00");
				case "GETLASTQUOTE":	// GETLASTQUOTE, <CURRENT or ACTIVE or * or SYM1,SYM2,SYM3....>
					return await processGetLastQuote(context, sLines).ConfigureAwait(false);

				case "GETTIMESALES":    // GETTIMESALES,MKT,UTCSTART UTCEND used for syncing
					return await processGetTimeSales(context, sLines).ConfigureAwait(false);

				case "GETHISTORY":  // GETHISTORY,SYM,EST Start, EST End, [I1 or D1], RTH/EXT
					return await processGetHistory(context, sLines).ConfigureAwait(false);

				case "GETLINKEDSYMBOL":	// GETLINKEDSYMBOL,<Color>
					return await processGetLinkedSymbol(context, sLines).ConfigureAwait(false);

				case "SETLINKEDSYMBOL":	// SETLINKEDSYMBOL,<SYM>[,<Color>]
					return await processSetLinkedSymbol(context, sLines).ConfigureAwait(false);

				case "FILLTRADETICKET":	// FILLTRADETICKET, <Existing ID / Account # / "MAIN">, [Update Flags <UI:OPENORDERS|UI,URGENOT|UI>], [Reset?] + Order serialized in json format in the body
					return await processFillTradeTicket(context, sLines).ConfigureAwait(false);

				case "CLOSEAPP":
					// shutdown app
					MTSettings.CurrentApp.AddAction(ActionCommand.RestartApp, "SILENT");
					// The action is only queued on the current app through AddAction; the HTTP
					// reply is returned straight away without waiting for it.
					return new ContentResponse(200, message: "Shutting down ChartPattern Trader");

				case "GETVERSION":
					// A constant API version string, separate from the application version that
					// GETAPPVERSION returns.
					return new ContentResponse(200, message: "OK\r\n3.980");

				// APP VERSION
				case "GETAPPVERSION":
					return new ContentResponse(200, message: $"OK\r\n{MTSettings.AppVersion}");

				default:
					// Unknown commands answer 404 and echo the whole query text after the %20
					// replacement, not just the command name.
					return new ContentResponse(404, message: "Error: Command \"" + sQuery + "\"!");

			}
		}


		/// <summary>
		/// Formats a price with the invariant culture. The number of decimals shrinks as the price
		/// grows, and when the text ends in "99" it is formatted again with two fewer optional
		/// digits, so a value such as 12.3499 prints rounded. Every negative value, such as a
		/// negative Change, falls into the first band.
		/// </summary>
		string FormatPrice(double Price)
		{
			string frmt;

			// Bands: up to 0.01 gets 2 fixed plus up to 5 optional decimals, up to 0.1 gets 2 plus
			// 4, up to 5 gets 2 plus 3, below 500 up to 4 optional, below 1000 up to 3, and
			// anything larger up to 2. Optional '#' digits are dropped when they are zero, so 10.5
			// prints as "10.5".
			if (Price <= 0.01) frmt = "0.00#####";
			else if (Price <= 0.1) frmt = "0.00####";
			else if (Price <= 5) frmt = "0.00###";
			else if (Price < 50) frmt = "0.####";
			else if (Price < 500) frmt = "0.####";
			else if (Price < 1000) frmt = "0.###";
			else if (Price < 10000) frmt = "0.##";
			else frmt = "0.##";

			string price = Price.ToString(frmt, System.Globalization.CultureInfo.InvariantCulture);
			// The loop runs while the text has at least 5 characters, ends in "99", and the
			// character before those two is not the decimal point. Trace for 12.3499 with
			// "0.####": "12.3499" ends in 99, so the format becomes "0.##" and the text becomes
			// "12.35", which ends the loop.
			for (var i = price.Length; i >= 5 && price[i - 2] == '9' && price[i - 1] == '9' && price[i - 3] != '.'; i = price.Length)
			{
				i = frmt.Length;
				// Stops once the format no longer ends in two '#' characters: "0.00#####" can
				// shrink to "0.00###" and then "0.00#", but no further, so fixed decimals are
				// never removed.
				if (i < 2 || frmt[i - 1] != '#' || frmt[i - 2] != '#')
				{
					break;
				}
				frmt = frmt.Remove(frmt.Length - 2);
				price = Price.ToString(frmt, System.Globalization.CultureInfo.InvariantCulture);
			}

			return price;
		}

		/// <summary>
		/// Returns the Symbol of the first registered PortfolioWindow, which the handlers use as
		/// the portfolio ID for the CURRENT keyword, or null when no such window exists.
		/// </summary>
		private string GetCURRENTPortID()
		{
			var wnd = MTSettings.CurrentApp.RWinManager.FirstOrDefault(typeof(PortfolioWindow));
			if (wnd == null)
				return null;
			return wnd.Symbol;
		}

		/// <summary>
		/// Builds one comma-separated list of the symbols held by each portfolio shown in a
		/// PortfolioWindow. It returns an empty string when nothing qualifies.
		/// </summary>
		private string GetACTIVESymbols()
		{
			var symbols = new List<string>();
			var regWnds = MTSettings.CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(PortfolioWindow));
			if (regWnds != null)
			{
				foreach (var wi in regWnds)
					if (!string.IsNullOrWhiteSpace(wi.Symbol))
						symbols.Add(wi.Symbol);
			}
			// Window symbols are deduplicated so that each portfolio is read only once.
			symbols = symbols.Distinct().ToList();

			var mtSyms = new List<MTSymbol>();
			foreach (var sPort in symbols)
			{
				if (string.IsNullOrWhiteSpace(sPort))
					continue;

				// Only portfolios that the indexer returns as non-null contribute symbols; other
				// IDs are skipped.
				var port = MTSettings.Portfolios[sPort];
				if (port != null)
				{
					mtSyms.AddRange(MTSymbol.ToList(port.GetSymbolsString(false, false)));
				}
			}
			// A symbol held by several portfolios appears only once, and separator and cash
			// entries are excluded from the list.
			mtSyms = mtSyms.Distinct().ToList();
			mtSyms.RemoveAll(X => X.IsSeparator);

			var symNames = from mtSym in mtSyms where !mtSym.IsCash && !mtSym.IsSeparator select mtSym.Symbol;
			var sReturn = string.Join(",", symNames);
			return sReturn;
		}



		/// <summary>
		/// GETLASTQUOTE, <CURRENT or ACTIVE or SYM1,SYM2,SYM3....>
		/// </summary>
		/// <param name="context"></param>
		private async Task<IHttpResponseAction?> processGetLastQuote(IHttpRequestContext context, string[] sLines)
		{
			// GETLASTQUOTE takes CURRENT (the portfolio in the first window), ACTIVE (all
			// portfolios in windows), * (every known symbol) or an explicit list of symbols. The
			// reply is OK followed by one line for each symbol that has data; symbols without data
			// are left out without an error.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: no arguments");

			// The lookup and formatting run on the thread pool. Any exception is logged and turned
			// into a 500 whose body is the exception message.
			var task = Task.Run(() =>
			{
				try
				{
					// Quote timestamps go through UTCToLocal on this converter, so they are
					// reported in Eastern time; microsecs is the by-ref argument that its
					// conversion calls take.
					var tz = TimeConverterFactory.GetTimeConverter("Eastern Standard Time");
					int? microsecs = null;
					string sKeys = null;
					StringBuilder sb = new StringBuilder();
					sb.Append("OK");
					// Answers 404 when there is no portfolio window, when the ID is unknown, or
					// when that portfolio has no symbols.
					if (sLines[1].ToUpper() == "CURRENT")
					{
						var ID = GetCURRENTPortID();
						if (!string.IsNullOrWhiteSpace(ID) && MTSettings.Portfolios.ContainsKey(ID))
						{
							sKeys = MTSettings.Portfolios[ID].GetSymbolsString(false, false);
						}
						if (string.IsNullOrWhiteSpace(sKeys))
							return new ContentResponse(404, message: "Error: No open portfolios");
					}
					else if (sLines[1].ToUpper() == "ACTIVE")
					{
						sKeys = GetACTIVESymbols();
						if (string.IsNullOrWhiteSpace(sKeys))
							return new ContentResponse(404, message: "Error: No ACTIVE symbols");
					}
					else if (sLines[1].ToUpper() == "*")
					{
						// "*" lists every symbol that SData.Current returns, which can make a long
						// response.
						sKeys = string.Join(",", SData.Current.GetStrSymbolList());
						if (string.IsNullOrWhiteSpace(sKeys))
							return new ContentResponse(404, message: "Error: No symbols");
					}
					else
						sKeys = string.Join(",", new ArraySegment<string>(sLines, 1, sLines.Length - 1));


					// For an explicit list, the split in ProcessRequest has already separated the
					// symbols, so the arguments from index 1 onward are joined back with commas.
					// SplitCSV then splits all four sources the same way.
					string[] aSymbols = sKeys.SplitCSV();


					foreach (string sym in aSymbols)
					{
						// Skips blank entries, such as the trailing empty string left by a closing
						// parenthesis.
						if (string.IsNullOrWhiteSpace(sym))
							continue;

						string s = sym.Trim();
						var symdata = SData.Current.FindSymbolItem(s, true);
						if (symdata != null)
						{
							// Each line is SYM,MM/dd/yyyy,HH:mm:ss followed by last, bid, ask,
							// change, a literal '-', volume, high, low, bid size, ask size, last
							// volume, average trade, trade count, open, 52-week low and 52-week
							// high. Inserting a field shifts the position of every field after it.
							sb.AppendLine().Append(s).Append(tz.UTCToLocal(symdata.TimeStamp, ref microsecs).ToString(",MM/dd/yyyy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
							sb.Append(",").Append(FormatPrice(symdata.Last));
							sb.Append(",").Append(FormatPrice(symdata.Bid));
							sb.Append(",").Append(FormatPrice(symdata.Ask));
							sb.Append(",").Append(FormatPrice(symdata.Change));
							// A fixed '-' fills this column position without a value.
							sb.Append(",-");
							// Integer fields use "#########0", which prints at least one digit and
							// no group separators, so zero appears as "0".
							sb.Append(",").Append(((Int64)symdata.Volume).ToString("#########0"));
							sb.Append(",").Append(FormatPrice(symdata.High));
							sb.Append(",").Append(FormatPrice(symdata.Low));
							sb.Append(",").Append(((int)symdata.BidSize).ToString("#########0"));
							sb.Append(",").Append(((int)symdata.AskSize).ToString("#########0"));
							sb.Append(",").Append(((int)symdata.LastVol).ToString("#########0"));
							sb.Append(",").Append(symdata.AvgTrade.ToString("#########0"));
							sb.Append((",")).Append(symdata.NumTrades.ToString("#########0"));
							sb.Append((",")).Append(FormatPrice(symdata.Open));
							sb.Append((",")).Append(FormatPrice(symdata.Low52));
							sb.Append((",")).Append(FormatPrice(symdata.High52));
						}
					}

					return new ContentResponse(200, message: sb.ToString());
				}
				catch (Exception eX)
				{
					var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					MTError.AddError(err);
					return new ContentResponse(500, message: eX.Message);
				}

			});
			var hr = await task.ConfigureAwait(false);
			return hr;
		}



		/// <summary>
		/// GETTIMESALES,SYM,START,END returns the symbol's ticks between two Eastern-time moments,
		/// one line per tick. START may be a date and a time separated by a space, a date alone (it
		/// contains '/'), or a time alone meaning today. END may be a date and time, a time meaning
		/// today, or "0" or any text without ':', which means now.
		/// </summary>
		private async Task<IHttpResponseAction?> processGetTimeSales(IHttpRequestContext context, string[] sLines)
		{
			// Needs the symbol, the start and the end, which is four entries counting the command
			// name.
			if (sLines.Length < 4) return new ContentResponse(400, message: "Error: Three parameters are required for this function.");


			var task = Task.Run(() =>
			{
				try
				{
					var tz = TimeConverterFactory.GetTimeConverter("Eastern Standard Time");
					int? microsecs = null;
					StringBuilder sb = new StringBuilder();
					sb.Append("OK");
					DateTime? dtStart = null, dtEnd;

					// Starting timestap
					var sStart = sLines[2].Trim();
					// A space separates date from time, so "<date> 09:30:00" gives that date plus
					// nine and a half hours.
					int iIndex = sStart.IndexOf(' ');
					if (iIndex > 0)
					{
						dtStart = sStart.Substring(0, iIndex).QTGetDate().Add(sStart.Substring(iIndex).QTGetTime());
					}
					else if (sStart.Contains("/"))
					{
						dtStart = sStart.QTGetDate();
					}
					else
					{
						// A bare time is placed on today's date, which is taken from UtcNow and
						// passed through LocalToUTC.
						dtStart = DateTime.UtcNow.Date;
						dtStart = tz.LocalToUTC(dtStart.Value, ref microsecs);
						var ts = sStart.QTGetTime();
						// A time that parses to zero ticks clears the start, so no lower bound is
						// applied.
						if (ts.Ticks == 0) dtStart = null;
						else dtStart = dtStart.Value.Date.Add(ts);
					}

					// Ending timestamp (or Now)
					var sEnd = sLines[3].Trim();
					iIndex = sEnd.IndexOf(' ');
					if (iIndex > 0)
						dtEnd = sEnd.Substring(0, iIndex).QTGetDate().AddTicks(sEnd.Substring(iIndex).QTGetTime().Ticks);

					else if (sEnd == "0" || !sEnd.Contains(":"))
					{
						// The current moment, passed through LocalToUTC like the other times.
						dtEnd = DateTime.UtcNow;
						dtEnd = tz.LocalToUTC(dtEnd.Value, ref microsecs);
					}
					else
					{
						dtEnd = DateTime.UtcNow.Date;
						dtEnd = tz.LocalToUTC(dtEnd.Value, ref microsecs);
						dtEnd = dtEnd.Value.Date.Add(sEnd.QTGetTime());
					}

					// An end that falls before the start is moved forward one day, so a start of
					// 16:00 and an end of 09:30 cover the night between them. When the start is
					// null, the comparison is false and the end is left unchanged.
					if (dtEnd.Value.Ticks != 0 && dtEnd < dtStart)
						dtEnd = dtEnd.Value.AddDays(1);

					int i;
					int iTicks = 0;
					// An unknown symbol gets a 200 reply whose whole body is "Error: no quotes",
					// with no OK line.
					var symdata = SData.Current.FindSymbolItem(sLines[1], true);
					if (symdata != null)
					{
						// Count, indexing, BinarySearchTime, GetLastTickIndex and each tick's
						// IsDeleted flag are the only parts of this object the method uses.
						VirtualTicks vTicks = new VirtualTicks(symdata, SData.Current.TicksPerPage, true, false, false);

						if (vTicks.Count > 0)
						{
							TickQuote[] lstTicks;

							// The read lock covers only the search and the copy into lstTicks, so
							// the formatting below runs after the lock is released. The finally
							// block releases the lock even when the copy throws.
							symdata.SymbolLock.EnterReadLock();
							try
							{
								lstTicks = new TickQuote[vTicks.Count];
								int iStart = 0;
								int iEnd = vTicks.Count - 1;
								int iLoIndex = 0, iHiIndex = 0;

								// The start is converted to UTC before the binary search, and
								// iHiIndex, clamped to at least 0, becomes the first index copied.
								if (dtStart != null && dtStart.Value.Ticks != 0)
								{
									dtStart = tz.LocalToUTC(dtStart.Value, ref microsecs);

									vTicks.BinarySearchTime(dtStart.Value.Ticks, ref iLoIndex, ref iHiIndex);
									iStart = Math.Max(iHiIndex, 0);
								}
								if (dtEnd != null && dtEnd.Value.Ticks != 0)
								{
									// The indexes are reset before the second search; iLoIndex
									// then caps the last index copied, which never goes past Count
									// - 1.
									iLoIndex = 0; iHiIndex = 0;
									dtEnd = tz.LocalToUTC(dtEnd.Value, ref microsecs);
									vTicks.BinarySearchTime(dtEnd.Value.Ticks, ref iLoIndex, ref iHiIndex);
									iEnd = Math.Min(iEnd, iLoIndex);
								}

								iTicks = 0;
								// Deleted ticks are skipped, so iTicks counts only the kept ones.
								// lstTicks is sized for every tick, but only its first iTicks
								// slots are filled.
								for (i = iStart; i <= iEnd; i++)
								{
									var t = vTicks[i];
									if (t.IsDeleted)
										continue;

									lstTicks[iTicks] = t;

									if (iTicks == 0 && i != 0)
									{
										int iFirstTrade = vTicks.GetLastTickIndex(i - 1);
									}


									iTicks++;
								}
							}
							finally
							{
								symdata.SymbolLock.ExitReadLock();
							}
							// Each copied tick becomes one line: Eastern date and time, price,
							// bid, ask and volume.
							for (i = 0; i < iTicks; i++)
							{
								var tq = lstTicks[i];
								var pstDate = tz.UTCToLocal(tq.QuoteTime, ref microsecs);
								sb.AppendLine();
								sb.Append(pstDate.ToString("MM/dd/yyyy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
								sb.Append(",").Append(FormatPrice(tq.Price));
								sb.Append(",").Append(FormatPrice(tq.Bid));
								sb.Append(",").Append(FormatPrice(tq.Ask));
								sb.Append(",").Append(((long)tq.Volume).ToString("#########0"));
							}
						}
					}
					else
						sb = new StringBuilder("Error: no quotes");

					return new ContentResponse(200, message: sb.ToString());
				}
				catch (Exception eX)
				{
					var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					MTError.AddError(err);
					return new ContentResponse(500, message: "Error: " + eX.Message);
				}
			});
			var hr = await task.ConfigureAwait(false);
			return hr;
		}



		private async Task<IHttpResponseAction?> processGetHistory(IHttpRequestContext context, string[] sLines)
		{
			// GETHISTORY,SYM,START,END,FREQ[,YES] returns candles with open, high, low, close and
			// volume. START and END are dates or "0". A FREQ ending in D, W, M or Y requests that
			// bar type, with the leading number as the count; any other FREQ is read as a number
			// of minutes for intraday bars. YES as a sixth argument hides extended hours on
			// intraday bars.
			if (sLines.Length < 5) return new ContentResponse(400, message: "Error: Four parameters are required for this function.");


			var task = Task.Run(() =>
			{
				try
				{
					var tz = TimeConverterFactory.GetTimeConverter("Eastern Standard Time");
					int? microsecs = null;
					StringBuilder sb = new StringBuilder();
					sb.Append("OK");
					DateTime? dtStart = DateTime.MinValue, dtEnd = DateTime.MinValue;

					// Starting date
					var sStart = sLines[2].Trim();
					// "0" leaves the start at DateTime.MinValue, so no candle is excluded at the
					// start.
					if (sStart != "0")
					{
						dtStart = sStart.QTGetDate();
					}

					// Ending date
					var sEnd = sLines[3].Trim();
					if (sEnd != "0")
					{
						dtEnd = sEnd.QTGetDate();
						// The end date is pushed to 100 ms before the next midnight, so candles on
						// the end day itself are included.
						dtEnd = dtEnd.Value.AddDays(1).AddMilliseconds(-100);
					}
					// With no end date the range runs up to now, passed through LocalToUTC.
					if (dtEnd == DateTime.MinValue)
					{
						dtEnd = DateTime.UtcNow;
						dtEnd = tz.LocalToUTC(dtEnd.Value, ref microsecs);
					}

					var symdata = SData.Current.FindSymbolItem(sLines[1], true);
					if (symdata == null)
					{
						sb = new StringBuilder("Error: no quotes");
					}
					else
					{
						var sHistType = "I";
						var HistFreq = decimal.One;
						if (!string.IsNullOrWhiteSpace(sLines[4]))
						{
							switch (sLines[4][sLines[4].Length - 1])
							{
								case 'D':
								case 'M':
								case 'W':
								case 'Y':
									sHistType = sLines[4].Substring(sLines[4].Length - 1, 1);
									// decimal.Zero is passed as the fallback value, and a zero
									// frequency is rejected by the check below.
									HistFreq = sLines[4].Substring(0, sLines[4].Length - 1).TryParse(decimal.Zero);
									break;

								default:
									HistFreq = sLines[4].TryParse(decimal.Zero);
									break;
							}
						}

						// Only a sixth argument equal to YES, in any case, sets RTH.
						bool RTH = false;
						if (sLines.Length > 5)
							RTH = "YES".Equals(sLines[5], StringComparison.InvariantCultureIgnoreCase);

						if (HistFreq <= 0)
							sb = new StringBuilder("Error: Invalid Frequency: " + sLines[4]);

						else if (sHistType == "I")
							sb = _processGetHistIntraday(symdata, dtStart.Value, dtEnd.Value, HistFreq, RTH);

						else
							sb = _processGetHistEOD(symdata, dtStart.Value, dtEnd.Value, sHistType, HistFreq);
					}

					return new ContentResponse(200, message: sb.ToString());
				}
				catch (Exception eX)
				{
					var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					MTError.AddError(err);
					return new ContentResponse(500, message: "Error: " + eX.Message);
				}
			});
			var hr = await task.ConfigureAwait(false);
			return hr;

		}
		/// <summary>
		/// Builds intraday candles by running a temporary ChartDataObject over the symbol's data,
		/// then writes the ones whose original timestamp lies between startDate and endDate.
		/// Exceptions propagate to the caller's catch after the finally block cleans up.
		/// </summary>
		private StringBuilder _processGetHistIntraday(SymbolData symdata, DateTime startDate, DateTime endDate, decimal freq, bool RTH)
		{
			var tz = TimeConverterFactory.GetTimeConverter("Eastern Standard Time");
			int? microsecs = null;
			StringBuilder sb = new StringBuilder();
			ChartDataObject cData = null;
			sb.Append("OK");

			try
			{
				cData = new ChartDataObject("APIHTTP1", symdata, true);
				cData.TimeframeID = symdata.TimeFrameID;
				// If the symbol has no timeframe, error text replaces the OK header and no candles
				// are built.
				if (string.IsNullOrEmpty(cData.TimeframeID))
				{
					sb = new StringBuilder("Error: symbol has no timeframe");
				}
				else
				{
					cData.NeedsBidAsk = false;
					cData.NumDays = MTSettings.MaxStoredDays;
					cData.ChartType = MTChartType.Candle;
					// freq is in minutes and becomes the candle length in ticks: 15 gives 15 ×
					// 600,000,000 = 9,000,000,000 ticks. Convert.ToInt32 rounds a fractional
					// frequency to the nearest integer, with halves going to the even value.
					cData.CandleSize = Convert.ToInt32(freq) * TimeSpan.TicksPerMinute;
					// With RTH set, extended hours are never shown; otherwise they are always
					// shown.
					cData.ShowExtendedHours = RTH ? ChartExtendedHoursDisplay.Never : ChartExtendedHoursDisplay.Always;
					cData.ForceIgnoreBreaks = true;

					// All settings are assigned before FullRecalc, so ChartCandles is built with
					// them.
					cData.FullRecalc(true);
					for (var j = 0; j < cData.ChartCandles.Count; j++)
					{
						var cc = cData.ChartCandles[j];
						// Candles before the range are skipped, and the loop stops at the first
						// candle past it, so it expects ChartCandles in time order.
						if (cc.OrigTimestamp < startDate.Ticks)
							continue;

						if (cc.OrigTimestamp > endDate.Ticks)
							break;

						sb.AppendLine();
						// Each line holds the Eastern date and time, then open, high, low, close
						// and volume.
						sb.Append(tz.UTCToLocal(cc.DTOrigTimeStamp, ref microsecs).ToString("MM/dd/yyyy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
						sb.Append(",").Append(FormatPrice(cc.Open));
						sb.Append(",").Append(FormatPrice(cc.High));
						sb.Append(",").Append(FormatPrice(cc.Low));
						sb.Append(",").Append(FormatPrice(cc.Close));
						sb.Append(",").Append(((Int64)cc.Volume).ToString("#########0"));

					}
				}
			}

			finally
			{
				// cData is null only if the constructor threw, so every chart object that was
				// created is killed and disposed.
				if (cData != null)
				{
					cData.Kill();
					cData.Dispose();
				}
			}
			return sb;
		}
		/// <summary>
		/// Builds daily or longer candles in the same way as the intraday builder, but with
		/// Intraday off and HistCandleSize set from the type letter. Dates are written without a
		/// time or a time-zone conversion.
		/// </summary>
		private StringBuilder _processGetHistEOD(SymbolData symdata, DateTime startDate, DateTime endDate, string FreqType, decimal freq)
		{
			var sb = new StringBuilder();
			ChartDataObject cData = null;
			sb.Append("OK");

			try
			{
				cData = new ChartDataObject("APIHTTP2", symdata, true);
				cData.Intraday = false;
				// A large day count requests a long history, and the date filter below trims it to
				// the requested range.
				cData.NumDays = 99999;
				cData.NeedsBidAsk = false;
				cData.ChartType = MTChartType.Candle;
				// The letter selects the unit and freq gives the count, so W with 2 yields
				// two-week candles; any other letter leaves HistCandleSize as it was.
				switch (FreqType)
				{
					case "D":
						cData.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Days);
						break;
					case "W":
						cData.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Weeks);
						break;
					case "M":
						cData.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Months);
						break;
					case "Q":
						cData.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Quarter);
						break;
					case "Y":
						cData.HistCandleSize = new ChartFrequency(Convert.ToInt32(freq), MTChartFreqType.Years);
						break;
				}

				cData.FullRecalc(true);
				for (var j = 0; j < cData.ChartCandles.Count; j++)
				{
					var candle = cData.ChartCandles[j];
					if (candle.OrigTimestamp < startDate.Ticks)
						continue;

					if (candle.OrigTimestamp > endDate.Ticks)
						break;

					sb.AppendLine();
					sb.Append(candle.DTOrigTimeStamp.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
					sb.Append(",").Append(FormatPrice(candle.Open));
					sb.Append(",").Append(FormatPrice(candle.High));
					sb.Append(",").Append(FormatPrice(candle.Low));
					sb.Append(",").Append(FormatPrice(candle.Close));
					sb.Append(",").Append(((Int64)candle.Volume).ToString("#########0"));
				}
			}

			finally
			{
				if (cData != null)
				{
					cData.Kill();
					cData.Dispose();
				}
			}
			return sb;
		}

		/// <summary>
		/// processEnumPorts,<ALL or OPEN or GRAPHICAL>
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private IHttpResponseAction? processEnumPorts(IHttpRequestContext context, string[] sLines)
		{
			// ENUMPORTS ignores its argument and writes one PortID,Name line for each portfolio
			// after OK. It runs on the calling thread rather than through Task.Run.
			try
			{
				var sb = new StringBuilder();
				sb.Append("OK");

				var lstPorts = MTSettings.Portfolios.Values;
				foreach (var port in lstPorts)
				{
					sb.AppendLine();
					sb.Append(port.PortID + "," + port.Name);
				}

				return new ContentResponse(200, message: sb.ToString());
			}
			catch (Exception eX)
			{
				var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
				MTError.AddError(err);
				return new ContentResponse(500, message: "Error: " + eX.Message);
			}
		}

		/// <summary>
		/// processGetPortSymbols,<port UID or CURRENT>
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private async Task<IHttpResponseAction?> processEnumPortSymbols(IHttpRequestContext context, string[] sLines)
		{
			// ENUMPORTSYMBOLS,ID or CURRENT returns OK and the portfolio's symbol string; an
			// unknown ID still gets a 200 reply with *NOID* as the second line.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");

			var task = Task.Run(() =>
			  {
				  try
				  {
					  var sb = new StringBuilder();
					  sb.Append("OK");

					  PortfolioBase port = null;
					  // CURRENT is replaced inside sLines itself with the ID of the portfolio in
					  // the first window, and the lookup then uses that ID.
					  if (sLines[1].ToUpper() == "CURRENT")
						  sLines[1] = GetCURRENTPortID();
					  if (MTSettings.Portfolios.TryGetValue(sLines[1], out port))
					  {
						  sb.AppendLine();
						  sb.Append(port.GetSymbolsString(true, true));
					  }
					  else
					  {
						  sb.AppendLine();
						  sb.Append("*NOID*");
					  }

					  return new ContentResponse(200, message: sb.ToString());
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}


		/// <summary>
		/// Syntax: ENUMSYMBOLS,ALL
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private async Task<IHttpResponseAction?> processEnumSymbols(IHttpRequestContext context, string[] sLines)
		{
			// ENUMSYMBOLS returns OK and, on the next line, one comma-separated list: symbols from
			// portfolio windows for ACTIVE, and every known symbol for any other argument or none.
			var task = Task.Run(() =>
			  {
				  try
				  {
					  StringBuilder sb = new StringBuilder();
					  sb.AppendLine("OK");
					  if (sLines.Length > 1 && sLines[1].ToUpper() == "ACTIVE")
						  sb.Append(GetACTIVESymbols());

					  else
						  sb.Append(string.Join(",", SData.Current.GetStrSymbolList()));

					  return new ContentResponse(200, message: sb.ToString());
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}


		private async Task<IHttpResponseAction?> processRemoveStocksFromPort(IHttpRequestContext context, string[] sLines)
		{
			// REMOVESTOCKSFROMPORT,ID or CURRENT,SYM... needs a portfolio and at least one symbol;
			// an unknown ID answers 200 with *NOID*.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");
			if (sLines.Length < 3) return new ContentResponse(400, message: "Error: No stocks to remove");

			var task = Task.Run(() =>
			  {
				  try
				  {
					  StringBuilder sb = new StringBuilder();
					  sb.AppendLine("OK");
					  PortfolioBase port = null;
					  if (sLines[1].ToUpper() == "CURRENT")
						  sLines[1] = GetCURRENTPortID();
					  if (MTSettings.Portfolios.TryGetValue(sLines[1], out port))
					  {
						  // The arguments from index 2 onward are joined with commas into the
						  // single string that RemoveSymbols takes.
						  port.RemoveSymbols(string.Join(",", new ArraySegment<string>(sLines, 2, sLines.Length - 2)), true);

						  sb.Append(" portfolio updated");
					  }
					  else
					  {
						  sb.Append("*NOID*");
					  }

					  return new ContentResponse(200, message: sb.ToString());
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: "Error: " + eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}

		/// <summary>
		/// processAddStocksToPort,<port ID> or NEW:<Port Name>,<sym1>,<sym2>.......>
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private async Task<IHttpResponseAction?> processAddStocksToPort(IHttpRequestContext context, string[] sLines)
		{
			// ADDSTOCKSTOPORT adds symbols to an existing portfolio (ID or CURRENT) or, with
			// NEW:Name, to a newly created simple portfolio. The reply either names the new ID or
			// reports that the portfolio was updated.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");
			if (sLines.Length < 3) return new ContentResponse(400, message: "Error: No stocks to add");

			var task = Task.Run(() =>
			  {
				  try
				  {
					  StringBuilder sb = new StringBuilder();
					  sb.AppendLine("OK");
					  // NEW: is matched without regard to case and its four characters are
					  // stripped, so "NEW:Tech" creates a portfolio named Tech.
					  if (sLines[1].StartsWith("NEW:", StringComparison.InvariantCultureIgnoreCase))
					  {
						  //Syntax: AddStocksToPort,NEW:<Port name>,Sym1,Sym2,Sym3....
						  var sName = sLines[1].Remove(0, 4);

						  PortfolioBase port = null;

						  // get unique portfolio ID
						  string id;
						  // IDs are generated, trimmed and upper-cased until one is found that is
						  // not already a key in MTSettings.Portfolios.
						  do
						  {
							  id = MTUtil.GenerateShortID().Trim().ToUpperInvariant();

						  } while (MTSettings.Portfolios.TryGetValue(id, out port));

						  // create a new portfolio
						  port = new PortfolioSimple(sName);
						  // The ID is assigned before the portfolio is added to
						  // MTSettings.Portfolios and given its symbols.
						  port.PortID = id;

						  // add it to the collection
						  MTSettings.Portfolios.Add(port);

						  // add the symbols to it
						  port.AddSymbols(string.Join(",", new ArraySegment<string>(sLines, 2, sLines.Length - 2)), true);

						  // The reply is OK, then a line with the new ID followed by "portfolio
						  // created".
						  sb.AppendFormat(" " + id + " portfolio created");

					  }
					  else
					  {
						  // For an existing portfolio, CURRENT resolves through the first
						  // portfolio window, and an unknown ID replies *NOID* with status 200.
						  PortfolioBase port = null;
						  if (sLines[1].ToUpper() == "CURRENT")
							  sLines[1] = GetCURRENTPortID();
						  if (MTSettings.Portfolios.TryGetValue(sLines[1], out port))
						  {
							  port.AddSymbols(string.Join(",", new ArraySegment<string>(sLines, 2, sLines.Length - 2)), true);

							  sb.Append(" portfolio updated");
						  }
						  else
						  {
							  sb.Append("*NOID*");
						  }
					  }

					  return new ContentResponse(200, message: sb.ToString());
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: "Error: " + eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}


		/// <summary>
		/// processAddDetailedStocksToPort,(<port UID> or NEW:<Port Name>),<Sym,QTY,Paid,Comm><Sym2,QTY,Paid,Comm>.......>
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private async Task<IHttpResponseAction?> processAddDetailedStocksToPort(IHttpRequestContext context, string[] sLines)
		{
			// ADDDETAILEDSTOCKSTOPORT reads symbols in groups of four: symbol, quantity, price
			// paid, commission. For example, P1,IBM,100,120.5,1,MSFT,50 adds IBM with all three
			// numbers and MSFT with only its quantity, because fields missing at the end are not
			// set.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");
			if (sLines.Length < 3) return new ContentResponse(400, message: "Error: No stocks to add");

			var task = Task.Run(() =>
			  {
				  try
				  {
					  StringBuilder sb = new StringBuilder();
					  sb.AppendLine("OK");
					  if (sLines[1].StartsWith("NEW:", StringComparison.InvariantCultureIgnoreCase))
					  {
						  //Syntax: AddDetailedStocksToPort,NEW:<Port name>,Sym,QTY,Paid,Comm,Sym2,QTY,Paid,Comm....
						  var sName = sLines[1].Remove(0, 4);

						  // create a new portfolio with unique ID
						  PortfolioBase port = null;
						  string id;
						  do
						  {
							  id = MTUtil.GenerateShortID().Trim().ToUpperInvariant();

						  } while (MTSettings.Portfolios.TryGetValue(id, out port));

						  port = new PortfolioSimple(sName);
						  port.PortID = id;

						  // add it to the collection
						  MTSettings.Portfolios.Add(port);

						  // add the symbols to it
						  int i = 2;
						  double qty;
						  // Each symbol is upper-cased, and i advances by four for every group
						  // whether or not all of its numbers were present.
						  while (i < sLines.Length)
						  {
							  PortItem pi = new PortItem(sLines[i].ToUpperInvariant());
							  if (i + 1 < sLines.Length && sLines[i + 1].TryParse(out qty))
								  pi.QTY = qty;

							  if (i + 2 < sLines.Length && sLines[i + 2].TryParse(out qty))
								  pi.Paid = qty;

							  if (i + 3 < sLines.Length && sLines[i + 3].TryParse(out qty))
								  pi.Comm = qty;

							  port.AddSymbol(pi, true);

							  i += 4;
						  }

						  sb.AppendFormat(" " + id + " portfolio created");

					  }
					  else
					  {
						  PortfolioBase port = null;
						  if (sLines[1].ToUpper() == "CURRENT")
							  sLines[1] = GetCURRENTPortID();
						  if (MTSettings.Portfolios.TryGetValue(sLines[1], out port))
						  {
							  int i = 2;
							  double qty;
							  while (i < sLines.Length)
							  {
								  // Unlike the NEW: branch, a blank symbol entry is skipped here,
								  // but i still advances by four so that later groups keep their
								  // positions.
								  if (!string.IsNullOrWhiteSpace(sLines[i]))
								  {
									  PortItem pi = new PortItem(sLines[i].ToUpperInvariant());
									  if (i + 1 < sLines.Length && sLines[i + 1].TryParse(out qty))
										  pi.QTY = qty;

									  if (i + 2 < sLines.Length && sLines[i + 2].TryParse(out qty))
										  pi.Paid = qty;

									  if (i + 3 < sLines.Length && sLines[i + 3].TryParse(out qty))
										  pi.Comm = qty;

									  port.AddSymbol(pi, true);
								  }

								  i += 4;
							  }

							  sb.Append(" portfolio updated");
						  }
						  else
						  {
							  sb.Append("*NOID*");
						  }
					  }

					  return new ContentResponse(200, message: sb.ToString());
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: "Error: " + eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;

		}

		private async Task<IHttpResponseAction?> processGetLinkedSymbol(IHttpRequestContext context, string[] sLines)
		{
			// GETLINKEDSYMBOL,Color returns OK and the symbol of that link group, or 404 with NO
			// when the group has no symbol.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");

			var task = Task.Run(() =>
			  {
				  try
				  {
					  StringBuilder sb = new StringBuilder();
					  var eColor = MTLinkColor.None;
					  // A color name that GetStringEnum does not map to an MTLinkColor leaves
					  // eColor as None, and None is still looked up.
					  var col = EnumUtil.GetStringEnum(typeof(MTLinkColor), sLines[1].ToUpperInvariant());
					  if (col is MTLinkColor)
						  eColor = (MTLinkColor) col;

					  var symbol = MTSettings.SymbolLinkMgr.GetGroupSymbol(eColor);
					  if (symbol == null)
						  return new ContentResponse(404, message: "NO");

					  sb.AppendLine("OK");
					  sb.Append(symbol.Symbol);
					  return new ContentResponse(200, message: sb.ToString());
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: "Error: " + eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}

		/// <summary>
		/// URL Syntax:
		/// SETLINKEDSYMBOL,<SYM>[,<Color>]
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private async Task<IHttpResponseAction?> processSetLinkedSymbol(IHttpRequestContext context, string[] sLines)
		{
			// SETLINKEDSYMBOL,SYM[,Color] puts the upper-cased symbol into a link group and tags
			// the change as coming from the HTTP API; success answers 200 with OK.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");

			var task = Task.Run(() =>
			  {
				  try
				  {
					  StringBuilder sb = new StringBuilder();
					  sb.AppendLine("OK");

					  var sSymbol = sLines[1].ToUpper().Trim();
					  var eColor = MTLinkColor.None;
					  string err = null;
					  if (!string.IsNullOrWhiteSpace(sSymbol))
					  {
						  // without a color the symbol goes to the first (blue) link group
						  var col = sLines.Length > 2 ? EnumUtil.GetStringEnum(typeof(MTLinkColor), sLines[2].ToUpperInvariant()) : MTLinkColor.Blue;
						  // A color name that is not recognized leaves eColor as None, which leads
						  // to the 400 reply.
						  if (col is MTLinkColor)
							  eColor = (MTLinkColor) col;
						  if (eColor != MTLinkColor.None)
						  {
							  MTSettings.SymbolLinkMgr.SetGroupSymbol(eColor, new MTSymbol(sSymbol), "HTTP API");
							  return new ContentResponse(200, message: sb.ToString());
						  }
					  }
					  else
						  err = "Missing a symbol";

					  if (eColor == MTLinkColor.None)
						  err = "Invalid Link Color";

					  // Failures answer 400 with err as the response text.
					  return new ContentResponse(400, statusDescription: "Invalid Parameters", response: err);
				  }
				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  return new ContentResponse(500, message: "Error: " + eX.Message);
				  }
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}

		/// <summary>
		/// Syntax:
		/// FILLTRADETICKET, <Existing ID / Account # / "MAIN">, [UI Update X:1] + order body in json
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sLines"></param>
		/// <returns></returns>
		private async Task<IHttpResponseAction?> processFillTradeTicket(IHttpRequestContext context, string[] sLines)
		{
			// FILLTRADETICKET,SOURCE[,FLAGS][,RESET] must arrive as a POST whose body holds the
			// order. SOURCE and the order's TargetAccountID choose the account key, and FLAGS and
			// RESET are passed along with the order to MTSettings.SendToTradeTicket.
			if (sLines.Length < 2) return new ContentResponse(400, message: "Error: One parameter is required for this function.");
			if (context.Request.HttpMethod != "POST") return new ContentResponse(405, message:"Mult be a POST");

			var task = Task.Run(() =>
			  {
				  int status = 200;
				  StringBuilder sb = new StringBuilder();
				  try
				  {
					  var sSrcID = sLines[1];

					  OrderUpdateType updateFlags = OrderUpdateType.NONE;
					  // Flags are names separated by '|' or spaces; each is mapped through
					  // GetStringEnum and OR-ed into the value, so "UI|OPENORDERS" combines both.
					  // Without a flags argument the value stays NONE.
					  if (sLines.Length > 2 && !string.IsNullOrWhiteSpace(sLines[2]))
					  {
						  updateFlags = (OrderUpdateType)0;
						  var arr = sLines[2].Split(new char[] { '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
						  foreach (var s in arr)
						  {
							  updateFlags |= (OrderUpdateType)EnumUtil.GetStringEnum(typeof(OrderUpdateType), s);
						  }
					  }

					  bool bResetFirst2 = false;
					  // The reset flag comes from the fourth entry, with false passed as the
					  // fallback value.
					  if (sLines.Length > 3 && !string.IsNullOrWhiteSpace(sLines[3]))
						  bResetFirst2 = sLines[3].TryParse(false);

					  // deserialize the order
					  string sOrderJson;
					  // The whole request body is read into a string, and an empty or whitespace
					  // body answers 400 before any parsing.
					  using (StreamReader reader = new StreamReader(context.Request.InputStream))
					  {
						  sOrderJson = reader.ReadToEnd();
					  }

					  if (string.IsNullOrWhiteSpace(sOrderJson))
						  return new ContentResponse(400, message: "Error: No data posted");

					  Order ol = null;
					  try
					  {
						  // A body that starts with '{' is read as JSON. StringEnumConverter
						  // accepts enum names, TypeNameHandling.None ignores embedded type names,
						  // and DefaultValueHandling.Ignore skips members whose JSON value equals
						  // the default.
						  if (sOrderJson.StartsWith("{"))
						  {
							  var st = new JsonSerializerSettings()
							  {
								  DefaultValueHandling = DefaultValueHandling.Ignore,
								  TypeNameHandling = TypeNameHandling.None
							  };
							  st.Converters.Add(new StringEnumConverter());
							  ol = JsonConvert.DeserializeObject<Order>(sOrderJson, st);
						  }
						  else
						  {
							  // Any other body is handed to the application's own Serializer.
							  ol = Serializer.Deserialize<Order>(sOrderJson, false);
						  }

						  if (ol != null)
						  {
							  // Process the command
							  var key = MTTradeManager.GetAccountKey(sSrcID, ol.TargetAccountID);

							  // The order goes to the trade ticket with the parsed flags, the
							  // account key and the reset flag, and the reply is OK.
							  MTSettings.SendToTradeTicket(ol, updateFlags, key, bResetFirst2);
							  sb.AppendLine("OK");
						  }
						  else
						  {
							  // A body that deserializes to null is answered with 400.
							  status = 400;
							  sb.AppendLine("Unable to deserialize the order");
						  }
					  }
					  catch (Exception eX)
					  {
						  // Errors while parsing or dispatching the order are logged and answered
						  // with 400; earlier errors, such as failing to read the body, fall
						  // through to the outer catch and give 500.
						  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
						  MTError.AddError(err);
						  status = 400;
						  sb.AppendLine("Error: " + eX.Message);
					  }

				  }

				  catch (Exception eX)
				  {
					  var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, eX.Message, null, eX, "APIServerHTTP Handler");
					  MTError.AddError(err);
					  status = 500;
					  sb.AppendLine("Error: " + eX.Message);
				  }

				  // The success path and both catch paths share this exit, with status and sb
				  // carrying the outcome.
				  return new ContentResponse(status, message: sb.ToString());
			  });
			var hr = await task.ConfigureAwait(false);
			return hr;
		}

	}
}

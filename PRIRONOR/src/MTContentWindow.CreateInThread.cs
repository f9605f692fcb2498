using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class MTContentWindow
	{
		/// <summary>
		/// Opens a content window of the given type on a thread of its own, as TradeWindowBase
		/// does for the trade windows (on Mono on the shared UI thread, UIThreadSyncContext.Shared). Without a layout, the window starts from the stored
		/// settings of a closed window of that type and symbol (storedLayout), else from its
		/// type's default. A window of the type already showing the symbol is brought forward
		/// instead, unless newInstance asks for another one and the type allows several.
		/// selectWin brings the window forward once it shows. With addContentOnly (windows opened
		/// for a list of symbols) an existing window is left where it is unless selectWin is set.
		/// </summary>
		public static bool CreateInThread(Type type, MTSymbol symbol = null, bool newInstance = false, Form owner = null,
			MTLayoutBase layout = null, bool synced = false, bool CatchThreadExceptions = true, bool storedLayout = true,
			bool addContentOnly = false, bool selectWin = false)
		{
			if (type == null || !type.IsSubclassOf(typeof(MTContentWindow)))
				return false;

			MTLayoutBase localLayout = layout;
			bool isParamFromLayout = (localLayout != null);
			if (symbol == null) symbol = localLayout?.Symbol;
			string strSymbol = symbol?.Symbol;
			int instanceID = 0;

			if (localLayout == null)
			{
				if (storedLayout)
				{
					string storedID = MTSettings.GetNextAvailableFormSettings(type, strSymbol);
					localLayout = MTSettings.GetWindowSettings(storedID);
				}
				if (localLayout == null)
				{
					localLayout = MTSettings.StoredWindows[GenerateDefaultStoredID(type)]?.DeepClone();
					if (localLayout == null)
					{
						localLayout = new MTLayoutBase() { Type = type };
						localLayout.ClassType = type.FullName;
					}
					localLayout.SymbolLinkColor = MTLinkColor.None;
					localLayout.InstanceID = MTManagedWindow.RegWinManager.GetRegWindowsNextInstance(type, strSymbol);
				}
				if (symbol != null) localLayout.Symbol = symbol;
			}
			instanceID = localLayout.InstanceID;

			// A window of this type showing the symbol is reused unless another one is asked for;
			// a layout's window is reused when its instance is open: a trade window other than a
			// chart, DOM or Level II is found by its account, as App.CloseWindowsNotInLayout keeps it.
			if (isParamFromLayout || !(newInstance && GetAllowMultipleInstances(type)))
			{
				RegWindowRec existingWin = !isParamFromLayout
					? MTManagedWindow.RegWinManager.GetRegWindowExisting(type, strSymbol)
					: localLayout is Trading.MTLayoutTradeBase tradeLayout && !type.Implements(typeof(ChartWindow)) && !type.Implements(typeof(DOMWindow)) && !type.Implements(typeof(LevelIIWindow))
					? MTManagedWindow.RegWinManager.GetRegWindowExistingByAccountKey(type, tradeLayout.AccountKey, instanceID)
					: MTManagedWindow.RegWinManager.GetRegWindowExisting(type, strSymbol, instanceID);
				if (existingWin != null && existingWin.Win is MTContentWindow)
				{
					if (MTLogging.Level(10))
						Trace.WriteLine($"MTContentWindow.CreateInThread - USING EXISTING: type={existingWin.Type}, WinID={existingWin.WinID}, Symbol={existingWin.Symbol}, InstanceID={existingWin.InstanceID}", "~INF~");
					if (isParamFromLayout)
					{
						(existingWin.Win as MTContentWindow).UISend(a =>
						{
							(existingWin.Win as MTContentWindow).LayoutParams = localLayout;
						}, null);
					}
					if (!addContentOnly || selectWin)
					{
						existingWin.Context.Post(a =>
						{
							if (existingWin.Win.WindowState == FormWindowState.Minimized)
								existingWin.Win.WindowState = FormWindowState.Normal;
							existingWin.Win.BringToFront(true);
							MTSettings.ShowWindowLocator(existingWin.Win);
						}, null);
					}
					return true;
				}
			}

			if (synced)
			{
				_startupEvent.WaitOne();
				_startupEvent.Reset();
			}

			if (MTLogging.Level(10))
				Trace.WriteLine($"MTContentWindow.CreateInThread - CREATING NEW: type={type}, Symbol={strSymbol}, InstanceID={instanceID}", "~INF~");

			ThreadStart start = () =>
			{
				MTContentWindow w = null;
				try
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);

					Monitor.Enter(MTManagedWindow.WinStartupLock);
					w = Activator.CreateInstance(type, new object[] { localLayout }) as MTContentWindow;
					if (w != null)
					{
						if (!w.InitSetParamsDone)
							w.LayoutParams = localLayout;

						w._syncStartup = synced;
						if (selectWin)
							w.Shown += (object sender2, EventArgs e2) =>
							{
								w.BringToFront(true);
								MTSettings.ShowWindowLocator(w);
							};
						WinAPI.CheckForIllegalCrossThreadCalls = false;
						w.Show(owner);
						WinAPI.CheckForIllegalCrossThreadCalls = true;

						w.Closed += (object sender2, EventArgs e2) => w.OnThreadExit();

						UIThreadSyncContext.Run(w);
					}
					else
					{
						try { Monitor.Exit(MTManagedWindow.WinStartupLock); } catch (Exception) { }
						var ex = new ApplicationException(String.Format("Unable to create new {0} instance", type));
						ex.Source = "MTContentWindow.CreateInThread";
						throw ex;
					}
				}
				catch (ThreadAbortException ex1)
				{
					var err = new MTErrorObj(
						MTErrorObj.ErrorTypes.Error,
						MTErrorObj.Severities.High,
						MTErrorObj.Actions.ShowToUser,
						null, null, ex1,
						String.Format("MTContentWindow.CreateInThread: type={0} ABORT", type)
					);
				}
				catch (Exception ex)
				{
					while (Monitor.IsEntered(MTManagedWindow.WinStartupLock)) Monitor.Exit(MTManagedWindow.WinStartupLock);

					if (CatchThreadExceptions)
					{
						var err = new MTErrorObj(
							MTErrorObj.ErrorTypes.Error,
							MTErrorObj.Severities.High,
							MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
							null, null, ex,
							String.Format("MTContentWindow.CreateInThread: type={0}", type)
						);
						MTError.AddError(err);
					}
					else
					{
						Trace.WriteLine(String.Format("MTContentWindow.CreateInThread - Exception unhandled: {0}", MiscUtil.CleanStackTrace(ex)), "~ERR~");
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
					}
				}
			};
			if (UIThreadSyncContext.RunShared(start)) return true;

			Thread newThread = new Thread(start);
			newThread.SetApartmentState(ApartmentState.STA);
			newThread.Name = $"{type} : {strSymbol}/{instanceID} ";
			newThread.Priority = MTSettings.WinThreadPriority;
			newThread.Start();

			return true;
		}
	}
}

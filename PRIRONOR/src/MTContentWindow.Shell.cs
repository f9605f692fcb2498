using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1Themes;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class MTContentWindow
	{
		#region Main actions and the main popup menu
		/// <summary>
		/// The symbols the window's actions (keys, popup menu) work on: its own symbol.
		/// </summary>
		public virtual List<MTSymbol> MainActionSymbols
		{
			get { return Symbol == null || string.IsNullOrWhiteSpace(Symbol.Symbol) || Symbol.Symbol.StartsWith("**") ? new List<MTSymbol>() : new List<MTSymbol>() { Symbol }; }
		}

		/// <summary>
		/// Whether an action can run with the symbols at hand: the windows opened for symbols and
		/// the alert and locate actions need one.
		/// </summary>
		protected virtual bool MainActionEnabled(MTShortcuts.Action action, bool haveSymbols, bool multipleSymbols, bool isPortfolioSymbol, List<MTSymbol> symbols)
		{
			switch (action)
			{
				case MTShortcuts.Action.Global_IntradayChart:
				case MTShortcuts.Action.Global_HistChart:
				case MTShortcuts.Action.Many_AlertAdd:
				case MTShortcuts.Action.Many_LocateReserve:
				case MTShortcuts.Action.Many_Research:
					return haveSymbols;
				case MTShortcuts.Action.Many_AlertClear:
					return symbols != null;
				case MTShortcuts.Action.Global_TradeTicket:
				case MTShortcuts.Action.Global_AccountView:
				case MTShortcuts.Action.Global_TradeLog:
					return MTSettings.ACCOUNT_Trading;
				case MTShortcuts.Action.Global_OptionChain:
					return MTSettings.AppOptionsEnabled;
				default:
					return true;
			}
		}

		public virtual List<MTShortcuts.Action> MainPopupMenuExcludeItems
		{
			get { return new List<MTShortcuts.Action>(); }
		}

		/// <summary>
		/// The actions the main popup menu offers, with their texts.
		/// </summary>
		private static readonly (MTShortcuts.Action Action, string Text)[] MainPopupActions = new (MTShortcuts.Action, string)[]
		{
			(MTShortcuts.Action.Global_IntradayChart, "Intraday Chart"),
			(MTShortcuts.Action.Global_HistChart, "Historical Chart"),
			(MTShortcuts.Action.Global_LevelII, "Level II"),
			(MTShortcuts.Action.Global_DOM, "DOM"),
			(MTShortcuts.Action.Global_DepthChart, "Depth Chart"),
			(MTShortcuts.Action.Global_DetailedQuote, "Detailed Quote"),
			(MTShortcuts.Action.Global_RawData, "Raw Data"),
			(MTShortcuts.Action.Global_HistData, "Historical Data"),
			(MTShortcuts.Action.Global_OptionChain, "Option Chain"),
			(MTShortcuts.Action.Global_SymbolNews, "Symbol News"),
			(MTShortcuts.Action.Global_TradeTicket, "Trade Ticket"),
			(MTShortcuts.Action.Many_Backfill, "Backfill"),
			(MTShortcuts.Action.Many_AlertAdd, "Add Alert"),
			(MTShortcuts.Action.Many_AlertEdit, "Edit Alerts"),
			(MTShortcuts.Action.Many_LocateReserve, "Locate / Reserve"),
		};

		/// <summary>
		/// Fills the window's popup menu with the actions for its symbols (less the ones excluded);
		/// an item runs its action (MainPopupMenuItem_Click).
		/// </summary>
		public virtual void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols = null, List<MTShortcuts.Action> ExcludeItems = null)
		{
			if (menu == null) return;
			List<MTSymbol> symbols = (Symbols ?? MainActionSymbols).Where(s => s != null && !s.IsSeparator).Distinct().ToList();
			bool haveSymbols = symbols.Count > 0;
			bool multipleSymbols = symbols.Count > 1;
			MTShortcuts ks = MTSettings.KeyboardShortcuts;
			foreach (var a in MainPopupActions)
			{
				if (ExcludeItems != null && ExcludeItems.Contains(a.Action)) continue;
				var item = new ToolStripMenuItem(MTTranslate.Main.GetMiscString(a.Action.ToString().ToUpperInvariant(), a.Text, true)) { Name = a.Action.ToString(), Tag = a.Action };
				if (ks != null) SetToolStripMenuItemShortcut(item, ks.GetActionKey(a.Action));
				item.Enabled = MainActionEnabled(a.Action, haveSymbols, multipleSymbols, false, symbols);
				item.Click += MainPopupMenuItem_Click;
				menu.Items.Add(item);
			}
		}

		/// <summary>
		/// A popup menu item whose Tag is an action runs it on the window's symbols.
		/// </summary>
		protected void MainPopupMenuItem_Click(object sender, EventArgs e)
		{
			if ((sender as ToolStripItem)?.Tag is MTShortcuts.Action action)
				MainAction(action, MainActionSymbols);
		}
		#endregion

		#region Ribbon
		/// <summary>
		/// Fades the ribbon's item images by theme: shouldFadeInToolbar gives each tool bar item,
		/// shouldFadeInList each item of a drop-down, the opacity to draw its image with (0 or a
		/// negative value leaves the image as it is).
		/// </summary>
		protected void UpdateRibbonItems(Func<C1Theme, RibbonItem, double> shouldFadeInToolbar, Func<C1Theme, RibbonItem, double> shouldFadeInList)
		{
			if (Ribbon == null) return;
			C1Theme theme = MTThemes.GetTheme(AppVisualStyle);
			void Fade(RibbonItem item, double opacity)
			{
				if (opacity <= 0 || opacity >= 1 || item.SmallImage == null) return;
				item.SmallImage = FadeImage(item.SmallImage, (float)opacity);
			}
			foreach (RibbonTab tab in Ribbon.Tabs)
				foreach (RibbonGroup group in tab.Groups)
					foreach (RibbonItem item in group.Items)
					{
						Fade(item, shouldFadeInToolbar?.Invoke(theme, item) ?? 0);
						if (item is RibbonItemHost host)
							foreach (RibbonItem sub in host.Items) Fade(sub, shouldFadeInList?.Invoke(theme, sub) ?? 0);
					}
		}

		private static Image FadeImage(Image image, float opacity)
		{
			var bmp = new Bitmap(image.Width, image.Height);
			using (Graphics g = Graphics.FromImage(bmp))
			using (var attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(new ColorMatrix() { Matrix33 = opacity });
				g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			}
			return bmp;
		}

		protected void SuspendRibFormResizing()
		{
			_suspendRibFormResizing++;
		}

		protected void ResumeRibFormResizing()
		{
			if (_suspendRibFormResizing > 0) _suspendRibFormResizing--;
		}

		/// <summary>
		/// Keeps the window's content the same size when the ribbon grows or shrinks (shown,
		/// hidden, minimized), when the setting asks for it.
		/// </summary>
		protected void UpdateFormSize()
		{
			if (Ribbon == null || _suspendRibFormResizing > 0) return;
			int delta = Ribbon.Height - _lastRibbonHeight;
			_lastRibbonHeight = Ribbon.Height;
			if (delta == 0 || !(_ribResizeFormWhenChanged ?? MTSettings.RibbonDisplayResizesForm)) return;
			if (WindowState == FormWindowState.Normal) Height += delta;
		}
		#endregion

		#region Window
		/// <summary>
		/// The trading account of a trade window, null for the other windows.
		/// </summary>
		public virtual string TradeAccountKey => (this as ITradeWin)?.AccountKey;

		public virtual Color BackgroundColor
		{
			get { return BackColor; }
			set { BackColor = value; }
		}

		/// <summary>
		/// The link colour that wins when linked windows disagree: none.
		/// </summary>
		public static class LinkColorPriority
		{
			public const MTLinkColor None = MTLinkColor.None;
		}

		/// <summary>
		/// Shows an existing window again: restores it from minimized and brings it forward.
		/// </summary>
		public static void RestoreExistingWinState(MTContentWindow caller, RegWindowRec regWin)
		{
			if (regWin?.Win == null) return;
			regWin.Context.Post(a =>
			{
				if (regWin.Win.IsClosed || regWin.Win.IsDisposed) return;
				if (regWin.Win.WindowState == FormWindowState.Minimized)
					regWin.Win.WindowState = FormWindowState.Normal;
				regWin.Win.BringToFront(true);
				MTSettings.ShowWindowLocator(regWin.Win);
			}, null);
		}
		#endregion

		#region WM_COPYDATA
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT_LPWStr
		{
			public IntPtr dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpData;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT_LPStr
		{
			public IntPtr dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPStr)]
			public string lpData;
		}

		/// <summary>
		/// A structure copied to unmanaged memory, for a message; FreeStructPtr frees it.
		/// </summary>
		protected static IntPtr StructToPtr(object structure)
		{
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
			Marshal.StructureToPtr(structure, ptr, false);
			lock (structTypes) structTypes[ptr] = structure.GetType();
			return ptr;
		}

		protected static void FreeStructPtr(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero) return;
			Type t;
			lock (structTypes)
			{
				if (structTypes.TryGetValue(ptr, out t)) structTypes.Remove(ptr);
			}
			if (t != null) Marshal.DestroyStructure(ptr, t);
			Marshal.FreeHGlobal(ptr);
		}

		private static readonly Dictionary<IntPtr, Type> structTypes = new Dictionary<IntPtr, Type>();
		#endregion
	}
}

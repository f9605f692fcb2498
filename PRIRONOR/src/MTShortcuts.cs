using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// The user's keyboard shortcuts (<user>_KeyboardShortcuts.config): which key runs which
	/// window action. An action belongs to the section its name starts with (Chart_, LevelII_,
	/// ...); Reserved, Global, Many and MTWindows actions work in every window, the others only
	/// in the windows that name their section.
	/// </summary>
	public class MTShortcuts : MTConfigBase
	{
		public enum Section
		{
			Reserved,
			Global,
			Many,
			MTWindows,
			Chart,
			DOM,
			LevelII,
			OptionChain,
			OptRisk,
			Port,
			TradeTicket,
			RawData,
			HistData
		}

		public enum Action
		{
			None = 0,
			Reserved_EditCopy,
			Reserved_EditCut,
			Reserved_EditDelete,
			Reserved_EditPaste,
			Reserved_EditSelectAll,
			Global_APIInfoSend,
			Global_AccountView,
			Global_AllNews,
			Global_BringAllToFront,
			Global_CloseAllAlertPopups,
			Global_DOM,
			Global_DashboardMenu,
			Global_DepthChart,
			Global_DetailedQuote,
			Global_HistChart,
			Global_HistData,
			Global_IntradayChart,
			Global_LevelII,
			Global_LockAllVisibleWindows,
			Global_LockUnlockWindow,
			Global_MinimizeAllWindows,
			Global_NextLevelIIWin,
			Global_OpenAlertEditor,
			Global_OpenAlertLog,
			Global_OpenDashboard,
			Global_OpenSettings,
			Global_OptRisk,
			Global_OptionChain,
			Global_Portfolio,
			Global_PrevLevelIIWin,
			Global_QuickShare,
			Global_RawData,
			Global_RestoreAllWindows,
			Global_RestoreLastClosedWindow,
			Global_Share,
			Global_ShowHideRibbon,
			Global_SwitchAccountViewSameAC,
			Global_SymbolNews,
			Global_ToggleWindowMaximized,
			Global_TradeLog,
			Global_TradeTicket,
			Global_UnlockAllVisibleWindows,
			Many_AlertAdd,
			Many_AlertClear,
			Many_AlertEdit,
			Many_Backfill,
			Many_BuyAtAsk,
			Many_BuyAtBid,
			Many_BuyAtMarket,
			Many_CancelAll,
			Many_CancelAllBuys,
			Many_CancelAllSells,
			Many_ChangeBroker,
			Many_ChangeSource,
			Many_DataFind,
			Many_DecFontSize,
			Many_DoubleQty,
			Many_Flatten,
			Many_HalfQty,
			Many_HistSymbolBack,
			Many_HistSymbolForward,
			Many_IncFontSize,
			Many_LocateReserve,
			Many_ManualRefresh,
			Many_PrintWindow,
			Many_Research,
			Many_Reverse,
			Many_SellAtAsk,
			Many_SellAtBid,
			Many_SellAtMarket,
			Many_ToggleStreamer,
			MTWindows_Current,
			MTWindows_List,
			Chart_Buy,
			Chart_BuyAtAsk,
			Chart_ClearData,
			Chart_ClearTradeBeads,
			Chart_CopyAnnotation,
			Chart_DeleteAnnotation,
			Chart_Draw_AlertLine,
			Chart_Draw_AndrewsPitchfork,
			Chart_Draw_BASE,
			Chart_Draw_Channel,
			Chart_Draw_Circle,
			Chart_Draw_DragScroll,
			Chart_Draw_FibExpansions,
			Chart_Draw_FibFans,
			Chart_Draw_FibRetracements,
			Chart_Draw_FibTime,
			Chart_Draw_HLine,
			Chart_Draw_Oval,
			Chart_Draw_Rectangle,
			Chart_Draw_RiskReward,
			Chart_Draw_Spiral,
			Chart_Draw_Text,
			Chart_Draw_Triangle,
			Chart_DropCapsule,
			Chart_EditAnnotation,
			Chart_GoToEnd,
			Chart_GoToEnd_1,
			Chart_GoToStart,
			Chart_GoToStart_1,
			Chart_HideAnnotations,
			Chart_HideIndicatorsAll,
			Chart_HideIndicatorsMain,
			Chart_HideIndicatorsSeparate,
			Chart_HideTraceBox,
			Chart_NewIndicator,
			Chart_PageLeft,
			Chart_PageLeft_1,
			Chart_PageRight,
			Chart_PageRight_1,
			Chart_ReloadPaintbars,
			Chart_ScrollDown,
			Chart_ScrollLeft,
			Chart_ScrollLeft_1,
			Chart_ScrollRight,
			Chart_ScrollRight_1,
			Chart_ScrollUp,
			Chart_Sell,
			Chart_SellAtBid,
			Chart_SetToStandardSize1,
			Chart_SetToStandardSize2,
			Chart_SpikeRemovalHighAll,
			Chart_SpikeRemovalHighView,
			Chart_SpikeRemovalLowAll,
			Chart_SpikeRemovalLowView,
			Chart_StartFixedFontText,
			Chart_ToggleTradeBeads,
			Chart_TradeQtyDown,
			Chart_TradeQtyUp,
			Chart_ZoomIn,
			Chart_ZoomIn_1,
			Chart_ZoomIn_2,
			Chart_ZoomIn_3,
			Chart_ZoomOut,
			Chart_ZoomOut_1,
			Chart_ZoomOut_2,
			Chart_ZoomOut_3,
			Chart_ZoomOut_4,
			Chart_ZoomOut_5,
			DOM_Recenter,
			LevelII_HidePostPreNYSE,
			LevelII_ShowPositions,
			LevelII_ShowTradeTicket,
			OptionChain_ChainType,
			OptionChain_FilterCall,
			OptionChain_FilterPut,
			OptionChain_FilterPutCall,
			OptRisk_ScrollLeft,
			OptRisk_ScrollLeft_1,
			OptRisk_ScrollRight,
			OptRisk_ScrollRight_1,
			OptRisk_ZoomIn,
			OptRisk_ZoomIn1,
			OptRisk_ZoomIn2,
			OptRisk_ZoomIn3,
			OptRisk_ZoomOut,
			OptRisk_ZoomOut1,
			OptRisk_ZoomOut2,
			OptRisk_ZoomOut3,
			OptRisk_ZoomOut4,
			OptRisk_ZoomOut5,
			Port_BackfillAll,
			Port_ColumnChooser,
			Port_Delete,
			Port_HistBackfillAll,
			Port_IndexPanelShowHide,
			Port_Insert,
			TradeTicket_Buy,
			TradeTicket_Cover,
			TradeTicket_OrderType,
			TradeTicket_Peg,
			TradeTicket_Sell,
			TradeTicket_Send,
			TradeTicket_SetLimitToLast,
			TradeTicket_Short,
		}

		public class ShortcutRec
		{
			public Action Action { get; set; }
			public Keys Key { get; set; }
		}

		/// <summary>
		/// The shortcuts the user assigned (the reserved editing keys are fixed and not kept here).
		/// </summary>
		public List<ShortcutRec> Items = new List<ShortcutRec>();

		/// <summary>
		/// The key that starts a hotkey in a trade window instead of a shortcut.
		/// </summary>
		public Keys ShortcutHotkey = Keys.None;

		public event PropertyChangedEventHandler ShortcutsChanged;

		private static readonly Dictionary<Action, Keys> reservedKeys = new Dictionary<Action, Keys>()
		{
			{ Action.Reserved_EditCopy, Keys.Control | Keys.C },
			{ Action.Reserved_EditCut, Keys.Control | Keys.X },
			{ Action.Reserved_EditPaste, Keys.Control | Keys.V },
			{ Action.Reserved_EditDelete, Keys.Delete },
			{ Action.Reserved_EditSelectAll, Keys.Control | Keys.A },
		};

		private static readonly Section[] everywhere = new Section[] { Section.Reserved, Section.Global, Section.Many, Section.MTWindows };

		public static Section GetSection(Action action)
		{
			Section s;
			return Enum.TryParse(action.ToString().Split('_')[0], out s) ? s : Section.Global;
		}

		public Keys GetActionKey(Action action)
		{
			Keys k;
			if (reservedKeys.TryGetValue(action, out k)) return k;
			lock (Items) return Items.FirstOrDefault(X => X.Action == action)?.Key ?? Keys.None;
		}

		/// <summary>
		/// Assigns a key to an action (Keys.None clears it); a key runs one action per section, so
		/// the action that had the key in the same section loses it.
		/// </summary>
		public void SetActionKey(Action action, Keys key)
		{
			if (reservedKeys.ContainsKey(action)) return;
			lock (Items)
			{
				Items.RemoveAll(X => X.Action == action || (key != Keys.None && X.Key == key && GetSection(X.Action) == GetSection(action)));
				if (key != Keys.None) Items.Add(new ShortcutRec() { Action = action, Key = key });
			}
			ShortcutsChanged?.Invoke(this, new PropertyChangedEventArgs(action.ToString()));
		}

		/// <summary>
		/// The action of a key in a window of the given sections, or None.
		/// </summary>
		public Action GetKeyAction(Section[] sections, Keys key)
		{
			if (key == Keys.None) return Action.None;
			foreach (var r in reservedKeys)
				if (r.Value == key) return r.Key;
			lock (Items)
			{
				foreach (ShortcutRec rec in Items)
				{
					if (rec.Key != key) continue;
					Section s = GetSection(rec.Action);
					if (everywhere.Contains(s) || (sections != null && sections.Contains(s))) return rec.Action;
				}
			}
			return Action.None;
		}

		/// <summary>
		/// A key that can serve as a shortcut: a function key, or a key with Ctrl or Alt.
		/// </summary>
		public static bool ValidMTKey(Keys key)
		{
			Keys code = key & Keys.KeyCode;
			if (code == Keys.None || code == Keys.ControlKey || code == Keys.ShiftKey || code == Keys.Menu) return false;
			if (code >= Keys.F1 && code <= Keys.F24) return true;
			return (key & (Keys.Control | Keys.Alt)) != 0;
		}

		/// <summary>
		/// The key as the user reads it ("Ctrl+B"); no key gives "" (or "None" with showNone).
		/// </summary>
		public static string GetKeyDisplay(Keys key, bool showNone = false)
		{
			if ((key & Keys.KeyCode) == Keys.None) return showNone ? "None" : "";
			return (string)TypeDescriptor.GetConverter(typeof(Keys)).ConvertTo(key, typeof(string));
		}

		public static bool TryGetShortcutDisplayString(Keys key, out string display)
		{
			display = GetKeyDisplay(key);
			return !string.IsNullOrEmpty(display);
		}

		/// <summary>
		/// A control's tooltip with the shortcut of its action after it, as "Buy (Ctrl+B)".
		/// </summary>
		public static string GetRibbonToolTip(Action action, string toolTip)
		{
			string display;
			Keys key = MTSettings.KeyboardShortcuts?.GetActionKey(action) ?? Keys.None;
			if (!TryGetShortcutDisplayString(key, out display)) return toolTip;
			return string.IsNullOrWhiteSpace(toolTip) ? display : $"{toolTip} ({display})";
		}
	}
}

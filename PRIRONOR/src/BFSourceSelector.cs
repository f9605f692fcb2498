using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// Picks a backfill source among the sites that serve backfill (historical backfill with
	/// hist): for one request (GetBFSource) or as the default (ChangeDefaultBFSource).
	/// </summary>
	public static class BFSourceSelector
	{
		/// <summary>
		/// A selector is open; a second one is not opened meanwhile.
		/// </summary>
		public static bool ShowingSelector { get; private set; }

		private class Choice
		{
			public string SiteID;
			public bool Tick;
		}

		private static List<TilePopupItem> Choices(bool allowTick, bool hist)
		{
			var items = new List<TilePopupItem>();
			var sites = MTSettings.CurrentApp.GetSiteList(hist ? StreamerSymbolSubType.BackfillHIST : StreamerSymbolSubType.Backfill);
			foreach (SiteSettingsGeneric site in sites.OrderBy(X => X.Name))
			{
				items.Add(new TilePopupItem(site.Name ?? site.ID, new Choice() { SiteID = site.ID }, Color.Empty, Color.Empty));
				if (allowTick && !hist && site.Supports(StreamerSymbolSubType.BackfillTICK))
					items.Add(new TilePopupItem((site.Name ?? site.ID) + " (ticks)", new Choice() { SiteID = site.ID, Tick = true }, Color.Empty, Color.Empty));
			}
			return items;
		}

		private static Form Show(Control owner, string title, Point location, List<TilePopupItem> items, Action<Choice> onChoice)
		{
			if (ShowingSelector) return null;
			Form host = TilePopupUC.ShowTilePopup(owner, title, location, "BFSOURCE", items, payload =>
			{
				if (payload is Choice c) onChoice(c);
			});
			if (host != null)
			{
				ShowingSelector = true;
				host.FormClosed += (s, e) => ShowingSelector = false;
			}
			return host;
		}

		/// <summary>
		/// Asks for the source of one backfill; the action gets the site, whether ticks were asked
		/// for, and hist.
		/// </summary>
		public static Form GetBFSource(Control owner, string currentSourceID, Point location, bool allowTick, Action<string, bool, bool> onSelect, bool hist)
		{
			return Show(owner, hist ? "Historical backfill from" : "Backfill from", location, Choices(allowTick, hist), c => onSelect?.Invoke(c.SiteID, c.Tick, hist));
		}

		/// <summary>
		/// Changes the default (historical) backfill source.
		/// </summary>
		public static Form ChangeDefaultBFSource(Control owner, Point location, bool hist)
		{
			return Show(owner, hist ? "Default historical backfill source" : "Default backfill source", location, Choices(false, hist), c =>
			{
				if (hist) MTSettings.DefaultHistBackfillSourceID = c.SiteID;
				else MTSettings.DefaultBackfillSourceID = c.SiteID;
			});
		}
	}
}

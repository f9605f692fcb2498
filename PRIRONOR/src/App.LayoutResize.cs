using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Web.WebView2.WinForms;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
  public partial class App : IActionQueue, IMainApp
  {

    #region CPT Layouts

    public MTConfigList<MTLayoutBase> Layout_Resize
    (
      LayoutConfig layoutConfig,
      Screen targetScreen,
      bool? showRibbon = null,
      bool? minRibbon = null,
      bool  resetSources = false
     )
    {
      if (layoutConfig == null)
        return null;

      if (targetScreen == null)
        targetScreen = Screen.PrimaryScreen;

      // With no saved screen list, the target screen is also used as the old screen, so the move
      // is 0 and the scale is 1.
      MTScreen  oldScreen = null;
      if ((layoutConfig.AllScreens == null) || (layoutConfig.AllScreens.Count == 0))
        oldScreen = targetScreen.GetMTScreen();
      else
        oldScreen = layoutConfig.FindPrimaryScreen();

      var  layout = layoutConfig.CurrentLayout;
      string  srceID = layoutConfig.PreferredSourceID;

      var  newlayout = new MTConfigList<MTLayoutBase>();

      int  moveX = targetScreen.WorkingArea.X - oldScreen.WorkingArea.X;
      int  moveY = targetScreen.WorkingArea.Y - oldScreen.WorkingArea.Y;
      // Ratios of the working-area sizes. Example: a saved width of 1920 on a target of 2560 gives
      // a scaleX of about 1.333. If the saved area has zero width or height, the double division
      // yields infinity or NaN rather than throwing.
      double  scaleX = (double)targetScreen.WorkingArea.Width / (double)oldScreen.WorkingArea.Width;
      double  scaleY = (double)targetScreen.WorkingArea.Height / (double)oldScreen.WorkingArea.Height;
      string  l2SourceID = MTSettings.LastL2SourceID;
      string  l1SourceID = MTSettings.LastL1SourceID;
      if (String.IsNullOrWhiteSpace(l2SourceID))
      {
        var  l1Site = MTSettings.CurrentApp.GetSite(l1SourceID);
        if (l1Site?.Supports(StreamerSymbolSubType.MarketDepth) == true)
          l2SourceID = l1SourceID;  // fallback for no depth defined and L1/2 combined with depth
      }

      string  bestL1src = null, bestL2src = null;
      List<string>  srseldIDs = srceID?.Split(new char[]{ '|' }, StringSplitOptions.RemoveEmptyEntries)?.ToList();
      if (srseldIDs != null)
      {
        // Prefer to use the L1/2 or L1 source if available
        if (srseldIDs.Contains(l1SourceID))
          bestL1src = l1SourceID;
        else{
          // L1 live data sources - only look for an alternative site if L1/2 is not available...
          foreach (var src in srseldIDs)
          {
            if (src == "CRYPTO")  // Cryptocurrencies
            {
              foreach (var id in MTSettings.CryptoSiteIDs)
              {
                if (MTSettings.Sites.ContainsKey(id))
                {
                  bestL1src = id;
                  break;
                }
              }
              // First() throws if CryptoSiteIDs is empty. Here the first ID is taken even though
              // no site for it is configured.
              if (bestL1src == null)
                bestL1src = MTSettings.CryptoSiteIDs.First();  // use a default
            }
            else if (MTSettings.Sites.ContainsKey(src))
            {
              bestL1src = src;
              break;
            }
          }
        }

        // When the chosen L1 site also supports depth, it serves as the depth source and the depth
        // search below is skipped.
        var  srceIDsl2 = GetSite(bestL1src)?.Supports(StreamerSymbolSubType.MarketDepth) == true ? bestL1src : null;  // a L1/2 source is already specified; prefer this

        if (srceIDsl2 == null)
        {
          // DEPTH live data sources (only look for if not available on L1)
          if (srceIDsl2 == null)
            if (srseldIDs.Contains(l2SourceID))
              srceIDsl2 = l2SourceID;
            else
              foreach (var src in srseldIDs)
              {
                if (src == "CRYPTO")  // Cryptocurrencies
                {
                  foreach (var id in MTSettings.CryptoSiteIDs)
                  {
                    if (MTSettings.Sites.ContainsKey(id) && GetSite(id)?.Supports(StreamerSymbolSubType.MarketDepth) == true)
                    {
                      srceIDsl2 = id;
                      break;
                    }
                  }
                  // Second pass: accept any crypto ID whose site supports depth, even if it is not
                  // in Sites.
                  if (srceIDsl2 == null)
                    foreach (var id in MTSettings.CryptoSiteIDs)
                    {
                      if (GetSite(id)?.Supports(StreamerSymbolSubType.MarketDepth) == true)
                      {
                        srceIDsl2 = id;
                        break;
                      }
                    }
                }
                else if (MTSettings.Sites.ContainsKey(src))
                {
                  srceIDsl2 = src;
                  break;
                }
              }
        }

        // The values found here override the last-used L1 and L2 IDs only when a match was found.
        if (bestL1src != null)
          l1SourceID = bestL1src;
        if (srceIDsl2 != null)
          l2SourceID = srceIDsl2;
      }

      string  chartSiteID = null;
      var  sortedTrSites = MTSettings.TradeSites.Values.OrderByDescending(site => site.LastUsed).ToList();

      if (srseldIDs != null)
      {
        // Trading Sites (no depth; just look for a match in the available list)
        if (srseldIDs.Contains(MTTradeManager.GetSiteIDFromKey(MTSettings.DefaultTradeAccountKey)) && MTSettings.ValidateAccountKey())
          chartSiteID = MTSettings.DefaultTradeAccountKey;
        else {
          // The chosen L1 source is moved to the front so its trade site is tried first for an
          // account.
          srseldIDs.Remove(l1SourceID);
          srseldIDs.Insert(0, l1SourceID);
          foreach (var siteID in srseldIDs)
          {
            // The sorted list is searched rather than the dictionary, as the inline comment
            // explains, and it puts the most recently used site first for each ID.
            var  site = sortedTrSites.FirstOrDefault(X => X.SiteID == siteID);  // have to use the list because site values in dictionary will not get updated
            if (site != null && !site.Hide && site.Accounts != null)
            {
              foreach (var act in site.Accounts)
                if (act.Enabled && MTSettings.ValidateAccountKey(act.AccountKey))
                {
                  chartSiteID = act.AccountKey;
                  break;
                }
            }
            if (!String.IsNullOrWhiteSpace(chartSiteID))
              break;  // break out of the trade site to find 'is usable account' loop once we find a usable site accounts
          }
        }
      }
      // This chain of fallbacks always leaves chartSiteID non-empty. The order is the
      // preferred-site match, then the default account, then the first enabled valid account on
      // any visible site, and finally "N/A".
      if (String.IsNullOrWhiteSpace(chartSiteID) && MTSettings.ValidateAccountKey())
        chartSiteID = MTSettings.DefaultTradeAccountKey;  // default account used last for app-wide trading; used in older layouts created with v6.3 when launched with preferred site, and nothing matched
      if (String.IsNullOrWhiteSpace(chartSiteID))
      {
        // Reset to null because the check just above treats whitespace as empty, and the later
        // null check must see no account.
        chartSiteID = null;
        foreach (var site in MTSettings.TradeSites.Values)
          if (!site.Hide && site.Accounts != null && site.Accounts.Count > 0)
          {
            foreach (var act in site.Accounts)
              if (act.Enabled && MTSettings.ValidateAccountKey(act.AccountKey))
              {
                chartSiteID = act.AccountKey;
                break;
              }
            if (!String.IsNullOrWhiteSpace(chartSiteID))
              break;  // break out of the trade site to find 'is usable account' loop once we find a usable site accounts
          }
        if (chartSiteID == null)
          chartSiteID = "N/A";
      }

      var  srcesL1pref = new List<MTLinkColor>();
      foreach (var frm in layout)
      {
        var  frc = frm.DeepClone();

        // Link colours are collected from every window before any filtering, so windows removed
        // later still count toward the group symbols.
        if (frc.SymbolLinkColor != MTLinkColor.None)
          srcesL1pref.Add(frc.SymbolLinkColor);

        // The translation runs first so the scaling step below measures offsets from the target
        // working area, not the saved one.
        frc.WinPlacement.normalPosition.Left += moveX;
        frc.WinPlacement.normalPosition.Right += moveX;
        frc.WinPlacement.normalPosition.Top += moveY;
        frc.WinPlacement.normalPosition.Bottom += moveY;

        // Offset relative to the target work area, multiplied by (scale - 1), gives the extra
        // shift for scaling. Example: Left 200 px into the area with scaleX 1.5 adds 100, so Left
        // ends 300 px in.
        int  dif = (int)((frc.WinPlacement.normalPosition.Left - targetScreen.WorkingArea.Left) * (scaleX - 1));
        int  vif = (int)((frc.WinPlacement.normalPosition.Top - targetScreen.WorkingArea.Top) * (scaleY - 1));
        frc.WinPlacement.normalPosition.Left += dif;
        frc.WinPlacement.normalPosition.Right += dif;
        frc.WinPlacement.normalPosition.Top += vif;
        frc.WinPlacement.normalPosition.Bottom += vif;

        // Size is scaled after the position has moved, so the window keeps its position relative
        // to the new working area. Example: a scale of 1.5 turns a width of 400 into 600. The cast
        // truncates.
        frc.WinPlacement.normalPosition.Width = (int)(frc.WinPlacement.normalPosition.Width * scaleX);
        frc.WinPlacement.normalPosition.Height = (int)(frc.WinPlacement.normalPosition.Height * scaleY);
        if (showRibbon != null)
          frc.RibbonShown = showRibbon.Value;

        if (minRibbon != null)
          frc.RibbonMinimized = minRibbon.Value;

        if (frc is MTLayoutChart && ((frc as MTLayoutChart).Flags & ChartLayoutFlags.ShowZVR) != 0)
        {
          var  boxes = (frc as MTLayoutChart).DragBoxes;
          if (boxes != null)
            foreach (var box in boxes)
            {
              if (box.BoxType == ChartDragItemType.ZVRBox)
              {
                // Keeps the ZVR box horizontally centred on the scaled width, less 10 px. Example:
                // a width of 810 gives x = 400.
                box.Location = new Point(((frc as MTLayoutChart).WinPlacement.normalPosition.Width - 10) / 2, box.Location.Y);  // ZVRHBar will have the same /Left margin/ with the new width, even though it's scaled
              }
            }
        }

        // Reset Symbol/Sources?
        if (resetSources)
        {
          if ((frc as MTLayoutPortfolio) != null)
          {
            // The INDEXPORT portfolio keeps its symbol, because it is re-bound by ID after the
            // loop.
            if ((frc as MTLayoutPortfolio).StrSymbol != "INDEXPORT")
              (frc as MTLayoutPortfolio).Symbol = null;
            (frc as MTLayoutPortfolio).ScanInfo = null;
            if ((frc as MTLayoutPortfolio).IndexPanelLayout != null)
              (frc as MTLayoutPortfolio).IndexPanelLayout.StreamerID = null;
          }
          else if ((frc as MTLayoutLevelII) != null)
            (frc as MTLayoutLevelII).StreamerID = l2SourceID;
          else if ((frc as MTLayoutCustDepth) != null)
            (frc as MTLayoutCustDepth).StreamerID = l2SourceID;
          else if ((frc as MTLayoutDOM) != null)
            (frc as MTLayoutDOM).StreamerID = l2SourceID;
          else if ((frc as MTLayoutOptionChain) != null)
            (frc as MTLayoutOptionChain).StreamerID = l1SourceID;
          else if ((frc as MTLayoutOptionRisk) != null)
            (frc as MTLayoutOptionRisk).StreamerID = l1SourceID;
          else if ((frc as MTLayoutTradeTicket) != null)
            (frc as MTLayoutTradeTicket).NodeID = MTContentWindow.GenerateStoredID(frc.Type, chartSiteID, frc.InstanceID);
          else if ((frc as MTLayoutTradeAccountView) != null)
          {
            (frc as MTLayoutTradeAccountView).NodeID = MTContentWindow.GenerateStoredID(frc.Type, chartSiteID, frc.InstanceID);
            frc.Symbol = new MTSymbol(chartSiteID);
          }

          // This runs after the type chain, so a trade ticket or account view also gets its
          // AccountKey set.
          if ((frc as MTLayoutTradeBase) != null)
            (frc as MTLayoutTradeBase).AccountKey = chartSiteID;
        }
        else if (frc is MTLayoutTradeBase && MTSettings.GetTradeAccountByKey((frc as MTLayoutTradeBase).AccountKey) == null)
          (frc as MTLayoutTradeBase).AccountKey = chartSiteID;

        newlayout.Add(frc);
      }

      // Create Color Link Source Symbols for new Layout
      if (resetSources)
      {
        // Portfolio windows are matched by window type. The foreach below casts each match to
        // MTLayoutPortfolio.
        var  pflist = newlayout.FindAll(X => X.Type == typeof(PortfolioWindow));
        var  ports = MTSettings.Portfolios.Values.OrderByDescending(port => port.LastUsed).ToList();

        // if there is an 'indexport' portfolio being used, could take the symbol from there
        bool  hasindx = pflist.Exists(X => X.StrSymbol == "INDEXPORT");
        if (hasindx)  // either add or retrieve from all the portfolios if it doesn't currently exist in list
        {
          // INDEXPORT is taken out of the candidate list so it is never handed to an ordinary
          // portfolio window.
          if (MTSettings.Portfolios.ContainsKey("INDEXPORT"))
            ports.Remove(MTSettings.Portfolios["INDEXPORT"]);
          else
          {
            var  indexPort = new PortfolioSimple("*** Indexes ***");
            indexPort.PortID = "INDEXPORT";  // must match with MTLayoutPortfolio.cs method called!
            MTSettings.Portfolios.Add(indexPort);
          }
        }

        foreach (MTLayoutPortfolio pf in pflist)
        {
          PortfolioBase  newPort = null;
          if (pf.StrSymbol == "INDEXPORT")
            newPort = MTSettings.Portfolios["INDEXPORT"];  // must match with MTLayoutPortfolio.cs!
          else
          {
            // Each portfolio window gets a different portfolio, because a used one is removed from
            // ports. Once all are used, any further windows get none and are dropped.
            newPort = ports.FirstOrDefault(X => X.StreamerID == l1SourceID);  // matches on source id
            if (newPort == null && srseldIDs?.Contains("CRYPTO") == true)
              newPort = ports.FirstOrDefault(X => MTSettings.CryptoSiteIDs.Contains(X.StreamerID));  // crypto match; port not saved to layout config file if C1CryptoSiteStream, so won't detect it as a streamer match
            if (newPort == null)
              newPort = ports.FirstOrDefault();  // default to first port
            if (newPort != null)
            {
              // The display type is applied before the portfolio is used, as the inline comment
              // explains.
              newPort.QuotesActive = true;
              if (pf.layoutResetPortDisplayType != null)
                newPort.DisplayType = pf.layoutResetPortDisplayType.Value; // portfolio's are a special case, as they must be set to enable streamer, so save display type here prior to confirming config will be used
              pf.Symbol = new MTSymbol(newPort.PortID);
              if (pf.IndexPanelLayout != null)
                pf.IndexPanelLayout.StreamerID = newPort.StreamerID;
            }
          }

          if (newPort == null)
            newlayout.Remove(pf); // do not use this window (no portfolio)
          else
            ports.Remove(newPort);
        }
      }

      // Give each color link group without a symbol one taken from the portfolios
      srcesL1pref = srcesL1pref.Distinct().ToList();
      if (srcesL1pref.Count > 0)
      {
        List<string>  symlist = new List<string>();
        if (MTSettings.Portfolios.Count > 0)
        {
          foreach (var port in MTSettings.Portfolios.Values)
          {
            bool  added = false;
            var  syms = port.GetSymbols(false);
            if (syms != null)
            {
              foreach (var item in syms)
              {
                if (item.IsCash || item.IsSeparator)
                  continue;
                if (!symlist.Contains(item.Symbol))
                {
                  added = true;
                  symlist.Add(item.Symbol);
                  // Because symlist.Count grows from 1, this also ends the inner loop once fewer
                  // symbols than portfolios have been collected. So each portfolio usually adds at
                  // most one new symbol.
                  if (symlist.Count >= srcesL1pref.Count || symlist.Count < MTSettings.Portfolios.Count)
                    break;
                }
              }
              if (added && symlist.Count >= srcesL1pref.Count)
                break;
            }
          }
        }
        // With no usable portfolio symbols, every link group gets this one symbol.
        if (symlist.Count == 0)
          symlist.Add("AAPL");

        int  symIdx = 0;
        foreach (var color in srcesL1pref)
        {
          var  grpsym = MTSettings.SymbolLinkMgr.GetGroupSymbol(color);
          if (grpsym == null)
          {
            // Only groups with no symbol get one, in order. The index is clamped, so when symbols
            // run short the last one is reused.
            MTSettings.SymbolLinkMgr.SetGroupSymbol(color, new MTSymbol(symlist[Math.Min(symlist.Count - 1, symIdx)]), "Layout_Resize");
            symIdx++;
          }
        }

      }

      // Set Chart Preferences if not set
      MTLayoutChart  chartIntra = null, chartHist = null;
      foreach (var lay in newlayout)
      {
        var  chrt = lay as MTLayoutChart;
        if (chrt == null)
          continue;
        // Repeats the ZVR centring on the final layout, using the already-scaled width.
        if ((chrt.Flags & ChartLayoutFlags.ShowZVR) != 0)
        {
          var  boxes = chrt.DragBoxes;
          if (boxes != null)
            foreach (var box in boxes)
            {
              if (box.BoxType == ChartDragItemType.ZVRBox)
              {
                box.Location = new Point((chrt.WinPlacement.normalPosition.Width - 10) / 2, box.Location.Y);  // ZVRHBar will have the same /Left margin/ with the new width, even though it's scaled
              }
            }
        }

        // Only the first historical chart and the first intraday chart found are kept. A class
        // name matching "Hist" is never tested for "Intraday".
        if (chartHist == null && chrt.ClassType.Contains("Hist"))
          chartHist = chrt;
        else if (chartIntra == null && chrt.ClassType.Contains("Intraday"))
          chartIntra = chrt;
      }

      // A default is saved only when none exists. It is stored as a clone, so later edits to the
      // layout entry do not change it.
      if (chartIntra != null && !MTSettings.HasFormDefault(MTContentWindow.GenerateDefaultStoredID(typeof(ChartWindowIntraday))))
        MTSettings.SaveFormDefault(chartIntra.DeepClone());

      if(chartHist != null && !MTSettings.HasFormDefault(MTContentWindow.GenerateDefaultStoredID(typeof(ChartWindowHist))))
        MTSettings.SaveFormDefault(chartHist.DeepClone());

      return newlayout;
    }

    #endregion

  }
}

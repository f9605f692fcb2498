/*
 * Implements the alert popup window. Before it is shown, it reads the button flags of its alert
 * event and adds one button per set flag, with tooltips that name the alert symbol. Icon buttons
 * go along a bottom panel, and labelled buttons are stacked in a right-hand panel. Every button
 * click goes to one handler, which reports the button name through OnUserAction; LINK and
 * OpenPortList may first ask the user to pick a link color or a portfolio from a context menu. Two
 * static delegates, shared by all windows, supply the link groups in use and the portfolios for a
 * symbol, while the portfolio list and its menu are built once per window and reused.
 */
using System;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using C1.Win.C1Input;
using C1.Win.C1SuperTooltip;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PRIRONOR.TaskbarNotifier
{
    public class TBNotifyWinAlert : TBNotifyWinBase
    {
        private C1.Win.C1SuperTooltip.C1SuperTooltip c1SuperTooltip1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Shared by every alert window; maps a symbol to key/value pairs for the portfolio menu.
        /// When it is unset, the OpenPortList button does nothing.
        /// </summary>
        public static Func<string, List<KeyVal>> GetPortfolios;
        /// <summary>
        /// Shared by every alert window and called on each LINK click, so the choices reflect the
        /// groups in use at that moment.
        /// </summary>
        public static Func<List<MTLinkColor>> GetUsedLinkGroups;

        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Panel panelRight;

        public TBNotifyWinAlert()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cached result of GetPortfolios. It is filled on first need by either the click handler
        /// or PopulatePortListMenu and is not refreshed for the life of the window.
        /// </summary>
        private List<KeyVal> PortList = null;

        private MTThemedContextMenu _openPortListMenu = null;

        /// <summary>
        /// Next free x in panelBottom. It starts with a 5-pixel margin and grows by each button's
        /// width plus a 2-pixel gap.
        /// </summary>
        private int panelBottomNextXLocation = 5;
        /// <summary>
        /// Next free y in panelRight; each right-side button is placed here, and the value grows by
        /// that button's height.
        /// </summary>
        private int panelRightNextYLocation = 0;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelRight = new System.Windows.Forms.Panel();
            this.c1SuperTooltip1 = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
            this.SuspendLayout();
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.Transparent;
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 77);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(350, 23);
            this.panelBottom.TabIndex = 0;
            // 
            // panelRight
            // 
            this.panelRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRight.BackColor = System.Drawing.Color.Transparent;
            this.panelRight.Location = new System.Drawing.Point(290, 26);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(60, 74);
            this.panelRight.TabIndex = 1;
            // 
            // c1SuperTooltip1
            // 
            this.c1SuperTooltip1.AutoPopDelay = 6000;
            this.c1SuperTooltip1.Font = new System.Drawing.Font("Tahoma", 8F);
            this.c1SuperTooltip1.InitialDelay = 400;
            // 
            // TBNotifyWinAlert
            // 
            this.ClientSize = new System.Drawing.Size(350, 100);
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.panelBottom);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "TBNotifyWinAlert";
            this.ResumeLayout(false);

        }

        public override void InitShow()
        {
            InitAlertButtons(); // do this before the InitShow causes it to become visible
            base.InitShow();
        }

        /// <summary>
        /// Builds buttons from the event's AlertButtons flags. Only alert events carry flags, so
        /// any other event leaves both panels as designed. Errors are logged at medium severity and
        /// not shown, so a failure leaves the window with some or no buttons instead of blocking
        /// it.
        /// </summary>
        private void InitAlertButtons()
        {
            try
            {
                if (!(NotifyEvent is TBNotifyEventAlert))
                    return;

                AlertButtonEnum e = (NotifyEvent as TBNotifyEventAlert).AlertButtons;

                // if there is nothing to show - just kick of
                if ((e & AlertButtonEnum.All) == 0)
                {
                    panelBottom.Visible = false;
                    panelRight.Visible = false;
                    return;
                }

                panelBottom.SuspendLayout();
                panelBottom.Visible = true;
                panelRight.SuspendLayout();
                panelRight.Visible = true;
                // This value never changes. Clear, Edit, Disable, Delete and Link therefore get
                // null text and are sized from their icon alone, while Trade, News, Chart and Port
                // always show text.
                bool noText = true;

                // Enum.GetValues returns members sorted by value. Buttons are therefore created
                // and laid out in flag-value order, whatever order the flags were combined in.
                AlertButtonEnum[] buttons = (AlertButtonEnum[])Enum.GetValues(typeof(AlertButtonEnum));

                foreach(AlertButtonEnum buttonAlert in buttons)
                {
                    // Skips any member whose bits are not all set in e. A zero member, or a
                    // combined member such as All when all its bits are set, passes this test but
                    // matches no case below, so it adds nothing.
                    if ((e & buttonAlert) != buttonAlert)
                        continue;

                    switch(buttonAlert)
                    {
                        case AlertButtonEnum.Clear:
                            {
                                // With null text, the width is the icon width plus 10. For
                                // example, a 16-pixel icon gives 26 and moves the next bottom x
                                // from 5 to 33.
                                C1Button btnClear = CreateSidebarButton(buttonAlert, noText ? null : "&Clear", Resources.buttonClear);
                                c1SuperTooltip1.SetToolTip(btnClear, string.Format("Clear this alert for {0}", AlertSymbol));
                                panelBottom.Controls.Add(btnClear);
                            }
                            break;

                        case AlertButtonEnum.Edit:
                            {
                                C1Button btnEdit = CreateSidebarButton(buttonAlert, noText ? null : "&Edit", Resources.buttonEdit);
                                c1SuperTooltip1.SetToolTip(btnEdit, "Edit this alert");
                                panelBottom.Controls.Add(btnEdit);
                            }
                            break;

                        case AlertButtonEnum.Disable:
                            {
                                C1Button btnDisable = CreateSidebarButton(buttonAlert, noText ? null : "Disable", Resources.buttonDisable);
                                c1SuperTooltip1.SetToolTip(btnDisable, "Disable this alert");
                                panelBottom.Controls.Add(btnDisable);
                            }
                            break;

                        case AlertButtonEnum.Delete:
                            {
                                C1Button btnDelete = CreateSidebarButton(buttonAlert, noText ? null : "Delete", Resources.buttonDelete);
                                c1SuperTooltip1.SetToolTip(btnDelete, "Delete this alert entirely");
                                panelBottom.Controls.Add(btnDelete);
                            }
                            break;

                        case AlertButtonEnum.LINK:
                            {
                                C1Button btnLink = CreateSidebarButton(buttonAlert, noText ? null : "&Link", Resources.buttonLink);
                                c1SuperTooltip1.SetToolTip(btnLink, string.Format("Set {0} as the link symbol for a particular color group", AlertSymbol));
                                panelBottom.Controls.Add(btnLink);
                            }
                            break;

                        case AlertButtonEnum.TRADE:
                            {
                                // Trade is the only bottom button that is always labelled; its
                                // width is the measured text plus 7, plus the icon width.
                                C1Button btnTrade = CreateSidebarButton(buttonAlert, "&TRADE", Resources.buttonTrade);
                                c1SuperTooltip1.SetToolTip(btnTrade, string.Format("Open a Trade Ticket for {0}", AlertSymbol));
                                panelBottom.Controls.Add(btnTrade);
                            }
                            break;

                        case AlertButtonEnum.OpenNEWS:
                            {
                                // The news icon is scaled to 16×16 first. CreateSidebarButton then
                                // forces every right-panel button to 60 pixels wide and stacks it
                                // under any earlier one.
                                C1Button btnOpenNEWS = CreateSidebarButton(buttonAlert, "&News", Resources.buttonNews.Resize(16, 16), true);
                                c1SuperTooltip1.SetToolTip(btnOpenNEWS, string.Format("Open News for {0}", AlertSymbol));
                                panelRight.Controls.Add(btnOpenNEWS);
                            }
                            break;

                        case AlertButtonEnum.OpenCHART:
                            {
                                C1Button btnOpenCHART = CreateSidebarButton(buttonAlert, "&Chart", Resources.buttonChart, true);
                                c1SuperTooltip1.SetToolTip(btnOpenCHART, string.Format("Open an Intraday Chart for {0}", AlertSymbol));
                                panelRight.Controls.Add(btnOpenCHART);
                            }
                            break;

                        // Both flags share one look, but each button's Tag keeps its own flag. A
                        // click on an OpenPort button takes the default branch, while OpenPortList
                        // may show a menu, and with both flags set two identical-looking buttons
                        // appear.
                        case AlertButtonEnum.OpenPort:
                        case AlertButtonEnum.OpenPortList:
                            {
                                C1Button btnOpenPORT = CreateSidebarButton(buttonAlert, "&Port.", Resources.buttonPortfolio, true);
                                c1SuperTooltip1.SetToolTip(btnOpenPORT, string.Format("Open the Portfolio/Watchlist that contains {0}", AlertSymbol));
                                panelRight.Controls.Add(btnOpenPORT);
                            }
                            break;
                    }
                }

                panelBottom.ResumeLayout(false);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex, null);
            }
        }

        /// <summary>
        /// Null when the event is not an alert, and string.Format then renders it as empty text in
        /// the tooltips.
        /// </summary>
        public string AlertSymbol
        {
            get { return (NotifyEvent is TBNotifyEventAlert) ? (NotifyEvent as TBNotifyEventAlert).Symbol : null; }
        }

        /// <summary>
        /// Makes a flat button tagged with its flag and wired to AlertButton_Click, sizes it from
        /// its text and icon, and places it by advancing the matching panel cursor. The caller adds
        /// the button to the panel, but the cursor moves on every call.
        /// </summary>
        private C1Button CreateSidebarButton(AlertButtonEnum buttonType, string text, Image icon, bool isRight = false)
        {
            C1Button btn = new C1Button
            {
                Name = "Alert" + buttonType.ToString()
            };

            int width = 40;

            // calculate the width of the text if text is provided
            if (!string.IsNullOrEmpty(text))
                width = 7 + btn.MeasureString(text.Replace("&", ""), width);

            // add the value or remove the placeholder
            btn.Text = text;

            // if image provided - align it
            if (icon != null)
            {
                btn.ImageAlign = ContentAlignment.MiddleLeft;
                btn.TextAlign = ContentAlignment.MiddleRight;
                btn.Image = icon;

                // calculate iamge space
                if (string.IsNullOrWhiteSpace(text))
                    width = icon.Width + 10;
                else
                    width += icon.Width;
            }
            else
                width += 5;

            btn.FlatAppearance.BorderSize = 0;
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(154, 128, 62);
            btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 238, 194);
            btn.Size = new Size(width, 22);
            btn.TabIndex = 1;
            btn.UseVisualStyleBackColor = true;
            btn.Tag = buttonType;
            btn.Click += new EventHandler(AlertButton_Click);
            btn.VisualStyle = C1.Win.C1Input.VisualStyle.Office2010Black;
            btn.VisualStyleBaseStyle = C1.Win.C1Input.VisualStyle.Office2010Black;

            // Right-panel buttons all become 60 wide and stack at y 0, 22 and 44 for a height of
            // 22. Bottom buttons sit at y 0, with x advancing by width plus 2.
            if (isRight)
            {
                btn.Location = new Point(0, panelRightNextYLocation);
                btn.Size = new Size(60, btn.Height);
                panelRightNextYLocation += btn.Height;
            }
            else
            {
                btn.Location = new Point(panelBottomNextXLocation, 0);
                panelBottomNextXLocation += btn.Width + 2;
            }

            return btn;
        }

        /// <summary>
        /// Dispatches a click by the flag in the sender's Tag, and a sender without such a Tag is
        /// ignored. Most flags go straight to OnUserAction with no argument, while LINK and
        /// OpenPortList first resolve a color or a portfolio. Errors are logged and shown to the
        /// user.
        /// </summary>
        private void AlertButton_Click(object sender, EventArgs e)
        {
            try
            {
                Control c = sender as Control;

                if (!(c.Tag is AlertButtonEnum))
                    return;

                AlertButtonEnum button = (AlertButtonEnum)c.Tag;

                switch (button)
                {
                    /* doesn't require any special handling */
                    default:
                        {
                            OnUserAction(button.ToString(), null);
                        }
                        break;

                    case AlertButtonEnum.LINK:
                        {
                            // first, see how many link colors are in use
                            MTThemedContextMenu m = new MTThemedContextMenu();
                            // LinkItem_Click accepts either a menu item or a bare color as sender.
                            // A single group in use therefore skips the menu and is reported
                            // directly.
                            MTLinkColor determinedColor = PopulateLinkMenu(m, new EventHandler(LinkItem_Click));

                            // PopulateLinkMenu returns a colour only when exactly one group is in
                            // use. Otherwise it returns None and the menu holds the choices,
                            // which may be empty if no groups are in use.
                            if (determinedColor != MTLinkColor.None)
                                LinkItem_Click(determinedColor, EventArgs.Empty);
                            else
                            // there are more than one - show the selection menu
                            {
                                m.SkinIt();
                                // The menu is skinned, then opens above and to the left of a point
                                // at the button's right edge.
                                m.Show(c, new Point(c.Width, 0), ToolStripDropDownDirection.AboveLeft);
                            }
                        }
                        break;

                    case AlertButtonEnum.OpenPortList:
                        {
                            // Fetched lazily and kept for later clicks. A non-alert event, a blank
                            // symbol or an unset GetPortfolios ends the click silently.
                            if (PortList == null)
                            {
                                if (GetPortfolios == null || !(NotifyEvent is TBNotifyEventAlert) || string.IsNullOrWhiteSpace((NotifyEvent as TBNotifyEventAlert).Symbol))
                                    return;

                                PortList = GetPortfolios((NotifyEvent as TBNotifyEventAlert).Symbol);
                            }

                            if (PortList == null || PortList.Count == 0)
                                return;

                            // A single portfolio is reported directly with the whole KeyVal as the
                            // argument. A menu choice reports only the key string, through
                            // PortItem_Click.
                            if (PortList.Count == 1)
                                OnUserAction(button.ToString(), PortList[0]);
                            else
                                // show the portfolio list here
                                PortListMenu.Show(c, new Point(c.Width, 0), ToolStripDropDownDirection.AboveLeft);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }

        /// <summary>
        /// Builds the menu on first access and re-skins it on every access. The field is assigned
        /// before PopulatePortListMenu runs, so the nested PortListMenu read inside that call
        /// returns the new menu instead of building another.
        /// </summary>
        public MTThemedContextMenu PortListMenu
        {
            get
            {
                if (_openPortListMenu == null)
                {
                    _openPortListMenu = new MTThemedContextMenu();
                    PopulatePortListMenu(PortListMenu, new EventHandler(PortItem_Click));
                }

                return _openPortListMenu.SkinIt();
            }
        }

        /// <summary>
        /// Clears the menu and adds one item per portfolio, showing V and using K as both the item
        /// name and its Tag. It fetches PortList itself if the click handler has not done so
        /// already. Errors are only logged, which can leave the menu partly filled or empty.
        /// </summary>
        private void PopulatePortListMenu(ContextMenuStrip menu, EventHandler itemClickHandler)
        {
            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"{nameof(TBNotifyWinAlert)} - PopulatePortListMenu STARTING", "~INF~");
            try
            {
                ToolStripMenuItem item = null;
                menu.Items.Clear();

                if (PortList == null)
                {
                    if (GetPortfolios == null || !(NotifyEvent is TBNotifyEventAlert) || string.IsNullOrWhiteSpace((NotifyEvent as TBNotifyEventAlert).Symbol))
                        return;

                    PortList = GetPortfolios((NotifyEvent as TBNotifyEventAlert).Symbol);
                }

                foreach (KeyVal kv in PortList)
                {
                    item = new ToolStripMenuItem(kv.V, null, itemClickHandler, kv.K)
                    {
                        Tag = kv.K
                    };

                    menu.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
            finally
            {
                if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"{nameof(TBNotifyWinAlert)} - PopulatePortListMenu FINISHED", "~INF~");
            }
        }

        /// <summary>
        /// Reports the key stored in the chosen item's Tag; a blank key is ignored.
        /// </summary>
        private void PortItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is ToolStripMenuItem)
                {
                    string itemValue = (string)(sender as ToolStripMenuItem).Tag;

                    if (string.IsNullOrWhiteSpace(itemValue))
                        return;

                    OnUserAction(AlertButtonEnum.OpenPortList.ToString(), itemValue);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }

        /// <summary>
        /// Clears the menu, then returns the only color when exactly one link group is in use.
        /// Otherwise it adds one item per color, with its enum text and a pin image drawn from the
        /// group's light and dark colors, and returns None. A color whose pin image comes back null
        /// is left out, and any exception is logged and also yields None.
        /// </summary>
        private MTLinkColor PopulateLinkMenu(ContextMenuStrip menu, EventHandler itemClickHandler)
        {
            if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"{nameof(TBNotifyWinAlert)} - PopulateLinkMenu STARTING", "~INF~");
            try
            {
                ToolStripMenuItem item = null;
                menu.Items.Clear();

                List<MTLinkColor> links = GetUsedLinkGroups();
                if (links.Count == 1)
                    return links[0];

                for (int i = 0; i < links.Count; i++)
                {
                    MTLinkColor link = links[i];

                    Image img = MTUtil.GetColoredPin(MTUtil.GetLinkLightColor(link), MTUtil.GetLinkDarkColor(link), false);

                    if (img == null)
                    {
                        continue;
                    }

                    item = new ToolStripMenuItem(link.GetEnumString(), img, itemClickHandler, link.ToString())
                    {
                        Tag = link
                    };

                    menu.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null);
            }
            finally
            {
                if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"{nameof(TBNotifyWinAlert)} - PopulateLinkMenu FINISHED", "~INF~");
            }

            return MTLinkColor.None;
        }

        /// <summary>
        /// Accepts either a menu item, whose Tag holds the color, or the color itself when
        /// AlertButton_Click resolved a single group. Any other sender is ignored.
        /// </summary>
        private void LinkItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is ToolStripMenuItem)
                {
                    OnUserAction(AlertButtonEnum.LINK.ToString(), (sender as ToolStripMenuItem).Tag);
                }
                else if (sender is MTLinkColor)
                    OnUserAction(AlertButtonEnum.LINK.ToString(), sender);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }
    }
}

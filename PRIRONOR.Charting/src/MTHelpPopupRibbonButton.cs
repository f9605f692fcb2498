/*
 * A ribbon help button shows a help icon (faded, full, or an error triangle) and, when clicked,
 * pops a balloon tooltip with HelpText at the mouse position. Hovering swaps a faded icon for the
 * full one, and leaving swaps it back. The balloon is hidden when a link in it is clicked, or when
 * the pointer leaves while HideOnMouseUp is true. A clicked link is opened through Process.Start,
 * and launch failures are logged through MTError.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using AppForms = System.Windows.Forms;

using C1.Win.C1SuperTooltip;
using Label = System.Windows.Forms.Label;
using Panel = System.Windows.Forms.Panel;
using TextBox = System.Windows.Forms.TextBox;
using System.Drawing.Design;
using System.ComponentModel;

using C1.Win.C1Ribbon;
using Size = System.Drawing.Size;
using System.Threading;

namespace PRIRONOR.Charting
{
	public class MTHelpPopupRibbonButton : RibbonButton
	{
        /// <summary>
        /// Milliseconds to wait before hiding the balloon when the hide is sent through a window's
        /// synchronization context.
        /// </summary>
        static int HIDE_DELAY = 500;

		System.Drawing.Rectangle RecBounds;
		System.Drawing.Bitmap Current;

        public bool HideOnMouseUp { get; set; } = true;

        bool _faded = true;
		bool _error = false;

		C1SuperTooltip _DescToolTip = null;
		/// <summary>
		/// True after a click has shown the balloon; cleared whenever a handler hides it or stops
		/// treating it as shown.
		/// </summary>
		bool IsShown = false;
		
		public MTHelpPopupRibbonButton()
		{
			// The starting icon follows _faded, which defaults to true; _error is false here, so
			// the error triangle is not considered.
			Current = _faded ? Properties.Resources.Help16trans : Properties.Resources.Help16;
			SmallImage = Current;

			MouseEnter += picHelp_MouseEnter;
			MouseLeave += picHelp_MouseLeave;
            Click += MTHelpPopupRibbonButton_Click;
        }

		void PicHelp_LostFocus(object sender, EventArgs e)
		{
			if (IsShown && _DescToolTip != null)
			{
				IsShown = false;
			}
		}

		void Tip_LinkClicked(object sender, C1SuperLabelLinkClickedEventArgs e)
		{
			OpenExternal(e.HRef);
			if (_DescToolTip != null)
			{
				_DescToolTip.Hide();
				IsShown = false;
			}
		}

		/// <summary>
		/// A null or whitespace path is ignored. A Win32Exception is logged at medium severity with
		/// the path, and any other exception at high severity, so a failed launch never reaches the
		/// caller.
		/// </summary>
		void OpenExternal(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return;

			try
			{
				System.Diagnostics.Process.Start(path);
			}
			catch (System.ComponentModel.Win32Exception noBrowser)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, noBrowser, $"OpenExternal: {path}");
			}
			catch (System.Exception other)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, other);
			}
		}
		
		/// <summary>
		/// Setting this also picks the icon: the error triangle wins over the faded choice, so a
		/// faded button in error still shows the triangle.
		/// </summary>
		public bool Faded
		{
			get
			{
				return _faded;
			}
			set
			{
				_faded = value;

				Current = _error ? Properties.Resources.ErrorTriangleSmall : (_faded ? Properties.Resources.Help16trans : Properties.Resources.Help16);

				SmallImage = Current;
			}
		}
		
		/// <summary>
		/// Uses the same icon rule as Faded; clearing the error restores the faded or full help
		/// icon.
		/// </summary>
		public bool Error
		{
			get
			{
				return _error;
			}
			set
			{
				_error = value;
				
				Current = _error ? Properties.Resources.ErrorTriangleSmall : (_faded ? Properties.Resources.Help16trans : Properties.Resources.Help16);
				
				SmallImage = Current;
			}
		}

		[EditorAttribute(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(UITypeEditor))]
		public string HelpText { get; set; } 

		/// <summary>
		/// Does nothing when HelpText is empty. Help text containing an anchor ("&lt;a", any case)
		/// turns HideOnMouseUp off for good, so the balloon stays up while the pointer moves to the
		/// link.
		/// </summary>
		private void MTHelpPopupRibbonButton_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(HelpText))
				return;									

			if (HelpText.ToLower().IndexOf("<a") >= 0)
				HideOnMouseUp = false;

			// The tooltip is built once and reused, so LinkClicked is subscribed only once.
			if (_DescToolTip == null)
			{
				_DescToolTip = new C1SuperTooltip();
				_DescToolTip.InitialDelay = 0;
				_DescToolTip.ReshowDelay = 700;
				_DescToolTip.AutomaticDelay = 0;
				_DescToolTip.AutoPopDelay = 50;
				_DescToolTip.HitTestVisible = true;
				_DescToolTip.IsBalloon = true;
				_DescToolTip.RoundedCorners = true;
				_DescToolTip.UseFading = true;
				_DescToolTip.Shadow = true;
				_DescToolTip.MaximumWidth = 400;
				_DescToolTip.LinkClicked += Tip_LinkClicked;
			}

			// Colours are re-read from the theme on every click, so a theme change shows up the
			// next time the balloon opens.
			_DescToolTip.BackgroundGradient = BackgroundGradient.None;
			_DescToolTip.BackColor = MTThemes.GetColor(Theme_Color.TabSelectedAreaBackgroundColor);
			_DescToolTip.ForeColor = MTThemes.GetColor(Theme_Color.TabSelectedTextColor);
			_DescToolTip.BorderColor = MTThemes.GetColor(Theme_Color.TabSelectedTextColor);
			_DescToolTip.IsBalloon = true;

			C1Ribbon ribbon = Ribbon;
			// Cursor.Position is in screen coordinates; Show places the balloon relative to the
			// ribbon, so the point is converted to ribbon client coordinates.
			Point position = ribbon.PointToClient(Cursor.Position);

			// The 99999 ms duration keeps the balloon open until a handler hides it.
			_DescToolTip.Show(HelpText, ribbon, new System.Drawing.Point(position.X, position.Y), 99999);

			IsShown = true;	
		}


        /// <summary>
        /// Walks up from the ribbon's parent to the first MTManagedWindow. If one is found, the
        /// hide is queued after HIDE_DELAY ms on that window's context under the "MTHelpPopup" tag;
        /// otherwise the balloon is hidden at once.
        /// </summary>
        private void picHelp_MouseUp(object sender, MouseEventArgs e)
		{
			if (HideOnMouseUp)
			{
				IsShown = false;
				if (_DescToolTip != null)
				{
                    AppForms.Control wind = Ribbon.Parent;
                    SynchronizationContext windsync = null;
                    while (wind != null)
                    {
                        if (wind is MTManagedWindow wndparent)
                        {
                            windsync = wndparent.GetSyncContext();
                            break;
                        }
                        wind = wind.Parent;
                    }

                    if (windsync != null)
                    {
                        IsShown = false;
                        Shared.MTDelayedAction.DelayedAction(HIDE_DELAY, () =>
                        {
                            _DescToolTip.Hide();
                        },
                        "MTHelpPopup", windsync);
                    }
                    else 
                        _DescToolTip.Hide();
                }
            }
        }

		private void picHelp_MouseEnter(object sender, EventArgs e)
		{
			// Only a faded icon that is not in error is swapped; the full or error icon is left as
			// is. Refresh repaints the ribbon so the new image appears.
			if (_faded && !_error)
				SmallImage = Properties.Resources.Help16;

			Ribbon.Refresh();
		}

		private void picHelp_MouseLeave(object sender, EventArgs e)
		{
			if (_faded && !_error)
				SmallImage = Properties.Resources.Help16trans;

			Ribbon.Refresh();

			if (_DescToolTip != null && HideOnMouseUp)
			{
				// Leaving the button hides the balloon at once, unless it holds a link to reach.
				_DescToolTip.Hide();
			}
		}
	}
}

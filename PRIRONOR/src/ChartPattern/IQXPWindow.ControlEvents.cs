/*
 * Handles pointer, click and ribbon events for the chart panel panLast and its sound controls.
 * Moving the pointer to barVolume's top edge or below reveals the volume controls. Above that
 * line, a delayed lookup in ColorSet shows the hint for the element under the pointer. A right
 * click opens an IQXPColorPickHost for the hit element; its changes go back into ColorSet through
 * HostIndex and trigger a redraw. ColorHostUp stops hints while the picker is open. Ribbon sound
 * controls map the tags B, A and M to the bid, ask and mid sound settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.ChartPattern;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using C1.Win.C1Command;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.SettingsUI;
using Newtonsoft.Json;

namespace PRIRONOR.ChartPattern
{
	public partial class IQXPWindow : MTContentWindow, ISharableObject
	{
		private void panLast_MouseMove(object sender, MouseEventArgs e)
		{
			// Below this edge the volume controls are shown; above it they are hidden and the hint
			// logic runs.
			if (e.Y > barVolume.Top)
			{
				// Restyling runs only when the controls go from hidden to shown, using current
				// ColorSet colors. A background brightness under 0.2 gives a Lime tracker,
				// otherwise Blue.
				if (!labSound.Visible)
					UIPost(a =>
					{
						var cBack = ColorSet.Items[0].Colors[1];
						var cFore = ColorSet.Items[2].Colors[0];

						labSound.BackColor = cBack; labSound.ForeColor = cFore;
						barVolume.BackColor = cBack; barVolume.ForeColor = cFore;
						barVolume.TickColor = cFore;
						barVolume.TrackLineColor = cFore.Fade( cBack, 50);
						barVolume.TrackerColor = cBack.GetBrightness() < 0.2 ? Color.Lime : Color.Blue;
						labSound.Visible = true;
						barVolume.Visible = true;
					});
				DescToolTip.Hide();
			}
			else
			{
				if (labSound.Visible)
					UIPost((a) =>
					{
						labSound.Visible = false;
						barVolume.Visible = false;
					});
				// Comparing screen positions skips MouseMove events where the cursor has not
				// really moved, so the delayed lookup is not rescheduled needlessly.
				if ((Cursor.Position != LastCursorPos) && !labSound.Visible)
				{
					LastMousePos = e.Location;
					LastCursorPos = Cursor.Position;

					// The lookup is scheduled again with a 1000 start delay on each real move. It
					// reads LastMousePos when it runs, so it uses the latest stored position.
					DelayedMouseMove.StartDelay = 1000;
					DelayedMouseMove.ActionDelayedRestart(() =>
					{
						if (!ColorHostUp)
						{
							// Items 0 to 12 are scanned in order. The first whose first or second
							// Detect region contains the point and whose Hint is non-empty wins,
							// and its hint is shown.
							for (int i = 0; i < 13; ++i)
							{
								var elem = ColorSet.Items[i];
								if ( elem.Detect[0].Contains(LastMousePos) || elem.Detect[1].Contains(LastMousePos))
									if (!string.IsNullOrEmpty(elem.Hint))
									{
										UIPost((a) =>
										{
											DescToolTip.BackgroundGradient = BackgroundGradient.None;
											DescToolTip.BackColor = Grid.BackColor;
											DescToolTip.ForeColor = Grid.ForeColor;
											DescToolTip.BorderColor = Grid.ForeColor;
											DescToolTip.IsBalloon = false;
											// This is checked again inside the posted action
											// because the volume controls may have appeared in the
											// meantime. The tooltip appears 18 pixels above the
											// pointer for 3000 ms.
											if (!labSound.Visible)
												DescToolTip.Show(elem.Hint, panLast, new Point(LastMousePos.X, LastMousePos.Y - 18), 3 * 1000);
										});
										LastHint = elem.Hint;
										break;
									}
								}
						}
					}, false);
					DescToolTip.Hide();
				}
			}
		}

		private void PanLast_MouseLeave(object sender, EventArgs e)
		{
			// If the pointer has moved onto barVolume, the controls stay visible. The screen
			// position is converted to barVolume's client coordinates for the test.
			var cp = MousePosition;
			var wp = barVolume.PointToClient(cp);
			if (barVolume.DisplayRectangle.Contains(wp))
				return;
			labSound.Visible = false;
			barVolume.Visible = false;
			DescToolTip.Hide();
		}

		protected void ColorPickHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is IQXPColorPickHost host)
			{
				// "DEFAULT" resets every item and sets NewBMP. Any other property applies the
				// picker's two colors to the item at HostIndex, which was set when the picker
				// opened.
				if (e.PropertyName == "DEFAULT")
				{
					ColorSet.DefaultColors(); ColorSet.InitAll(); 
					NewBMP = true; NeedToRedrawMainBMP = true;
					panLast.Invalidate();
				}
				else
				{
					ColorSet.Items[HostIndex].Colors[0] = host.SelectedColor1;
					ColorSet.Items[HostIndex].Colors[1] = host.SelectedColor2;
					// Brushes and pens are rebuilt so the redraw uses the new colors.
					ColorSet.Items[HostIndex].InitBrushesAndPens();
					NeedToRedrawMainBMP = true;
					panLast.Invalidate();
				}
			}
		}

		protected void host_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Hover hints are enabled again once the picker closes.
			ColorHostUp = false;
		}

		private void panLast_MouseClick(object sender, MouseEventArgs e)
		{
			DescToolTip.Hide();
			if (e.Button == MouseButtons.Right)
			{
				var colorIndex = 0;
				// The search starts at item 1 and tests every Detect region. If nothing matches,
				// colorIndex stays 0 and the picker opens for item 0.
				for (int i = 1; i < 13; ++i)
				{
					var elem = ColorSet.Items[i];
					var pass = false;
					for (int j = 0; j < elem.Detect.Length; ++j)
						if (elem.Detect[j].Contains(LastMousePos))
							pass = true;
					if (pass)
					{
						colorIndex = i;
						break;
					}
				}
				if (colorIndex > -1)
				{
					HostIndex = colorIndex;
					// The picker opens at the screen cursor with the item's names, current colors
					// and default colors.
					var host = IQXPColorPickHost.OpenDropDown(this, Cursor.Position, ToolStripDropDownDirection.BelowRight,
						ColorSet.Items[colorIndex].Names[0], ColorSet.Items[colorIndex].Names[1], true);
					host.SetColors(ColorSet.Items[colorIndex].Colors[0], ColorSet.Items[colorIndex].Colors[1],
						ColorSet.Items[colorIndex].DefColors[0], ColorSet.Items[colorIndex].DefColors[1]);
					ColorHostUp = true;
					host.ParameterChanged += ColorPickHost_ParameterChanged;
					host.FormClosed += host_FormClosed;
				}
			}
		}

		#region Event handlers


		private void txtAdHoc_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Character 13 (Enter) runs btAddHoc_Click, and Handled stops further processing of
			// the key.
			if (e.KeyChar == 13)
			{
				btAddHoc_Click(null, EventArgs.Empty);
				e.Handled = true;
			}
		}

		private void txtAdHoc_KeyPress_1(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == 13)
			{
				btAddHoc_Click(null, EventArgs.Empty);
				e.Handled = true;
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// A leave event is ignored while the pointer is still inside the client rectangle, for
			// example over a child control.
			if (ClientRectangle.Contains(PointToClient(Control.MousePosition)))
				return;

			labSound.Visible = false;
			barVolume.Visible = false;
			DescToolTip.Hide();
		}

		private void barVolume_MouseLeave(object sender, EventArgs e)
		{
			labSound.Visible = false;
			barVolume.Visible = false;
			DescToolTip.Hide();
		}

		private void rbCheckBid_CheckedChanged(object sender, EventArgs e)
		{
			if (sender is RibbonCheckBox)
			{
				// The tag letter picks which flag the checkbox sets. Other tags change nothing.
				var asTag = (sender as RibbonCheckBox).Tag as string;
				if (asTag != null)
				{
					switch (asTag)
					{
						case "B": PlaySoundBid = (sender as RibbonCheckBox).Checked; break;
						case "A": PlaySoundAsk = (sender as RibbonCheckBox).Checked; break;
						case "M": PlaySoundMid = (sender as RibbonCheckBox).Checked; break;
					}
				}
			}
		}

		private void rbSound_TextChanged(object sender, EventArgs e)
		{
			var rb = sender as RibbonComboBox;
			if (rb != null)
			{
				var asTag = rb.Tag as string;
				if (asTag != null)
				{
					switch (asTag)
					{
						case "B": sSoundBid = rb.Text; break;
						case "A": sSoundAsk = rb.Text; break;
						case "M": sSoundMid = rb.Text; break;
					}
					// Choosing a sound previews it: <IQXPSoundPath>/<name>.mp3. Nothing plays before
					// FullyLoaded, so restoring settings stays silent.
					string fileName = System.IO.Path.Combine(IQXPSoundPath, (sender as RibbonComboBox).Text + ".mp3");
					if (FullyLoaded)
						Sounds.PlayAndForget(fileName, SoundVolume, SOUND_EXPIRE_TTL);
				}
			}
		}

		private void rbPlay_Click(object sender, EventArgs e)
		{
			if (sender is RibbonButton)
			{
				var asTag = (sender as RibbonButton).Tag as string;
				string fileName = "";
				if (asTag != null)
				{
					switch (asTag)
					{
						case "B": fileName = rbSoundBid.Text; break;
						case "A": fileName = rbSoundAsk.Text; break;
						case "M": fileName = rbSoundMid.Text; break;
					}
					// With tag "A" and rbSoundAsk.Text "x", this plays IQXPSoundPath/x.mp3. An
					// unknown tag leaves the name empty, giving ".mp3".
					fileName = System.IO.Path.Combine(IQXPSoundPath, fileName + ".mp3");
					if (FullyLoaded)
						Sounds.PlayAndForget(fileName, SoundVolume, SOUND_EXPIRE_TTL);
				}
			}
		}

		private void barVolume_ValueChanged(object sender, decimal value)
		{
			// Refresh repaints at once, and NeedToRedrawMainBMP makes that repaint rebuild the
			// main bitmap.
			SoundVolume = barVolume.Value;
			NeedToRedrawMainBMP = true;
			panLast.Refresh();
		}

		private void butTicks_Click(object sender, EventArgs e)
		{
			MTSettings.ShowIQXPTicksWindow();
		}

		private void numSoundDelay_ValueChanged(object sender, EventArgs e)
		{
			// Convert.ToInt32 rounds a decimal half-way value to the even neighbour, so 2.5
			// becomes 2.
			SoundDelay = Convert.ToInt32(numSoundDelay.Value);
		}

		private void ribbonGroup3_DialogLauncherClick(object sender, EventArgs e)
		{
			MTSettings.ShowSettingsWindow(typeof(SettingsSourcesConfigure), StreamerID);
		}

		private void rbVolume_CheckedChanged(object sender, EventArgs e)
		{
			labDollar.Visible = !rbVolume.Checked;
			// In volume mode numVol steps by 10 and labDollar is hidden; in dollar mode it steps
			// by 1000.
			numVol.Increment = rbVolume.Checked ? 10 : 1000;
		}

		private void IQXPWindow_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Character 0x01 is what Ctrl+A produces.
			if (e.KeyChar == 0x01)
			{
				Grid.SelectAll();
			}
		}

		#endregion Event handlers
	}
}

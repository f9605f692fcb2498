using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using PRIRONOR.Util;

namespace PRIRONOR.RegWin
{

    /// <summary>
    /// Links windows so that dragging the foreground one moves the others by the same offset. Each
    /// instance takes a badge colour index when it is created.
    /// </summary>
    public class GroupConnector
    {
        MTManagedWindow _mainForm; // the main form that we are connected to                                      
        public static Boolean Enabled = false;
        static int nextGroupColorIndex = 1;
        public static int MaxGroupColorIndex = 1;

        public delegate Color GetGroupColorHandler(int linkValue);
        public static GetGroupColorHandler GetGroupColor;

        // The index into the group colors
        public readonly int CurrentGroupColorIndex;

        // Move/Resize the connected group/windows out of this structure
        List<MTManagedWindow> mConnectedForms = new List<MTManagedWindow>();

        // Is this a processing notification from a moved window in this group?
        bool InLocationChangedProcessing = false;

        public GroupConnector()
        {
            // Indexes cycle from 1 to MaxGroupColorIndex; with a maximum of 3, groups get 1, 2, 3,
            // 1. With the default of 1, every group gets 1.
            CurrentGroupColorIndex = nextGroupColorIndex++;
            if (nextGroupColorIndex > MaxGroupColorIndex) nextGroupColorIndex = 1;
        }

        public MTManagedWindow MainForm
        {
            get
            {
                return _mainForm;
            }
            set
            {
                if (_mainForm == value) return;
                if (Util.MTLogging.Level(10))
                {
                    if (value != null)
                        Debug.WriteLine(string.Format("{0} GROUPCONNECTOR: MAIN CHANGE: OLD={1} NEW={2} NEW.LOC={3}", DateTime.UtcNow, _mainForm?.SafeText, value.SafeText, value.Location));
                    else
                        Debug.WriteLine(string.Format("{0} GROUPCONNECTOR: MAIN CHANGE: OLD={1} NEW= NULL", DateTime.UtcNow, _mainForm?.SafeText));
                }
                _mainForm = value;
            }
        }


        public static Boolean GroupJoinMode
        {
            get
            {
                return (Enabled && ((Control.ModifierKeys & Keys.Shift) == Keys.Shift));
            }
        }

        public static Boolean GroupModifyMode
        {
            get
            {
                return (Enabled && ((Control.ModifierKeys & Keys.Control) == Keys.Control));
            }
        }


        /// <summary>
        /// Returns whether a form is connected or not. This governs whether a form should link to another form or reject it
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public bool ConnectForm(MTManagedWindow form)
        {
            // Form_LocationChanged iterates the list under this lock, and the same thread may
            // re-enter it, so the list is not changed during a group move.
            if (InLocationChangedProcessing) return false;
            // A form that already belongs to another group is rejected; a form of this group falls
            // through to the duplicate check.
            if (form == null || (form.GConnector != null && form.GConnector != this)) return false;

            bool success = false;

            lock (mConnectedForms)
            {
                // logging
                if (MTLogging.Level(10))
                    LogConnectedForms("CONNECTING " + form.SafeText);

                // Make sure we aren't double connecting
                if (!mConnectedForms.Contains(form))
                {
                    // The Contains check keeps the handler from being attached twice.
                    form.LocationChanged += Form_LocationChanged;
                    form.GConnector = this;
                    mConnectedForms.Add(form);
                    success = true;
                }
                if (success) _updateFormIcon(form, true);
                return success;
            }          
        }

        private void _updateFormIcon(MTManagedWindow form, bool showGroupIcon)
        {
            if (form == null) return;
            // The icon is changed on the form's own thread, so the call re-runs there.
            if (form.InvokeRequired)
            {
                form.UIPost((state) =>
                {
                    _updateFormIcon(form, showGroupIcon);
                });
                return;
            }


            Icon defaultIcon = null;
            // This is null when the form has no icon or GetGroupColor is unset, and the form's
            // icon is then set to null.
            if (showGroupIcon) defaultIcon = GetIconWithGroupColor(form.Icon);            
            else defaultIcon = MTManagedWindow.DefaultIcon;

            Icon oldicon = form.Icon;
            form.Icon = defaultIcon;
            // destroy only if different from the default icon
            if (oldicon != MTManagedWindow.DefaultIcon)
            {                
                Util.WinAPI.DestroyIcon(oldicon.Handle);
            }
        }

        /// <summary>
        /// Remove a form from the connected forms list. If we are disconnecting to another form, this will make both connected forms not listed, which will kill the last remaining connection. If all
        /// forms are being disconnected, modification of the list will be disabled, which will halt all connections
        /// </summary>
        /// <param name="form"></param>
        public bool DisconnectForm(MTManagedWindow form)
        {
            if (InLocationChangedProcessing) return false;

            lock (mConnectedForms)
            {
                // logging
                if (MTLogging.Level(10))
                    LogConnectedForms("DISCONNECTING " + form.SafeText);

                // If there exist 2 or less elements in the list, then the list will have only 1 remaining form at the end of the operation, which is meaningless. This will make both forms
                // connect to no windows, which will effectively kill the connection for all windows
                if (mConnectedForms.Contains(form))
                {
                    mConnectedForms.Remove(form);
                    form.LocationChanged -= Form_LocationChanged;                    
                    _updateFormIcon(form, false);
                    form.GConnector = null;

                    // Disconnect the remaining forms
                    if (mConnectedForms.Count == 1)
                    {
                        mConnectedForms[0].LocationChanged -= Form_LocationChanged;
                        _updateFormIcon(mConnectedForms[0], false);                       
                        mConnectedForms[0].GConnector = null;
                        mConnectedForms.Clear();
                    }
                    return true;
                }
            }
            return false;
        }

        private void LogConnectedForms(string req)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("CONNECTED FORMS ({0}): {1}", mConnectedForms.Count, req));
            foreach (MTManagedWindow form in mConnectedForms)
            {
                sb.AppendLine("\tFORM: (" + form.SafeText + "):");
            }
            Trace.WriteLine(sb.ToString());
        }

        public bool IsConnected(MTManagedWindow form)
        {
            lock (mConnectedForms)
            {
                return mConnectedForms.Contains(form);
            }
        }


        /// <summary>
        /// Minimize/Restore all the forms in the group
        /// </summary>
        /// <param name="reqform"></param>
        public bool MinimizeGroup(MTManagedWindow reqform, bool value)
        {
            lock (mConnectedForms)
            {
                // True only while the other forms change state; the requesting form is skipped.
                InMinRestoreGroup = true;
                try
                {
                    foreach (MTManagedWindow form in mConnectedForms)
                    {
                        if (form == reqform) continue;
                        form.UISend((arg) =>
                        {
                            if (value)
                                form.WindowState = FormWindowState.Minimized;
                            else
                                form.WindowState = FormWindowState.Normal;
                        });                                               

                    }
                }
                finally
                {
                    InMinRestoreGroup = false;
                }
                return true;
            }
        }

        public bool InMinRestoreGroup { get; private set; }

        /// <summary>
        /// Move all connected forms together
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_LocationChanged(object sender, EventArgs e)
        {

            MTManagedWindow form = sender as MTManagedWindow;

            // only the foreground window drives the group, and not while joining or modifying the group
            if (GroupModifyMode || GroupJoinMode || form.Handle != Util.WinAPI.GetForegroundWindow()) return;

            // While this flag is set, ConnectForm and DisconnectForm refuse changes, so the list
            // stays fixed during the loop.
            InLocationChangedProcessing = true;
            try
            {
                // Determine if this has changed = it should only execute when we are resizing or moving, not when we are initially created
                Point relativeChange = new Point(form.Location.X - form.LastLocation.X, form.Location.Y - form.LastLocation.Y);
                Size relsizechange = new Size(form.Size.Width - form.LastSize.Width, form.Size.Height - form.LastSize.Height);
                // Counts as a resize when there is no offset, or when the offset cancels the size
                // change. For example, dragging the top-left edge gives location -10,-10 and size
                // +10,+10, so the group does not move.
                bool IsOnlyResize = (relativeChange.X == 0 && relativeChange.Y == 0) || (relativeChange.X + relsizechange.Width == 0 && relativeChange.Y + relsizechange.Height == 0);
                if (relativeChange.IsEmpty ||
                        form.IsMinimized || form.IsMaximized || IsOnlyResize) return;

                lock (mConnectedForms)
                {
                    if (MTLogging.Level(10))
                        Debug.WriteLine(string.Format("{0} WIN LocationChanged - IsResize={1} {2} LastLoc={3} Loc={4} relativeChange={5}", DateTime.UtcNow, IsOnlyResize, form.SafeText, form.LastLocation, form.Location, relativeChange));
                    foreach (MTManagedWindow frmconn in mConnectedForms)
                    {
                        if (frmconn != form)
                        {
                            if (MTLogging.Level(10))
                                Debug.WriteLine(string.Format("{0} WIN LocationChanged NEW LOC- {1} LastLoc={2} Loc={3}", DateTime.UtcNow, frmconn.SafeText, frmconn.LastLocation, frmconn.Location));
                            // NOACTIVATE keeps the dragged form in the foreground, so it stays the
                            // only driver. NOSIZE makes the 0,0 size be ignored.
                            WinAPI.SetWindowPos(frmconn.SafeHandle, IntPtr.Zero, frmconn.Location.X + relativeChange.X, frmconn.Location.Y + relativeChange.Y, 0, 0,
                                WinAPI.SetWindowPosFlags.SWP_SHOWWINDOW | WinAPI.SetWindowPosFlags.SWP_NOACTIVATE | WinAPI.SetWindowPosFlags.SWP_NOZORDER | WinAPI.SetWindowPosFlags.SWP_NOSIZE);                           
                        }
                    }
                }
            }
            finally
            {
                InLocationChangedProcessing = false;
            }
        }


        public Icon GetIconWithGroupColor(Icon icon)
        {
            if (icon == null || GetGroupColor == null) return null;
           
            Color c = GetGroupColor(this.CurrentGroupColorIndex);
            Pen borderPen = Paintbox.Pen(Color.White, 2);
            SolidBrush b = Paintbox.SolidBrush(c);
            using (Bitmap destBitmap = new Bitmap(icon.Width, icon.Height))
            {
                using (Graphics g = Graphics.FromImage(destBitmap))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                    g.DrawIcon(icon, 0, 0);
                    // The badge fills the lower-right quarter, inset by 1 pixel; a 32x32 icon gets
                    // an ellipse at (16,16), sized 15x15.
                    g.FillEllipse(b, icon.Width / 2, icon.Height / 2, (icon.Width / 2) - 1, (icon.Height/2) - 1);
                    g.DrawEllipse(borderPen, icon.Width / 2, icon.Height / 2, (icon.Width / 2) - 1, icon.Height / 2 - 1);

                    // Create an unmanaged handle, create an icon, then destroy the unmanaged handle
                    IntPtr ip = destBitmap.GetHicon();
                    // Icon.FromHandle does not own the handle. This second GetHicon call makes a
                    // separate handle that the returned icon keeps, and the first handle is freed
                    // on the next line.
                    Icon gri = Icon.FromHandle(destBitmap.GetHicon());
                    WinAPI.DestroyIcon(ip);

                    return gri;
                }
            }

        }

    }
}

/*
 * Defines the event payload raised when a registered window changes, and the record kept for each
 * registered window. A RegWindowRec takes a snapshot of a managed window when it is built: the
 * window, its synchronization context, its handle, its type name and the constructing thread. Its
 * account, symbol and ID properties read the window live through interface casts. CloseWindow
 * marshals the close onto the window's context with Send, and can abort the recorded thread if the
 * close does not finish in time.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;
using StackTrace = System.Diagnostics.StackTrace;
using Task = System.Threading.Tasks.Task;

namespace PRIRONOR.RegWin
{
    #region RegWinChangedEventArgs : event when RegWindow of Any sort Changes
    // Based on Repeater Window's RepColChangedEventArgs and RepColChanged Event
    public class RegWinChangedEventArgs : EventArgs
    {
        /// <summary>
        /// A null rec leaves WinID at 0 and WinType null, so handlers must allow for a change with
        /// no window details.
        /// </summary>
        public RegWinChangedEventArgs( RegWinChangeType changeType, RegWindowRec rec )
        {
            this.ChangeType = changeType;
            
            if( rec != null )
            {
                this.WinID = rec.WinID;

                // If rec.Win is null, GetType throws and is caught here, so WinID is still set but
                // WinType stays null.
                try
                {
                    this.WinType = rec.Win.GetType();
                }
                catch( Exception ex )
                {}
            }
        }

        public RegWinChangeType ChangeType { get; private set; }
        public long WinID { get; private set; }
        public Type WinType { get; private set; }
    }
    #endregion RegWinChangedEventArgs

    #region RegWindowRec : Registered Window Record Type - from RepWindowRec in RepWindow.cs
    [DebuggerDisplay( "WinID={WinID}, Type={Type}, StoredID={StoredID}, InstanceID={InstanceID}, Symbol={Symbol}, AccountKey={AccountKey} " )]
    /// <summary>
    /// Registered Window record class.  
    /// These records are appended into the allWindows Collection in the RegWinManager.
    /// </summary>
    public class RegWindowRec
    {
        public readonly long WinID;
        public readonly MTManagedWindow Win;
        public readonly SynchronizationContext Context;
        public readonly IntPtr Handle;
        public readonly int ThreadID;
        public readonly string Type;
        public bool IsShown;
        public long zOrder = long.MaxValue;

        public RegWindowRec( MTManagedWindow win, SynchronizationContext context )
        {
            // These readonly fields are fixed at construction, so later changes to the window's
            // ID, handle or type are not reflected.
            this.WinID = win.WinID;
            this.Win = win;
            this.Context = context;
            // Reading Control.Handle creates the window handle if it does not exist yet.
            this.Handle = win.Handle;
            // ThreadID and WinThread record the thread running this constructor, which is the
            // thread CloseWindow aborts on timeout.
            this.ThreadID = AppDomain.GetCurrentThreadId();
            this.Type = win.GetType().ToString();
            this.WinThread = System.Threading.Thread.CurrentThread;
        }

        public Thread WinThread { get; internal set; }

        #region object properties
        /// <summary>
        /// These properties are evaluated on each access. A window that lacks the interface gives
        /// an empty string or 0, but StoredID can return null.
        /// </summary>
        public string AccountKey => (this.Win as ITradeWin)?.AccountKey ?? "";
        public string Symbol => (this.Win as IContentWin)?.LinkedSymbol ?? "";
        public int InstanceID => (this.Win as IContentWin)?.InstanceID ?? 0;
        public string StoredID => (this.Win as IContentWin)?.StoredID;

        /// <summary> Used by Chart To put into Different Linked Groups </summary>
        public int DisplayGroup => this.Win == null ? 0 : this.Win.DisplayGroup;
        #endregion object properties

        #region methods
        /// <summary>
        /// Close the Window.
        /// killAfterMS aborts the window's thread if closing hangs longer than that.
        /// </summary>
        public void CloseWindow( int killAfterMS = 0 ) // 0 == don't kill;default to old behavior
        {
            // Runs on the window's own context. IsClosing is set before Close so code that reacts
            // to the close already sees the flag.
            var closeCode = new SendOrPostCallback( ( a ) =>
            {
                try
                {
                    this.Win.IsClosing = true;
                    this.Win.Close();
                }
                catch( Exception ex )
                {
                    Trace.WriteLine(string.Format("RegWindowRec.CloseWindow: ERROR closing form for  WinID={0}, ThreadID={1}, InstanceID={2}, StoredID={3}, Symbol={4}:\r\n {5}",  this.WinID, this.ThreadID, this.InstanceID, this.StoredID,  this.Symbol ,MiscUtil.CleanStackTrace(ex)) , "~WRN~");
                }
            } );

            try
            {
                // Nothing is sent for a window that is null, closed, disposed or has no handle
                // yet.
                if( this.Win == null || this.Win.IsClosed || !this.Win.IsHandleCreated || this.Win.IsDisposed )
                    return;

                if( killAfterMS > 0 )
                {
                    // Send runs on a pool task so the caller can wait with a timeout instead of
                    // blocking inside Send. For example, with killAfterMS=5000, a close still
                    // running after 5000 ms triggers the abort, while the task itself keeps
                    // waiting.
                    var task = Task.Factory.StartNew( () =>
                        {
                            this.Context.Send( closeCode, null );
                        } ).LogExceptions();

                    int lzWaitMS = killAfterMS;
                    try
                    {
                        if( !task.Wait( lzWaitMS ) )
                        {
                            Trace.WriteLine(string.Format("RegWindowRec.CloseWindow: FAILED (waited for {5}ms.)  ABORTING THREAD WinID={0}, ThreadID={1}, InstanceID={2}, StoredID={3}, Symbol={4}", 
                                this.WinID, this.ThreadID, this.InstanceID, this.StoredID, this.Symbol, lzWaitMS), "~WRN~");
                            // If WinThread is null, no thread is aborted and only the two traces
                            // are written.
                            this.WinThread?.Abort();
                            Trace.WriteLine(string.Format("RegWindowRec.CloseWindow: FAILED (waited for {5}ms.)  THREAD ABORTED WinID={0}, ThreadID={1}, InstanceID={2}, StoredID={3}, Symbol={4}", 
                                this.WinID, this.ThreadID, this.InstanceID, this.StoredID, this.Symbol, lzWaitMS), "~WRN~");
                        }
                    }
                    catch( Exception ex )
                    {
                        Trace.WriteLine(string.Format("RegWindowRec.CloseWindow: ERROR 2 closing form for  WinID={0}, ThreadID={1}, InstanceID={2}, StoredID={3}, Symbol={4}:\r\n {5}",  this.WinID, this.ThreadID, this.InstanceID, this.StoredID,  this.Symbol ,MiscUtil.CleanStackTrace(ex)) , "~WRN~");
                    }
                }
                else
                {
                    // With no kill timeout, the caller blocks until the close callback has
                    // finished on the window's context.
                    this.Context.Send( closeCode, null );
                }
            }
            catch( ThreadAbortException ex )
            {
                // Handles the case where the calling thread is aborted, using medium severity and
                // the Log action.
                MTErrorObj err = new MTErrorObj( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, 
                    MTErrorObj.Actions.Log, null, null, ex, 
                    $"RegWinManager.CloseRegWindow ABORTED WinID={this.WinID}, ThreadID={this.ThreadID}, InstanceID={this.InstanceID}, StoredID={this.StoredID}, Symbol={this.Symbol}");
            }
            catch( InvalidAsynchronousStateException ex )
            {}
            catch( Exception ex )
            {
                // Any other exception becomes a high-severity error shown to the user and added
                // with AddError; an InvalidAsynchronousStateException is dropped by the catch
                // above.
                MTErrorObj err = new MTErrorObj( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, 
                    MTErrorObj.Actions.ShowToUser, null, null, ex, 
                    $"RegWinManager.CloseRegWindow WinID={this.WinID}, ThreadID={this.ThreadID}, InstanceID={this.InstanceID}, StoredID={this.StoredID}, Symbol={this.Symbol}");
                MTError.AddError( err );
            }
        }
        #endregion methods
    }
    #endregion RegWindowRec
}

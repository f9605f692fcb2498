/*
 * Split container that reports any exception from the base resize through the error system instead
 * of letting it propagate.
 */
using System;

namespace PRIRONOR
{
    public class MTC1SplitContainer : C1.Win.C1SplitContainer.C1SplitContainer
    {
        protected override void OnResize(EventArgs e)
        {
            try
            {
                base.OnResize(e);
            }
            catch(Exception ex)
            {
                Util.MTErrorObj.Actions action = Util.MTErrorObj.Actions.ShowToUser;

                // A resize on an already disposed control is also logged.
                if (IsDisposed)
                    action |= Util.MTErrorObj.Actions.Log;

                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Medium, action, null, null, ex);
            }
        }
    }
}

using System;

namespace PRIRONOR
{
    public class MTC1SplitContainer : C1.Win.C1SplitContainer.C1SplitContainer
    {
        /// <summary>
        /// Exceptions from the base resize are logged and shown instead of being raised. If the
        /// control is already disposed, the error is marked as allowed because the window is
        /// closing.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            try
            {
                base.OnResize(e);
            }
            catch(Exception ex)
            {
                Util.MTErrorObj.Actions action = Util.MTErrorObj.Actions.LogAndAlert;

                if (IsDisposed)
                    action |= Util.MTErrorObj.Actions.OkToErrorIfWindowClosed;

                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.UI, Util.MTErrorObj.Severities.Medium3x, action, null, null, ex);
            }
        }
    }
}

/*
 * A do-nothing IStatusUpdate. It reports zero progress and empty text, and its display and update
 * calls have no effect. UIPost and UISend return true without running the callback.
 */
using System.Threading;


namespace PRIRONOR.Util
{
    public class StatusUpdateDummy : IStatusUpdate
    {
        public int Progress => 0;

        public string UpdateText => "";

        public void BeginDisplay()
        {
        }

        public void EndDisplay()
        {
        }

        public void HideDisplay()
        {
        }

        public void ShowDisplay()
        {
        }

        /// <summary>
        /// The callback is never invoked, so any work posted through this object is silently
        /// dropped.
        /// </summary>
        public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            return true;
        }

        public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            return true;
        }

        public void Update(string UpdateText = null, int? ProgressPercent = default(int?), bool IsError = false)
        {
        }
    }
}

/*
 * Contract for a progress display with text and a percent, lifecycle and visibility calls, an
 * Update whose values are all optional, and UIPost/UISend for running callbacks with an error
 * action.
 */
using System;
using System.Threading;


namespace PRIRONOR.Util
{
	public interface IStatusUpdate
	{
		int Progress { get; }
		string UpdateText { get; }
		void BeginDisplay();
		void EndDisplay();
		void HideDisplay();
		void ShowDisplay();
		void Update(string UpdateText = null, int? ProgressPercent = null, bool IsError = false);
		bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);
		bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);
	}
}

using System;
using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class FloatingLogo
	{
		/// <summary>
		/// The logo window's thread (CreateWinInThread): creates the window, hooks its events to
		/// this controller and runs its message loop until the window closes.
		/// </summary>
		private void FloatingLogoWinInThread()
		{
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				UIThreadSyncContext.Install();
				Logo = new FloatingLogoWin();
				Logo.Location = _location;
				Logo.Load += Logo_Load;
				Logo.MouseClick += Logo_MouseClick;
				Logo.MoveByUser += Logo_MoveByUser;
				Logo.MoveByUserStart += Logo_MoveByUserStart;
				Logo.CloseClick += Logo_CloseClick;
				Logo.FormClosing += Logo_FormClosing;
				Logo.FormClosed += Logo_FormClosed;
				Logo.ThreadExit += Logo_ThreadExit;

				UIThreadSyncContext.Run(Logo);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, "FloatingLogo.FloatingLogoWinInThread");
			}
		}
	}
}

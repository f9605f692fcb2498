using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRONOR.Config;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class App
	{
		/// <summary>
		/// Puts a layout on the screen: the floating logo and dashboard (created with the layout's
		/// logo entry the first time, given the entry after), then every content window of the
		/// layout, and the saved drawing order once the windows are up. A layout of null is the
		/// first run of a user: the initial layout is built. An empty layout opens only the logo
		/// and dashboard. Unless addOnly, windows that are not in the layout are closed first.
		/// </summary>
		public void ApplyLayout(List<MTLayoutBase> layout, List<string> layoutOrder, bool addOnly)
		{
			InLayoutReload = true;
			try
			{
				if (layout == null)
				{
					Trace.WriteLine("ApplyLayout: NO LAYOUT SAVED - building the initial layout", "~INF~");
					layout = Layout_BuildInitial(new MTConfigList<MTLayoutBase>());
				}
				else
					ValidateLayout(layout);

				if (!addOnly) CloseWindowsNotInLayout(layout);

				MTLayoutLogo logoLayout = layout.OfType<MTLayoutLogo>().FirstOrDefault();
				if (Logo == null)
					Logo = new FloatingLogo(logoLayout);
				else if (logoLayout != null)
					Logo.LayoutParams = logoLayout;

				foreach (MTLayoutBase item in layout)
				{
					if (item == null || item is MTLayoutLogo) continue;
					if (!item.CreateInstance())
						Trace.WriteLine($"ApplyLayout: window not created: ClassType={item.ClassType}, Symbol={item.StrSymbol}, InstanceID={item.InstanceID}", "~WRN~");
				}
			}
			finally
			{
				InLayoutReload = false;
			}

			OnLayoutLoadCompleted();

			RWinManager.SetNativeOrder(layoutOrder);
			UpdateRegWindowsZOrder(layout);
			RWinManager.RestoreZOrder();
		}
	}
}

using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;


namespace PRIRONOR.RegWin
{
    #region class to hold colors by type
	/// <summary>
	/// Holds one colour per Theme_Color, stored at the slot matching the enum's integer value.
	/// </summary>
	public class ThemeColorSet
	{
		// array of colors for the set
		private Color[] colors = new Color[100];

		//---------------------------------------------------------
		// set a color
		public void Set(Theme_Color which, Color col)
		{
			// A Theme_Color whose value falls outside 0..99 throws IndexOutOfRangeException.
			// Setting the same slot again overwrites it.
			this.colors[(int)which] = col;
		}

		//---------------------------------------------------------
		// get a color
		public Color Get(Theme_Color which)
		{
			// A slot that was never set returns the default Color value.
			return(this.colors[(int)which]);
		}
	}
    #endregion classes
    //=============================================================================================================
    // Base class for MTUserControls with minimal framework.
    public class MTUserControlBase : System.Windows.Forms.UserControl
    {
        // member vars
  		private System.ComponentModel.IContainer components;


        //---------------------------------------------------------
        // default ctor
        public MTUserControlBase()
        {
            this.components = null;

			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		//---------------------------------------------------------
		// update theme for any user controls
		public virtual void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
		{
		}

        //---------------------------------------------------------
        // dispose of components
        protected override void Dispose( bool disposing )
        {
            // Components are released only on the Dispose path, not from the finalizer.
            if (disposing)
				if(components != null)
					components.Dispose();
                          
			// This runs whether or not disposing is true, so the base control always cleans up.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		// /summary>
		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
		#endregion
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Themes;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	/// <summary>
	/// Base of the per-type alert panels the alert editor shows under the common settings
	/// (MTAlertBase.AlertEditType names the panel of a type). LoadValues fills the panel from an
	/// alert, IsDirty tells whether the panel differs from it, Apply writes it back.
	/// </summary>
	public class AlertEditBase : UserControl
	{
		protected C1ThemeController ThemeController = new C1ThemeController();

		/// <summary>
		/// The alert the panel shows and Apply writes to.
		/// </summary>
		public MTAlertBase CurrentAlert { get; protected set; }

		public AlertEditBase()
		{
			AutoScaleMode = AutoScaleMode.Font;
		}

		/// <summary>
		/// Shows baseAlert. typeUpdate is true when the panel is reloaded because the user picked
		/// another type.
		/// </summary>
		public virtual bool LoadValues(MTAlertBase baseAlert, bool typeUpdate = false)
		{
			CurrentAlert = baseAlert;
			return baseAlert != null;
		}

		/// <summary>
		/// The panel shows values other than the alert's. The base panel holds no values.
		/// </summary>
		public virtual bool IsDirty { get { return false; } }

		/// <summary>
		/// Writes the panel's values to CurrentAlert; false when there is no alert.
		/// </summary>
		public virtual bool Apply()
		{
			return CurrentAlert != null;
		}

		/// <summary>
		/// The alert type the panel's choices give.
		/// </summary>
		protected virtual MTAlertType GetUIAlertType()
		{
			return CurrentAlert?.AlertType ?? MTAlertType.None;
		}

		/// <summary>
		/// The type the panel would store, for the editor to pick the alert's class.
		/// </summary>
		public MTAlertType UIAlertType => GetUIAlertType();

		/// <summary>
		/// The value of a numeric box, or current when the box is empty.
		/// </summary>
		protected double NumValueChanged(MTNumericEdit num, double current)
		{
			if (num.Value == null || num.Value is DBNull) return current;
			return Convert.ToDouble(num.Value);
		}
	}
}

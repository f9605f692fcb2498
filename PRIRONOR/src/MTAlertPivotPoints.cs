using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRONOR
{
	/// <summary>
	/// Pivot Point Alerts
	/// </summary>
	[Serializable]
	public class MTAlertPivotPoints : MTAlertBase
	{
		/// <summary>
		/// Flags for this alerttrigger
		/// </summary>
		[Flags()]
		public enum PivotFlags
		{
			/// <summary>
			/// Trigger using PP Pivots
			/// </summary>
			Type_PivotPoints = (1 << 0),
			/// <summary>
			/// Trigger using Camarilla Pivots
			/// </summary>
			Type_CamarillaPivots = (1 << 1),
			/// <summary>
			/// Trigger using DeMark Pivots
			/// </summary>
			Type_DeMarkPivots = (1 << 2),
			/// <summary>
			/// Trigger using Fibonacci Pivots
			/// </summary>
			Type_FibonacciPivots = (1 << 3),
			/// <summary>
			/// Trigger using Woodies Pivots
			/// </summary>
			Type_WoodiesPivots = (1 << 4),
			/// <summary>
			/// Additional Pivots (Highlows)
			/// </summary>
			Type_MyPivots = (1 << 20),
			/// <summary>
			/// Current pivot point
			/// </summary>
			Point_Pivot = (1 << 5),
			/// <summary>
			/// First resistance point
			/// </summary>
			Point_R1 = (1 << 6),
			/// <summary>
			/// Second resistance point
			/// </summary>
			Point_R2 = (1 << 7),
			/// <summary>
			/// Third resistance point
			/// </summary>
			Point_R3 = (1 << 8),
			/// <summary>
			/// Forth resistance point
			/// </summary>
			Point_R4 = (1 << 9),
			/// <summary>
			/// First support point
			/// </summary>
			Point_S1 = (1 << 10),
			/// <summary>
			/// Second support point
			/// </summary>
			Point_S2 = (1 << 11),
			/// <summary>
			/// Third support point
			/// </summary>
			Point_S3 = (1 << 12),
			/// <summary>
			/// Forth support point
			/// </summary>
			Point_S4 = (1 << 13),
			/// <summary>
			/// Top central point
			/// </summary>
			Point_TC = (1 << 14),
			/// <summary>
			/// Bottom central point
			/// </summary>
			Point_BC = (1 << 15),
			/// <summary>
			/// Highest High
			/// </summary>
			Point_High = (1 << 14),
			/// <summary>
			/// Lowest Low
			/// </summary>
			Point_Low = (1 << 15),
			/// <summary>
			/// High 3
			/// </summary>
			Point_H3 = (1 << 16),
			/// <summary>
			/// Low 3
			/// </summary>
			Point_L3 = (1 << 17),
			/// <summary>
			/// High 4
			/// </summary>
			Point_H4 = (1 << 18),
			/// <summary>
			/// Low 4
			/// </summary>
			Point_L4 = (1 << 19)
		}

		/// <summary>
		/// Pivots flags for this alert
		/// </summary>
		public PivotFlags PPFlags { get; set; }

		/// <summary>
		/// Selected Pivot Type
		/// </summary>
		public PivotFlags PPType
		{
			get
			{
				// Returns only the type bits of PPFlags; the point bits are masked out.
				return PPFlags & (PivotFlags.Type_PivotPoints | PivotFlags.Type_CamarillaPivots | PivotFlags.Type_DeMarkPivots | PivotFlags.Type_FibonacciPivots | PivotFlags.Type_WoodiesPivots | PivotFlags.Type_MyPivots);
			}
			set
			{
				// Setting the type replaces only the type bits. The point selections are kept, and
				// any point bits in the value are dropped.
				var mask = (PivotFlags.Type_PivotPoints | PivotFlags.Type_CamarillaPivots | PivotFlags.Type_DeMarkPivots | PivotFlags.Type_FibonacciPivots | PivotFlags.Type_WoodiesPivots | PivotFlags.Type_MyPivots);
				PPFlags &= ~mask;
				PPFlags |= value & mask;
			}
		}

		/// <summary>
		/// Point_Pivot alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_Pivot; otherwise, set to <c>false</c>.</value>
		public bool Point_Pivot
		{
			// Each boolean point property sets or clears a single bit in PPFlags and leaves the
			// other bits as they are.
			get { return (PPFlags & PivotFlags.Point_Pivot) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_Pivot;
				else
					PPFlags &= ~PivotFlags.Point_Pivot;
			}
		}

		/// <summary>
		/// Point_TC alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_TC; otherwise, set to <c>false</c>.</value>
		public bool Point_TC
		{
			// Point_TC shares bit 14 with Point_High, so Point_TC and Point_High always read and
			// write the same state.
			get { return (PPFlags & PivotFlags.Point_TC) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_TC;
				else
					PPFlags &= ~PivotFlags.Point_TC;
			}
		}

		/// <summary>
		/// Point_BC alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_BC; otherwise, set to <c>false</c>.</value>
		public bool Point_BC
		{
			// Point_BC shares bit 15 with Point_Low, so the two are always set together.
			get { return (PPFlags & PivotFlags.Point_BC) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_BC;
				else
					PPFlags &= ~PivotFlags.Point_BC;
			}
		}

		/// <summary>
		/// Point_R1 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_R1; otherwise, set to <c>false</c>.</value>
		public bool Point_R1
		{
			get { return (PPFlags & PivotFlags.Point_R1) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_R1;
				else
					PPFlags &= ~PivotFlags.Point_R1;
			}
		}

		/// <summary>
		/// Point_R2 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_R2; otherwise, set to <c>false</c>.</value>
		public bool Point_R2
		{
			get { return (PPFlags & PivotFlags.Point_R2) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_R2;
				else
					PPFlags &= ~PivotFlags.Point_R2;
			}
		}

		/// <summary>
		/// Point_R3 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_R3; otherwise, set to <c>false</c>.</value>
		public bool Point_R3
		{
			get { return (PPFlags & PivotFlags.Point_R3) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_R3;
				else
					PPFlags &= ~PivotFlags.Point_R3;
			}
		}

		/// <summary>
		/// Point_R4 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_R4; otherwise, set to <c>false</c>.</value>
		public bool Point_R4
		{
			get { return (PPFlags & PivotFlags.Point_R4) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_R4;
				else
					PPFlags &= ~PivotFlags.Point_R4;
			}
		}

		/// <summary>
		/// Point_S1 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_S1; otherwise, set to <c>false</c>.</value>
		public bool Point_S1
		{
			get { return (PPFlags & PivotFlags.Point_S1) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_S1;
				else
					PPFlags &= ~PivotFlags.Point_S1;
			}
		}

		/// <summary>
		/// Point_S2 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_S2; otherwise, set to <c>false</c>.</value>
		public bool Point_S2
		{
			get { return (PPFlags & PivotFlags.Point_S2) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_S2;
				else
					PPFlags &= ~PivotFlags.Point_S2;
			}
		}

		/// <summary>
		/// Point_S3 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_S3; otherwise, set to <c>false</c>.</value>
		public bool Point_S3
		{
			get { return (PPFlags & PivotFlags.Point_S3) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_S3;
				else
					PPFlags &= ~PivotFlags.Point_S3;
			}
		}

		/// <summary>
		/// Point_S4 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_S4; otherwise, set to <c>false</c>.</value>
		public bool Point_S4
		{
			get { return (PPFlags & PivotFlags.Point_S4) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_S4;
				else
					PPFlags &= ~PivotFlags.Point_S4;
			}
		}

		/// <summary>
		/// Point_High alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_High; otherwise, set to <c>false</c>.</value>
		public bool Point_High
		{
			// Uses the Point_TC flag, which has the same bit value as Point_High.
			get { return (PPFlags & PivotFlags.Point_TC) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_TC;
				else
					PPFlags &= ~PivotFlags.Point_TC;
			}
		}

		/// <summary>
		/// Point_Low alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_Low; otherwise, set to <c>false</c>.</value>
		public bool Point_Low
		{
			// Uses the Point_BC flag, which has the same bit value as Point_Low.
			get { return (PPFlags & PivotFlags.Point_BC) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_BC;
				else
					PPFlags &= ~PivotFlags.Point_BC;
			}
		}

		/// <summary>
		/// Point_H3 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_H3; otherwise, set to <c>false</c>.</value>
		public bool Point_H3
		{
			get { return (PPFlags & PivotFlags.Point_H3) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_H3;
				else
					PPFlags &= ~PivotFlags.Point_H3;
			}
		}

		/// <summary>
		/// Point_L3 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_L3; otherwise, set to <c>false</c>.</value>
		public bool Point_L3
		{
			get { return (PPFlags & PivotFlags.Point_L3) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_L3;
				else
					PPFlags &= ~PivotFlags.Point_L3;
			}
		}

		/// <summary>
		/// Point_H4 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_H4; otherwise, set to <c>false</c>.</value>
		public bool Point_H4
		{
			get { return (PPFlags & PivotFlags.Point_H4) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_H4;
				else
					PPFlags &= ~PivotFlags.Point_H4;
			}
		}

		/// <summary>
		/// Point_L4 alert interface
		/// </summary>
		/// <value><c>true</c> if alert on Point_L4; otherwise, set to <c>false</c>.</value>
		public bool Point_L4
		{
			get { return (PPFlags & PivotFlags.Point_L4) != 0; }
			set
			{
				if (value)
					PPFlags |= PivotFlags.Point_L4;
				else
					PPFlags &= ~PivotFlags.Point_L4;
			}
		}

		public override string GetDebugDesc()
		{
			StringBuilder desc = new StringBuilder(base.GetDebugDesc());
			desc.AppendLine();

			desc.AppendFormat("ALERT PIVOT POINT DETAILS: PPType={0}, Flags={1}", this.PPType, this.PPFlags);
			desc.AppendLine();
				
			return desc.ToString();
		}

		/// <summary>
		/// Make a copy of this alert but point to a new chart
		/// </summary>
		/// <returns>The copy</returns>
		public override MTAlertBase Copy()
		{
			return this.CopyTo(new MTAlertPivotPoints());
		}

		/// <summary>
		/// CopyTo logic custom to the sub-class
		/// </summary>
		/// <param name="passedTarget">The object to copy to</param>
		/// <returns>The object copied to</returns>
		public override MTAlertBase CopyToCore(MTAlertBase passedTarget)
		{
			// PPFlags is only copied when the target is also a pivot alert; the base fields are
			// copied in every case.
			if (passedTarget is MTAlertPivotPoints)
			{
				MTAlertPivotPoints target = passedTarget as MTAlertPivotPoints;

				target.PPFlags = this.PPFlags;
			}

			return base.CopyToCore(passedTarget);
		}

		/// <summary>
		/// Factors added
		/// </summary>
		/// <param name="compareAlert">The alert obj to compare</param>
		public override bool IsEqualCore(MTAlertBase compareAlert)
		{
			// Equal only when the base fields match, the other alert is a pivot alert, and all
			// flag bits are the same.
			if (base.IsEqualCore(compareAlert) && compareAlert is MTAlertPivotPoints)
			{
				MTAlertPivotPoints target = compareAlert as MTAlertPivotPoints;
				if (target.PPFlags == this.PPFlags)
					return true;
			}

			return false;
		}
	}
}

/*
 * Connection event that tags its source with one of the OM_CONNECTION_* type codes.
 */
namespace com.prideren.omne.om {

	internal class OMConnectionEvent : com.prideren.omne.om.EventObject {

		public const int OM_CONNECTION_NO_TYPE = 1;
		public const int OM_CONNECTION_OPENED = 2;
		public const int OM_CONNECTION_CLOSED = 3;
		public const int OM_CONNECTION_BROKEN = 4;
		protected internal int PRO_iType;

		/// <summary>
		/// Only this constructor can give type 1 (NO_TYPE), because it writes the field directly,
		/// while setType accepts just 2, 3 or 4 and throws error 6 for anything else.
		/// </summary>
		public OMConnectionEvent(System.Object oSource) : base(oSource) {
			PRO_iType = OM_CONNECTION_NO_TYPE;
		}

		public OMConnectionEvent(System.Object oSource, int iType) : base(oSource) {
			setType(iType);
		}

		public virtual int getType() {
			return PRO_iType;
		}

		public virtual void setType(int iType) {
			if ((iType != OM_CONNECTION_OPENED) && (iType != OM_CONNECTION_CLOSED) && (iType != OM_CONNECTION_BROKEN)) {
				throw OMErrors.OMcreate(6, this, "OMConnectionEvent");
			}
			else {
				this.PRO_iType = iType;
			}
		}
	}
} //end of namespace com.prideren.omne.om

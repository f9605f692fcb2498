/*
 * Device info for a queue device. It passes fixed nulls and the value 4 to the base and holds a
 * typed reference to its queue device.
 */
namespace com.prideren.omne.om {
	internal class OMQueueDeviceInfo : OMDeviceInfo {
		protected internal OMQueueDevice PRO_oDevice;
		
		protected internal OMQueueDeviceInfo(System.String sDeviceName, System.String sRelatedDevice,
											 OMStreamCallback oCallback,
											 OMOpenCloseCallback oFinishOpen, OMOpenCloseCallback oStartClose,
											 System.Object oContext, OMNotifier oController)
			: base(sDeviceName, null, sRelatedDevice, null, 4,
				   oCallback, oFinishOpen, oStartClose, oContext, oController) {
		}

		/// <summary>
		/// Same as the first constructor but with no controller.
		/// </summary>
		protected internal OMQueueDeviceInfo(System.String sDeviceName, System.String sRelatedDevice, 
											 OMStreamCallback oCallback, 
											 OMOpenCloseCallback oFinishOpen, OMOpenCloseCallback oStartClose,
											 System.Object oContext) 
			: base(sDeviceName, null, sRelatedDevice, null, 4, 
				   oCallback, oFinishOpen, oStartClose, oContext, null) {
		}

		public virtual void OMsetDevice(OMQueueDevice oDevice) {
			PRO_oDevice = oDevice;
		}

		public override OMDevice OMgetDevice() {
			return PRO_oDevice;
		}

		/// <summary>
		/// Returns null while no device is attached; otherwise it returns the device's meters cast
		/// to OMQueueMeters.
		/// </summary>
		public virtual OMQueueMeters OMgetQueueMeters() {
			if (PRO_oDevice != null) {
				return (OMQueueMeters) PRO_oDevice.OMgetDeviceMeters();
			}
			else {
				return null;
			}
		}

		public override void OMclear() {
			// The device link is dropped before the base clear runs.
			this.OMsetDevice(null);
			base.OMclear();
		}
	}
} //end of namespace com.prideren.omne.om

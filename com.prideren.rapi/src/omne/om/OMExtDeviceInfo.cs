/*
 * Holds the registration record for an external device. The constructor builds the base device
 * record as an IODEVICE and then stores the external object string and its parameter string. The
 * live OMExtDevice reference is set separately; OMgetDevice returns it, and OMclear drops it
 * before the base record is cleared.
 */
using System;

namespace com.prideren.omne.om
{	
	/// <summary> <P>The internal only class to register Ext Devices within the OMNE
	/// Verse.</P>
	/// 
	/// </summary>
	/// <see cref="OMExtDevice">
	/// </see>
	internal class OMExtDeviceInfo:OMDeviceInfo
	{
		protected internal OMExtDevice PRO_oDevice;
		protected internal System.String PRO_sExtObject;
		protected internal System.String PRO_sExtParam;

		/// <summary>
		/// The base record gets OMDevice.IODEVICE as its type and null as its second, fourth and
		/// sixth arguments. The device reference is not set here and stays null until OMsetDevice
		/// is called.
		/// </summary>
		protected internal OMExtDeviceInfo(System.String sDeviceName, System.String sRelatedDevice, OMOpenCloseCallback oFinishOpen, OMOpenCloseCallback oStartClose, System.String sExtObject, System.String sExtParam, System.Object oContext, OMNotifier oController):base(sDeviceName, null, sRelatedDevice, null, OMDevice.IODEVICE, null, oFinishOpen, oStartClose, oContext, oController)
		{
			OMsetExtObject(sExtObject);
			OMsetExtParam(sExtParam);
		}
		
		public virtual void  OMsetExtObject(System.String sObject)
		{
			PRO_sExtObject = sObject;
		}
		
		public virtual System.String OMgetExtObject()
		{
			return PRO_sExtObject;
		}
		
		public virtual void  OMsetExtParam(System.String sParam)
		{
			PRO_sExtParam = sParam;
		}
		
		public virtual System.String OMgetExtParam()
		{
			return PRO_sExtParam;
		}
		
		public virtual void  OMsetDevice(OMExtDevice oDevice)
		{
			PRO_oDevice = oDevice;
		}
		
		public override OMDevice OMgetDevice()
		{
			return PRO_oDevice;
		}
		
		public override void  OMclear()
		{
			OMsetDevice(null);
			base.OMclear();
		}
	}
}

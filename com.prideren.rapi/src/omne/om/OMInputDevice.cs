/*
 * Input side of a stream device. It starts a background thread for the device, and OMrun takes a
 * message from the stream and passes it to the stream callback. Opening and closing set or clear
 * the input status in the shared IO device info. The coupled flag decides whether closing shuts
 * the input stream and whether signalling sends an extra signal on the rendezvous lock.
 */
namespace com.prideren.omne.om {
	using Thread = System.Threading.Thread;

	internal class OMInputDevice : OMDevice {
		protected internal OMStream PRO_oStream;
		protected internal OMMessage PRO_oMsg;
		protected internal bool PRO_bCoupled;

		protected internal OMInputDevice(System.String sName, OMStreamCallback oCallback, System.Object oContext,
										 OMStatus oStatus, OMStream oStream, OMNotifier oController,
										 OMDeviceInfo oDeviceInfo, OMRendezvous oLock,
										 System.Threading.ThreadPriority iPriority,
										 bool bCoupled,
										 bool bLockClose) 
			: base(sName, oCallback, oContext, oStatus, oController, oDeviceInfo, oLock, bLockClose) {
			this.initInputDevice(sName, oStream, bCoupled, iPriority);
		}

		protected internal OMInputDevice(System.String sName, OMStreamCallback oCallback, System.Object oContext,
										 OMStatus oStatus, OMStream oStream, OMNotifier oController,
										 OMDeviceInfo oDeviceInfo, OMRendezvous oLock,
										 bool bCoupled, bool bLockClose) 
			: base(sName, oCallback, oContext, oStatus, oController, oDeviceInfo, oLock, bLockClose) {
			this.initInputDevice(sName, oStream, bCoupled, OMTags.DEFAULT_PRIORITY);
		}

		protected internal virtual void initInputDevice(System.String sName, OMStream oStream, bool bCoupled, System.Threading.ThreadPriority iPriority) {
			setStream(oStream);
			PRO_bCoupled = bCoupled;
			PRO_oThread = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
			// For example, a device named "feed" gets a thread named "feed:input".
			sName += ":input";
			PRO_oThread.Name = sName;
			OMMisc.OMaddToProcGroup(PRO_oThread);
			PRO_oThread.Priority = iPriority;
			PRO_oThread.IsBackground = true;
			PRO_oThread.Start();
		}

		public virtual OMStream OMgetStream() {
			return PRO_oStream;
		}

		public virtual OMStreamMeters OMgetStreamMeters() {
			return PRO_oStream.OMgetMeters();
		}

		public virtual OMStreamMeters OMgetLifeTimeMeters() {
			return PRO_oStream.OMgetLifeTimeMeters();
		}

		public virtual void OMresetStreamMeters() {
			PRO_oStream.OMresetMeters();
		}

		public virtual OMByteBuffer OMgetBuffer() {
			 return PRO_oStream.OMgetRawBuffer();
		}

		protected internal virtual void setStream(OMStream oStream) {
			// A null stream throws error 11, so the meter and buffer accessors can call the stream
			// directly.
			if (oStream == null) {
				throw OMErrors.OMcreate(11, this, "setStream");
			}
			PRO_oStream = oStream;
		}

		protected override void doOpen() {
			OMIODeviceInfo oDvInfo;
			if ((oDvInfo = (OMIODeviceInfo) OMgetDeviceInfo()) != null) {
				oDvInfo.OMsetInputStatus(OMgetStatus());
			}
		}

		protected override void doSignal() {
			if (PRO_oLock != null) {
				if (PRO_bCoupled) {
					PRO_oLock.OMsignal(1, 0, false);
				}
				PRO_oLock.OMsignal(0, 1, true);
			}
		}

		protected override void doClose() {
			OMIODeviceInfo oDvInfo;
			if ((oDvInfo = (OMIODeviceInfo) OMgetDeviceInfo()) != null) {
				oDvInfo.OMsetInputStatus(null);
			}
			if (!PRO_oStatus.OMisEnabled()) {
				enable();
			}
			// A coupled device leaves its input stream open here; only an uncoupled one closes it.
			if (!PRO_bCoupled) {
				PRO_oStream.OMcloseInputStream();
			}
		}

		/// <summary>
		/// The handler is recorded as the current thread's hash code.
		/// </summary>
		protected internal override void setHandler(OMDeviceInfo oDvInfo) {
			((OMIODeviceInfo) oDvInfo).OMsetInputHandler(System.Threading.Thread.CurrentThread.GetHashCode());
		}

		protected internal override bool checkHandler(OMDeviceInfo oDvInfo) {
			return (((OMIODeviceInfo) oDvInfo).OMisInputHandler());
		}

		public override void OMrun() {
			// A message is fetched only when none is pending, and a disabled device returns before
			// clearing it. A message read while disabled is therefore kept and delivered on a
			// later enabled pass.
			if (PRO_oMsg == null) {
				PRO_oMsg = PRO_oStream.OMgetMessage();
			}
			if (!PRO_bEnabled) {
				return;
			}
			if (PRO_oMsg != null) {
				OMStreamCallback objCallBack = (OMStreamCallback) OMgetCallback();
				try {
					objCallBack.OMcall(OMgetDeviceName(), PRO_oMsg, OMgetContext());
				}
				catch (OMException oE) {
					if (PRO_bOkToRun) {
						OMMisc.OMlog(this + "(" + OMgetDeviceName() + ") : " + oE);		
					}
				}
				catch (System.SystemException oE) {
					if (PRO_bOkToRun) {
						OMMisc.OMlog(this + "(" + OMgetDeviceName() + ") RuntimeException : " + oE);		
					}
				}
				finally {
					// The message is cleared in finally so it reaches the callback once, even when
					// the callback throws; callback errors are logged only while PRO_bOkToRun is
					// set.
					PRO_oMsg = null;
				}
			}
			else {
				// A null message from the stream is reported as error 1001.
				throw OMErrors.OMcreate(1001, this, "OMrun");
			}
		}

	}
} //end of namespace com.prideren.omne.om

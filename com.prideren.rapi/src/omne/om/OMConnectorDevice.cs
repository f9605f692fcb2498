/*
 * Device that owns a connector and its own background thread, and hands the server stream it gets
 * to a connector callback. The constructor resolves the physical name, builds the connector and
 * then starts the thread. OMrun gets a plain, tunnel or SSL server stream through getServer and
 * passes it to the callback, or closes it when the device is disabled. doOpen and doClose run the
 * finish-open and start-close callbacks and step the shared connector info through its state
 * numbers.
 */
namespace com.prideren.omne.om {
	using System;
	using System.Net.Sockets;
	using System.Threading;

	internal class OMConnectorDevice : OMDevice {
		protected internal OMConnector PRO_oConnector;
		protected internal OMServerStream PRO_oServer;
		protected internal int PRO_iProtocol;
		protected internal System.String PRO_sCertFile;
		protected internal int PRO_iEncoding;

		protected internal OMServerStream getServer() {
			OMServerStream oStream = null;
			System.String sHandle;
			System.String sName = null;
			System.String[] sAliases = null;
			int iStreamFlags = 8;
			// Without a certificate file the protocol picks the stream: 17 gives a server stream
			// with the chosen encoding and 18 a tunnel server without it. With a certificate file
			// an SSL stream is built whatever the protocol.
			if (PRO_sCertFile == null) {	
				if (PRO_iProtocol == 17) {
					oStream = PRO_oConnector.OMgetServer(iStreamFlags, PRO_iEncoding);
				}
				else if (PRO_iProtocol == 18) {
					oStream = PRO_oConnector.OMgetTnlServer(iStreamFlags);
				}
			}
			else {
				sName = PRO_oConnector.PRO_sName;
				// The handle joins the connector name and its counter, so name "gate" with counter
				// 3 gives "gate:3"; the aliases are the bare name and the name@ form built from
				// MML_DOMAIN_NAME.
				sHandle = sName + ":" + PRO_oConnector.PRO_iCounter;
				sAliases = new System.String[] {
					sName,
					sName + "@" + OMMisc.OMgetEnv("MML_DOMAIN_NAME")
				};
				oStream = new OMSslServerStream(
							PRO_oConnector.OMgetSocket(),
							sAliases,
							sHandle,
							iStreamFlags,
							PRO_sCertFile,
							PRO_iEncoding);
			}
			return oStream;
		}

		protected internal OMConnectorDevice(System.String sName, System.String sPhysicalName, OMConnectorCallback oCallback, System.Object oContext, OMNotifier oController, OMConnectorInfo oDeviceInfo, OMRendezvous oLock, int iProtocol, System.String sCertFile, int iEncoding) : base(sName, oCallback, oContext, oController, oDeviceInfo, oLock, true) {
			OMAddress oAddress;
			// The protocol is checked first, so an unsupported value throws error 6 before any
			// connector or thread exists.
			if ((iProtocol != 17) && (iProtocol != 18)) {
				throw OMErrors.OMcreate(6, this, "OMConnectorDevice");
			}
			oAddress = OMResolver.OMresolveAddrType(sPhysicalName);
			// Address types 2 and 3 give the connector an address and port; any other type builds
			// it from the name and environment key alone.
			if ((oAddress.OMgetType() == 2) || (oAddress.OMgetType() == 3)) {
				PRO_oConnector = new OMConnector(sName, oAddress.OMgetAddress(), oAddress.OMgetPort(), oDeviceInfo.OMgetEnvKey());
			}
			else {
				PRO_oConnector = new OMConnector(sName, oDeviceInfo.OMgetEnvKey());
			}
			PRO_sCertFile = sCertFile;
			PRO_iEncoding = iEncoding;
			PRO_iProtocol = iProtocol;
			// The thread is started last, after the connector, settings, status and meters are in
			// place, and as a background thread.
			PRO_oThread = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
			PRO_oThread.Name = sName;
			OMMisc.OMaddToProcGroup(PRO_oThread);
			setStatus(new OMStatus());
			setDeviceMeters(PRO_oConnector.OMgetMeters());
			PRO_oThread.Priority = OMTags.CONNECTOR_PRIORITY;
			PRO_oThread.IsBackground = true;
			PRO_oThread.Start();
		}

		protected override void doOpen() {
			OMConnectorInfo oDvInfo;
			OMOpenCloseCallback oFinishOpen;
			System.String sName;
			if ((oDvInfo = (OMConnectorInfo) OMgetDeviceInfo()) != null) {
				oDvInfo.OMsetState(3);
				sName = oDvInfo.OMgetDeviceName();
				oFinishOpen = oDvInfo.OMgetFinishOpen();
				PRO_oEx = null;
				if (oFinishOpen != null) {
					try {
						oFinishOpen.OMcall(sName, oDvInfo.OMgetContext());
					}
					catch (OMException oMME) {
						PRO_oEx = oMME;
					}
					catch (System.Exception oE) {
						PRO_oEx = OMErrors.OMcreate(1009, this, "Exception : " + oE);
					}
					finally {
						// If the callback fails, the state drops back to 2, waiters are signalled
						// and a 1004 error is thrown; the cause stays in PRO_oEx, and the info is
						// never bound to this device.
						if (PRO_oEx != null) {
							oDvInfo.OMsetState(2);
							doSignal();
							throw OMErrors.OMcreate(1004, this, "doOpen");
						}
					}
				}
				oDvInfo.OMsetDeviceMeters(OMgetDeviceMeters());
				oDvInfo.OMsetStatus(OMgetStatus());
				oDvInfo.OMsetDevice(this);
				oDvInfo.OMincOpenCount();
				oDvInfo.OMsetState(5);
			}

		}

		protected override void doClose() {
			bool bFinishCloseEx = false;
			OMException oFinishCloseEx = null;
			OMConnectorInfo oDvInfo;
			System.String sName;
			OMOpenCloseCallback oStartClose;
			if ((oDvInfo = (OMConnectorInfo) OMgetDeviceInfo()) != null) {
				oDvInfo.OMsetState(7);
				sName = oDvInfo.OMgetDeviceName();
				oStartClose = oDvInfo.OMgetStartClose();
				if (oStartClose != null) {
					try {
						oStartClose.OMcall(sName, oDvInfo.OMgetContext());
					}
					catch (OMException oMME) {
						bFinishCloseEx = true;
						oFinishCloseEx = oMME;
					}
					catch (System.Exception oE) {
						bFinishCloseEx = true;
						oFinishCloseEx = OMErrors.OMcreate(1009, this, "Exception : " + oE);
					}
				}
				oDvInfo.OMincCloseCount();
				oDvInfo.OMsetDevice(null);
				oDvInfo.OMsetDeviceMeters(null);
				oDvInfo.OMsetState(2);
			}
			// A start-close failure wins: it is thrown even when closing the connector succeeds,
			// and it replaces a connector error. Otherwise a connector OMException propagates.
			try {
				if (!PRO_oStatus.OMisEnabled()) {
					enable();
				}
				PRO_oConnector.OMcloseConnector();
			}
			catch (OMException oE) {
				if (bFinishCloseEx) {
					throw oFinishCloseEx;
				}
				else {
					throw oE;
				}
			}
			finally {
				if (bFinishCloseEx) {
					throw oFinishCloseEx;
				}
			}
		}

		protected override void doSignal() {
			if (PRO_oLock != null) {
				PRO_oLock.OMsignal(0, 1, true);
			}
		}

		public override void OMrun() {
			try {
				PRO_oServer = getServer();
				if (!PRO_bOkToRun) {
					close();
					return;
				}
				if (PRO_bEnabled) {
					((OMConnectorCallback) OMgetCallback()).OMcall(OMgetDeviceName(), PRO_oServer, OMgetContext());
				}
				else if (PRO_oServer != null) {
					PRO_oServer.OMcloseStream();
				}
			}
			catch (OMException oMME) {
				if (oMME.OMgetFirstError() != 1002) {
					OMMisc.OMlog(this + " " + oMME);
				}
			}
			catch (SocketException oE) {
				// SocketException is caught before SystemException, from which it derives. It is
				// rethrown only while PRO_bOkToRun is set, so a socket error after the device is
				// told to stop is dropped.
				PRO_oConnector.OMcloseRawConnector();
				if (PRO_bOkToRun) {
					throw oE;
				}
			}
			catch (System.SystemException oE) {
				PRO_oConnector.OMcloseRawConnector();
				throw oE;
			}
			finally {
				PRO_oServer = null;
			}
		}

		/// <summary>
		/// Each close has its own try, so a failure to close the stream still lets the raw
		/// connector close; failures are logged, not thrown.
		/// </summary>
		protected internal virtual void close() {
			try {
				if (PRO_oServer != null) {
					PRO_oServer.OMcloseStream();
				}
			}
			catch (OMException oMME) {
				OMMisc.OMlog(this + "failed to close " + PRO_oServer + " : " + oMME);
			}
			try {
				PRO_oConnector.OMcloseRawConnector();
			}
			catch (OMException oMME) {
				OMMisc.OMlog(this + "failed to close " + PRO_oConnector + " : " + oMME);
			}
		}
	}
} //end of namespace com.prideren.omne.om

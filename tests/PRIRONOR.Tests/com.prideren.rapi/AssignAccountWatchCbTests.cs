/*
 * Checks that AssignAccountWatchCb passes an account-assignment notice to the AccountUpdate
 * callback only when the notice matches the connection's user. Each case builds an REngine that
 * reports to a Recorder, a TsConn set up as user u1 under F1 and I1, and a notice message that is
 * written out and read back. It then calls protectedNotify directly and counts what the Recorder
 * received.
 */
using System.Collections.Generic;
using com.prideren.omne.om;
using com.prideren.rapi;
using Xunit;

namespace PRIRONOR.Tests.RApi
{
    public class AssignAccountWatchCbTests
    {
        /// <summary>
        /// Keeps every AccountUpdateInfo it is handed, so a test can tell from the count alone
        /// whether a notice got through.
        /// </summary>
        private class Recorder : RCallbacks
        {
            public readonly List<AccountUpdateInfo> Updates = new List<AccountUpdateInfo>();
            public override void AccountUpdate(AccountUpdateInfo oInfo) { Updates.Add(oInfo); }
        }

        private static REngine newEngine(Recorder oRec)
        {
            REngineParams oParams = new REngineParams
            {
                AppName = "tests", AppVersion = "1.0", DmnSrvrAddr = "127.0.0.1:1", LicSrvrAddr = "127.0.0.1:2",
                LocBrokAddr = "127.0.0.1:3", LoggerAddr = "127.0.0.1:4", DomainName = "local", AdmCallbacks = new RCallbacks()
            };
            REngine oEngine = new REngine(oParams);
            // The tests read AccountUpdate results from this Recorder, not from the separate
            // RCallbacks given as AdmCallbacks in the params.
            oEngine.PRI_oCallbacks = oRec;
            return oEngine;
        }

        /// <summary>
        /// The action, FCM id and IB id go into 54288, 54013 and 54014, and 54008 is always ACC1.
        /// The user goes into 31003 only when sUser is not null. Writing and re-reading hands the
        /// callback a parsed message rather than the one just built.
        /// </summary>
        private static OMNM notice(string sAction, string sFcm, string sIb, string sUser)
        {
            OMNM oNm = new OMNM();
            oNm.OMaddData(54288, sAction);
            oNm.OMaddData(54013, sFcm);
            oNm.OMaddData(54014, sIb);
            oNm.OMaddData(54008, "ACC1");
            if (sUser != null) oNm.OMaddData(31003, sUser);
            return new OMNM(oNm.OMwriteMsg());
        }

        /// <summary>
        /// For an FCM user only a differing FCM id is tried, for an IB user only a differing IB id,
        /// and for a trader only a differing user. A trader notice with foreign FCM and IB ids but
        /// the same user still arrives, and an unknown user type never does.
        /// </summary>
        [Theory]
        [InlineData(Constants.USER_TYPE_FCM, "F1", "I1", "u1", true)]
        [InlineData(Constants.USER_TYPE_FCM, "F2", "I1", "u1", false)]
        [InlineData(Constants.USER_TYPE_IB, "F1", "I1", "u1", true)]
        [InlineData(Constants.USER_TYPE_IB, "F1", "I2", "u1", false)]
        [InlineData(Constants.USER_TYPE_TRADER, "F9", "I9", "u1", true)]
        [InlineData(Constants.USER_TYPE_TRADER, "F1", "I1", "u2", false)]
        [InlineData("OTHER", "F1", "I1", "u1", false)]
        public void NoticeReachesCallbackOnlyWhenItMatchesTheUser(string sUserType, string sFcm, string sIb, string sUser, bool bDelivered)
        {
            Recorder oRec = new Recorder();
            REngine oEngine = newEngine(oRec);
            TsConn oConn = new TsConn(oEngine, "ts");
            oConn.UserType = sUserType;
            oConn.FcmId = "F1";
            oConn.IbId = "I1";
            oConn.User = "u1";

            new AssignAccountWatchCb(oConn).protectedNotify(
                notice(Constants.ASSIGN_ACCOUNT_TO_USER, sFcm, sIb, sUser), 0, null, null);

            Assert.Equal(bDelivered ? 1 : 0, oRec.Updates.Count);
        }

        [Fact]
        public void NoticeWithoutFcmIsDropped()
        {
            // The F9/I9 row shows a trader with a matching user gets notices whatever their FCM
            // id. So the drop here comes from the empty FCM field alone.
            Recorder oRec = new Recorder();
            TsConn oConn = new TsConn(newEngine(oRec), "ts");
            oConn.UserType = Constants.USER_TYPE_TRADER;
            oConn.User = "u1";

            new AssignAccountWatchCb(oConn).protectedNotify(
                notice(Constants.ASSIGN_ACCOUNT_TO_USER, "", "I1", "u1"), 0, null, null);

            Assert.Empty(oRec.Updates);
        }
    }
}

/*
 * Tests the OMNM message type and two readers built on it. Messages are built with OMaddData and
 * OMaddField, written with OMwriteMsg, and parsed back through the OMNM constructor or OMsetMsg.
 * The assertions cover repeated values, empty fields, field counts and the walk over several
 * messages packed into one OMMessage. Further tests cover the Utils numeric extractors and the
 * argument checks of the clear_open_messages channel page, which fails with OMException codes.
 */
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using com.prideren.rapi;
using Xunit;

namespace PRIRONOR.Tests.RApi
{
    public class OmneMessageTests
    {
        [Fact]
        public void NmWrittenAndReadBackKeepsEveryField()
        {
            OMNM oNm = new OMNM();
            oNm.OMaddData(54013, "FCM1");
            oNm.OMaddData(100, "a");
            oNm.OMaddData(100, "b");
            oNm.OMaddField(32767);

            OMNM oRead = new OMNM(oNm.OMwriteMsg());

            Assert.Equal("FCM1", oRead.OMgetDataString(54013, 0));
            Assert.Equal(2, oRead.OMgetFieldCount(100));
            // Index 1 is the second value added under id 100, so values under one id keep their
            // order.
            Assert.Equal("b", oRead.OMgetDataString(100, 1));
            Assert.Equal(1, oRead.OMgetFieldCount(32767));
            // A field added without data is present (count 1), yet it reads as null, the same as
            // the never-added id 999.
            Assert.Null(oRead.OMgetDataString(32767, 0));
            Assert.Null(oRead.OMgetDataString(999, 0));
            // The four counts each field instance, so the two values under 100 count twice and the
            // data-less 32767 counts once.
            Assert.Equal(4, oRead.OMgetNumberOfFields());
        }

        [Fact]
        public void NmsPackedInOneMessageAreWalkedInOrder()
        {
            OMMessage oMsg = new OMMessage();
            foreach (string s in new[] { "one", "two", "three" })
            {
                OMNM oNm = new OMNM();
                oNm.OMaddData(3, s);
                // Each NM is written out separately and appended to the same OMMessage buffer.
                oMsg.OMappendMsg(oNm.OMwriteMsg());
            }

            OMNM oRead = new OMNM();
            oRead.OMsetMsg(oMsg);
            var seen = new System.Collections.Generic.List<string>();
            // OMfirst and OMnext step the reader from one packed NM to the next and return false
            // after the last, so the values come back in append order.
            for (bool b = oRead.OMfirst(); b; b = oRead.OMnext())
                seen.Add(oRead.OMgetDataString(3, 0));

            Assert.Equal(new[] { "one", "two", "three" }, seen);
        }

        /// <summary>
        /// A number that parses is returned. Unparsable text and a missing field both yield the
        /// default given as the fourth argument, here -1.
        /// </summary>
        [Theory]
        [InlineData("42", 42)]
        [InlineData("x", -1)]
        [InlineData(null, -1)]
        public void CallbackGetterFallsBackToDefault(string sData, int iExpected)
        {
            OMNM oNm = new OMNM();
            if (sData != null) oNm.OMaddData(32764, sData);
            int i;
            Utils.extractInt32(new OMNM(oNm.OMwriteMsg()), 32764, 0, -1, out i);
            Assert.Equal(iExpected, i);
        }

        [Fact]
        public void NumericGetterTellsMissingEmptyAndBadData()
        {
            OMNM oNm = new OMNM();
            oNm.OMaddField(6);
            oNm.OMaddData(7, "1.5");
            oNm.OMaddData(8, "abc");
            bool bExists, bHasData, bError;
            double d;

            // Unlike extractInt32, extractDouble reports three flags. A field added with no data
            // exists without data and is no error, text that is not a number sets the error flag,
            // and an id never added does not exist.
            Utils.extractDouble(oNm, 6, 0, out bExists, out bHasData, out bError, out d);
            Assert.True(bExists); Assert.False(bHasData); Assert.False(bError);
            Utils.extractDouble(oNm, 7, 0, out bExists, out bHasData, out bError, out d);
            Assert.Equal(1.5, d); Assert.False(bError);
            Utils.extractDouble(oNm, 8, 0, out bExists, out bHasData, out bError, out d);
            Assert.True(bError);
            Utils.extractDouble(oNm, 9, 0, out bExists, out bHasData, out bError, out d);
            Assert.False(bExists);
        }

        /// <summary>
        /// Each call gets one check further. No channel name gives error 11, a name with nothing
        /// stored under it gives 7, and a stored object that is not a channel gives 6.
        /// </summary>
        [Fact]
        public void ChannelPageChecksItsArguments()
        {
            OMNEVerse oVerse = new OMNEVerse();
            clear_open_messages oPage = new clear_open_messages();

            // no channel name given
            OMException e = Assert.Throws<OMException>(() => oPage.OMrunPage(oVerse, "dev", new OMNM(), new OMMessage(), "en"));
            Assert.Equal(11, e.OMgetFirstError());

            OMNM oRq = new OMNM();
            oRq.OMaddData(OMNMIds.MNM_OMNECHANNEL_NAME, "chan");
            // no channel of that name
            e = Assert.Throws<OMException>(() => oPage.OMrunPage(oVerse, "dev", oRq, new OMMessage(), "en"));
            Assert.Equal(7, e.OMgetFirstError());

            // something else stored under the channel's name
            oVerse.OMstoreObject("chan:OmneChannel", "not a channel");
            e = Assert.Throws<OMException>(() => oPage.OMrunPage(oVerse, "dev", oRq, new OMMessage(), "en"));
            Assert.Equal(6, e.OMgetFirstError());
        }
    }
}

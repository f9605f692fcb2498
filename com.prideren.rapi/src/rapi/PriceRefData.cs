/*
 * Caches the price-conversion and tick-size attributes of one security, keyed by a hash of
 * exchange and symbol, and fills them from incoming messages. extractPriceRefData copies each
 * attribute from a message and records where it came from in a DataSource rank, so a request
 * response cannot overwrite a value that a non-response message already set. connBroken lowers
 * those ranks again so the next response may refresh the values. isMatch screens a message before
 * an instance is built. isComplete and the two precision getters read the cached values and fall
 * back to the attached TickSizeTable when no fixed increment is known. extractPriceRefData and
 * connBroken both take the instance lock.
 */
using System;
using System.Text;

namespace com.prideren.rapi
{
    /// <summary>
    /// this class holds a variety of settings for a given security.
    /// </summary>
    internal class PriceRefData
    {
        /// <summary>
        /// Ranks where a cached attribute came from; the declaration order matters, because
        /// extractPriceRefData compares ranks with &lt;= to decide whether a new message may
        /// overwrite a field.
        /// </summary>
        internal enum DataSource
        {
            /// <summary>
            /// None (0) is the default for any source field never assigned, so the first message of
            /// either kind always passes the &lt;= test; Response marks values from a message
            /// carrying a response code; Else marks values from any other message and outranks
            /// Response.
            /// </summary>
            None, Response, Else
        }


        /// <summary>
        /// Lookup key built by Utils.getHash from the exchange and symbol given to the constructor;
        /// it is fixed for the life of the instance.
        /// </summary>
        protected internal string PRO_sKey;
        /// <summary>
        /// Exchange supplied at construction; extractPriceRefData rejects any message whose
        /// exchange field does not compare equal to it.
        /// </summary>
        protected internal string PRO_sExch;
        /// <summary>
        /// Symbol supplied at construction; extractPriceRefData rejects any message whose ticker
        /// field does not compare equal to it.
        /// </summary>
        protected internal string PRO_sSym;
        /// <summary>
        /// Overwritten by every message that carries the field, whatever its source; starts as an
        /// empty string.
        /// </summary>
        protected internal string PRO_sProductCode;     // kSymInstrumentDefintion
        /// <summary>
        /// Overwritten by every message that carries the field, without a source check; stays null
        /// until one arrives.
        /// </summary>
        protected internal string PRO_sInstrumentType;  // kSymInstrumentGroup
        /// <summary>
        /// Copied from the reserved session group field with no source check; stays null until a
        /// message carries it.
        /// </summary>
        protected internal string PRO_sSessionGroup;

        // PriceFormatToQuote 
        protected internal double PRO_dFtoqPrice;
        /// <summary>
        /// Precision derived by Utils.getPrecision from the same text that gave the price; reset to
        /// 0 whenever the price is reset to NaN.
        /// </summary>
        protected internal int PRO_iFtoqPrecision;
        /// <summary>
        /// Raised to the rank of the message that last wrote the price, including when that message
        /// held an empty or unparsable value.
        /// </summary>
        protected internal DataSource PRO_eFtoqSource;

        // PriceQuoteToFormat 
        protected internal double PRO_dQtofPrice;
        /// <summary>
        /// Precision of the quote-to-format factor, taken from its text; reset to 0 together with a
        /// NaN price.
        /// </summary>
        protected internal int PRO_iQtofPrecision;
        /// <summary>
        /// Source rank of the quote-to-format factor; connBroken lowers it from Else to Response.
        /// </summary>
        protected internal DataSource PRO_eQtofSource;

        // MinPriceIncrement 
        protected internal double PRO_dMinFPrice;
        /// <summary>
        /// Precision of the fixed feed increment; getFeedPricePrecision returns it directly
        /// whenever the increment itself is not NaN.
        /// </summary>
        protected internal int PRO_iMinFPricePrecision;
        /// <summary>
        /// Source rank of the feed increment; it is set on both the parsed and the reset path.
        /// </summary>
        protected internal DataSource PRO_eMinFPriceSource;

        // MinQuotingIncrement
        protected internal double PRO_dMinQPrice;
        /// <summary>
        /// Precision of the fixed quoting increment; getQuotedPricePrecision returns it directly
        /// whenever the increment is not NaN.
        /// </summary>
        protected internal int PRO_iMinQPricePrecision;
        /// <summary>
        /// Source rank of the quoting increment; connBroken lowers it from Else to Response like
        /// the other price sources.
        /// </summary>
        protected internal DataSource PRO_eMinQPriceSource;

        // kSymTickSizeType 
        protected internal string PRO_sTickSizeType;
        /// <summary>
        /// Source rank of the tick size type string; when the type is written, the attached table
        /// may be dropped as well.
        /// </summary>
        protected internal DataSource PRO_eTickSizeTypeSource;
        /// <summary>
        /// Tick size table attached from outside through the TickSizeTable setter;
        /// extractPriceRefData only ever clears it, when the type becomes empty or no longer equals
        /// the table's Key.
        /// </summary>
        protected internal TickSizeTable PRO_oTst;

        // PriceFormatToQuoteSize
        protected internal double PRO_dFtoqSize;
        /// <summary>
        /// Unlike the price blocks, this rank is left unchanged when the size text cannot be
        /// parsed.
        /// </summary>
        protected internal DataSource PRO_eFtoqSizeSource;

        // MinPriceIncrementSize
        protected internal double PRO_dMinFSizeChange;
        /// <summary>
        /// Precision of the feed size increment; it is set only on a successful parse and reset to
        /// 0 when the field arrives empty.
        /// </summary>
        protected internal int PRO_iMinFSizePrecision;
        /// <summary>
        /// Source rank of the feed size increment; connBroken does not touch it.
        /// </summary>
        protected internal DataSource PRO_eMinFSizeSource;

        // PriceQuoteToFormatSize
        protected internal double PRO_dQtofSize;
        /// <summary>
        /// Source rank of the quote-to-format size; it is left unchanged on a parse failure.
        /// </summary>
        protected internal DataSource PRO_eQtofSizeSource;

        // MinimumQuotingSize
        protected internal double PRO_dMinQSizeChange;
        /// <summary>
        /// Precision of the minimum quoting size, taken from its text on a successful parse.
        /// </summary>
        protected internal int PRO_iMinQSizePrecision;
        /// <summary>
        /// Source rank of the minimum quoting size; like the other size ranks, connBroken does not
        /// change it.
        /// </summary>
        protected internal DataSource PRO_eMinQSizeSource;

        // OMSE watch that we used to get a price attribute change callback.
        protected internal com.prideren.omne.ose.WatchInfo PRO_oWatch;
        /// <summary>
        /// Request progress for this security; extractPriceRefData sets RpRcvd when a message
        /// carries a response code, connBroken resets it to Init, and the precision getters use it
        /// to choose between NotFound and NotReady.
        /// </summary>
        protected internal RqState PRO_eRqState;
        /// <summary>
        /// Response code stored for the security; the constructor starts it at Success.
        /// </summary>
        protected internal int PRO_iRpCode;

        // This lets us communicate an error detected locally at hndl rq time.
        protected internal int PRO_iRqHndlCode;

        // kSymSessionGroup, kSymInstrumentGroup, kSymInstrumentDefintion
        protected internal RqState PRO_eLrdRqState;

        /// <summary>
        /// Starts every numeric attribute at NaN, meaning not yet known, which isComplete and the
        /// precision getters test for; every precision starts at 0 and every source rank at None.
        /// </summary>
        public PriceRefData(string sExch, string sSym)
        {
            // The key uses the same Utils.getHash of exchange and symbol that a lookup must use to
            // find this instance again.
            PRO_sKey = Utils.getHash(sExch, sSym);
            PRO_sExch = sExch;
            PRO_sSym = sSym;

            PRO_sProductCode = String.Empty;

            PRO_dFtoqPrice = Double.NaN;
            PRO_iFtoqPrecision = 0;

            PRO_dQtofPrice = Double.NaN;
            PRO_iQtofPrecision = 0;

            PRO_dMinFPrice = Double.NaN;
            PRO_iMinFPricePrecision = 0;

            PRO_dMinQPrice = Double.NaN;
            PRO_iMinQPricePrecision = 0;

            PRO_sTickSizeType = null;
            PRO_oTst = null;

            PRO_dFtoqSize = Double.NaN;
            PRO_eFtoqSizeSource = DataSource.None;

            PRO_dMinFSizeChange = Double.NaN;
            PRO_iMinFSizePrecision = 0;
            PRO_eMinFSizeSource = DataSource.None;

            PRO_dQtofSize = Double.NaN;
            PRO_eQtofSizeSource = DataSource.None;

            PRO_dMinQSizeChange = Double.NaN;
            PRO_iMinQSizePrecision = 0;
            PRO_eMinQSizeSource = DataSource.None;

            PRO_oWatch = null;
            // Init in both request states means nothing has been requested or received yet.
            PRO_eRqState = RqState.Init;
            PRO_iRpCode = (int)RetCode.Success;
            PRO_iRqHndlCode = (int)RetCode.Success;
            PRO_eLrdRqState = RqState.Init;
        }

        public string Key
        {
            get
            {
                return PRO_sKey;
            }
        }

        public string Exchange
        {
            get
            {
                return PRO_sExch;
            }
        }

        public string Symbol
        {
            get
            {
                return PRO_sSym;
            }
        }

        public string ProductCode
        {
            get
            {
                return PRO_sProductCode;
            }
        }

        public string InstrumentType
        {
            get
            {
                return PRO_sInstrumentType;
            }
        }

        public string SessionGroup
        {
            get
            {
                return PRO_sSessionGroup;
            }
        }

        public double FtoqPrice
        {
            get
            {
                return PRO_dFtoqPrice;
            }
        }
        public int FtoqPrecision
        {
            get
            {
                return PRO_iFtoqPrecision;
            }
        }

        public double QtofPrice
        {
            get
            {
                return PRO_dQtofPrice;
            }
        }

        public int QtofPrecision
        {
            get
            {
                return PRO_iQtofPrecision;
            }
        }

        public double MinFPrice
        {
            get
            {
                return PRO_dMinFPrice;
            }
        }

        public int MinFPricePrecision
        {
            get
            {
                return PRO_iMinFPricePrecision;
            }
        }

        public double MinQPrice
        {
            get
            {
                return PRO_dMinQPrice;
            }
        }

        public int MinQPricePrecision
        {
            get
            {
                return PRO_iMinQPricePrecision;
            }
        }

        /// <summary>
        /// The only public setter on the class; it lets the caller attach the shared table that
        /// matches TickSizeType.
        /// </summary>
        public TickSizeTable TickSizeTable
        {
            get
            {
                return PRO_oTst;
            }

            set
            {
                PRO_oTst = value;
            }
        }

        public string TickSizeType
        {
            get
            {
                return PRO_sTickSizeType;
            }
        }

        public double FtoqSize
        {
            get
            {
                return PRO_dFtoqSize;
            }
        }

        public double MinFSizeChange
        {
            get
            {
                return PRO_dMinFSizeChange;
            }
        }

        public int MinFSizePrecision
        {
            get
            {
                return PRO_iMinFSizePrecision;
            }
        }

        public double QtofSize
        {
            get
            {
                return PRO_dQtofSize;
            }
        }

        public double MinQSizeChange
        {
            get
            {
                return PRO_dMinQSizeChange;
            }
        }

        public int MinQSizePrecision
        {
            get
            {
                return PRO_iMinQSizePrecision;
            }
        }

        /// <summary>
        /// Appends a multi-line text report of every cached value and source rank; the table and
        /// watch appear only as hash codes, which identify the object but not its content.
        /// </summary>
        public void Dump(StringBuilder sb)
        {
            sb.AppendFormat("           PriceRefData : \n");
            sb.AppendFormat("                 symbol : {0}\n", Symbol);
            sb.AppendFormat("               exchange : {0}\n", Exchange);
            sb.AppendFormat("\n");
            sb.AppendFormat("           product code : {0}\n", ProductCode);
            sb.AppendFormat("       instrument group : {0}\n", InstrumentType);
            sb.AppendFormat("          session group : {0}\n", SessionGroup);
            sb.AppendFormat("\n");
            sb.AppendFormat("                 f to q : {0}\n", FtoqPrice);
            sb.AppendFormat("       f to q precision : {0}\n", FtoqPrecision);
            sb.AppendFormat("          f to q source : {0}\n", PRO_eFtoqSource);
            sb.AppendFormat("\n");
            sb.AppendFormat("                 q to f : {0}\n", QtofPrice);
            sb.AppendFormat("       q to f precision : {0}\n", QtofPrecision);
            sb.AppendFormat("          q to f source : {0}\n", PRO_eQtofSource);
            sb.AppendFormat("\n");
            sb.AppendFormat("            min f price : {0}\n", MinFPrice);
            sb.AppendFormat("        min f precision : {0}\n", MinFPricePrecision);
            sb.AppendFormat("           min f source : {0}\n", PRO_eMinFPriceSource);
            sb.AppendFormat("\n");
            sb.AppendFormat("            min q price : {0}\n", MinQPrice);
            sb.AppendFormat("        min q precision : {0}\n", MinQPricePrecision);
            sb.AppendFormat("           min q source : {0}\n", PRO_eMinQPriceSource);
            sb.AppendFormat("\n");
            sb.AppendFormat("         tick size type : {0}\n", TickSizeType);
            sb.AppendFormat("             tst source : {0}\n", PRO_eTickSizeTypeSource);
            // Guards the null case so the report prints null instead of calling GetHashCode on a
            // null table.
            if (PRO_oTst != null)
            {
                sb.AppendFormat("             tst object : {0}\n", PRO_oTst.GetHashCode());
            }
            else
            {
                sb.AppendFormat("             tst object : null\n");
            }

            sb.AppendFormat("\n");
            sb.AppendFormat("            f to q size : {0} ({1})\n", FtoqSize, PRO_eFtoqSizeSource);
            sb.AppendFormat("            min f price : {0} ({1})\n", MinFSizeChange, PRO_eMinFSizeSource);
            sb.AppendFormat("   min f size precision : {0} ({1})\n", MinFSizePrecision, PRO_eMinFSizeSource);
            sb.AppendFormat("\n");
            sb.AppendFormat("            q to f size : {0} ({1})\n", QtofSize, PRO_eQtofSizeSource);
            sb.AppendFormat("             min q size : {0} ({1})\n", MinQSizeChange, PRO_eMinQSizeSource);
            sb.AppendFormat("   min q size precision : {0} ({1})\n", MinQSizePrecision, PRO_eMinQSizeSource);
            sb.AppendFormat("\n");
            // Same null guard for the watch, which is null until a watch is attached.
            if (PRO_oWatch != null)
            {
                sb.AppendFormat("                  watch : {0}\n", PRO_oWatch.GetHashCode());
            }
            else
            {
                sb.AppendFormat("                  watch : null\n");
            }

            sb.AppendFormat("               rq state : {0}\n", PRO_eRqState);
            sb.AppendFormat("                rp code : {0}\n", PRO_iRpCode);
            sb.AppendFormat("           rq hndl code : {0}\n", PRO_iRqHndlCode);
            sb.AppendFormat(" load ref data rq state : {0}\n", PRO_eLrdRqState);
        }


        /// <summary>
        /// Merges one message into the cache; it throws before taking the lock when the message is
        /// null or its exchange or ticker differs from this instance's.
        /// </summary>
        protected internal void extractPriceRefData(com.prideren.omne.om.OMNM oNM)
        {
            if (oNM == null)
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NullArgument, this,
                    "PriceRefData::extractPriceRefData");
            }

            String sE = oNM.OMgetDataString((int)com.prideren.omne.om.CommonFids.FID_OMNE_EXCHANGE_C_10101, 0);
            // String.Compare returns 0 only for equal strings, so any other exchange is rejected
            // before any field is touched.
            if (String.Compare(sE, PRO_sExch) != 0)
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NullArgument, this,
                    "PriceRefData::extractPriceRefData");
            }

            String sS = oNM.OMgetDataString((int)com.prideren.omne.om.CommonFids.FID_OMNE_TICKER_S_10100, 0);
            if (String.Compare(sS, PRO_sSym) != 0)
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NullArgument, this,
                    "PriceRefData::extractPriceRefData");
            }

            // The lock keeps the source-rank checks and the writes they guard together, so
            // connBroken cannot change a rank between the check and the write.
            lock (this)
            {
                DataSource eCurrent = DataSource.None;
                String sRpCode = String.Empty;

                // A non-empty response code marks the message as a request response; any other
                // message counts as Else and so may overwrite values that came from a response.
                sRpCode = oNM.OMgetDataString((int)ReservedFids.kOseRpCodeEmeraldRp, 0);
                if (String.IsNullOrEmpty(sRpCode) == false)
                {
                    eCurrent = DataSource.Response;
                    PRO_eRqState = RqState.RpRcvd;

                    // An absent or empty handling code counts as Success, and text that cannot be
                    // parsed as an integer is recorded as ServiceError.
                    String sRqHndlCode = oNM.OMgetDataString((int)ReservedFids.kOseRpCodeEmeraldRqHndl, 0);
                    if (String.IsNullOrEmpty(sRqHndlCode))
                    {
                        PRO_iRqHndlCode = (int)RetCode.Success;
                    }
                    else
                    {
                        if (Utils.TryParseInt32(sRqHndlCode, out PRO_iRqHndlCode) == false)
                        {
                            PRO_iRqHndlCode = (int)RetCode.ServiceError;
                        }
                    }
                }
                else
                {
                    eCurrent = DataSource.Else;
                }

                int iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRIPriceFormatToQuote_F_54384);
                // Updates only when the field is present and the stored rank is not higher than
                // this message's; for example a stored Else (2) met by a Response (1) fails 2 <= 1
                // and is kept.
                if (iCnt > 0 && PRO_eFtoqSource <= eCurrent)
                {
                    String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRIPriceFormatToQuote_F_54384, 0);
                    // An empty or unparsable value resets the factor to NaN and its precision to
                    // 0, but the rank is still raised, so a lower-ranked message cannot restore it
                    // afterwards.
                    if (String.IsNullOrEmpty(sData) == false && Utils.TryParseDouble(sData, out PRO_dFtoqPrice))
                    {
                        PRO_iFtoqPrecision = Utils.getPrecision(sData);
                    }
                    else
                    {
                        PRO_dFtoqPrice = Double.NaN;
                        PRO_iFtoqPrecision = 0;
                    }

                    PRO_eFtoqSource = eCurrent;
                }

                iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRIPriceQuoteToFormat_F_54385);
                if (iCnt > 0 && PRO_eQtofSource <= eCurrent)
                {
                    String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRIPriceQuoteToFormat_F_54385, 0);
                    if (String.IsNullOrEmpty(sData) == false && Utils.TryParseDouble(sData, out PRO_dQtofPrice))
                    {
                        PRO_iQtofPrecision = Utils.getPrecision(sData);
                    }
                    else
                    {
                        PRO_dQtofPrice = Double.NaN;
                        PRO_iQtofPrecision = 0;
                    }

                    PRO_eQtofSource = eCurrent;
                }

                iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRIMinPriceIncrement_F_54387);
                // Same rule as the conversion factors: present field, rank not higher than the
                // message's, and a NaN reset on bad text.
                if (iCnt > 0 && PRO_eMinFPriceSource <= eCurrent)
                {
                    String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRIMinPriceIncrement_F_54387, 0);
                    if (String.IsNullOrEmpty(sData) == false && Utils.TryParseDouble(sData, out PRO_dMinFPrice))
                    {
                        PRO_iMinFPricePrecision = Utils.getPrecision(sData);
                        PRO_eMinFPriceSource = eCurrent;
                    }
                    else
                    {
                        PRO_dMinFPrice = Double.NaN;
                        PRO_iMinFPricePrecision = 0;
                        PRO_eMinFPriceSource = eCurrent;
                    }
                }

                iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRIMinQuotingIncrement_F_54386);
                if (iCnt > 0 && PRO_eMinQPriceSource <= eCurrent)
                {
                    String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRIMinQuotingIncrement_F_54386, 0);
                    if (String.IsNullOrEmpty(sData) == false && Utils.TryParseDouble(sData, out PRO_dMinQPrice))
                    {
                        PRO_iMinQPricePrecision = Utils.getPrecision(sData);
                        PRO_eMinQPriceSource = eCurrent;
                    }
                    else
                    {
                        PRO_dMinQPrice = Double.NaN;
                        PRO_iMinQPricePrecision = 0;
                        PRO_eMinQPriceSource = eCurrent;
                    }
                }

                iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRITickSizeType_F_54167);
                // When the type is rewritten, a missing type drops the attached table, and a
                // different type drops a table whose Key no longer matches; an unchanged type
                // keeps the table.
                if (iCnt > 0 && PRO_eTickSizeTypeSource <= eCurrent)
                {
                    PRO_sTickSizeType = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRITickSizeType_F_54167, 0);
                    PRO_eTickSizeTypeSource = eCurrent;

                    if (String.IsNullOrEmpty(PRO_sTickSizeType))
                    {
                        PRO_oTst = null;
                    }
                    else if (PRO_oTst != null)
                    {
                        if (PRO_oTst.Key != PRO_sTickSizeType)
                        {
                            // this means, old association is no longer valid.
                            PRO_oTst = null;
                        }
                    }
                }

                // For the size fields the rank is checked before the field count, and a value that
                // fails to parse is only written to the console with its rank left as it was.
                if (PRO_eFtoqSizeSource <= eCurrent)
                {
                    iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRRPriceFormatToQuoteSize_F_54940);
                    if (iCnt > 0)
                    {
                        String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRRPriceFormatToQuoteSize_F_54940, 0);
                        if (String.IsNullOrEmpty(sData) == false)
                        {
                            if (Utils.TryParseDouble(sData, out PRO_dFtoqSize) == false)
                            {
                                System.Console.Out.WriteLine("bad value : " + sData);
                            }
                            else
                            {
                                PRO_eFtoqSizeSource = eCurrent;
                            }
                        }
                        else
                        {
                            // An empty size value is taken as a deliberate clear: the size becomes
                            // NaN and the rank is raised.
                            PRO_dFtoqSize = Double.NaN;
                            PRO_eFtoqSizeSource = eCurrent;
                        }
                    }
                }

                if (PRO_eMinFSizeSource <= eCurrent)
                {
                    iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRRMinPriceIncrementSize_F_54950);
                    if (iCnt > 0)
                    {
                        String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRRMinPriceIncrementSize_F_54950, 0);
                        if (String.IsNullOrEmpty(sData) == false)
                        {
                            if (Utils.TryParseDouble(sData, out PRO_dMinFSizeChange) == false)
                            {
                                System.Console.Out.WriteLine("bad value : " + sData);
                            }
                            else
                            {
                                PRO_iMinFSizePrecision = Utils.getPrecision(sData);
                                PRO_eMinFSizeSource = eCurrent;
                            }
                        }
                        else
                        {
                            PRO_dMinFSizeChange = Double.NaN;
                            PRO_iMinFSizePrecision = 0;
                            PRO_eMinFSizeSource = eCurrent;
                        }
                    }
                }

                if (PRO_eQtofSizeSource <= eCurrent)
                {
                    iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRRPriceQuoteToFormatSize_F_54941);
                    if (iCnt > 0)
                    {
                        String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRRPriceQuoteToFormatSize_F_54941, 0);
                        if (String.IsNullOrEmpty(sData) == false)
                        {
                            if (Utils.TryParseDouble(sData, out PRO_dQtofSize) == false)
                            {
                                System.Console.Out.WriteLine("bad value : " + sData);
                            }
                            else
                            {
                                PRO_eQtofSizeSource = eCurrent;
                            }
                        }
                        else
                        {
                            PRO_dQtofSize = Double.NaN;
                            PRO_eQtofSizeSource = eCurrent;
                        }
                    }
                }

                if (PRO_eMinQSizeSource <= eCurrent)
                {
                    iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.ose.FidsBase.kPRRMinimumQuotingSize_F_54951);
                    if (iCnt > 0)
                    {
                        String sData = oNM.OMgetDataString((int)com.prideren.omne.ose.FidsBase.kPRRMinimumQuotingSize_F_54951, 0);
                        if (String.IsNullOrEmpty(sData) == false)
                        {
                            if (Utils.TryParseDouble(sData, out PRO_dMinQSizeChange) == false)
                            {
                                System.Console.Out.WriteLine("bad value : " + sData);
                            }
                            else
                            {
                                PRO_iMinQSizePrecision = Utils.getPrecision(sData);
                                PRO_eMinQSizeSource = eCurrent;
                            }
                        }
                        else
                        {
                            PRO_dMinQSizeChange = Double.NaN;
                            PRO_iMinQSizePrecision = 0;
                            PRO_eMinQSizeSource = eCurrent;
                        }
                    }
                }



                // The descriptive fields below are copied whenever present, with no source
                // ranking, so the most recent message always wins.
                iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.om.CommonFids.FID_OMNE_SYM_S_749);
                if (iCnt > 0)
                {
                    PRO_sProductCode = oNM.OMgetDataString((int)com.prideren.omne.om.CommonFids.FID_OMNE_SYM_S_749, 0);
                }

                iCnt = oNM.OMgetFieldCount((int)com.prideren.omne.om.CommonFids.FID_OMNE_INSTRUMENT_TYPE_S_10116);
                if (iCnt > 0)
                {
                    PRO_sInstrumentType = oNM.OMgetDataString((int)com.prideren.omne.om.CommonFids.FID_OMNE_INSTRUMENT_TYPE_S_10116, 0);
                }
                iCnt = oNM.OMgetFieldCount((int)ReservedFids.kOseSrcCodeEmeraldSessnGrp_S_54050);
                if (iCnt > 0)
                {
                    PRO_sSessionGroup = oNM.OMgetDataString((int)ReservedFids.kOseSrcCodeEmeraldSessnGrp_S_54050, 0);
                }
            }
        }

        /// <summary>
        /// True only when both conversion factors are known and, in addition, either the fixed feed
        /// increment is known or a complete tick size table is attached; the quoting increment and
        /// the sizes are not checked.
        /// </summary>
        protected internal bool isComplete()
        {
            // PriceFormatToQuote 
            if (Double.IsNaN(PRO_dFtoqPrice))
            {
                return false;
            }
            // PriceQuoteToFormat 
            if (Double.IsNaN(PRO_dQtofPrice))
            {
                return false;
            }

            if (Double.IsNaN(PRO_dMinFPrice))
            {
                // MinPriceIncrement 
                if (PRO_oTst == null)
                {
                    return false;
                }
                else
                {
                    if (PRO_oTst.isComplete() == false)
                    {
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Requires a positive count for every listed field: both conversion factors, the tick size
        /// type, the ticker and the exchange.
        /// </summary>
        internal static bool isMatch(com.prideren.omne.om.OMNM oNM)
        {
            int[] iFids =
            {
                (int)com.prideren.omne.ose.FidsBase.kPRIPriceFormatToQuote_F_54384,
                (int)com.prideren.omne.ose.FidsBase.kPRIPriceQuoteToFormat_F_54385,
                (int)com.prideren.omne.ose.FidsBase.kPRITickSizeType_F_54167,
                (int)com.prideren.omne.om.CommonFids.FID_OMNE_TICKER_S_10100,
                (int)com.prideren.omne.om.CommonFids.FID_OMNE_EXCHANGE_C_10101
            };

            // if any field is missing, do not create a PriceRefData object.
            foreach (int iFid in iFids)
            {
                int iCnt = oNM.OMgetFieldCount(iFid);
                if (iCnt <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the fixed feed increment's precision when known; otherwise it looks up the row
        /// of the attached tick table that covers dFeedPrice and returns that row's precision.
        /// </summary>
        protected internal int getFeedPricePrecision(double dFeedPrice)
        {
            if (Double.IsNaN(PRO_dMinFPrice) == false)
            {
                return PRO_iMinFPricePrecision;
            }

            // With no tick type, an already received response means the type will not arrive, so
            // NotFound is thrown; before a response, NotReady is thrown.
            if (String.IsNullOrEmpty(PRO_sTickSizeType))
            {
                if (PRO_eRqState == RqState.RpRcvd)
                {
                    throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotFound, this, "getFeedPricePrecision");
                }
                else
                {
                    throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotReady, this, "getFeedPricePrecision");
                }
            }

            // A type without an attached table, or with a table still incomplete, throws NotReady,
            // so callers may retry once the table loads.
            if (PRO_oTst == null)
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotReady, this, "getFeedPricePrecision");
            }

            if (PRO_oTst.isComplete())
            {
                TickSizeRow trow = PRO_oTst.getRow(dFeedPrice);
                // A complete table with no row covering the price throws NotFound.
                if (trow == null)
                {
                    throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotFound, this, "getFeedPricePrecision");
                }

                return trow.PRO_iMinTickPrec;
            }
            else
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotReady, this, "getFeedPricePrecision");
            }
        }

        /// <summary>
        /// Same order of checks as getFeedPricePrecision, but it uses the fixed quoting increment,
        /// and its table lookup first converts the quoted price.
        /// </summary>
        protected internal int getQuotedPricePrecision(double dQPrice)
        {
            if (Double.IsNaN(PRO_dMinQPrice) == false)
            {
                return PRO_iMinQPricePrecision;
            }

            if (String.IsNullOrEmpty(PRO_sTickSizeType))
            {
                if (PRO_eRqState == RqState.RpRcvd)
                {
                    throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotFound, this, "getQuotedPricePrecision");
                }
                else
                {
                    throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotReady, this, "getQuotedPricePrecision");
                }
            }

            if (PRO_oTst == null)
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotReady, this, "getQuotedPricePrecision");
            }

            if (PRO_oTst.isComplete())
            {
                // Converts the quoted price into the table's price scale; for example with
                // QtofPrice 0.5 and dQPrice 200 the row is looked up at 100.
                double dTick = (QtofPrice * dQPrice);
                TickSizeRow trow = PRO_oTst.getRow(dTick);
                if (trow == null)
                {
                    throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotFound, this, "getQuotedPricePrecision");
                }

                // Adds the format-to-quote precision to the row's precision; for example with
                // FtoqPrecision 1 and a row precision of 2 the result is 3.
                int iRet = FtoqPrecision + trow.PRO_iMinTickPrec;

                return iRet;
            }
            else
            {
                throw com.prideren.omne.om.OMErrors.OMcreate((int)RetCode.NotReady, this, "getQuotedPricePrecision");
            }
        }

        /// <summary>
        /// Lowers every price and tick-type rank set by a non-response message to Response, so the
        /// response to the next request can overwrite it, and puts the request state back to Init;
        /// the size ranks and the stored codes are left unchanged.
        /// </summary>
        public void connBroken()
        {
            lock (this)
            {
                if (PRO_eFtoqSource == DataSource.Else)
                {
                    PRO_eFtoqSource = DataSource.Response;
                }

                if (PRO_eQtofSource == DataSource.Else)
                {
                    PRO_eQtofSource = DataSource.Response;
                }

                if (PRO_eMinFPriceSource == DataSource.Else)
                {
                    PRO_eMinFPriceSource = DataSource.Response;

                }
                if (PRO_eMinQPriceSource == DataSource.Else)
                {
                    PRO_eMinQPriceSource = DataSource.Response;
                }

                if (PRO_eTickSizeTypeSource == DataSource.Else)
                {
                    PRO_eTickSizeTypeSource = DataSource.Response;
                }

                // Resetting to Init makes the precision getters throw NotReady rather than
                // NotFound when no tick type is known.
                PRO_eRqState = RqState.Init;
            }
        }
    }
}

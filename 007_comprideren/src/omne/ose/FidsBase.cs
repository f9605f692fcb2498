using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.omne.ose
{
    internal class FidsBase
    {
        public static int kPRIMinPriceIncrement_F_54387 { get; set; }
        public static int kPRIMinQuotingIncrement_F_54386 { get; set; }
        public static int kPRIPriceFormatToQuote_F_54384 { get; set; }
        public static int kPRIPriceQuoteToFormat_F_54385 { get; set; }
        public static int kPRITickSizeType_F_54167 { get; set; }
        public static int kPRRMinPriceIncrementSize_F_54950 { get; set; }
        public static int kPRRMinimumQuotingSize_F_54951 { get; set; }
        public static int kPRRPriceFormatToQuoteSize_F_54940 { get; set; }
        public static int kPRRPriceQuoteToFormatSize_F_54941 { get; set; }
    }
}

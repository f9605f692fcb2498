/*
 * Named integer constants, each equal to the number that ends its name, so other code can write
 * the name instead of the bare number. The class holds nothing else and has no behaviour.
 */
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
        /// <summary>
        /// As C# consts, these values are built into each place that uses them at compile time, so
        /// changing one takes effect only where the using code is rebuilt.
        /// </summary>
        public const int kPRIMinPriceIncrement_F_54387 = 54387;
        public const int kPRIMinQuotingIncrement_F_54386 = 54386;
        public const int kPRIPriceFormatToQuote_F_54384 = 54384;
        public const int kPRIPriceQuoteToFormat_F_54385 = 54385;
        public const int kPRITickSizeType_F_54167 = 54167;
        public const int kPRRMinPriceIncrementSize_F_54950 = 54950;
        public const int kPRRMinimumQuotingSize_F_54951 = 54951;
        public const int kPRRPriceFormatToQuoteSize_F_54940 = 54940;
        public const int kPRRPriceQuoteToFormatSize_F_54941 = 54941;
    }
}

/*
 * Models one position leg, either an option or a stock, and prices it for risk displays. The
 * static members form a Black-Scholes toolkit: a normal distribution function (CND), its inverse,
 * several greeks, and two implied-volatility solvers. The instance methods feed the leg's own
 * Strike, Exp, Call, Volatility and Yield into that toolkit. OptionPrice values the leg at a given
 * underlying price and time, and GetPL and ExpirationPL turn that value into profit and loss. The
 * constructors and UpdateSymbol keep the option fields and the symbol string consistent through
 * MTSymbolContract parsing.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Trading;

namespace PRIRONOR.Shared {
    /// <summary>
    /// Represents a leg or position with Underlying Symbol, Strike Price, Option Type (Call/Put), Price bought/sold at, Option Expiration and whether this leg is an equity argument
    /// </summary>
    [Serializable]
    public class OptionRiskInfo : IQuoteItem
    {
        /// <summary>
        /// Stays null until ItemID is first read. It is excluded from XML and JSON, so a
        /// deserialized or copied leg gets a fresh ID on first access.
        /// </summary>
        string _itemID = null;

        [XmlIgnore, JsonIgnore]
        public string ItemID
        {
            get
            {
                // Generates the ID lazily on first read. Every later read returns the same value
                // for the life of this instance.
                if (_itemID == null) _itemID = MTUtil.GenerateShortID();
                return _itemID;
            }
            // Assignments are discarded, so only the generated value is ever returned.
            set { }
        }

        /// <summary>
        /// Derived entirely from Symbol through MTSymbol.IsSymbolSeparator. It is not serialized
        /// because it can always be recomputed.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool IsSeparator { get { return MTSymbol.IsSymbolSeparator(Symbol); } }


        public double GetCost(ICostMult data) { return 0;
        }

        #region IQuoteItem Membver

       

        /// <summary>
        /// New legs start enabled. Every constructor below also sets it to true explicitly, and
        /// CopyFrom copies it.
        /// </summary>
        public bool Enabled { get; set; } = true;
        [XmlIgnore, JsonIgnore]
        public IMTData SymData { get; set; }


        string _systemSymbol = null;
        /// <summary>
        /// System Symbol Underlying from which this leg derives (can also be a non-tradeable Index such as $NDX
        /// </summary>
        public string Symbol { get { return _systemSymbol; }
            // Clears the cached SymData only when the symbol actually changes, so data fetched for
            // the old symbol is not kept against the new one. Setting the same value keeps the
            // cache.
            set
            {
                if(_systemSymbol != value)
                    SymData = null;
                _systemSymbol = value;
            }
        }

        #endregion

        /// <summary>
        /// Option Strike Price
        /// </summary>
        public double Strike { get; set; }

        /// <summary>
        /// Returns how far the underlying is on the out-of-the-money side of the strike, or 0 when
        /// the option is at or in the money. Example: a call with strike 100 gives 5 at price 95
        /// and 0 at 105. A put with the same strike gives 5 at 105.
        /// </summary>
        public double OutOfTheMoney(double UnderPrice)
        {
            if(Call)
            {
                return UnderPrice < Strike ? Strike - UnderPrice : 0;
            } else
            {
                return UnderPrice > Strike ? UnderPrice - Strike : 0;
            }
        }


        /// <summary>
        /// Option Expiration Date
        /// </summary>
        public DateTime Exp { get; set; }


        /// <summary>
        /// Option Type (Call/Put)
        /// </summary>
        public bool Call { get; set; }

        /// <summary>
        /// Buy (or Sell) Option for this Position
        /// </summary>
        public bool BuySell { get; set; }

        /// <summary>
        /// Price bought (or sold) the stock/option at
        /// </summary>
        public double AtPrice { get; set; }

        /// <summary>
        /// Qty of the option or stock bought (+) or sold(-)
        /// </summary>
        public int Qty { get; set; }
        /// <summary>
        /// A double-typed view of Qty. Assigning casts to int, which truncates toward zero: 2.7
        /// becomes 2 and -2.7 becomes -2. Only Qty is serialized.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public double QTY { get { return Qty; } set { Qty = (int)value; } }

        /// <summary>
        /// True if this leg is an option
        /// </summary>
        public bool IsOption { get; set; }

        /// <summary>
        /// Implied Volatility
        /// </summary>
        public double Volatility { get; set; } = 0.1;

        /// <summary>
        /// Dividend yield
        /// </summary>
        public double Yield { get; set; } = 0;


        /// <summary>
        /// Coefficient tables used only by NORMSINV. nsia and nsib form the numerator and
        /// denominator of the central-region rational function, and nsic is the tail polynomial.
        /// </summary>
        static double[] nsia = new double[] { 2.50662823884, -18.61500062529, 41.39119773534, -25.44106049637 };
        static double[] nsib = new double[] { -8.4735109309, 23.08336743743, -21.06224101826, 3.13082909833 };
        static double[] nsic = new double[] { 0.3374754822726147, 0.9761690190917186, 0.1607979714918209,
                                 0.0276438810333863, 0.0038405729373609,
                                 0.0003951896511919, 0.0000321767881768,
                                 0.0000002888167364, 0.0000003960315187 };

        /// <summary>
        /// Cumulative Normal Density Function
        /// </summary>
        /// <param name="X"></param>
        /// <returns></returns>
        public static double CND(double X)
        {
            double L = 0;
            double K = 0;
            double dCND = 0;

            // The approximation is computed for |X| only. The sign is handled afterwards by
            // symmetry.
            L = Math.Abs(X);
            // K maps L into (0, 1], and the fifth-degree polynomial in K approximates the upper
            // tail. Example: X = 0 gives K = 1, the coefficients sum to about 1.2533, times
            // 1/sqrt(2π) ≈ 0.5, so dCND ≈ 0.5.
            K = 1 / (1 + 0.2316419 * L);
            dCND = 1 - 1 / Math.Sqrt(2 * Math.PI) * Math.Exp(-L * L / 2) * (0.31938153 * K + -0.356563782 * K * K + 1.781477937 * Math.Pow(K, 3) + -1.821255978 * Math.Pow(K, 4) + 1.330274429 * Math.Pow(K, 5));
            // Uses CND(-x) = 1 - CND(x) to return the lower-tail value for negative inputs.
            if (X<0)
            {
                return 1 - dCND;
            }
            else
            {
                return dCND;
            }
        }

        /// <summary>
        /// Standard normal density. The greeks use it wherever the density of d1 or d2 is needed.
        /// </summary>
        private static double phi(double x)
        {
            double d_out = 0;
            d_out = (Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI));
            return d_out;
        }


        /// <summary>
        /// Inverse of the standard normal distribution function. Example: 0.5 maps to 0. At
        /// probability 0 or 1, the log of 0 drives the tail branch to an infinite result with the
        /// matching sign.
        /// </summary>
        public static double NORMSINV(double probability)
        {
            double d_out = 0;
            double d_return = 0;

            d_out = probability - 0.5;
            // Central region, where |p - 0.5| < 0.42, roughly p between 0.08 and 0.92. Here a
            // rational function in r = (p - 0.5)² is applied directly.
            if (Math.Abs(d_out) < 0.42)
            {
                d_return = d_out * d_out;
                d_return = d_out * (((nsia[3] * d_return + nsia[2]) * d_return + nsia[1]) * d_return + nsia[0]) / ((((nsib[3] * d_return + nsib[2]) * d_return + nsib[1]) * d_return + nsib[0]) * d_return + 1.0);
                return d_return;
            }
            else
            {
                // Tail region. It works on the smaller of p and 1 - p so the double logarithm
                // stays defined, then applies the nsic polynomial.
                d_return = probability;
                if (d_out > 0)
                    d_return = 1.0 - probability;
                d_return = Math.Log(-Math.Log(d_return));
                d_return = nsic[0] + d_return * (nsic[1] + d_return * (nsic[2] + d_return * (nsic[3] + d_return * (nsic[4] + d_return * (nsic[5] + d_return * (nsic[6] + d_return * (nsic[7] + d_return * nsic[8])))))));
            }
            // The tail polynomial's sign is not tied to the side of the distribution. The result's
            // sign is therefore forced from d_out: negative below 0.5, positive above.
            return d_out < 0 ? -Math.Abs(d_return) : Math.Abs(d_return);
        }

        /// <summary>
        /// Rescales a standard normal quantile to a normal distribution with the given mean and
        /// standard deviation.
        /// </summary>
        public static double NORMINV(double probability, double mean, double standard_deviation)
        {
            return NORMSINV(probability) * standard_deviation + mean;
        }

        /// <summary>
        /// Fits the normal distribution to the sample using the population mean and standard
        /// deviation below, then inverts it.
        /// </summary>
        public static double NORMINV(double probability, double[] values)
        {
            return NORMINV(probability, Mean(values), StandardDeviation(values));
        }

        public static double Mean(double[] values)
        {
            double total = 0;
            foreach (double value in values)
            {
                total += value;
            }
            // An empty array gives 0/0, which is NaN.
            return total / values.Length;
        }

        public static double StandardDeviation(double[] values)
        {
            return Math.Sqrt(Variance(values));
        }

        /// <summary>
        /// Population variance: it divides by n, not n - 1. Example: {1, 3} has mean 2, squared
        /// deviations 1 + 1, so variance is 2/2 = 1.
        /// </summary>
        public static double Variance(double[] values)
        {
            double mean = Mean(values);
            double total = 0;
            foreach (double value in values)
            {
                total += Math.Pow((value - mean), 2);
            }
            return total / values.Length;
        }

        /// <summary>
        /// Get Implied Volatility for the leg
        /// </summary>
        /// <param name="UnderlyingSpotPrice">Stock Price</param>
        /// <param name="ZeroRiskRate">Current Best Risk-Free Rate</param>
        /// <param name="Yield">Current Dividend Yield</param>
        /// <param name="CurrentOptionValue">Current Price of the Option</param>
        /// <returns></returns>
        public double GetImpliedVolatility(double UnderlyingSpotPrice, double ZeroRiskRate, double Yield, double CurrentOptionValue)
        {
            // calculate time in years
            double T;
            // Years to expiration. The difference is first cut to whole minutes by integer tick
            // division, then divided by 525,600 (365 × 24 × 60 minutes). The current time is UTC
            // shifted back five hours before the comparison. Example: 30 days left gives 43,200 /
            // 525,600 ≈ 0.082.
            T = (Exp.Ticks - DateTime.UtcNow.AddHours(-5).Ticks) / TimeSpan.TicksPerMinute / 525600.0;
            // An expired leg is clamped to zero time rather than negative time.
            if (T < 0)
                T = 0;

            // get the implied volatility
            double value;
            // Uses the Newton solver blsimpv, not the bisection variant. The Yield parameter here
            // shadows the Yield property, so the stored yield is ignored.
            value = blsimpv(UnderlyingSpotPrice, Strike, ZeroRiskRate, T, CurrentOptionValue, Yield, Call);
            return value;
        }

        /// <summary>
        /// A secondary function to calculate the implied volatility
        /// </summary>
        /// <param name="Price"></param>
        /// <param name="Strike"></param>
        /// <param name="Rate"></param>
        /// <param name="Time"></param>
        /// <param name="Value"></param>
        /// <param name="Yield"></param>
        /// <param name="Call"></param>
        /// <returns></returns>
        public static double blsimpvnew(double Price, double Strike, double Rate, double Time, double Value, double Yield, bool Call)
        {
            // Finds a bracket for the root and then uses bisection to solve for implied vol.
            double volLow = 0.0001;
            // Bisection variant. It first checks that the target is reachable, then doubles a high
            // volatility until its price reaches the target, then halves the bracket.
            double valHigh, valLow, volHigh;
            if (Call)
                valLow = blsCall(Price, Strike, Rate, Time, volLow, Yield);
            else
                valLow = blsPut(Price, Strike, Rate, Time, volLow, Yield);

            // If the price at near-zero volatility already exceeds the quoted value, no volatility
            // can match it. The method returns 0 in that case.
            if (valLow > Value)
                return 0;

            // value of option is too high at minimum volatility!
            double volGuess = 0.3;
            if (Call)
                valHigh = blsCall(Price, Strike, Rate, Time, volGuess, Yield);
            else
                valHigh = blsPut(Price, Strike, Rate, Time, volGuess, Yield);
            // Doubles from 0.3 (0.6, 1.2, 2.4, …) until the model price reaches the target. Model
            // prices rise with volatility, so the root then lies between volLow and volGuess.
            while (valHigh < Value)
            {
                // need to bracket
                volGuess *= 2;
                if (Call)
                    valHigh = blsCall(Price, Strike, Rate, Time, volGuess, Yield);
                else
                    valHigh = blsPut(Price, Strike, Rate, Time, volGuess, Yield);
                // Gives up with 0 once the guess passes 1e10 without reaching the target.
                if (volGuess > 10000000000)
                    return 0;
                // volatility is so big that there is something wrong
                // return 0 to give the error result
            }
            volHigh = volGuess;

            // now that the root is bracketed, perform a bisection root search
            double volMid;
            double valMid;
            // At most 100 halvings. An answer is returned once the model price is within 0.00001
            // of the target, otherwise the method falls through to 0.
            for (int J = 0; J < 100; J++)
            {
                volMid = (volLow + volHigh) * 0.5;
                if (Call)
                    valHigh = blsCall(Price, Strike, Rate, Time, volMid, Yield);
                else
                    valHigh = blsPut(Price, Strike, Rate, Time, volMid, Yield);
                valMid = valHigh - Value;
                if (System.Math.Abs(valMid) < 0.00001)
                {
                    return volMid; // we're done
                }
                // The model price is below the target, so the root is above volMid and the lower
                // bound moves up.
                if (valMid < 0)
                {
                    volLow = volMid;
                }
                else
                {
                    volHigh = volMid;
                }

            }
            // error condition; didn't find it
            return 0;
        }

        /// <summary>
        ///  Calculate impled Volatility
        /// </summary>
        /// <param name="Price"></param>
        /// <param name="Strike"></param>
        /// <param name="Rate"></param>
        /// <param name="Time"></param>
        /// <param name="Value"></param>
        /// <param name="Yield"></param>
        /// <param name="Call"></param>
        /// <returns></returns>
        public static double blsimpv(double Price, double Strike, double Rate, double Time, double Value, double Yield, bool Call)
        {

            double CurrValue;


            // Starting guess sqrt(2·|ln(P/K) + rT| / T). Example: P = K = 100, r = 0.05, T = 0.5
            // gives sqrt(2 × 0.025 / 0.5) ≈ 0.316.
            double NewVol = Math.Pow(Math.Abs(Math.Log(Price / Strike) + Rate * Time) * 2 / Time, 0.5);
            if (Call)
                CurrValue = blsCall(Price, Strike, Rate, Time, NewVol, Yield);
            else
                CurrValue = blsPut(Price, Strike, Rate, Time, NewVol, Yield);

            double CurrVega = blsvega(Price, Strike, Rate, Time, NewVol, Yield);


            // Tracks the smallest pricing error seen so far. The loop stops as soon as an
            // iteration fails to improve on it.
            double accuracy = double.MaxValue;

            double PrevVol = NewVol;
            // Newton iteration on volatility until the model price is within 1e-6 of Value.
            while (Math.Abs(Value - CurrValue) > 0.000001)
            {
                if (Math.Abs(Value - CurrValue) < accuracy)
                    accuracy = System.Math.Abs(Value - CurrValue);
                else
                {
                   
                    // When the error stops shrinking, the fallback depends on the quote. If strike
                    // and price differ by more than 2 and the option value is within 1% of |Price
                    // - Strike|, the quote is treated as near-intrinsic and gets 0.001. Otherwise
                    // the result is 0.
                    if ((Math.Abs(Price - Strike) > 2) && Math.Abs((Math.Abs(Value / (Price - Strike)) - 1)) < 0.01)
                        NewVol = .001;
                    else
                        NewVol = 0;
                    break;
                }
         

                PrevVol = NewVol;
                // Newton step: volatility moves by the pricing error divided by vega, the price's
                // derivative with respect to volatility.
                NewVol -= (CurrValue - Value) / CurrVega;

                if (Call)
                    CurrValue = blsCall(Price, Strike, Rate, Time, NewVol, Yield);
                else
                    CurrValue = blsPut(Price, Strike, Rate, Time, NewVol, Yield);
                CurrVega = blsvega(Price, Strike, Rate, Time, NewVol, Yield);
                // A near-zero vega would make the next step explode. The loop stops, keeping the
                // previous volatility for near-intrinsic quotes (same test as above) and 0
                // otherwise.
                if (CurrVega < 0.0001)
                {
                    if ((Math.Abs(Price - Strike) > 2) && Math.Abs((Math.Abs(Value / (Price - Strike)) - 1)) < 0.01)
                        NewVol = PrevVol;
                    else
                        NewVol = 0;
                    break;
                }
            }

            // A runaway Newton step can reach infinity. That case is reported as 0, the same value
            // used for the other failures.
            if(double.IsInfinity(NewVol))
            {
                return 0;
            }

            return NewVol;

        }

        /// <summary>
        /// Black-Scholes formula for a call option
        /// </summary>
        /// <param name="Price">Stock Price</param>
        /// <param name="Strike">Strike Price</param>
        /// <param name="Rate">0-Risk Rate</param>
        /// <param name="Time">Time in years (MIN*MINS_PER_YEAR)</param>
        /// <param name="Volatility">Volatility in decimal form</param>
        /// <param name="Yield">Yield in decimal form</param>
        /// <returns></returns>
        public static double blsCall(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blsCall;
            // d1 with continuous dividend yield. The greeks below recompute this same expression.
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // The spot is discounted by the yield and the strike by the rate, each weighted by its
            // normal probability.
            blsCall = Price * Math.Exp(-Yield * Time) * CND(d1) - Strike * Math.Exp(-Rate * Time) * CND(d2);

            return blsCall;
        }

        /// <summary>
        /// Black-Scholes formula for a put option
        /// </summary>
        /// <param name="Price">Stock Price</param>
        /// <param name="Strike">Strike Price</param>
        /// <param name="Rate">0-Risk Rate</param>
        /// <param name="Time">Time in years (MIN*MINS_PER_YEAR)</param>
        /// <param name="Volatility">Volatility in decimal form</param>
        /// <param name="Yield">Yield in decimal form</param>
        /// <returns></returns>
        public static double blsPut(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blsPut;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Put value by the same d1 and d2, using the negated arguments.
            blsPut = Strike * Math.Exp(-Rate * Time) * CND(-d2) - Price * Math.Exp(-Yield * Time) * CND(-d1);

            return blsPut;
        }

        /// <summary>
        /// Calculates the option's price sensitivity relative to the underlying asset price. (Delta)
        /// </summary>
        /// <returns></returns>
        public static double blsdeltaCall(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            // Call delta e^(-qT)·N(d1). The clamp keeps the result within [-1, 1].
            double temp = Math.Exp(-Yield * Time) * CND(d1);
            if (temp < -1) temp = -1;
            if (temp > 1) temp = 1;
            return temp;
        }
        public static double blsdeltaPut(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            // Put delta e^(-qT)·(N(d1) - 1), which is non-positive before clamping.
            double temp = Math.Exp(-Yield * Time) * (CND(d1) - 1);
            if (temp < -1) temp = -1;
            if (temp > 1) temp = 1;
            return temp;
        }
        public static double blsgamma(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            // Gamma is shared by calls and puts. It is scaled by the price, volatility and sqrt(T)
            // in the denominator.
            return Math.Exp(-Yield * Time) * phi(d1) / (Price * Volatility * Math.Sqrt(Time));
        }
        public static double blsvega(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            // Vega per unit of volatility (1.0 = 100%), not per percentage point. blsimpv relies
            // on this scale for its Newton step.
            return Price * Math.Exp(-Yield * Time) * phi(d1) * Math.Sqrt(Time);
        }
        public static double blsthetaCall(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // The annual-rate theta is divided by 365.2, roughly the days in a year, so it is
            // reported per day. Rho and the other greeks are left unscaled.
            return (-Math.Exp(-Yield * Time) * (Price * phi(d1) * Volatility / (2 * Math.Sqrt(Time))) - Rate * Strike * Math.Exp(-Rate * Time) * CND(d2) + Yield * Price * Math.Exp(-Yield * Time) * CND(d1)) / 365.2;
        }
        public static double blsthetaPut(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            return (-Math.Exp(-Yield * Time) * (Price * phi(d1) * Volatility / (2 * Math.Sqrt(Time))) + Rate * Strike * Math.Exp(-Rate * Time) * CND(-d2) - Yield * Price * Math.Exp(-Yield * Time) * CND(-d1)) / 365.2;
        }
        public static double blsrhoCall(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Call rho per unit change in the rate: K·T·e^(-rT)·N(d2).
            return Strike * Time * Math.Exp(-Rate * Time) * CND(d2);
        }
        public static double blsrhoPut(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            return -Strike * Time * Math.Exp(-Rate * Time) * CND(-d2);
        }
        public static double blsvolga(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Volga is vega × d1 × d2 / σ, the sensitivity of vega to volatility.
            return Price * Math.Exp(-Yield * Time) * phi(d1) * Math.Sqrt(Time) * d1 * d2 / Volatility;
        }
        public static double blsvanna(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blsvanna;

            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Vanna is the cross-derivative with respect to price and volatility. It is the same
            // for calls and puts.
            blsvanna = -Math.Exp(-Yield * Time) * phi(d1) * d2 / Volatility;
            return blsvanna;
        }
        public static double blscharmCall(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blscharmCall;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Charm is the decay of delta over time. The call and put versions differ only in the
            // yield term.
            blscharmCall = -Yield * Math.Exp(-Yield * Time) * CND(d1) + Math.Exp(-Yield * Time) * phi(d1) * (2 * (Rate - Yield) * Time - d2 * Volatility * Math.Sqrt(Time)) / (2 * Time * Volatility * Math.Sqrt(Time));
            return blscharmCall;
        }
        public static double blscharmPut(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blscharmPut;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            blscharmPut = Yield * Math.Exp(-Yield * Time) * CND(-d1) + Math.Exp(-Yield * Time) * phi(d1) * (2 * (Rate - Yield) * Time - d2 * Volatility * Math.Sqrt(Time)) / (2 * Time * Volatility * Math.Sqrt(Time));
            return blscharmPut;
        }
        public static double blscolor(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blscolor;

            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            blscolor = -Math.Exp(-Yield * Time) * (phi(d1) / (2 * Price * Time * Volatility * Math.Sqrt(Time))) * (2 * Yield * Time + 1 + (2 * (Rate - Yield) * Time - d2 * Volatility * Math.Sqrt(Time)) * d1 / (Volatility * Math.Sqrt(Time)));
            return blscolor;
        }
        public static double blsdualdeltaCall(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blsdualdeltaCall;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Dual delta is the derivative with respect to the strike. It is negative for calls
            // and positive for puts.
            blsdualdeltaCall = -Math.Exp(-Rate * Time) * CND(d2);
            return blsdualdeltaCall;
        }
        public static double blsdualdeltaPut(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blsdualdeltaPut;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            blsdualdeltaPut = Math.Exp(-Rate * Time) * CND(-d2);
            return blsdualdeltaPut;
        }
        public static double blsdualgamma(double Price, double Strike, double Rate, double Time, double Volatility, double Yield)
        {
            double d1, d2, blsdualgamma;
            d1 = (Math.Log(Price / Strike) + (Rate - Yield + Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            // Dual gamma uses the density at d2 and divides by the strike instead of the price.
            blsdualgamma = Math.Exp(-Rate * Time) * phi(d2) / (Strike * Volatility * Math.Sqrt(Time));
            return blsdualgamma;
        }
        public static double blsFutureCall(double Price, double Strike, double Rate, double Time, double Volatility)
        {
            double d1, d2, optcall;
            // Futures variant. The drift term drops both Rate and Yield, and both terms are
            // discounted at Rate.
            d1 = (Math.Log(Price / Strike) + (Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            optcall = Price * Math.Exp(-Rate * Time) * CND(d1) - Strike * Math.Exp(-Rate * Time) * CND(d2);
            return optcall;
        }

        public static double blsFuturePut(double Price, double Strike, double Rate, double Time, double Volatility)
        {
            double d1, d2, optput;
            d1 = (Math.Log(Price / Strike) + (Volatility * Volatility / 2) * Time) / (Volatility * Math.Sqrt(Time));
            d2 = d1 - Volatility * Math.Sqrt(Time);
            optput = Strike * Math.Exp(-Rate * Time) * CND(-d2) - Price * Math.Exp(-Rate * Time) * CND(-d1);
            return optput;

        }
        /// <summary>
        /// P/L at Expiration
        /// </summary>
        /// <param name="Under"></param>
        /// <returns></returns>
        public double ExpirationPL(double Under)
        {
            double Weight = 0;

            // Profit or loss at expiration. Direction comes only from the sign of Qty; BuySell is
            // not read.
            if (IsOption)
            {
                if (Call)
                {
                    // A call at or below the strike expires worthless, so the whole premium
                    // AtPrice is lost.
                    if (Under <= Strike)
                        Weight = -AtPrice;
                    else
                        Weight = (Under - Strike) - AtPrice;
                }
                else
                {
                    if (Under >= Strike)
                        Weight = -AtPrice;
                    else
                        Weight = (Strike - Under) - AtPrice;
                }
                // Options are scaled by a 100 multiplier. Example: a call with strike 100, AtPrice
                // 2, Qty 1 and underlying 105 gives (5 - 2) × 100 = 300.
                Weight = 100 * Qty * Weight;
            }
            else
            {
                // A stock leg is simply Qty × (Under - AtPrice), with no multiplier.
                Weight = Qty * (Under - AtPrice);
            }

            return Weight;
        }

        /// <summary>
        /// Option Price
        /// </summary>
        /// <param name="Under"></param>
        /// <param name="When"></param>
        /// <param name="ZeroRiskRate"></param>
        /// <returns></returns>
        public double OptionPrice(double Under, DateTime When, double ZeroRiskRate)
        {
            double OptionPrice;

            if (IsOption)
            {
                // At or after expiration the price is intrinsic value. This also avoids a zero or
                // negative time in the Black-Scholes formulas.
                if (When >= Exp)
                {
                    if (Call)
                        OptionPrice = Math.Max(0, Under - Strike);
                    else
                        OptionPrice = Math.Max(0, Strike - Under);
                }
                else
                {


                    // calculate time in years
                    double T;
                    // Years from When to expiration, in whole minutes over 525,600. Unlike
                    // GetImpliedVolatility, no hour shift is applied to When.
                    T = (Exp.Ticks - When.Ticks) / TimeSpan.TicksPerMinute / 525600.0;


                    // Uses the leg's stored Volatility (0.1 unless set) and Yield.
                    if (Call)
                        OptionPrice = blsCall(Under, Strike, ZeroRiskRate, T, Volatility, Yield);
                    else
                        OptionPrice = blsPut(Under, Strike, ZeroRiskRate, T, Volatility, Yield);
                }
            }
            else
            {
                // A stock leg is worth the underlying price itself.
                OptionPrice = Under;
            }
            return OptionPrice;
        }

        /// <summary>
        /// P/L at the given time and price
        /// </summary>
        /// <param name="Under"></param>
        /// <param name="When"></param>
        /// <param name="ZeroRiskRate"></param>
        /// <returns></returns>
        public double GetPL(double Under, DateTime When, double ZeroRiskRate)
        {
            // Delegates pricing to OptionPrice, so before expiration this is the model value and
            // at or after it the intrinsic value.
            double OptionPrice = this.OptionPrice(Under, When, ZeroRiskRate);

            double Result;
            // Example: an option with Qty -2, AtPrice 3 and model price 1 gives 100 × -2 × (1 - 3)
            // = 400.
            if (IsOption)
                Result = 100 * Qty * (OptionPrice - AtPrice);
            else
                Result = Qty * (OptionPrice - AtPrice);

            return Result;
        }

        /// <summary>
        /// Copies every persisted field. ItemID is not copied, so the copy keeps its own ID. Symbol
        /// goes through its setter, which clears SymData if the symbol differs.
        /// </summary>
        public void CopyFrom(OptionRiskInfo source)
        {
            Symbol = source.Symbol;
            Strike = source.Strike;
            Exp = source.Exp;
            Call = source.Call;
            BuySell = source.BuySell;
            AtPrice = source.AtPrice;
            Qty = source.Qty;
            IsOption = source.IsOption;
            Enabled = source.Enabled;
            Volatility = source.Volatility;
            Yield = source.Yield;
        }

        public OptionRiskInfo()
        {
        }

        /// <summary>
        /// Builds an option leg from explicit fields. Symbol stays null, and Volatility and Yield
        /// keep their defaults.
        /// </summary>
        public OptionRiskInfo(bool _buysell, bool _call, double _strike, DateTime _exp, int _qty, double _boughtPrice)
        {
            IsOption = true;
            Enabled = true;
            BuySell = _buysell;
            Strike = _strike;
            Exp = _exp;
            Call = _call;
            Qty = _qty;
            AtPrice = _boughtPrice;
        }

        public OptionRiskInfo(bool _buysell, string optionSymbol, int _qty, double _boughtPrice)
        {
            IsOption = true;
            Enabled = true;
            BuySell = _buysell;

            Qty = _qty;
            AtPrice = _boughtPrice;

            // Strike, expiry and call/put are parsed from the option symbol string rather than
            // passed in.
            MTSymbolContract s = new MTSymbolContract(optionSymbol);
            Strike = (double)(s.StrikePrice);
            Exp = s.ExpireDate;
            Call = s.CallPut;

            Symbol = optionSymbol;
        }

        public OptionRiskInfo(MTTradeTransaction trans)
        {
            // The symbol is parsed up front so the option fields can be filled only when it is an
            // option.
            MTSymbolContract s = new MTSymbolContract(trans.Symbol);
            Enabled = true;
            Symbol = trans.Symbol;
            BuySell = trans.IsBuy;
            Qty = Convert.ToInt32(trans.QTY);
            // Prefers the filled price. A FilledPrice of 0 is treated as unfilled and the limit
            // price is used instead.
            if (trans.FilledPrice != 0)
                AtPrice = trans.FilledPrice;
            else
                AtPrice = trans.LimitPrice;
            // For non-option symbols, Strike, Exp and Call keep their default values.
            if(s.SymbolType == SymbolType.Option)
            {
                IsOption = true;
                Strike = (double)(s.StrikePrice);
                Exp = s.ExpireDate;
                Call = s.CallPut;
            }
            else
            {
                IsOption = false;
            }
        }

        /// <summary>
        /// Rebuilds the symbol string from the current Strike, Exp and Call when the symbol parses
        /// as an option. It returns true only if the resulting symbol differs.
        /// </summary>
        public bool UpdateSymbol()
        {
            var oldSymbol = this._systemSymbol;

            MTSymbolContract s = new MTSymbolContract(this._systemSymbol);
            if (s.SymbolType == SymbolType.Option)
            {
                // The strike is converted to decimal through ToDecimal with ToEven rounding and
                // argument 10 before being written into the contract.
                s.StrikePrice = this.Strike.ToDecimal(MidpointRounding.ToEven, 10);
                s.ExpireDate = this.Exp;
                s.CallPut = this.Call;
            }

            // Assigning through the property clears SymData when the regenerated symbol changes.
            Symbol = s.GetSystemSymbol();
            
            if (this._systemSymbol!=oldSymbol)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stock-leg constructor. IsOption is false and Symbol stays null.
        /// </summary>
        public OptionRiskInfo(bool _buysell, int _qty, double _boughtPrice)
        {
            IsOption = false;
            Enabled = true;
            BuySell = _buysell;
            Qty = _qty;
            AtPrice = _boughtPrice;
        }

        public OptionRiskInfo(OptionRiskInfo source)
        {
            // Starts from the default-initialized state, then overwrites every persisted field
            // from the source.
            CopyFrom(source);
        }

        /// <summary>
        /// Only the symbol, direction and quantity go into the trade leg. Strike, expiry and price
        /// are not copied.
        /// </summary>
        public TradeLeg GetLeg()
        {
            TradeLeg newLeg = new TradeLeg();
            newLeg.Symbol = Symbol;

            newLeg.Action = BuySell ? OrderAction.Buy : OrderAction.Sell;
            newLeg.Quantity = Qty;
            return newLeg;
        }
    }
}

using System;
using System.Linq;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Classe que implementa as funções CandlePattern das plataformas PRIRONOR adaptadas a conceitos atualizados de padrões de candles.
    /// Inclui a função IsTrend() que retorna indicadores de presença de tendência na serie indexada.
    /// </summary>
    public class CandlePatternsBase
    {
        /// <summary>
        /// Supplies the series, symbol data, range averages and the current X coordinate used by
        /// every method here.
        /// </summary>
        private PaintbarBase Parent;


        /// <summary>
        /// Construtor, exige informar a referencia do Paintbar descendente ao qual o objeto candlePatterns pertence.
        /// </summary>
        /// <param name="_parent"></param>
        public CandlePatternsBase(PaintbarBase _parent)
        {
            Parent = _parent;
        }

        #region candles pattern

        #region basic definitions

        /// <summary>
        /// Returns 1 for a gap up, -1 for a gap down, and 0 when there is no gap. Equal prices
        /// count as no gap.
        /// </summary>
        private int IsGap(int Ago, bool WickGap = false)
        {
            if (WickGap)
            {
                // Wick mode compares the whole ranges: the previous high against the current low,
                // and the previous low against the current high.
                if (ParentHigh(Ago + 1) < ParentLow(Ago))
                    return 1; // Up
                else
                    if (ParentLow(Ago + 1) > ParentHigh(Ago))
                    return -1; // Down
            }
            else
            {
                // Body mode compares the previous close with the current open only, so a gap here
                // may still overlap the previous wicks.
                if (ParentClose(Ago + 1) < ParentOpen(Ago))
                    return 1; // Up
                else
                    if (ParentClose(Ago + 1) > ParentOpen(Ago))
                    return -1; // Down
            }

            return 0;
        }

        /// <summary>
        /// Retorna 'true' quando existe gap de alta no candle indicado
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="WickGap"></param>
        /// <returns></returns>
        public bool IsGapUp(int Ago = 0, bool WickGap = false)
        {
            return IsGap(Ago, WickGap) == 1;
        }

        /// <summary>
        /// Retorna 'true' quando existe gap de baixa no candle indicado
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="WickGap"></param>
        /// <returns></returns>
        public bool IsGapDown(int Ago = 0, bool WickGap = false)
        {
            return IsGap(Ago, WickGap) == -1;
        }

        /// <summary>
        /// Verifica se existe tendência para cima na série considerando Ago dias após o dia atual (no gráfico P0 é o dia anterior) 
        /// e o tamanho desejado do filtro em TrendLength.
        /// Retorna 0 se não identifica, 1 se for tendendo para cima, -1 se para baixo.
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        public int? IsTrend(int Ago = 0, int TrendLength = 0)
        {
            // A TrendLength of 0 means no trend filter. Pattern methods read the null result as
            // "either direction". Guards written as "trend <= 0" or "trend >= 0" let null through,
            // because lifted comparisons with null are false. Guards written as "!= 1" or "!= -1"
            // reject it.
            if (TrendLength == 0)
                return null;
            int? retVal = 0;
            // The cache is keyed by the parent's current X coordinate, so results are reused only
            // while the chart stays on the same bar. Moving to any other bar empties the cache
            // before the trend is computed again.
            if (TrendCacheXCoord == Parent.CurrentXCoord)
            {
                for (int i=0; i<TrendCache.Length; i++)
                {
                    var ci = TrendCache[i];
                    if (ci.Ago == Ago && ci.TrendLength == TrendLength)
                        return ci.value;
                }
            }
            else
            {
                // Emptying sets TrendLength to 0 in every slot instead of clearing the array. A
                // lookup can never match such a slot, because a TrendLength of 0 returns null
                // before the cache is read.
                for (int i = 0; i < TrendCache.Length; i++)
                    TrendCache[i].TrendLength = 0;
                TrendCacheXCoord = Parent.CurrentXCoord;
            }

            bool isUptrend = true;
            bool isDowntrend = true;
            // The loop walks from the oldest pair of bars to the newest and reads TrendLength + 1
            // closes. With Ago 0 and TrendLength 3 it compares close 3 with 2, then 2 with 1, then
            // 1 with 0.
            for (int i = Ago+TrendLength - 1; i >= Ago; i--)
            {
                // A rising close from bar i+1 to bar i rules out a downtrend. Once both directions
                // are ruled out there is nothing left to test, so the loop stops early.
                if (ParentClose(i + 1) < ParentClose(i))
                {
                    isDowntrend = false;
                    if (!isUptrend)
                    {
                        retVal = 0;
                        break;
                    }
                }
                // Equal closes clear neither flag. A run of flat closes therefore keeps both flags
                // set, and the downtrend test below wins and returns -1.
                if (ParentClose(i + 1) > ParentClose(i))
                {
                    isUptrend = false;
                    if (!isDowntrend)
                    {
                        retVal = 0;
                        break;
                    }
                }
            }
            // Downtrend is tested first, so when both flags survive (all closes equal) the result
            // is -1. When both flags are cleared, retVal stays 0.
            if (isDowntrend)
                retVal = -1; // Downtrend
            else
                if (isUptrend)
                retVal = 1; // Uptrend

            // The write position moves forward before the store, so a six-slot ring overwrites its
            // oldest entry. The first store after construction lands in slot 1, not slot 0.
            TrendCachePos = TrendCachePos == TrendCache.Length - 1 ? 0 : TrendCachePos + 1;
            TrendCache[TrendCachePos].Ago = Ago;
            TrendCache[TrendCachePos].TrendLength = TrendLength;
            TrendCache[TrendCachePos].value = retVal;
            return retVal;
        }

        #endregion

        #region Utility definitions
        /// <summary>
        /// Retorna true se o valor (Ex.: Preço) está contido no candle indicado.
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool IsInsideCandle(int Ago, double Value)
        {
            // The bounds are inclusive and cover the body only, from open to close, not the wicks.
            if (Value >= Math.Min(ParentClose(Ago), ParentOpen(Ago)) && Value <= Math.Max(ParentClose(Ago), ParentOpen(Ago)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Retorna 'true' quando o corpo do candle não ultrapassa o tamanho informado (mínimo de um tick)
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="CandleSize"></param>
        /// <returns></returns>
        public bool IsDoji(int Ago = 0, double CandleSize = 0.0)
        {
            // A size below one tick is raised to 0.99 tick. A zero-size body still counts as a
            // doji, and a body of exactly one tick does not. With a 0.5 tick the limit becomes
            // 0.495.
            if (CandleSize < Parent.SymbolData.MinTickSize)
                CandleSize = Parent.SymbolData.MinTickSize * 0.99;
            return CandleBody(Ago) <= CandleSize;
        }

        /// <summary>
        /// Retorna 'true' quando as duas sombras do candle não ultrapassam o tamanho informado (mínimo de um tick)
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="SmallWickSize"></param>
        /// <returns></returns>
        public bool IsMarubozu(int Ago, double SmallWickSize)
        {
            // Same one-tick floor as IsDoji, so wicks of zero always pass and a one-tick wick
            // fails.
            if (SmallWickSize < Parent.SymbolData.MinTickSize)
                SmallWickSize = Parent.SymbolData.MinTickSize * 0.99;
            return TopWick(Ago) <= SmallWickSize && BottomWick(Ago) <= SmallWickSize;
        }

        /// <summary>
        /// Retorna 'true' quando a sombra do lado do fechamento não ultrapassa o tamanho informado
        /// e a sombra oposta não ultrapassa o corpo do candle
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="SmallWickSize"></param>
        /// <returns></returns>
        public bool IsClosingMarubozu(int Ago, double SmallWickSize)
        {
            // Same one-tick floor as IsDoji.
            if (SmallWickSize < Parent.SymbolData.MinTickSize)
                SmallWickSize = Parent.SymbolData.MinTickSize * 0.99;
            // A candle with open equal to close is not bullish, so it takes the bearish branch.
            if (IsBullCandle(Ago))
                return TopWick(Ago) <= SmallWickSize && BottomWick(Ago) <= CandleBody(Ago);
            else
                return BottomWick(Ago) <= SmallWickSize && TopWick(Ago) <= CandleBody(Ago);
        }

        /// <summary>
        /// Verifica se tem GAP de alta na zona de abertura.
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public bool IsOpenGapUp(int Ago = 0)
        {
            // Strict comparison, so an open exactly at the previous high is not a gap.
            return ParentOpen(Ago) > ParentHigh(Ago + 1);
        }

        /// <summary>
        /// Verifica se tem GAP de baixa na zona de abertura.
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public bool IsOpenGapDown(int Ago = 0)
        {
            return ParentOpen(Ago) < ParentLow(Ago + 1);
        }

        /// <summary>
        /// Calcula média dos tamanhos dos candles, usado para alguns cálculos de tamanho
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public double AverageCandleBody(int period = 10)
        {
            // This value is the size unit (d10) every pattern scales its thresholds by. A zero
            // average turns every percent-based threshold into zero.
            return Parent.Ranges.RangeAverage(period);
        }

        /// <summary>
        /// Retorna 'true' quando é Candle de alta
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public bool IsBullCandle(int Ago = 0)
        {
            return ParentClose(Ago) > ParentOpen(Ago);
        }

        /// <summary>
        ///  Retorna 'true' quando Candle de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public bool IsBearCandle(int Ago = 0)
        {
            return ParentClose(Ago) < ParentOpen(Ago);
        }

        /// <summary>
        /// Retorna o tamanho do corpo do candle
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public double CandleBody(int Ago = 0)
        {
            // Absolute value, so the direction comes only from IsBullCandle and IsBearCandle.
            return Math.Abs(ParentClose(Ago) - ParentOpen(Ago));
        }

        /// <summary>
        /// Calcula o ponto médio entre Abertura e fechamento do candle
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public double CandleMidpoint(int Ago = 0)
        {
            return (ParentClose(Ago) + ParentOpen(Ago)) / 2.0;
        }

        /// <summary>
        /// Retorna o tamanho da sombra superior do candle
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public double TopWick(int Ago = 0)
        {
            // Measured from the higher of open and close, so the result is the same for bullish
            // and bearish candles.
            return ParentHigh(Ago) - Math.Max(ParentOpen(Ago), ParentClose(Ago));
        }

        /// <summary>
        /// Retorna o tamanho da sombra inferior do candle
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        public double BottomWick(int Ago = 0)
        {
            // Measured from the lower of open and close.
            return Math.Min(ParentOpen(Ago), ParentClose(Ago)) - ParentLow(Ago);
        }

        #endregion

        #region CandlePatterns

        /// <summary>
        /// Abandoned Baby
        /// Padrão de reversão pode ser de alta ou de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Bearish = true, Reversal = true)]
        public int AbandonedBaby(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0,
            int TrendLength = 2)
        {
            // The trend is measured up to the first candle of the pattern, bar Ago + 2.
            // TrendLength + 1 closes pairs reach back from there.
            int? trend = IsTrend(Ago + 2, TrendLength + 1);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            // With d10 = 2.0 and DojiPercent 10, the middle candle's body must be at most 0.2,
            // though never under the one-tick floor in IsDoji.
            double dojiSize = d10 * DojiPercent / 100;

            // A null trend (no filter) tests both the bearish and the bullish form. The bearish
            // form is checked first.
            if (trend == 1 || trend == null)
            {
                // The wick gaps make the middle doji sit apart from both neighbours' full ranges,
                // not just their bodies.
                if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsGapUp(Ago + 1, true) && IsDoji(Ago + 1, dojiSize) && IsBearCandle(Ago) && IsGapDown(Ago, true))
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBearCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsGapDown(Ago + 1, true) && IsDoji(Ago + 1, dojiSize) && IsBullCandle(Ago) && IsGapUp(Ago, true))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Advance Block
        /// Padrão com tendência de alta, perde força
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool AdvanceBlock(int Ago = 0, int RangeAveragePeriod = 10, double ShorterPercent = 20.0, double LongWickPercent = 75.0, int TrendLength = 2)
        {
            // The trend window ends at Ago, so it covers the three pattern candles themselves.
            int? trend = IsTrend(Ago, TrendLength + 3);

            // A null trend passes this guard, because null <= 0 is false.
            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // ShorterPercent 20 means each body must be under 20% of the one before it. A 5.0 body
            // allows a next body below 1.0. CandleBody(Ago) > 0 is checked before its wick ratio
            // is used.
            if (IsBullCandle(Ago) && IsBullCandle(Ago + 1) && IsBullCandle(Ago + 2) && CandleBody(Ago + 2) * ShorterPercent / 100 > CandleBody(Ago + 1) && CandleBody(Ago + 1) * ShorterPercent / 100 > CandleBody(Ago) && IsInsideCandle(Ago + 2, ParentOpen(Ago + 1)) && IsInsideCandle(Ago + 1, ParentOpen(Ago)) && (TopWick(Ago + 1) > CandleBody(Ago + 1) * LongWickPercent / 100.0 && CandleBody(Ago) > 0 && (TopWick(Ago) > CandleBody(Ago) * LongWickPercent / 100.0)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Dark Cloud Cover
        /// Padrão de reversão pode ser de alta ou de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool DarkCloudCover(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            // A null trend passes this guard.
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // The open must clear the previous high, and the close must land inside the previous
            // body below its midpoint. With a previous body from 10 to 14, the close must fall
            // between 10 and 12.
            if (IsBearCandle(Ago) && IsBullCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && (ParentOpen(Ago) > ParentHigh(Ago + 1)) && (ParentClose(Ago) > ParentOpen(Ago + 1)) && (ParentClose(Ago) < CandleMidpoint(Ago + 1)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Belt Hold
        /// Padrão de reversão pode ser de alta ou de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Bearish = true, Reversal = true)]
        public int BeltHold(int Ago = 0, int RangeAveragePeriod = 10, double SmallWickPercent = 5.0, int TrendLength = 2)
        {
            // Single-candle pattern. The trend window ends at the candle itself.
            int? trend = IsTrend(Ago, TrendLength + 1);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            // With d10 = 2.0 and 5%, the allowed wick is below 0.1.
            double wickSize = SmallWickPercent * d10 / 100;

            if (trend == 1 || trend == null)
            {
                // The gap from the previous high to the open must itself exceed the average size
                // d10.
                if (IsBearCandle(Ago) && (CandleBody(Ago) > d10 && IsOpenGapUp(Ago) && Math.Abs(ParentOpen(Ago) - ParentHigh(Ago + 1)) > d10) && TopWick(Ago) < wickSize)
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if ((IsBullCandle(Ago) && (CandleBody(Ago) > d10 && IsOpenGapDown(Ago) && Math.Abs(ParentOpen(Ago) - ParentLow(Ago + 1)) > d10) && BottomWick(Ago) < wickSize))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Breakaway
        /// Padrão de reversão pode ser de alta ou de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bullish = true, Bearish = true, Reversal = true)]
        public int Breakaway(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            // The trend is measured up to the first candle of the five.
            int? trend = IsTrend(Ago + 4, TrendLength + 1);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            if (trend == 1 || trend == null)
            {
                // The last close must lie inside the gap between bar Ago + 4's high and bar Ago +
                // 3's low.
                if (IsBullCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && IsBullCandle(Ago + 3) && IsGapUp(Ago + 3) && ParentClose(Ago + 2) > ParentClose(Ago + 3) && ParentClose(Ago + 1) > ParentClose(Ago + 2) && IsBullCandle(Ago + 1) && IsBearCandle(Ago) && CandleBody(Ago) > d10 && ParentClose(Ago) > ParentHigh(Ago + 4) && ParentClose(Ago) < ParentLow(Ago + 3))
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBearCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && IsBearCandle(Ago + 3) && IsGapDown(Ago + 3) && ParentClose(Ago + 2) < ParentClose(Ago + 3) && ParentClose(Ago + 1) < ParentClose(Ago + 2) && IsBearCandle(Ago + 1) && IsBullCandle(Ago) && CandleBody(Ago) > d10 && ParentClose(Ago) < ParentLow(Ago + 4) && ParentClose(Ago) > ParentHigh(Ago + 3))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Concealing Baby Swallow
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 4,
            Bullish = true, Reversal = true)]
        public bool ConcealingBabySwallow(int Ago = 0, int RangeAveragePeriod = 10, double SmallWickPercent = 5.0, double LongWickPercent = 75.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            // This value is d10 multiplied by SmallWickPercent without dividing by 100. With d10 =
            // 2.0 and the default 5.0 it is 10.0.
            double wickSize = d10 * SmallWickPercent;

            // A null trend fails this guard, so this pattern always needs a confirmed downtrend.
            if (IsTrend(Ago + 2, TrendLength + 2) != -1)
                return false;
            else if (IsBearCandle(Ago + 3) && IsBearCandle(Ago + 2) && IsBearCandle(Ago + 1) && IsBearCandle(Ago) && IsMarubozu(Ago + 3, wickSize) && IsMarubozu(Ago + 2, wickSize) && IsMarubozu(Ago, wickSize) && TopWick(Ago + 1) > CandleBody(Ago + 1) * LongWickPercent / 100.0 && ParentHigh(Ago + 2) > ParentClose(Ago + 1) && ParentOpen(Ago) > ParentHigh(Ago + 1) && ParentClose(Ago) < ParentLow(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Deliberation
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool Deliberation(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 30.0, int TrendLength = 2)
        {
            // TrendLength is passed without adding one. A TrendLength of 0 therefore gives a null
            // trend, and null passes this guard.
            int? trend = IsTrend(Ago + 3, TrendLength);

            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100;

            // With d10 = 2.0 and ShortPercent 30, the last body must be below 0.6.
            if (IsBullCandle(Ago) && IsBullCandle(Ago + 1) && CandleBody(Ago + 2) > d10 && CandleBody(Ago + 1) > d10 && ParentOpen(Ago + 1) > ParentOpen(Ago + 2) && ParentClose(Ago + 1) > ParentClose(Ago + 2) && CandleBody(Ago) < shortSize && IsGapUp(Ago)) return true; else return false;
        }

        /// <summary>
        /// Engulfs - Candle 1 Engolfa Candle 2 ?
        /// Retorna se verdadeiro se o segundo está contido (engolfado) no primeiro
        /// </summary>
        /// <param name="candle1"></param>
        /// <param name="candle2"></param>
        /// <returns></returns>
        public bool Engulfs(int candle1, int candle2)
        {
            // Compares bodies only. Both ends are strict, so sharing a top or bottom edge does not
            // count as engulfing.
            double hc1 = Math.Max(ParentOpen(candle1), ParentClose(candle1));
            double lc1 = Math.Min(ParentOpen(candle1), ParentClose(candle1));
            double hc2 = Math.Max(ParentOpen(candle2), ParentClose(candle2));
            double lc2 = Math.Min(ParentOpen(candle2), ParentClose(candle2));
            return hc1 > hc2 && lc1 < lc2;
        }

        /// <summary>
        /// Candle 1 Contém Candle 2 ?
        /// Retorna se verdadeiro se o segundo está contido no primeiro, considerando máximo e mínimo.
        /// </summary>
        /// <param name="candle1"></param>
        /// <param name="candle2"></param>
        /// <returns></returns>
        public bool Contains(int candle1, int candle2)
        {
            // Compares whole ranges with strict inequalities. Equal highs or equal lows fail.
            return ParentHigh(candle1) > ParentHigh(candle2) && ParentLow(candle1) < ParentLow(candle2);
        }

        /// <summary>
        /// Doji
        /// Sem tendência, não tem padrão de reversão
        /// Retorna o valor e apenas sinaliza pela cor do candle ao exibir padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = false, Bearish = false, Reversal = false)]
        public bool Doji(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            // With d10 = 2.0 and DojiPercent 10, the body must be at most 0.2. No one-tick floor
            // applies here, unlike IsDoji.
            return CandleBody(Ago) <= d10 * DojiPercent / 100;
        }

        /// <summary>
        /// Four Price Doji
        /// Sem tendência, não tem padrão de reversão
        /// Retorna o valor e apenas sinaliza pela cor do candle ao exibir padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = false, Bearish = false, Reversal = false)]
        public bool FourPriceDoji(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            // Exact zero wicks are required, so open and close must each equal an extreme of the
            // bar.
            return CandleBody(Ago) <= d10 * DojiPercent / 100 && TopWick(Ago) == 0 && BottomWick(Ago) == 0;
        }

        /// <summary>
        /// Strong Line
        /// having a wide body and no or tiny wicks, the first being called MARUBOZU.
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1)]
        public bool StrongLine(int Ago = 0, int RangeAveragePeriod = 10)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            double cs = CandleBody(Ago);
            // The body must be at least three average sizes. With d10 = 2.0 that is 6.0 or more.
            if (cs >= d10 * 3 && BottomWick(Ago) <= cs && TopWick(Ago) <= cs)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gravestone Doji
        /// Padrão indica reversão de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <returns>1 = last candle indicates bullish trend, -1 = last candle indicates bearish trend, 0 = no pattern found</returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Bearish = true, Reversal = true)]
        public int GravestoneDoji(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2,
            double DojiPercent = 10.0, double LongWickRangePercent = 80.0)
        {
            // Precondition: TrendLength must not be -2. A null trend would reach Value below, and
            // Value on null throws.
            int? trend = IsTrend(Ago + 1, TrendLength + 2);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // Returns the opposite of the trend. A candle after an uptrend gives -1.
            if (CandleBody(Ago) <= d10 * DojiPercent / 100.0 && BottomWick(Ago) <= d10 * DojiPercent / 100.0 && TopWick(Ago) >= d10 * LongWickRangePercent / 100.0)
                return (-trend).Value;
            else
                return 0;
        }

        /// <summary>
        /// Dragonfly Doji
        /// Padrão indica reversão de alta
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Bearish = true, Reversal = true)]
        public int DragonflyDoji(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2,
            double DojiPercent = 10.0, double LongWickRangePercent = 80.0)
        {
            // Same precondition as GravestoneDoji: TrendLength must not be -2.
            int? trend = IsTrend(Ago + 1, TrendLength + 2);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // Mirror of GravestoneDoji, with the long wick below the body.
            if (CandleBody(Ago) <= d10 * DojiPercent / 100.0 && TopWick(Ago) <= d10 * DojiPercent / 100.0 && BottomWick(Ago) >= d10 * LongWickRangePercent / 100.0)
                return (-trend).Value;
            else
                return 0;
        }

        /// <summary>
        /// Marabuzo
        /// Padrão forte de continuidade alta ou baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = false, Bearish = false, Reversal = false)]
        public bool Marubozu(int Ago = 0, int RangeAveragePeriod = 10, double SmallWickPercent = 10.0)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            // With d10 = 2.0 and 10%, both wicks must be at most 0.2, though never under the
            // one-tick floor.
            return IsMarubozu(Ago, d10 * SmallWickPercent / 100.0);
        }

        /// <summary>
        /// Closing Marubozu
        /// Padrão forte de continuidade alta ou baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = false, Bearish = false, Reversal = false)]
        public bool ClosingMarubozu(int Ago = 0, int RangeAveragePeriod = 10, double SmallWickPercent = 10.0)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            // The wick on the closing side is held to the small size. The opening side only has to
            // be no larger than the body.
            return IsClosingMarubozu(Ago, d10 * SmallWickPercent / 100.0);
        }

        /// <summary>
        /// Downside Gap Three Methods
        /// Padrão de continuidade de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Continuation = true)]
        public bool DownsideGapThreeMethods(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            // A null trend passes this guard, because null >= 0 is false.
            int? trend = IsTrend(Ago + 1, TrendLength + 2);

            if (trend >= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // The last candle opens inside the second body and closes inside the first body.
            if (IsBearCandle(Ago + 2) && (CandleBody(Ago + 2) > d10) && IsBearCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && IsGapDown(Ago + 1) && IsBullCandle(Ago) && (ParentClose(Ago) > ParentClose(Ago + 2)) && (ParentOpen(Ago) < ParentOpen(Ago + 1)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Downside Tasuki Gap
        /// Padrão de continuidade de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Continuation = true)]
        public bool DownsideTasukiGap(int Ago = 0, int TrendLength = 2)
        {
            // Needs a confirmed downtrend; null fails.
            if (IsTrend(Ago + 1, TrendLength + 2) != -1)
                return false;

            double hC3 = ParentClose(Ago + 2);
            double lO2 = ParentOpen(Ago + 1);

            // The last open must fall between the second candle's close and open. Its close must
            // be above the second open and below the first close.
            if (IsBearCandle(Ago + 2) && IsBearCandle(Ago + 1) && IsGapDown(Ago + 1) && IsBullCandle(Ago) && (ParentOpen(Ago) > ParentClose(Ago + 1)) && (ParentOpen(Ago) < ParentOpen(Ago + 1)) && (ParentClose(Ago) > lO2) && (ParentClose(Ago) < hC3))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Engulfing
        /// Padrão de reversão pode ser Alta ou Baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="DojiPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int Engulfing(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2,
            double DojiPercent = 10.0)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend == 0)
                return 0;

            // Despite the name, this is the doji size, not the average. With an average of 2.0 and
            // 10%, it is 0.2.
            double d10 = AverageCandleBody(RangeAveragePeriod) * DojiPercent / 100.0;
            bool engulf = Engulfs(Ago, Ago + 1);

            if (trend == 1 || trend == null)
            {
                // The first candle may be a doji instead of a bullish candle, so a flat candle
                // followed by an engulfing bearish one still counts.
                if (engulf && (IsBullCandle(Ago + 1) || IsDoji(Ago + 1, d10)) && IsBearCandle(Ago))
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (engulf && (IsBearCandle(Ago + 1) || IsDoji(Ago + 1, d10)) && IsBullCandle(Ago))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Tasuki Line
        /// Padrão de reversão pode ser alta ou baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int TasukiLine(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend == 0)
                return 0;

            // Thresholds use >=, so a body exactly at the average qualifies.
            double d10 = AverageCandleBody(RangeAveragePeriod);

            if (trend == 1 || trend == null)
            {
                // Bar Ago + 2 sits before the pattern and is read only to compare against bar Ago
                // + 1's range.
                if (IsBullCandle(Ago + 1) && CandleBody(Ago + 1) >= d10 && IsBearCandle(Ago) && CandleBody(Ago) >= d10 && ParentLow(Ago + 1) < ParentHigh(Ago + 2) && ParentOpen(Ago) <= ParentClose(Ago + 1) && ParentClose(Ago) < ParentOpen(Ago + 1))
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBearCandle(Ago + 1) && CandleBody(Ago + 1) >= d10 && IsBullCandle(Ago) && CandleBody(Ago) >= d10 && ParentHigh(Ago + 1) > ParentLow(Ago + 2) && ParentOpen(Ago) >= ParentClose(Ago + 1) && ParentClose(Ago) > ParentOpen(Ago + 1))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Last Engulfing Top
        /// Padrão de reversão  de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool LastEngulfingTop(int Ago = 0, int TrendLength = 2)
        {
            // Only a confirmed downtrend blocks this. Zero, null and uptrend all pass.
            if (IsTrend(Ago + 2, TrendLength) == -1)
                return false;
            else if (IsBearCandle(Ago + 1) && IsBullCandle(Ago) && Engulfs(Ago, Ago + 1))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Last Engulfing Bottom
        /// Padrão de reversão de alta
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool LastEngulfingBottom(int Ago = 0, int TrendLength = 2)
        {
            // Only a confirmed uptrend blocks this.
            if (IsTrend(Ago + 2, TrendLength) == 1)
                return false;
            else if (IsBullCandle(Ago + 1) && IsBearCandle(Ago) && Engulfs(Ago, Ago + 1))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hikkake
        /// Padrão de reversão pode ser alta ou baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bullish = true, Bearish = true, Reversal = true)]
        public int Hikkake(int Ago = 0)
        {
            // The branches try one, two, three and four bars between the inside bar and the
            // breakout, in that order. The first branch that matches wins, so a shorter form hides
            // a longer one.
            if (Contains(Ago+3, Ago+2) && ParentLow(Ago+1) < ParentLow(Ago+2) && ParentHigh(Ago+1) < ParentHigh(Ago+2) && ParentClose(Ago) > ParentHigh(Ago+3))
                return 1;
            else if (Contains(Ago+3, Ago+2) && ParentLow(Ago+1) > ParentLow(Ago+2) && ParentHigh(Ago+1) > ParentHigh(Ago+2) && ParentClose(Ago) < ParentLow(Ago+3))
                return -1;
            else if (Contains(Ago+4, Ago+3) && ParentLow(Ago+2) < ParentLow(Ago+3) && ParentHigh(Ago+2) < ParentHigh(Ago+3) && ParentClose(Ago+1) <= ParentHigh(Ago+2) && ParentClose(Ago) > ParentHigh(Ago+3))
                return 1;
            else if (Contains(Ago+4, Ago+3) && ParentLow(Ago+2) > ParentLow(Ago+3) && ParentHigh(Ago+2) > ParentHigh(Ago+3) && ParentClose(Ago+1) >= ParentLow(Ago+2) && ParentClose(Ago) < ParentLow(Ago+3))
                return -1;
            else if (Contains(Ago+5, Ago+4) && ParentLow(Ago+3) < ParentLow(Ago+4) && ParentHigh(Ago+3) < ParentHigh(Ago+4) && ParentClose(Ago+2) <= ParentHigh(Ago+3) && ParentClose(Ago+1) <= ParentHigh(Ago+3) && ParentClose(Ago) > ParentHigh(Ago+4))
                return 1;
            else if (Contains(Ago+5, Ago+4) && ParentLow(Ago+3) > ParentLow(Ago+4) && ParentHigh(Ago+3) > ParentHigh(Ago+4) && ParentClose(Ago+2) >= ParentLow(Ago+3) && ParentClose(Ago+1) >= ParentLow(Ago+3) && ParentClose(Ago) < ParentLow(Ago+4))
                return -1;
            else if (Contains(Ago+6, Ago+5) && ParentLow(Ago+4) < ParentLow(Ago+5) && ParentHigh(Ago+4) < ParentHigh(Ago+5) && ParentClose(Ago+3) <= ParentHigh(Ago+4) && ParentClose(Ago+2) <= ParentHigh(Ago+4) && ParentClose(Ago+1) <= ParentHigh(Ago+4) && ParentClose(Ago) > ParentHigh(Ago+5))
                return 1;
            else if (Contains(Ago+6, Ago+5) && ParentLow(Ago+4) > ParentLow(Ago+5) && ParentHigh(Ago+4) > ParentHigh(Ago+5) && ParentClose(Ago+3) >= ParentLow(Ago+4) && ParentClose(Ago+2) >= ParentLow(Ago+4) && ParentClose(Ago+1) >= ParentLow(Ago+4) && ParentClose(Ago) < ParentLow(Ago+5))
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Harami
        /// Padrão de reversão pode ser alta ou baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="ShortPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int Harami(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2,
            double ShortPercent = 50.0)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            // With d10 = 2.0 and ShortPercent 50, the inner body must be below 1.0.
            double sh10 = d10 * ShortPercent / 100.0;
            // The earlier candle must engulf the later one here, the reverse of Engulfing.
            bool engulf = Engulfs(Ago + 1, Ago);

            if (trend == 1 || trend == null)
            {
                if (engulf && CandleBody(Ago + 1) > d10 && IsBullCandle(Ago + 1) && CandleBody(Ago) < sh10)
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (engulf && CandleBody(Ago + 1) > d10 && IsBearCandle(Ago + 1) && CandleBody(Ago) < sh10)
                    return 1;
            }
            return 0;
        }



        /// <summary>
        /// Harami Cross
        /// Padrão de reversão pode ser alta ou baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="ShortPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int HaramiCross(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2,
            double ShortPercent = 15.0)
        {
            // Same test as Harami, only with a tighter default body limit: 15% of the average
            // instead of 50%.
            return Harami(Ago, RangeAveragePeriod, TrendLength, ShortPercent);
        }

        /// <summary>
        /// Homing Pigon
        /// Padrão indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="ShortPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool HomingPigeon(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2,
            double ShortPercent = 30.0)
        {
            // A null trend fails this guard.
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend != -1 && trend != 2)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            bool engulf = Engulfs(Ago + 1, Ago);

            // The inner body is allowed up to shortSize inclusive. With d10 = 2.0 and 30%, that is
            // 0.6.
            if (IsBearCandle(Ago + 1) && IsBearCandle(Ago) && CandleBody(Ago + 1) > d10 && CandleBody(Ago) <= shortSize && engulf)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Descending Hawk
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool DescendingHawk(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            // Only a confirmed uptrend passes.
            if (trend != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            bool engulf = Engulfs(Ago + 1, Ago);

            if (IsBullCandle(Ago + 1) && IsBullCandle(Ago) && CandleBody(Ago + 1) > d10 && engulf)
                return true;
            else
                return false;
        }

        /// <summary>
        /// InNeck
        /// Padrão de continuidade de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Continuation = true)]
        public bool InNeck(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2, double SmallDiff = 5.0)
        {
            if (IsTrend(Ago + 1, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            // With d10 = 2.0 and 5%, this is 0.1.
            double smallDiff = d10 * SmallDiff / 100;

            // The close must be at least the previous close and also at most the previous close
            // plus smallDiff. So the close may sit just above the previous close.
            if (IsBearCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsBullCandle(Ago) && ParentOpen(Ago) < ParentLow(Ago + 1) && ParentClose(Ago) >= ParentClose(Ago + 1) && ParentClose(Ago) <= ParentClose(Ago + 1) + smallDiff) return true; else return false;
        }

        /// <summary>
        /// Matching High
        /// Padrão de reversão de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <param name="SmallDiff"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool MatchingHigh(int Ago = 0, int RangeAveragePeriod = 10, int SmallWickPercent = 10, int TrendLength = 2, double SmallDiff = 5.0)
        {
            if (IsTrend(Ago + 1, TrendLength + 1) != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            // With d10 = 2.0 and 5%, the closes must differ by less than 0.1.
            double smallDiff = d10 * SmallDiff / 100;

            // The percent is an int, but d10 is a double, so the product is not truncated. 2.0 ×
            // 10 / 100 gives 0.2.
            double wickSize = d10 * SmallWickPercent / 100;

            if (IsBullCandle(Ago + 1) && IsBullCandle(Ago) && CandleBody(Ago + 1) > d10 && CandleBody(Ago) < CandleBody(Ago + 1) && IsClosingMarubozu(Ago, wickSize) && IsClosingMarubozu(Ago + 1, wickSize) && Math.Abs(ParentClose(Ago) - ParentClose(Ago + 1)) < smallDiff)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Matching Low
        /// Padrão de reversão de alta
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <param name="SmallDiff"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool MatchingLow(int Ago = 0, int RangeAveragePeriod = 10, int SmallWickPercent = 10, int TrendLength = 2, double SmallDiff = 5.0)
        {
            // Needs a confirmed downtrend, the mirror of the MatchingHigh guard.
            if (IsTrend(Ago + 1, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double smallDiff = d10 * SmallDiff / 100;

            double wickSize = d10 * SmallWickPercent / 100;

            if (IsBearCandle(Ago + 1) && IsBearCandle(Ago) && CandleBody(Ago + 1) > d10 && CandleBody(Ago) < CandleBody(Ago + 1) && IsClosingMarubozu(Ago, wickSize) && IsClosingMarubozu(Ago + 1, wickSize) && Math.Abs(ParentClose(Ago) - ParentClose(Ago + 1)) < smallDiff)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Falling Window, só usar em candles de menor tempo
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Continuation = true)]
        public bool FallingWindow(int Ago = 0, int TrendLength = 2)
        {
            // The trend window ends at Ago and includes the gap bar itself.
            if (IsTrend(Ago, TrendLength + 2) != -1)
                return false;

            // A full-range gap: the whole current bar lies below the previous low.
            if (ParentLow(Ago + 1) > ParentHigh(Ago))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Two Black Gapping
        /// Padrão de continuidade de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Continuation = true)]
        public bool TwoBlackGapping(int Ago = 0, int TrendLength = 2)
        {
            if (IsTrend(Ago, TrendLength + 2) != -1)
                return false;

            // The second candle opens inside the first bar's range below its open, and closes
            // lower than it.
            if (IsBearCandle(Ago + 1) && IsGapDown(Ago + 1) && IsBearCandle(Ago) && ParentOpen(Ago) < ParentOpen(Ago + 1) && ParentOpen(Ago) > ParentLow(Ago + 1) && ParentClose(Ago) < ParentClose(Ago + 1))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Rising Window, só usar em candles de menor tempo.
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Continuation = true)]
        public bool RisingWindow(int Ago = 0, int TrendLength = 2)
        {
            if (IsTrend(Ago, TrendLength + 2) != 1)
                return false;

            // A full-range gap: the whole current bar lies above the previous high.
            if (ParentHigh(Ago + 1) < ParentLow(Ago))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Inside Bar
        /// Padrão de reversão pode ser de alta ou baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int InsideBar(int Ago = 0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend == 0)
                return 0;

            // The previous bar's range must strictly contain the current bar's range.
            bool contains = Contains(Ago + 1, Ago);

            if (trend == 1 || trend == null)
            {
                if (contains && IsBearCandle(Ago + 1))
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (contains && IsBullCandle(Ago + 1))
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Kicking
        /// Padrão de reversão pode ser alta ou baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallWickPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int Kicking(int Ago = 0, int RangeAveragePeriod = 10, double SmallWickPercent = 5.0)
        {
            // No trend filter is applied; only the candles decide.
            double d10 = AverageCandleBody(RangeAveragePeriod);
            double wickSize = d10 * SmallWickPercent / 100;

            // Both candles must be marubozu in opposite directions, with a body gap between them.
            if (IsBullCandle(Ago + 1) && IsMarubozu(Ago + 1, wickSize) && IsBearCandle(Ago) && IsMarubozu(Ago, wickSize) && IsGapDown(Ago))
                return -1;
            else if (IsBearCandle(Ago + 1) && IsMarubozu(Ago + 1, wickSize) && IsBullCandle(Ago) && IsMarubozu(Ago, wickSize) && IsGapUp(Ago))
                return 1;
            else
                return 0;
        }


        /// <summary>
        /// Evening Doji Star
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="DojiPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool EveningDojiStar(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 2, TrendLength + 1);

            // Only 1 passes in practice, since IsTrend returns only -1, 0, 1 or null. Null fails.
            if (trend != 1 && trend != 2)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double dojiSize = d10 * DojiPercent / 100.0;

            if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsGapUp(Ago + 1) && IsDoji(Ago + 1, dojiSize) && IsBearCandle(Ago) && ParentClose(Ago) < CandleMidpoint(Ago + 2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Collapsing Doji Star
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="DojiPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool CollapsingDojiStar(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 2, TrendLength + 1);

            if (trend != 1 && trend != 2)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double dojiSize = d10 * DojiPercent / 100.0;

            // No size limit is set on the first candle, and the gaps are measured on the full
            // ranges.
            if (IsBullCandle(Ago + 2) && IsGapDown(Ago + 1, true) && IsDoji(Ago + 1, dojiSize) && IsBearCandle(Ago) && ParentHigh(Ago) < ParentLow(Ago + 1))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Evening Star - Estrela da noite
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="ShortPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool EveningStar(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 2, TrendLength + 1);

            if (trend != 1 && trend != 2)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;

            // The star body is allowed up to shortSize inclusive. With d10 = 2.0 and 25%, that is
            // 0.5.
            if (IsBullCandle(Ago + 2) && (CandleBody(Ago + 2) > d10) && IsGapUp(Ago + 1) && (CandleBody(Ago + 1) <= shortSize) && IsBearCandle(Ago) && ParentClose(Ago) < CandleMidpoint(Ago + 2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Long Legged Doji
        /// Padrão não indica reversão de baixa
        /// Retorna a tendência se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Bearish = true, Continuation = true)]
        public int LongLeggedDoji(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0,
            double LongWickRangePercent = 50.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            double dojiSize = d10 * DojiPercent / 100.0;
            double wickSize = d10 * LongWickRangePercent / 100.0;

            int? trend = IsTrend(Ago, TrendLength + 1);

            // On a null trend the test below still runs, and a match returns null's Value, which
            // throws. TrendLength must not be -1.
            if (trend == 0)
                return 0;

            // Both wicks must exceed half the average (the default 50%). With d10 = 2.0, each must
            // be over 1.0.
            if (IsDoji(Ago, dojiSize) && TopWick(Ago) > wickSize && BottomWick(Ago) > wickSize)
                return trend.Value;
            else
                return 0;
        }

        /// <summary>
        /// High Wave
        /// Padrão não indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = false, Bearish = false, Continuation = false)]
        public bool HighWave(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0,
            int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100;

            double vCandleBody = CandleBody(Ago);

            // A zero body is excluded so the threefold wick test cannot pass trivially. The top
            // wick uses >= while the bottom uses >.
            if (vCandleBody < shortSize && vCandleBody > 0 && (TopWick(Ago) >= vCandleBody * 3 || BottomWick(Ago) > vCandleBody * 3)) return true; else return false;
        }

        /// <summary>
        /// RickshawMan
        /// Padrão não indica reversão de baixa
        /// Retorna a tendência se encontrar padrão, não é padrão forte.
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Bearish = true, Continuation = true)]
        public int RickshawMan(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0,
            double LongWickRangePercent = 50.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            double dojiSize = d10 * DojiPercent / 100.0;
            double wickSize = d10 * LongWickRangePercent / 100.0;

            int? trend = IsTrend(Ago, TrendLength + 1);

            // As in LongLeggedDoji, TrendLength must not be -1.
            if (trend == 0)
                return 0;

            // The two wicks must match to within 10% of their sum. Top 1.0 and bottom 0.95 give a
            // difference of 0.05, below 0.195.
            if (IsDoji(Ago, dojiSize) && TopWick(Ago) > wickSize && BottomWick(Ago) > wickSize && Math.Abs(TopWick(Ago) - BottomWick(Ago)) < 0.1 * (TopWick(Ago) + BottomWick(Ago)))
                return trend.Value;
            else
                return 0;
        }

        /// <summary>
        /// Continuação de movimento de baixa
        /// Retorna true se encontrar padrão.
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bearish = true, Continuation = true)]
        public bool FallingThreeMethods(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0,
            int TrendLength = 2)
        {
            if (IsTrend(Ago + 4, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;
            double handBar4 = ParentHigh(Ago + 4);
            double closeBar4 = ParentClose(Ago + 4);

            // IsTrend(Ago + 1, 2) compares closes 3→2→1, so the three small candles must close
            // higher each bar.
            if (IsBearCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && CandleBody(Ago + 3) <= shortSize && CandleBody(Ago + 2) <= shortSize && CandleBody(Ago + 1) <= shortSize && IsBearCandle(Ago) && CandleBody(Ago) > d10 && IsTrend(Ago + 1, 2) == 1 && ParentClose(Ago + 3) > ParentLow(Ago + 4) && ParentClose(Ago + 1) < ParentHigh(Ago + 4))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Ladder Bottom
        /// Padrão tem indicação de reversão de alta
        /// Retorna true se encontrar padrão, indicação de reversão de alta
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bullish = true, Reversal = true)]
        public bool LadderBottom(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double LongWickRangePercent = 50.0,
            int TrendLength = 2)
        {
            // The trend window ends at bar Ago + 2 and spans TrendLength + 3 close pairs.
            if (IsTrend(Ago + 2, TrendLength + 3) != -1) return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            double longWickSize = d10 * LongWickRangePercent / 100.0;

            // The fourth candle is small but must have a top wick of at least half the average.
            if (IsBearCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && IsBearCandle(Ago + 3) && CandleBody(Ago + 3) > d10 && IsBearCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBearCandle(Ago + 1) && CandleBody(Ago + 1) <= shortSize && IsBullCandle(Ago) && CandleBody(Ago) > d10 && ParentOpen(Ago + 3) < ParentOpen(Ago + 4) && ParentClose(Ago + 3) < ParentClose(Ago + 4) && ParentOpen(Ago + 2) < ParentOpen(Ago + 3) && ParentClose(Ago + 2) < ParentClose(Ago + 3) && TopWick(Ago + 1) >= longWickSize && IsGapUp(Ago))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Ladder Top
        /// Padrão tem indicação de reversão de baixa
        /// Retorna true se encontrar padrão, indicação de reversão de baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bearish = true, Reversal = true)]
        public bool LadderTop(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double LongWickRangePercent = 50.0,
            int TrendLength = 2)
        {
            // Mirror of LadderBottom: this one needs an uptrend.
            if (IsTrend(Ago + 2, TrendLength + 3) != 1) return false;
            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            double longWickSize = d10 * LongWickRangePercent / 100.0;

            if (IsBullCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && IsBullCandle(Ago + 3) && CandleBody(Ago + 3) > d10 && IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBullCandle(Ago + 1) && CandleBody(Ago + 1) <= shortSize && IsBearCandle(Ago) && CandleBody(Ago) > d10 && ParentOpen(Ago + 3) > ParentOpen(Ago + 4) && ParentClose(Ago + 3) > ParentClose(Ago + 4) && ParentOpen(Ago + 2) > ParentOpen(Ago + 3) && ParentClose(Ago + 2) > ParentClose(Ago + 3) && BottomWick(Ago + 1) >= longWickSize && IsGapDown(Ago))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hammer
        /// Padrão agressivo, único que sinaliza força de reversão. Indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Reversal = true)]
        public bool Hammer(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 30.0, double SmallWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            double wickSize = d10 * SmallWickPercent / 100.0;

            // TrendLength is passed without adding one. Zero gives null, and null passes the >= 0
            // guard.
            var trend = IsTrend(Ago + 1, TrendLength);

            if (trend >= 0)
                return false;

            double vCandleBody = CandleBody(Ago);

            // A zero body is excluded so the ratio test stays meaningful. With a 0.4 body and
            // 150%, the lower wick must reach 0.6.
            if (vCandleBody <= shortSize && vCandleBody != 0 && TopWick(Ago) < wickSize && BottomWick(Ago) >= vCandleBody * LongWickPercent / 100)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hanging Man
        /// Padrão agressivo, único que sinaliza força de reversão. Indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bearish = true, Reversal = true)]
        public bool HangingMan(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double SmallWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;
            double wickSize = d10 * SmallWickPercent / 100.0;

            // The trend window includes the candle itself, unlike Hammer, which ends one bar
            // earlier.
            int? trend = IsTrend(Ago, TrendLength + 1);

            if (trend <= 0)
                return false;

            double vCandleBody = CandleBody(Ago);
            // Same shape as Hammer. A null trend passes the guard above.
            if (vCandleBody <= shortSize && TopWick(Ago) < wickSize && vCandleBody > 0 && BottomWick(Ago) >= vCandleBody * LongWickPercent / 100) return true; else return false;
        }

        /// <summary>
        /// Takuri Line
        /// Padrão de reversão pode ser de Alta ou de Baixa
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Reversal = true)]
        public bool TakuriLine(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double SmallWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;
            double wickSize = d10 * SmallWickPercent / 100.0;

            int? trend = IsTrend(Ago, TrendLength + 1);

            if (trend <= 0)
                return false;
            double vCandleBody = CandleBody(Ago);
            // Same candle test as HangingMan, and it also needs an uptrend.
            if (vCandleBody <= shortSize && TopWick(Ago) < wickSize && vCandleBody > 0 && BottomWick(Ago) >= vCandleBody * LongWickPercent / 100) return true; else return false;
        }

        /// <summary>
        /// HighPriceGappingPlay
        /// Padrão com continuação de tendência de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bullish = true, Continuation = true)]
        public bool HighPriceGappingPlay(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 30.0, double SmallWickPercent = 5.0, int TrendLength = 2)
        {
            // -- Preenche variaveis
            if (IsTrend(Ago + 4, TrendLength + 1) != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            double wickSize = d10 * SmallWickPercent / 100.0;

            // These start at the extremes so the first bar read always replaces them.
            double vLowAllCandles = double.MaxValue;
            double vHighAllCandles = double.MinValue;

            // Covers the three small middle candles only, bars Ago + 1 to Ago + 3.
            for (int i = Ago + 1; i <= Ago + 3; i++)
            {
                vLowAllCandles = Math.Min(vLowAllCandles, ParentLow(i));
                vHighAllCandles = Math.Max(vHighAllCandles, ParentHigh(i));
            }

            // Half of the first candle's body. With a body of 4.0 the middle candles must stay
            // within ±2.0 of its close.
            double middleCandleBody = CandleBody(Ago + 4) / 2.0;

            // The last candle must open above every high in the first four bars.
            if (IsBullCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && IsMarubozu(Ago + 4, wickSize) && CandleBody(Ago + 3) <= shortSize && CandleBody(Ago + 2) <= shortSize && CandleBody(Ago + 1) <= shortSize && IsBullCandle(Ago) && CandleBody(Ago) > d10 && ParentOpen(Ago) > Math.Max(ParentHigh(Ago + 4), vHighAllCandles) && vLowAllCandles > ParentClose(Ago + 4) - middleCandleBody && vHighAllCandles < ParentClose(Ago + 4) + middleCandleBody)
                return true;
            else
                return false;
        }

        /// <summary>
        /// LowPriceGappingPlay
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bearish = true, Continuation = true)]
        public bool LowPriceGappingPlay(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 30.0, double SmallWickPercent = 5.0, int TrendLength = 2)
        {
            // -- Preenche variaveis
            if (IsTrend(Ago + 4, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            double wickSize = d10 * SmallWickPercent / 100.0;

            double vLowAllCandles = double.MaxValue;
            double vHighAllCandles = double.MinValue;

            for (int i = Ago + 1; i <= Ago + 3; i++)
            {
                vLowAllCandles = Math.Min(vLowAllCandles, ParentLow(i));
                vHighAllCandles = Math.Max(vHighAllCandles, ParentHigh(i));
            }

            double middleCandleBody = CandleBody(Ago + 4) / 2.0;

            // The last candle must open below every low in the first four bars.
            if (IsBearCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && IsMarubozu(Ago + 4, wickSize) && CandleBody(Ago + 3) <= shortSize && CandleBody(Ago + 2) <= shortSize && CandleBody(Ago + 1) <= shortSize && IsBearCandle(Ago) && CandleBody(Ago) > d10 && ParentOpen(Ago) < Math.Min(ParentLow(Ago + 4), vLowAllCandles) && vLowAllCandles > ParentClose(Ago + 4) - middleCandleBody && vHighAllCandles < ParentClose(Ago + 4) + middleCandleBody)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Identical Three Crows
        /// Padrão de reversão  de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="NearPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool IdenticalThreeCrows(int Ago = 0, int RangeAveragePeriod = 10, double NearPercent = 10.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            int? trend = IsTrend(Ago + 3, TrendLength);
            if (trend <= 0)
                return false;

            // Open and close nearness both use NearPercent of d10. With d10 = 2.0 and 10%, each
            // gap must be below 0.2. IsTrend(Ago, 2) makes closes 2→1→0 fall.
            if (CandleBody(Ago + 2) > d10 && CandleBody(Ago + 1) > d10 && CandleBody(Ago) > d10 && IsBearCandle(Ago) && IsBearCandle(Ago + 1) && IsBearCandle(Ago + 2) && IsTrend(Ago, 2) == -1 && Math.Abs(ParentClose(Ago + 2) - ParentOpen(Ago + 1)) < d10 * NearPercent / 100 && Math.Abs(ParentClose(Ago + 1) - ParentOpen(Ago)) < d10 * NearPercent / 100) return true; else return false;
        }

        /// <summary>
        /// Inverted Hammer
        /// Padrão sinaliza reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="SmallWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool InvertedHammer(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 30.0, double SmallWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            double shortSize = d10 * ShortPercent / 100.0;
            double wickSize = d10 * SmallWickPercent / 100.0;

            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend >= 0)
                return false;

            double vCandleBody = CandleBody(Ago);

            // The prior candle must be bearish. The current one must have a long upper wick and
            // almost no lower wick.
            if (IsBearCandle(Ago + 1) && vCandleBody <= shortSize && BottomWick(Ago) < wickSize && vCandleBody > 0 && TopWick(Ago) >= vCandleBody * LongWickPercent / 100)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Mat Hold
        /// Padrão sinaliza continuidade de tendência de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bullish = true, Continuation = true)]
        public bool MatHold(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 4, TrendLength + 1) != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;

            // The two small candles must close inside the first candle's body, with closes falling
            // from bar 3 to bar 1.
            if (IsBullCandle(Ago + 4) && (CandleBody(Ago + 4) > d10) && IsBearCandle(Ago + 3) && IsGapUp(Ago + 3) && (CandleBody(Ago + 2) <= shortSize) && (CandleBody(Ago + 1) <= shortSize) && (IsTrend(Ago + 1, 2) == -1) && IsInsideCandle(Ago + 4, ParentClose(Ago + 1)) && IsInsideCandle(Ago + 4, ParentClose(Ago + 2)) && IsBullCandle(Ago) && (ParentClose(Ago) > ParentOpen(Ago + 3)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Meeting Lines
        /// Padrão indica reversão de alta ou baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="NearPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Reversal = true)]
        public int MeetingLines(int Ago = 0, int RangeAveragePeriod = 10, double NearPercent = 5.0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);
            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double nearSize = d10 * NearPercent / 100;

            // A null trend is tested only in the bullish branch below.
            if (trend == 1)
            {
                // With d10 = 2.0 and 5%, the closes must be within 0.1.
                if (IsBullCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsBearCandle(Ago) && Math.Abs(ParentClose(Ago) - ParentClose(Ago + 1)) < nearSize)
                    return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBearCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsBullCandle(Ago) && Math.Abs(ParentClose(Ago) - ParentClose(Ago + 1)) < nearSize)
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Morning Doji Star - Estrela da Manhã
        /// Padrão de indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool MorningDojiStar(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 2, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double dojiSize = d10 * DojiPercent / 100.0;

            // The doji gap uses bodies, not wicks.
            if (IsBearCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsGapDown(Ago + 1) && IsDoji(Ago + 1, dojiSize) && IsBullCandle(Ago) && ParentClose(Ago) > CandleMidpoint(Ago + 2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Morning Star - Estrela da Manhã
        /// Padrão indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool MorningStar(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 2, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;

            if (IsBearCandle(Ago + 2) && (CandleBody(Ago + 2) > d10) && IsGapDown(Ago + 1) && CandleBody(Ago + 1) <= shortSize && IsBullCandle(Ago) && ParentClose(Ago) > CandleMidpoint(Ago + 2)) return true; else return false;
        }

        /// <summary>
        /// OnNeck
        /// Padrão de continuidade de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="NearPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Continuation = true)]
        public bool OnNeck(int Ago = 0, int RangeAveragePeriod = 10, double NearPercent = 5.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 1, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double nearSize = d10 * NearPercent / 100;

            // The close must be within nearSize of the previous close on either side.
            if (IsBearCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsBullCandle(Ago) && ParentOpen(Ago) < ParentLow(Ago + 1) && Math.Abs(ParentClose(Ago) - ParentClose(Ago + 1)) < nearSize) return true; else return false;
        }

        /// <summary>
        /// Piercing Line
        /// Padrão indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool PiercingLine(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            if (IsTrend(Ago + 1, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // The close must be between the midpoint and the open of the previous body, both
            // inclusive.
            if (IsBearCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && IsBullCandle(Ago) && ParentOpen(Ago) < ParentLow(Ago + 1) && ParentClose(Ago) >= CandleMidpoint(Ago + 1) && ParentClose(Ago) <= ParentOpen(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Rising Three Methods
        /// Padrão sinaliza continuidade de tendência de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bullish = true, Continuation = true)]
        public bool RisingThreeMethods(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 4, TrendLength + 1) != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;
            double handBar4 = ParentHigh(Ago + 4);
            double closeBar4 = ParentClose(Ago + 4);

            // IsTrend(Ago + 1, 2) makes the closes of the three small candles fall.
            if (IsBullCandle(Ago + 4) && CandleBody(Ago + 4) > d10 && CandleBody(Ago + 3) <= shortSize && CandleBody(Ago + 2) <= shortSize && CandleBody(Ago + 1) <= shortSize && IsBullCandle(Ago) && CandleBody(Ago) > d10 && IsTrend(Ago + 1, 2) == -1 && ParentClose(Ago + 3) < ParentHigh(Ago + 4) && ParentClose(Ago + 1) > ParentLow(Ago + 4))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Separating Lines
        /// Padrão indica reversão de alta ou de baixa
        /// Retorna 1 se Alta, -1 se baixa , 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="SmallDiff"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Bearish = true, Continuation = true)]
        public int SeparatingLines(int Ago = 0, int RangeAveragePeriod = 10, double SmallDiff = 5.0, int TrendLength = 2)
        {
            // TrendLength is passed without adding one, so zero gives null and both branches are
            // tested.
            int? trend = IsTrend(Ago + 2, TrendLength);
            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            // With d10 = 2.0 and 5%, the opens must match within 0.1 and the wick on the opening
            // side must be below 0.1.
            double smallDiff = d10 * SmallDiff / 100.0;

            if (trend == 1 || trend == null)
            {
                if (IsBearCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && IsBullCandle(Ago) && (CandleBody(Ago) > d10) && (Math.Abs(ParentOpen(Ago) - ParentOpen(Ago + 1)) < smallDiff) && TopWick(Ago) < smallDiff) return 1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBullCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && IsBearCandle(Ago) && (CandleBody(Ago) > d10) && (Math.Abs(ParentOpen(Ago) - ParentOpen(Ago + 1)) < smallDiff) && BottomWick(Ago) < smallDiff) return -1;
            }
            return 0;
        }

        /// <summary>
        /// Shooting Star
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="ShortWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool ShootingStar(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double ShortWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 1, TrendLength + 1) != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double wickSize = d10 * ShortWickPercent / 100.0;
            double shortSize = d10 * ShortPercent / 100.0;

            if (IsBullCandle(Ago + 1) && CandleBody(Ago) < shortSize && CandleBody(Ago) > 0 && TopWick(Ago) > CandleBody(Ago) * LongWickPercent / 100 && BottomWick(Ago) < wickSize) return true; else return false;
        }

        /// <summary>
        /// SideBySideWhiteLines
        /// Padrão indica reversão de alta ou de baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="NearPercent"></param>
        /// <param name="SameSizePercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Bearish = true, Continuation = true)]
        public int SideBySideWhiteLines(int Ago = 0, int RangeAveragePeriod = 10, double NearPercent = 5.0, double SameSizePercent = 5.0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 2, TrendLength + 1);
            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double nearSize = d10 * NearPercent / 100;

            if (trend == 1 || trend == null)
            {
                // The 1e-7 added to the divisor keeps a zero body from dividing by zero. With
                // bodies 2.0 and 1.95 the difference is 2.5%, under the default 5%.
                if (IsBullCandle(Ago + 2) && IsBullCandle(Ago + 1) && IsBullCandle(Ago) && IsGapUp(Ago + 1) && (Math.Abs(CandleBody(Ago) - CandleBody(Ago + 1)) * 100.0 / (CandleBody(Ago) + 0.0000001) < SameSizePercent) && Math.Abs(ParentOpen(Ago) - ParentOpen(Ago + 1)) < nearSize)
                    return 1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBearCandle(Ago + 2) && IsBullCandle(Ago + 1) && IsBullCandle(Ago) && IsGapDown(Ago + 1) && (Math.Abs(CandleBody(Ago) - CandleBody(Ago + 1)) * 100.0 / (CandleBody(Ago) + 0.0000001) < SameSizePercent) && Math.Abs(ParentOpen(Ago) - ParentOpen(Ago + 1)) < nearSize)
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Spinning Top
        /// Padrão indica reversão de alta ou de baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="LongWickRangePercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Bearish = true, Reversal = true)]
        public int SpinningTop(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0,
            double LongWickRangePercent = 50.0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago, TrendLength + 1);
            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double shortSize = d10 * ShortPercent / 100.0;
            double longWickSize = d10 * LongWickRangePercent / 100.0;

            // Returns the trend itself. TrendLength must not be -1, or a match reads Value on
            // null.
            if (CandleBody(Ago) < shortSize && TopWick(Ago) > longWickSize && BottomWick(Ago) > longWickSize)
                return trend.Value;
            else
                return 0;
        }

        /// <summary>
        /// Northern Doji
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bearish = true, Reversal = true)]
        public bool NorthernDoji(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0,
            int TrendLength = 2)
        {
            if (IsTrend(Ago, TrendLength + 1) != 1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double dojiSize = d10 * DojiPercent / 100;

            // At least one wick must be non-zero, so a flat bar with no range is excluded.
            if (IsDoji(Ago, dojiSize) && TopWick(Ago) + BottomWick(Ago) > 0 && ParentLow(Ago) < ParentHigh(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Southern Doji
        /// Padrão indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 1,
            Bullish = true, Reversal = true)]
        public bool SouthernDoji(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0,
            int TrendLength = 2)
        {
            if (IsTrend(Ago, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double dojiSize = d10 * DojiPercent / 100;

            // Same non-zero wick requirement as NorthernDoji.
            if (IsDoji(Ago, dojiSize) && TopWick(Ago) + BottomWick(Ago) > 0 && ParentHigh(Ago) > ParentLow(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Stick Sandwich
        /// Padrão indica reversão de Alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="NearPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool StickSandwich(int Ago = 0, int RangeAveragePeriod = 10, double NearPercent = 5.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 2, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double nearSize = d10 * NearPercent / 100;

            // The middle candle opens above the first close, and the outer closes match within
            // nearSize.
            if (IsBearCandle(Ago + 2) && IsBullCandle(Ago + 1) && (ParentOpen(Ago + 1) > ParentClose(Ago + 2) && IsBearCandle(Ago) && (Math.Abs(ParentClose(Ago + 2) - ParentClose(Ago)) < nearSize))) return true; else return false;
        }

        /// <summary>
        /// Three Black Crows
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool ThreeBlackCrows(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            // The trend window starts at bar Ago + 4, two bars before the first crow.
            int? trend = IsTrend(Ago + 4, TrendLength);
            if (trend <= 0)
                return false;

            // IsTrend(Ago, 2) makes the three closes fall one after another.
            if (IsBearCandle(Ago + 2) && (CandleBody(Ago + 2) > d10) && IsBearCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && IsBearCandle(Ago) && (CandleBody(Ago) > d10) && IsInsideCandle(Ago + 2, ParentOpen(Ago + 1)) && IsInsideCandle(Ago + 1, ParentOpen(Ago)) && IsTrend(Ago, 2) == -1) return true; else return false;
        }

        /// <summary>
        /// Fractal Maximum
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bearish = true, Reversal = true)]
        public bool FractalMaximum(int Ago = 0)
        {
            // Strict comparisons, so an equal high anywhere breaks the fractal. No trend filter
            // applies.
            if (ParentHigh(Ago + 4) < ParentHigh(Ago + 3) && ParentHigh(Ago + 3) < ParentHigh(Ago + 2) && ParentHigh(Ago + 2) > ParentHigh(Ago + 1) && ParentHigh(Ago + 1) > ParentHigh(Ago)) return true; else return false;
        }

        /// <summary>
        /// Fractal Minimum
        /// Padrão indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 5,
            Bearish = false, Reversal = true)]
        public bool FractalMinimum(int Ago = 0)
        {
            // Mirror of FractalMaximum on lows.
            if (ParentLow(Ago + 4) > ParentLow(Ago + 3) && ParentLow(Ago + 3) > ParentLow(Ago + 2) && ParentLow(Ago + 2) < ParentLow(Ago + 1) && ParentLow(Ago + 1) < ParentLow(Ago)) return true; else return false;
        }

        /// <summary>
        /// Three Inside Down
        /// Padrão indica reversão de baixa.
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool ThreeInsideDown(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            // This divides by 2, not by 100. With d10 = 2.0 and 25, the limit is 25.0.
            double m10 = d10 * ShortPercent / 2;

            int? trend = IsTrend(Ago + 3, TrendLength + 1);

            if (trend <= 0)
                return false;

            if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBearCandle(Ago + 1) && Engulfs(Ago + 2, Ago + 1) && CandleBody(Ago + 1) < m10 && IsBearCandle(Ago) && ParentClose(Ago) < ParentClose(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Three Inside Up
        /// Padrão indica reversão de alta.
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool ThreeInsideUp(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            // Same formula as ThreeInsideDown. d10 = 2.0 and 25 give 25.0.
            double m10 = d10 * ShortPercent / 2;

            int? trend = IsTrend(Ago + 3, TrendLength + 1);

            if (trend >= 0)
                return false;

            if (IsBearCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBullCandle(Ago + 1) && Engulfs(Ago + 2, Ago + 1) && CandleBody(Ago + 1) < m10 && IsBullCandle(Ago) && ParentClose(Ago) > ParentClose(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Three Outside Down
        /// Padrão indica reversão de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool ThreeOutsideDown(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            int? trend = IsTrend(Ago + 3, TrendLength + 1);

            if (trend <= 0)
                return false;

            // The second body must engulf the first, and the third close must go lower.
            if (IsBullCandle(Ago + 2) && IsBearCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && (Engulfs(Ago + 1, Ago + 2)) && IsBearCandle(Ago) && ParentClose(Ago) < ParentClose(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Three Outside Up
        /// Padrão indica reversão de Alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool ThreeOutsideUp(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);

            int? trend = IsTrend(Ago + 3, TrendLength + 1);

            if (trend >= 0)
                return false;

            if (IsBearCandle(Ago + 2) && IsBullCandle(Ago + 1) && (CandleBody(Ago + 1) > d10) && (Engulfs(Ago + 1, Ago + 2)) && IsBullCandle(Ago) && ParentClose(Ago) > ParentClose(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Three Line Strike
        /// Retorna 1 quando encontrado em tendência de alta, 11 quando encontrado em tendência de baixa, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 4,
            Bullish = true, Bearish = true, Continuation = true)]
        public int ThreeLineStrike(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            // Bullish setups return 1 and bearish setups return 11, not -1.
            int? trend = IsTrend(Ago + 1, TrendLength + 3);

            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            if (trend == 1 || trend == null)
            {
                // Each candle opens inside the previous body. The strike candle opens above the
                // last high and closes below the first open.
                if (IsBullCandle(Ago + 3) && CandleBody(Ago + 3) > d10 && IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBullCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsInsideCandle(Ago + 3, ParentOpen(Ago + 2)) && IsInsideCandle(Ago + 2, ParentOpen(Ago + 1)) && IsBearCandle(Ago) && ParentOpen(Ago) > ParentHigh(Ago + 1) && ParentClose(Ago) < ParentOpen(Ago + 3)) return 1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsBearCandle(Ago + 3) && CandleBody(Ago + 3) > d10 && IsBearCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBearCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsInsideCandle(Ago + 3, ParentOpen(Ago + 2)) && IsInsideCandle(Ago + 2, ParentOpen(Ago + 1)) && IsBullCandle(Ago) && ParentOpen(Ago) < ParentLow(Ago + 1) && ParentClose(Ago) > ParentOpen(Ago + 3)) return 11;
            }
            return 0;
        }

        /// <summary>
        /// Three Stars in the South
        /// Padrão indica reversão de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="ShortWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool ThreeStarsInTheSouth(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double ShortWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 2, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            double wickSize = d10 * ShortWickPercent / 100.0;
            double shortSize = d10 * ShortPercent / 100.0;

            // LongWickPercent is a percent of the body. With 150, the lower wick must exceed
            // 1.5 times the body. The final checks read bar Ago + 1.
            if (IsBearCandle(Ago + 2) && (CandleBody(Ago + 2) > d10) && (TopWick(Ago + 2) < wickSize) && (BottomWick(Ago + 2) > CandleBody(Ago + 2) * LongWickPercent / 100.0) && IsBearCandle(Ago + 1) && (CandleBody(Ago + 1) < CandleBody(Ago + 2)) && (ParentLow(Ago + 1) > ParentLow(Ago + 2)) && IsBearCandle(Ago) && (CandleBody(Ago) < shortSize) && IsMarubozu(Ago, wickSize) && (ParentClose(Ago) > ParentLow(Ago + 1)) && (ParentClose(Ago) < ParentHigh(Ago + 1))) return true; else return false;
        }

        /// <summary>
        /// Three White Soldiers
        /// Padrão sinaliza continuação de tendência de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool ThreeWhiteSoldiers(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            double d10 = AverageCandleBody(RangeAveragePeriod);
            // The trend window starts at bar Ago + 4.
            int? trend = IsTrend(Ago + 4, TrendLength);
            if (trend <= 0)
                return false;

            // IsTrend(Ago, 2) makes the three closes rise one after another.
            if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBullCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsBullCandle(Ago) && CandleBody(Ago) > d10 && IsInsideCandle(Ago + 2, ParentOpen(Ago + 1)) && IsInsideCandle(Ago + 1, ParentOpen(Ago)) && IsTrend(Ago, 2) == 1) return true; else return false;
        }

        /// <summary>
        /// Thrusting
        /// Padrão sinaliza continuidade de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Continuation = true)]
        public bool Thrusting(int Ago = 0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);
            if (trend >= 0)
                return false;

            // The close must lie between the previous close and the previous body midpoint, both
            // bounds strict.
            if (IsBearCandle(Ago + 1) && (IsBullCandle(Ago)) && (ParentOpen(Ago) < ParentLow(Ago + 1)) && (ParentClose(Ago) > ParentClose(Ago + 1)) && (ParentClose(Ago) < CandleMidpoint(Ago + 1))) return true; else return false;
        }

        /// <summary>
        /// Tri Star
        /// Padrão pode significar reversão de alta ou de baixa
        /// Retorna 1 se altista, -1 se baixista, 0 = não encontrou nada
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="DojiPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Bearish = true, Reversal = true)]
        public int TriStar(int Ago = 0, int RangeAveragePeriod = 10, double DojiPercent = 10.0,
            int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 2, TrendLength + 1);
            if (trend == 0)
                return 0;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double dojiSize = d10 * DojiPercent / 100;

            if (trend == 1 || trend == null)
            {
                // All three must be doji at the same size, with body gaps on both sides of the
                // middle one.
                if (IsDoji(Ago + 2, dojiSize) && IsDoji(Ago + 1, dojiSize) && IsDoji(Ago, dojiSize) && IsGapUp(Ago + 1) && IsGapDown(Ago)) return -1;
            }

            if (trend == -1 || trend == null)
            {
                if (IsDoji(Ago + 2, dojiSize) && IsDoji(Ago + 1, dojiSize) && IsDoji(Ago, dojiSize) && IsGapDown(Ago + 1) && IsGapUp(Ago)) return 1;
            }
            return 0;
        }

        /// <summary>
        /// Tweezer Top
        /// Padrão de reversão  de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="NearPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool TweezerTop(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2, int NearPercent = 5)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double nearSize = d10 * NearPercent / 100;
            // Fixed at 10% of d10, whatever parameters are passed. With d10 = 2.0 that is 0.2.
            double wickSize = d10 * 10 / 100;

            // The two candles must differ in direction, since != on the bearish flags is an
            // exclusive-or. Each body must exceed the fixed size.
            if (IsBearCandle(Ago + 1) != IsBearCandle(Ago) && CandleBody(Ago) > wickSize && CandleBody(Ago + 1) > wickSize && Math.Abs(ParentHigh(Ago) - ParentHigh(Ago + 1)) < nearSize) return true; else return false;
        }

        /// <summary>
        /// Tweezer Bottom
        /// Padrão de reversão  de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <param name="NearPercent"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool TweezerBottom(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2, int NearPercent = 5)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend >= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double nearSize = d10 * NearPercent / 100;
            double wickSize = d10 * 10 / 100;

            // Here the sum of the two bodies is tested against the fixed size, not each body
            // separately.
            if (IsBearCandle(Ago + 1) != IsBearCandle(Ago) && CandleBody(Ago) + CandleBody(Ago + 1) > wickSize && Math.Abs(ParentLow(Ago) - ParentLow(Ago + 1)) < nearSize) return true;
            else return false;
        }

        /// <summary>
        /// Above the stomach
        /// Padrão de reversão  de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bullish = true, Reversal = true)]
        public bool AboveTheStomach(int Ago = 0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend >= 0)
                return false;

            // The midpoint is computed inline and equals CandleMidpoint(Ago + 1).
            if (IsBearCandle(Ago + 1) && IsBullCandle(Ago) && ParentOpen(Ago) > (ParentOpen(Ago + 1) + ParentClose(Ago + 1)) / 2.0) { return true; } else return false;
        }

        /// <summary>
        /// Below the stomach
        /// Padrão de reversão  de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 2,
            Bearish = true, Reversal = true)]
        public bool BelowTheStomach(int Ago = 0, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 1);

            if (trend >= 0)
                return false;

            // Same trend guard as AboveTheStomach: a downtrend or null passes, an uptrend or zero
            // fails.
            if (IsBearCandle(Ago) && IsBullCandle(Ago + 1) && ParentOpen(Ago) < (ParentOpen(Ago + 1) + ParentClose(Ago + 1)) / 2.0) return true; else return false;
        }

        /// <summary>
        /// Two Crows
        /// Padrão de reversão  de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = false, Bearish = true, Reversal = true)]
        public bool TwoCrows(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 2);

            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // The last candle opens inside the second body and closes inside the first body.
            if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBearCandle(Ago + 1) && IsGapUp(Ago + 1) && IsBearCandle(Ago) && IsInsideCandle(Ago + 1, ParentOpen(Ago)) && IsInsideCandle(Ago + 2, ParentClose(Ago))) return true; else return false;
        }

        /// <summary>
        /// Unique Three River Bottom
        /// Padrão de reversão  de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="ShortPercent"></param>
        /// <param name="ShortWickPercent"></param>
        /// <param name="LongWickPercent"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Reversal = true)]
        public bool UniqueThreeRiverBottom(int Ago = 0, int RangeAveragePeriod = 10, double ShortPercent = 25.0, double ShortWickPercent = 5.0, double LongWickPercent = 150.0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 2, TrendLength + 1) != -1)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double wickSize = d10 * ShortWickPercent / 100.0;
            double shortSize = d10 * ShortPercent / 100.0;

            // The middle candle's lower wick is compared with the last candle's body, not its own.
            if (IsBearCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBearCandle(Ago + 1) && BottomWick(Ago + 1) > CandleBody(Ago) * LongWickPercent / 100.0 && TopWick(Ago) < wickSize && ParentLow(Ago + 1) < ParentLow(Ago + 2) && IsBullCandle(Ago) && CandleBody(Ago) < shortSize && ParentClose(Ago) < ParentClose(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Upside Gap Three Methods
        /// Padrão de continuidade de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Continuation = true)]
        public bool UpsideGapThreeMethods(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 2);

            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);
            double lC3 = ParentClose(Ago + 2);
            double hO2 = ParentOpen(Ago + 1);
            // The last candle opens inside the second body and closes inside the first body.
            if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBullCandle(Ago + 1) && CandleBody(Ago + 1) > d10 && IsGapUp(Ago + 1) && IsBearCandle(Ago) && ParentClose(Ago) < ParentClose(Ago + 2) && ParentOpen(Ago) > ParentOpen(Ago + 1)) return true; else return false;
        }

        /// <summary>
        /// Upside Gap Two Crows
        /// Padrão de reversão  de baixa
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="RangeAveragePeriod"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bearish = true, Reversal = true)]
        public bool UpsideGapTwoCrows(int Ago = 0, int RangeAveragePeriod = 10, int TrendLength = 2)
        {
            int? trend = IsTrend(Ago + 1, TrendLength + 2);

            if (trend <= 0)
                return false;

            double d10 = AverageCandleBody(RangeAveragePeriod);

            // The last candle engulfs the second one and closes above the first close.
            if (IsBullCandle(Ago + 2) && CandleBody(Ago + 2) > d10 && IsBearCandle(Ago + 1) && IsGapUp(Ago + 1) && IsBearCandle(Ago) && ParentOpen(Ago) > ParentOpen(Ago + 1) && ParentClose(Ago) < ParentClose(Ago + 1) && ParentClose(Ago) > ParentClose(Ago + 2)) return true; else return false;
        }

        /// <summary>
        /// Upside Tasuki Gap
        /// Padrão de continuidade de alta
        /// Retorna true se encontrar padrão
        /// </summary>
        /// <param name="Ago"></param>
        /// <param name="TrendLength"></param>
        /// <returns></returns>
        [CandlePattern(PatternLength = 3,
            Bullish = true, Continuation = true)]
        public bool UpsideTasukiGap(int Ago = 0, int TrendLength = 2)
        {
            if (IsTrend(Ago + 1, TrendLength + 2) != 1)
                return false;

            double lC3 = ParentClose(Ago + 2);
            double hO2 = ParentOpen(Ago + 1);

            // The last candle opens inside the second body and closes inside the gap between the
            // two bodies.
            if (IsBullCandle(Ago + 2) && IsBullCandle(Ago + 1) && IsGapUp(Ago + 1) && IsBearCandle(Ago) && IsInsideCandle(Ago + 1, ParentOpen(Ago)) && ParentClose(Ago) < hO2 && ParentClose(Ago) > lC3) return true; else return false;
        }

        #endregion

        #region TrendCache

        /// <summary>
        /// One cached IsTrend result. TrendLength 0 marks a slot as empty.
        /// </summary>
        private struct TrendCacheItem
        {
            public int Ago;
            public int TrendLength;
            public int? value;
        }

        /// <summary>
        /// Six slots are enough for the trend calls one pattern pass makes on a single bar. Past
        /// six distinct (Ago, TrendLength) pairs, the oldest result is computed again.
        /// </summary>
        private TrendCacheItem[] TrendCache = new TrendCacheItem[6];
        /// <summary>
        /// Compared for exact equality with Parent.CurrentXCoord, so the value must stay the same
        /// for as long as the chart is on one bar.
        /// </summary>
        private double TrendCacheXCoord;
        private int TrendCachePos;

        #endregion

        #region PreCache

        private int AgoCandlesOffset = 0;
        private candle[] AgoCandles = null;
        private struct candle
        {
            public double open;
            public double high;
            public double low;
            public double close;
            public DateTime timestamp;
        }

        /// <summary>
        /// Chamar esta função informando ago = 0, para pré carregar os candles negativos antes de calcular, para uso em paintbars que usam candle futuro.
        /// </summary>
        public void PreCache(int ago = 0)
        {
            // AgoCandles is set to null first so that the accessors read straight from Parent
            // while the snapshot is being built. Otherwise they could return entries from an older
            // snapshot.
            AgoCandles = null;
            AgoCandlesOffset = ago;
            // The snapshot holds ten bars, starting at "ago" and running back to ago + 9. Patterns
            // here reach back at most about six bars past Ago, plus the trend window. Any bar
            // outside the snapshot is read live from Parent.
            var array = new candle[10];
            for (int i=0; i < array.Length; i++)
                array[i] = new candle() {
                    open = ParentOpen(ago + i), 
                    high = ParentHigh(ago + i), 
                    low = ParentLow(ago + i), 
                    close = ParentClose(ago + i), 
                    timestamp = ParentTimestamp(ago + i)
                };
            // Published only once complete, so no accessor ever sees a partly filled array.
            AgoCandles = array;  // ativar no final para evitar NullPointerException no método open, etc enquanto roda o precache
        }

        /// <summary>
        /// _a is a slot index inside AgoCandles, not a bar offset. Slot _a answers for bar _a +
        /// AgoCandlesOffset. Out-of-range slots are ignored without an error.
        /// </summary>
        public void SetAgo(int _a, double _o, double _h, double _l, double _c)
        {
            // Without a prior PreCache this creates ten default candles. Their prices and
            // timestamps are zero until each slot is set.
            if (AgoCandles == null)
                AgoCandles = new candle[10];
            // Writes only prices. The timestamp of an overwritten slot goes back to the default
            // DateTime.
            if (_a >= 0 && _a < AgoCandles.Length)
                AgoCandles[_a] = new candle() { open = _o, high = _h, low = _l, close = _c };
        }

        #endregion

        #region Custom Parent properties

        /// <summary>
        /// Every price read in this class goes through these accessors, so PreCache and SetAgo
        /// affect all patterns in the same way.
        /// </summary>
        private double ParentOpen(int ago)
        {
            // Maps the bar offset to a snapshot slot. With offset 2, bar 5 reads slot 3, and bars
            // 0 and 1 fall through to Parent.
            int i = ago - AgoCandlesOffset;
            // The snapshot takes precedence over the parent's series. Values set through SetAgo
            // therefore replace the real bar in every pattern test.
            if (AgoCandles != null && i >= 0 && i < AgoCandles.Length)
                return AgoCandles[i].open;
            else 
                return Parent.Open[ago];
        }

        private DateTime ParentTimestamp(int ago)
        {
            // Same mapping and fallback as ParentOpen.
            int i = ago - AgoCandlesOffset;
            if (AgoCandles != null && i >= 0 && i < AgoCandles.Length)
                return AgoCandles[i].timestamp;
            else
                return Parent.Timestamp[ago];
        }

        private double ParentHigh(int ago)
        {
            // Same mapping and fallback as ParentOpen.
            int i = ago - AgoCandlesOffset;
            if (AgoCandles != null && i >= 0 && i < AgoCandles.Length)
                return AgoCandles[i].high;
            else
                return Parent.High[ago];
        }

        private double ParentLow(int ago)
        {
            // Same mapping and fallback as ParentOpen.
            int i = ago - AgoCandlesOffset;
            if (AgoCandles != null && i >= 0 && i < AgoCandles.Length)
                return AgoCandles[i].low;
            else
                return Parent.Low[ago];
        }

        private double ParentClose(int ago)
        {
            // Same mapping and fallback as ParentOpen.
            int i = ago - AgoCandlesOffset;
            if (AgoCandles != null && i >= 0 && i < AgoCandles.Length)
                return AgoCandles[i].close;
            else
                return Parent.Close[ago];
        }

        #endregion

        #endregion

    }
}

/*
 * Fixed-capacity ring buffer of doubles that keeps running statistics as values come and go. Add
 * writes at head and, once the buffer is full, first drops the oldest value at tail, so the queue
 * holds the latest Capacity values. sum, sumPos and sumNeg are updated in step on every add,
 * delete or overwrite. The high and low are kept incrementally while possible; otherwise they are
 * flagged dirty and rescanned lazily by GetHighLow. CopyTo copies the whole state, which is how
 * the indicators save and restore a buffer.
 */
using System;

namespace PRIRONOR.Charting
{
    [System.Serializable]
    public class FIFOQueue
	{
		public void CopyTo(FIFOQueue copy)
		{
			// Both queues must share a capacity because the buffer is copied slot for slot, which
			// keeps head and tail positions valid in the copy.
			if (Capacity != copy.Capacity) throw new System.ArgumentException("CircBuffer.Copy metod requires that the two buffer be exactly same size.");

			System.Array.Copy(buff,copy.buff,buff.Length);
			copy.head = head;
			copy.tail = tail;
			copy.count = count;
			copy.sum = sum;
			copy.sumPos = sumPos;
			copy.sumNeg = sumNeg;
			copy.lastVal = lastVal;
			copy.lastPos = lastPos;

			copy.high = high;
			copy.low = low;
			copy.dirtyHighLow = dirtyHighLow;
			copy.highat = highat;
			copy.lowat = lowat;

			copy.LastRangeAverage = LastRangeAverage;
			copy.LastRangeAverageRange = LastRangeAverageRange;
		}
		
        private double[]    buff;
        private int         head;
        private int         tail;
        private int         capacity;
        private int         count;
        private double      sum;
        private double      sumPos;
        private double      sumNeg;

		private double      lastVal;
		private int			lastPos;

		private double		high = -Double.MaxValue;   
		private double		low = Double.MaxValue;    
		/// <summary>
		/// highat and lowat are positions counted from the oldest value (0 = oldest), not buffer
		/// slots.
		/// </summary>
		private int			highat = -1;              
		private int			lowat = -1;              
		private bool		dirtyHighLow = false;

		// cache variables
		private double		LastRangeAverage = 0;
		private int			LastRangeAverageRange = 0;

		public FIFOQueue(int size)
		{
			if (size < 1) size = 1;
			capacity = size;
			Clear();
			LastRangeAverageRange = 0;
		
		}
		
        public void Clear()
        {
            // allocate buffer                                
            buff = new double[capacity];
            head = 0;
            tail = 0;
            count = 0;
            sum = 0;
            sumNeg = 0;
            sumPos = 0;
			lastVal = 0;
			lastPos = 0;

			dirtyHighLow = false;
			highat = -1;
			lowat = -1;
			high = Double.MinValue;
			low = Double.MaxValue;

			LastRangeAverageRange = 0;
        }
 
		public void FillWithZeros()
		{
			for(int i = 0; i < Capacity; i++)
			{
				this.Add(0);
			}
		}

	    public int Count
		{
			get { return count; }
		}
		
		public int Capacity
		{
			get { return capacity; }
		}

		public bool Full
		{
			get { return count == capacity; }
		}
		
		public double Average
		{
			get { return count == 0 ? 0 : sum / count; }
		}

		public double First
		{
			get { return buff[tail]; }
		}

		public double Last
		{
			get { return lastVal; }
		}

		public double Sum
		{
			get { return sum; }
		}

		public double SumPos
		{
			get { return sumPos; }
		}

		public double SumNeg
		{
			get { return sumNeg; }
		}

		public double RangeAverage(int range)
		{
			if (Count == 0)     return 0;		  

			// check cache, if same range return last cache
			if (LastRangeAverageRange != range)
			{
				LastRangeAverageRange = range;

				double sum = 0;
				// Averages the newest min(range, Count) values. For example, with 2, 4, 6 queued,
				// RangeAverage(2) sums this[2] and this[1] to 10 and returns 5.
				int range1 = Math.Min(range, Count);
				for (int i = Count - 1; i >= Count - range1 ; i--)		  
					sum += this[i];

				LastRangeAverage = sum / range1;
			}
	
			return LastRangeAverage;
		}

		public double item(int index)
		{		                  
			// item counts back from the newest value (item(0) is the newest), while the indexer
			// counts forward from the oldest. An index past the end returns the oldest value.
			if (index > Count - 1)   return this[0];
			else                  return this[Count - 1 - index];
		}

		public double this[int index]
		{
			get
			{				
				int i = tail + index;
				if (i >= capacity)  i -= capacity;
				return buff[i];
			}
			set 
			{		
			
				if (Double.IsNaN(value) || Double.IsInfinity(value)) value = 0;

				LastRangeAverageRange = 0;


				if (index == count - 1)
					lastVal = value;

				int i = tail + index;
				if (i >= capacity)  i -= capacity;
				
				double oldval = buff[i];
				sum-=oldval;
				sum+=value;
				// Values above zero count in sumPos and all others, zero included, in sumNeg, so
				// both sums stay exact when a slot changes.
				if (oldval > 0) sumPos -= oldval;
				else        sumNeg -= oldval;
				if (value > 0)  sumPos += value;
				else        sumNeg += value;				
				// Any overwrite may remove the current high or low, so the next GetHighLow
				// rescans.
				dirtyHighLow = true;
				buff[i] = value;
			}
		}

		/// <summary>
		/// Percent of values below val, returning 100 when val is at or above the high and 0 at or
		/// below the low; the high/low found here leave out the newest value, so they are marked
		/// for a rescan.
		/// </summary>
		public double GetPercentRank(double val)
		{
 			int nLower=0,nTotal=0;
			high = -Double.MaxValue;
			low = Double.MaxValue;
			
			int j = tail;
			// Scans the count-1 oldest values. For example, with 1, 3, 5 and then a newest 4, val
			// 4 gives high 5, low 1 and 2 of 3 values below, so the result is 66.67.
			for (int i=0; i < count - 1; i++) 
			{
				if (buff[j] < val)
					nLower++;
				if (buff[j] > high)
				{
					high = buff[j];
					highat = i;
				}
				if (buff[j] < low)
				{
					low = buff[j];
					lowat = i;
				}
				j++; nTotal++;
				if (j > capacity - 1) j = 0;
			}
			dirtyHighLow = true;

			if (val >= high) return 100; 
			else if (val <= low || nTotal == 0) return 0;
			else             return nLower * 100.0 / nTotal;
		}

		public void GetHighLow(out double _high, out double _low, out int _highat, out int _lowat)
		{		
			// A dirty cache is rebuilt by a full scan from oldest to newest. Positions are counted
			// from the oldest, and ties keep the earlier one.
			if (dirtyHighLow)
			{				
				high = -Double.MaxValue;
				low = Double.MaxValue;				
			
				int j = tail;
				for (int i=0; i < count; i++) 
				{
					if (buff[j] > high)
					{
						high = buff[j];
						highat = i;
					}
					if (buff[j] < low)
					{
						low = buff[j];
						lowat = i;
					}
					j++;
					if (j > capacity - 1) j = 0;
				}
				dirtyHighLow = false;
			}
			_high = high;
			_low = low;
			_highat = highat;
			_lowat = lowat;
		}

		public void GetHighLow(out double _high, out double _low)
		{
			int dummy;
			GetHighLow(out _high, out _low, out dummy, out dummy);
		}

		public void GetHighLow(out int _highat, out int _lowat)
		{
			double dummy;
			GetHighLow(out dummy, out dummy, out _highat, out _lowat);
		}

		public bool Exists(double value)
		{
			int i = tail;
  			for (int k = 0; k < count; k++) 
			{
				if (buff[i] == value) return true;
				i++;
				if (i > capacity - 1) i = 0;
			}
			return false;
		}

		public bool ExistsFlag(long value)
		{
			int i = tail;
  			for (int k = 0; k < count; k++) 
			{
				// Each stored value is truncated to a long and must have every bit of value set.
				// For example, a stored 6 matches 4 but not 5, and a value of 0 matches any entry.
				if (((long)buff[i] & value) == value) return true;
				i++;
				if (i > capacity - 1) i = 0;
			}
			return false;
		}

		public bool ExistsFlag(int value)
		{
			int i = tail;
  			for (int k = 0; k < count; k++) 
			{
				if (((long)buff[i] & value) == value) return true;
				i++;
				if (i > capacity - 1) i = 0;
			}
			return false;
		}

		public void Add(long value)
		{         
			Add((double)value);
		}

		public void Add(int value)
		{         
			Add((double)value);
		}

        public void Add(double value)
        {      
			if (Double.IsNaN(value) || Double.IsInfinity(value)) value = 0;

			
			LastRangeAverageRange = 0;

			// When the buffer is full, the oldest value leaves first: it is taken off the sums,
			// tail moves on, and the cached positions shift down by one. If that value was the
			// high or low, the cache goes dirty.
			if (count + 1 > capacity)
            {
	            count--;   // instead of decrementing afterwards
				double oldval = buff[tail];
				sum -= oldval;
				if (oldval > 0) sumPos -= oldval;
				else        sumNeg -= oldval;

				if (highat == 0 || lowat == 0) dirtyHighLow = true;
				highat--; lowat--;

				if (++tail > capacity - 1) tail = 0;
            }

			// add new val
			lastVal = value;
			sum += value;
			if (value > 0)	sumPos += value;
			else            sumNeg += value;
			
			// Example: capacity 3 holding 1, 2, 3 with head 0. Adding 4 drops 1 from slot 0,
			// writes 4 there, and leaves sum 9, head 1 and tail 1.
			lastPos = head;
			buff[head++] = value;
            count++;
            if (head > capacity - 1)  head = 0;

			if (!dirtyHighLow)
			{
				if (value > high)    
				{ high = value; highat = count -1; }
				if (value < low)    
				{ low = value; lowat = count -1; }
			}
        }

	    public void DeleteFirst()
		{
			LastRangeAverageRange = 0;
			
			if (count == 0) return;
			double oldval = buff[tail];
			sum-=oldval;
			if (oldval > 0) sumPos -= oldval;
			else        sumNeg -= oldval;

			// The cache is marked dirty only when the removed value equals the current high or
			// low.
			dirtyHighLow = dirtyHighLow || (oldval == low || oldval == high);
			highat--; lowat--;
			
			if (++tail > capacity - 1) tail = 0;
			count--;
		}

		public void DeleteLast()
		{
			LastRangeAverageRange = 0;
			

			if (count == 0) return;
			if (--head < 0) head = capacity - 1;
			double oldval = buff[head];
			sum-=oldval;
			if (oldval > 0) sumPos -= oldval;
			else        sumNeg -= oldval;

			dirtyHighLow = dirtyHighLow || (oldval == low || oldval == high);
			
			count--;
			// After head steps back, the newest value is in the slot before it, wrapping to the
			// end. An empty queue reports a last value of 0.
			lastPos = head - 1;
			if (lastPos < 0) lastPos = capacity - 1;
			lastVal = count == 0 ? 0 : buff[lastPos];
		}

		public void ReplaceLast(double value)
		{
			LastRangeAverageRange = 0;			


			double oldval = lastVal;
			sum -= oldval;
			if (oldval > 0) sumPos -= oldval;
			else        sumNeg -= oldval;

			dirtyHighLow = dirtyHighLow || (oldval == low || oldval == high);
			
			lastVal = value;
			sum += value;
			if (value > 0)	sumPos += value;
			else            sumNeg += value;

			buff[lastPos] = value;

			if (!dirtyHighLow)
			{
				if (value > high)    
				{ high = value; highat = count - 1; }
				if (value < low)    
				{ low = value; lowat = count - 1; }
			}
 
		}

		public double GetStDev(bool Bias = true)
			{		
				if (count == 0) return 0;

				double avg = Average;
				double S = 0;
				int j = tail;
				for (int i = 0; i < count ;i++)
				{
					S += (buff[j]-avg)*(buff[j]-avg);			
					j++;
					if (j > capacity - 1) j = 0;
				}

				// Returns 0 when the average is 0. Otherwise it divides by count when Bias is true
				// or only one value is held, and by count - 1 in all other cases.
				if (avg == 0) return 0;
				else if (Bias || count == 1) return Math.Sqrt(S / count);
				else                         return Math.Sqrt(S / (count - 1));
			}

	
		public double MeanDev
			{		
				get
				{
					if (count == 0) return 0;
					double avg = Average;

					double S = 0;
					int j = tail;
					for (int i = 0; i < count ;i++)
					{
						S += Math.Abs(buff[j]-avg);			
						j++;
						if (j > capacity - 1) j = 0;
					}
					return S / count;
				}
			}

		/// <summary>
		/// Weighted by position counted back from the newest value, which has weight 1; the result is
		/// the weighted sum over the plain sum, 0 when that sum is 0.
		/// </summary>
		public double COG
			{
				get
				{
					if (count == 0) return 0;

					double S = 0, S2 = 0;
					int j = head - 1;
					if (j < 0) j = capacity - 1;
					for (int i = 0; i < count ;i++)
					{										
						// Example: 1, 2, 3 with 3 newest gives 3*1 + 2*2 + 1*3 = 10, divided by 6,
						// about 1.667.
						S2 += buff[j]*(i+1);
						S += buff[j];
						j--;
						if (j < 0) j = capacity - 1;
					}

					if (S == 0) return 0;
					else        return S2 / S;
				}
			}

		public double WeightedAverage
		{
			get
			{
				if (count == 0) return 0;

				double sum = 0, wsum = 0;
  				int i = tail;
                // Weights rise from 1 on the oldest value to count on the newest. For example, 1,
                // 2, 3 gives (1 + 4 + 9) / 6, about 2.333, and a weighted sum of 0 returns 0.
                int x = 1;
                for (int k = 0; k < count; k++)
                {
                    wsum += x;
                    sum += x * buff[i];
                    x++;
                    i++;
					if (i > capacity - 1) i = 0;
                }
				if (sum == 0) return 0;
				else          return sum / wsum;
			}
		}
    }



}

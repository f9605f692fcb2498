using System;
using System.IO;
using System.Linq;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Two parallel arrays kept sorted by value: value[i] is the key and index[i] the id stored
    /// with it. Both arrays must always be shifted, sorted and resized together.
    /// </summary>
    internal class NewsIndex<T>
    {
        private T[] value;    // array containing the actual values.
        private int[] index;  // array containing the corresponding instrument id's.
        private int _capacity; // the size of the arrays
        private int _count;   // the number of valid entries in the arrays
        /// <summary>
        /// Copied by Copy but never read or changed within this class.
        /// </summary>
        private int _maxindex = 1;

        // Constructor
        public NewsIndex(int cap)
        {
            this.value = new T[cap];
            this.index = new int[cap];

            _count = 0;
            _capacity = cap;
        }

        // return the size of the arrays as if they had _capacity of cap
        public int Size(int cap = 0)
        {
            // Bytes for a count of cap entries: a 4-byte count plus one T and one int per entry.
            // For a long with cap 100 that is 4 + (8 + 4) * 100 = 1204.
            return 4 + (PRIRONOR.Util.ObjectUtil.GetTypeSize(typeof(T)) + 4) * cap;
        }

        // change the size of the arrays in _capacity
        public void Resize(int newlength)
        {
            System.Array.Resize<T> (ref value,newlength);
            System.Array.Resize<int>(ref index,newlength);
            _capacity = newlength;
        }

        // write the entire index out to a stream.
        public void ToStream(BinaryWriter writer)
        {
            // Only long indexes are written; for any other T nothing goes to the stream.
            if (typeof(T) == typeof(long))
            {
                writer.Write(_count);
                // The whole capacity is written, not just _count entries, so the stream size
                // depends on the capacity. A reader must have the same capacity to read it back in
                // step.
                Byte[] b = new Byte[PRIRONOR.Util.ObjectUtil.GetTypeSize(typeof(T)) * value.Length];
                System.Buffer.BlockCopy(value, 0, b, 0, b.Length);
                writer.Write(b);
                // Reuses the value buffer, which for longs is twice the size needed, so only the
                // first 4 * index.Length bytes are written.
                System.Buffer.BlockCopy(index, 0, b, 0, 4 * index.Length);
                writer.Write(b, 0, 4 * index.Length);
            }
        }
        // get the entire index from a stream
        public void FromStream(BinaryReader reader)
        {
            if (typeof(T) == typeof(long))
            {
                _count = reader.ReadInt32();
                // Rejects a stored count that cannot fit the arrays of this instance.
                if (_count > _capacity)
                {
                    ArgumentException excep = new ArgumentException(String.Format("newsindex fromstream _count {0} > _capacity {1}",_count,_capacity));
                    throw excep;
                }
                // Reads as many entries as this instance has capacity; this only lines up with the
                // stream if the writer had the same capacity.
                Byte [] b = reader.ReadBytes(8 * value.Length);
                System.Buffer.BlockCopy(b, 0, value, 0, b.Length);
                b = reader.ReadBytes(4 * value.Length);
                System.Buffer.BlockCopy(b, 0, index, 0, b.Length);
            }
            // Sorts even when T is not long and nothing was read, so the first _count entries are
            // ordered before any binary search.
            Sort();
        }

        // sort the index
        public void Sort()
        {
            // Sorts only the valid entries and carries each index along with its value.
            Array.Sort<T,int>(value,index,0,_count);
        }

        // return number of valid entries in the arrays
        public int Count
        {
            get
            {
                return _count;
            }
        }

        // find the position of the first occurence of the specified 'val' in the arrays
        public int Find(T val)
        {
            // Returns the bitwise complement of the insert position when val is absent. With
            // duplicates, the match found is any equal entry, not necessarily the first.
            return Array.BinarySearch<T>(value,0,_count,val);
        }

        // assocoated to the specified 'val'
        public int GetIndex(T val)
        {
            int i = Find(val);
            if (i < 0) return -1;
            return index[i];
        }

        // return the entire index list
        public int[] GetIndex()
        {
            int[] r = new int[Count];
            Array.Copy(index, r, Count);
            return r;
        }

        // get the value of index[i]
        public int GetIndex(int pos)
        {
            if (pos < 0 || pos > _count-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to GetIndex",String.Format("_totitems={0}, ind={1}",_count,pos));
                excep.Source = "NewsIndex";
                throw excep;
            }
            return index[pos];
        }

        // get the value of value[i]
        public T GetValue(int pos)
        {
            if (pos < 0 || pos > _count-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to GetIndex",String.Format("_totitems={0}, ind={1}",_count,pos));
                excep.Source = "NewsIndex";
                throw excep;
            }
            return value[pos];
        }

        // insert a value and index at a particular position in the arrays
        public int Insert(int place, T val, int ind)
        {
            int res = 0;
            // Takes a negative place as a BinarySearch complement, so the result of Find can be
            // passed straight in.
            if (place < 0) place = ~place;
            if (!(_count < value.Length))
            {
                // Grows by a fixed 500 slots whenever the arrays are full.
                Resize(_capacity + 500);
            }
            if (place < 0 || place > _count)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to index insert",String.Format("_totitems={0}, place={1}",_count,place));
                excep.Source = "NewsIndex";
                throw excep;
            }
            res = place;
            // Shifts the tail up one slot so the arrays stay sorted; an insert at _count only
            // appends.
            if (place < _count) // insert an element at a random position
            {
                // move the "top" elements down to make space for the new data
                Array.Copy(value,place,value,place+1,_count-place);
                Array.Copy(index,place,index,place+1,_count-place);
            }
            ++_count;
            value[place] = val;
            index[place] = ind;
            return res;
        }

        // Delete from the array.
        public void Delete(T valuevalue, int indexvalue)
        {
            // NB -- there can be duplicates so you must check index as well as value
            // only delete them in pairs.
            int ind = Find(valuevalue);
            if (ind >= 0)
            {
                if (index[ind] == indexvalue)
                {
                    Delete(ind);
                    return;
                }
                else
                {
                    // Keys may repeat with different ids, so this checks outward from the
                    // binary-search hit on both sides until neither side still matches the key.
                    for(int i = 1; i < _count; ++i)
                    {
                        int k = 0;
                        if ((ind + i >= _count) || !value[ind+i].Equals(valuevalue)) ++k;
                        else if (index[ind+i] == indexvalue)
                        {
                            Delete(ind+i);
                            return;
                        }
                        if ((ind - i < 0) || !value[ind-i].Equals(valuevalue)) ++k;
                        else if (index[ind-i] == indexvalue)
                        {
                            Delete(ind-i);
                            return;
                        }
                        if (k == 2) break;
                    }
                }
            }
            // Falls back to a linear search by id alone, so an entry whose id matches is removed
            // even when its key does not.
            for (int i = 0; i < _count; ++i)
            {
                if (index[i] == indexvalue)
                {
                    Delete(i);
                    return;
                }
            }
        }

        // Delete from the array, but if we find something that remove that.
        public void DeleteByIndex(int indexvalue)
        {
            for (int i = 0; i < _count; ++i)
            {
                if (index[i] == indexvalue)
                {
                    Delete(i);
                    return;
                }
            }
        }

        // delete a specific entry in the arrays - force them to 'compact' when they shift
        public void Delete(int place)
        {
            if (place < 0 || place > _count-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to index insert",String.Format("_totitems={0}, place={1}",_count,place));
                excep.Source = "NewsIndex";
                throw excep;
            }
            if (place < _count-1)
            {
                // Long keys are shifted with a block copy; any other T is shifted with Array.Copy,
                // so the pairs stay lined up.
                if (typeof(T) == typeof(long))
                {
                    // Byte offsets assume 8-byte values. For example, deleting place 2 when _count
                    // is 5 moves 2 * 8 bytes from offset 24 to offset 16.
                    System.Buffer.BlockCopy(value, place*8+8,value, place*8,(_count-place-1)*8);
                }
                else
                {
                    Array.Copy(value, place+1, value, place, _count-place-1);
                }
                Buffer.BlockCopy(index, place*4+4,index, place*4,(_count-place-1)*4);
            }
            _count--;
        }

        // delete a specific entry in the arrays - mark its index with -1
        // so it is removed the next time this index is compacted
        public void DeleteNoShift(int place)
        {
            if (place < 0 || place > _count-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to index insert",String.Format("_totitems={0}, place={1}",_count,place));
                excep.Source = "NewsIndex";
                throw excep;
            }
            // Count and order are left as they are, so -1 ids stay inside the valid range until
            // CompactAfterDeletes runs.
            index[place] = -1;
        }

        /// <summary>
        /// Removes the -1 marked entries in a single pass and keeps the order of the rest, so the
        /// sort still holds.
        /// </summary>
        public void CompactAfterDeletes()
        {
            int ind = 0;
            for (int i = 0; i < _count; ++i)
            {
                if (index[i] != -1) // its not a deleted one
                {
                    if (ind < i)
                    {
                        value[ind] = value[i];
                        index[ind] = index[i];
                    }
                    ind++;
                }
            }
            _count = ind;
        }

        /// <summary>
        /// The keys and their ids are both copied into the new instance.
        /// </summary>
        public NewsIndex<T> Copy()
        {
            NewsIndex<T> ind = new NewsIndex<T>(_capacity);
            Array.Copy(value,ind.value,value.Length);
            Array.Copy(index,ind.index,index.Length);
            ind._count = _count;
            ind._maxindex = _maxindex;
            return ind;
        }
    } // NewsIndex

} // PRIRONOR.StoredData namespace

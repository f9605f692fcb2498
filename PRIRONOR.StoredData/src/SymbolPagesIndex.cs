using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PRIRONOR.StoredData;

// this class holds a list and index of which pages contain which symbols

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Each inner list holds a symbol id in slot 0 followed by page numbers. The outer list is kept
    /// sorted by slot 0.
    /// </summary>
    internal class SymbolPagesIndex
    {
        public List<List<int>> Index;

        public int SizeOnStream
        {
            get
            {
                int size = 4; // number of elements
                if (Index != null)
                {
                    foreach(List<int> l in Index)
                    {
                        size += 4; // number of elements in each sub-array
                        size += (l.Count * 4);
                    }
                }
                else
                {
                    // A null Index gives 0 rather than 4.
                    size = 0;
                }
                return size;
            }
        }
        public int Size(int cap)
        { // return the approx size this would take if it had cap items in it
            // This is only an estimate with fixed constants. For example, cap 100 gives 120004 +
            // 8000 = 128004.
            return 120004 + cap * 20 * 4;
        }

        public SymbolPagesIndex()
        {
            // The sentinel entry with key -1 sits at position 0. AddPage and RemovePage only touch
            // positions above 0, so it never receives pages.
            Index = new List<List<int>>();

            List<Int32> l = new List<Int32>();
            l.Add(-1);
            Index.Add(l);
        }

        public void Sort()
        {
            Index.Sort(delegate(List<int> x, List<int> y) { return ( (x[0].CompareTo(y[0]) )); });
        }

        public int Find(int val)
        {
            List<Int32> l = new List<Int32>();
            l.Add(val);
            return Index.BinarySearch(l,new ListComparer());
        }

        public int[] GetPageList(int val)
        {
            int pos = Find(val);
            if (pos < 0) return null;

            return Index[pos].ToArray();
        }

        public void AddPage(int symbolindex, int page)
        {
            int pos = Find(symbolindex);
            if (pos < 0)
            {
                pos = ~pos;
                List<Int32> l = new List<Int32>();
                l.Add(symbolindex);
                Index.Insert(pos,l);
            }
            // A symbol id that sorts to position 0 gets no pages, because the sentinel holds that
            // position.
            if (pos > 0)
            {
                List<Int32> l = Index[pos];
                // The search starts at 1 so the symbol id in slot 0 is never mistaken for a page.
                if (l.IndexOf(page,1) < 0)
                    l.Add(page);
            }
        }
        public void RemovePage(int symbolindex, int page)
        {
            int pos = Find(symbolindex);
            if (pos > 0)
            {
                List<Int32> l = Index[pos];
                int i = l.IndexOf(page,1);
                if (i > 0)
                    l.RemoveAt(i);
            }
        }
        // write the entire index out to a stream.
        public void ToStream(BinaryWriter writer)
        {
            writer.Write(Index.Count);
            foreach (List<Int32> l in Index)
            {
                // Each list is written as its own count followed by that many ints, symbol id
                // first.
                writer.Write(l.Count);
                Byte[] b = new Byte[4 * l.Count];
                System.Buffer.BlockCopy(l.ToArray(), 0, b, 0, b.Length);
                writer.Write(b);
            }
        }
        // get the entire index from a stream
        public void FromStream(BinaryReader reader)
        {
            int symnum = reader.ReadInt32();
            Index.Clear();
            while (symnum > 0)
            {
                --symnum;
                int pgnum = reader.ReadInt32();
                Byte [] b = reader.ReadBytes(4 * pgnum);
                int [] arr = new int[pgnum];
                System.Buffer.BlockCopy(b, 0, arr, 0, b.Length);
                // Entries are added in stream order without a sort, so binary searches need the
                // stream to be already sorted.
                Index.Add(arr.ToList());
            }
        }


        private class ListComparer : Comparer<List<int>>
        {
            public override int Compare(List<int> x, List<int> y)
            {
                return x[0].CompareTo(y[0]);
            }
        }
    } // SymbolPagesIndex
} // PRIRONOR.StoredData namespace

/*
 * Tests the locked collections TDictionary, TList and TQueue, along with BufferQueue,
 * ByteBufferQueue and ThrottleQueue, by asserting the exact result of each call. The dictionary
 * and list tests pin down the add-if-missing and compare-then-update rules, writes made while
 * enumerating, and CallLocked. A Parallel.For test checks that concurrent writers lose no items.
 * The BufferQueue tests cover growing versus dropping the oldest items, wrap-around, unique-key
 * mode, pattern and JSON peeks, and FIX line extraction.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Util
{
    public class CollectionTests
    {
        [Fact]
        public void TDictionary_AddOrUpdateRules()
        {
            var d = new TDictionary<string, int>();
            int made = 0;
            // The factory runs only when the key is missing. The second call finds "a" and returns
            // 5 without calling the factory, so made stays 1.
            Assert.Equal(5, d.GetValueAddIfNotExist("a", () => { made++; return 5; }));
            Assert.Equal(5, d.GetValueAddIfNotExist("a", () => { made++; return 6; }));
            Assert.Equal(1, made);
            // Returns true when it adds and false when it only updates, so "b" becomes 1 and then
            // 2.
            Assert.True(d.AddIfNotExistsElseUpdate("b", 1));
            Assert.False(d.AddIfNotExistsElseUpdate("b", 2));
            // The predicate sees the stored value, 2. The check old > 2 is false, so nothing
            // changes; old == 2 is true, so "b" becomes 9, which GetValueAndRemove then returns.
            Assert.False(d.AddIfNotExistsElseCompareUpdate("b", 9, old => old > 2));
            Assert.True(d.AddIfNotExistsElseCompareUpdate("b", 9, old => old == 2));
            Assert.False(d.UpdateValueIfKeyExists("zz", 1));
            // For a missing key, this overload returns the given default instead of throwing.
            Assert.Equal(-1, d.TryGetValue("zz", -1));
            Assert.Equal(9, d.GetValueAndRemove("b"));
            // "a" keeps its value 5, while "c" and "e" get 0. Remove takes out every entry that
            // matches either predicate, so only "e" is left.
            d.AddIfNotExists(new[] { "a", "c", "e" }, 0);
            Assert.True(d.Remove(k => k == "c", v => v == 5)); // removes "c" by key and "a" by value
            Assert.Equal(new[] { "e" }, d.KeyList);

            d.AddNoLock("outside", 1); // *NoLock members only work inside a writing CallLocked
            // The final key list has no "outside", so the unlocked add left no entry, and
            // KeyListNoLock gives null outside the lock. Inside it, the list sees both "e" and
            // "inside".
            Assert.Null(d.KeyListNoLock);
            d.CallLocked(() => { d.AddNoLock("inside", 2); Assert.Equal(2, d.KeyListNoLock.Count); }, Write: true);
            // Because enumeration walks a snapshot, the new "+" keys are never visited, so each
            // original key gets exactly one copy.
            foreach (var kv in d) d[kv.Key + "+"] = 3; // enumerates a snapshot
            // Ordinal ordering keeps the expected order of keys ending in '+' independent of
            // culture rules.
            Assert.Equal(new[] { "e", "e+", "inside", "inside+" }, d.KeyList.OrderBy(k => k, StringComparer.Ordinal));
        }

        [Fact]
        public void TList_And_TQueue_Rules()
        {
            var l = new TList<int> { 3, 1, 2 };
            // AddRangeIfNotExist skips the 2 already present and the second 4, so duplicates
            // within the range itself are also filtered.
            Assert.False(l.AddIfNotExist(3));
            l.AddRangeIfNotExist(new[] { 2, 4, 4 });
            Assert.Equal(new[] { 3, 1, 2, 4 }, l.ToArray());
            // Removes and returns the first match in list order (2, not 4). When nothing matches
            // it gives default(int), which is 0.
            Assert.Equal(2, l.GetValueAndRemove(x => x % 2 == 0));
            Assert.Equal(0, l.GetValueAndRemove(x => x > 10));
            // Adding during foreach works on the snapshot, giving 3, 1, 4 and then 30, 10, 40
            // before the sort.
            foreach (int x in l) l.Add(x * 10);
            l.CallLocked(() => l.Sort((a, b) => a.CompareTo(b))); // lock is re-entrant
            Assert.Equal(new[] { 1, 3, 4, 10, 30, 40 }, l.ToArray());

            var q = new TQueue<string>();
            Assert.True(q.EnqueueIfNotExist("a"));
            Assert.False(q.EnqueueIfNotExist("a"));
            q.Enqueue("b");
            Assert.Equal("a", q.Peek());
            Assert.Equal(new[] { "a", "b" }, q.DequeueAll().ToArray());
            Assert.Equal(0, q.Count);
            // Dequeue on an empty TQueue throws rather than returning a default.
            Assert.Throws<InvalidOperationException>(() => q.Dequeue());
        }

        [Fact]
        public void ThreadedCollections_ManyWritersLoseNothing()
        {
            var d = new TDictionary<int, int>();
            var l = new TList<int>();
            var q = new TQueue<int>();
            // 2000 writers hit only 500 distinct keys, and only the first add per key counts, so
            // exactly 500 entries remain. The list and queue must keep all 2000 values.
            Parallel.For(0, 2000, i => { d.AddIfNotExists(i % 500, i); l.Add(i); q.Enqueue(i); });
            Assert.Equal(500, d.Count);
            Assert.Equal(2000, l.Count);
            Assert.Equal(Enumerable.Range(0, 2000), q.DequeueAll().OrderBy(x => x));
        }

        /// <summary>
        /// Tracing the non-growing case: after DequeueOne the queue holds 2, 3. Adding 2 and then
        /// 5, 6, 7 (offset 1, count 3 of the array) makes six items, so the oldest two go, leaving
        /// 2, 5, 6, 7. Taking the leading 2 leaves 5, 6, 7, and adding 1, 2 drops 5. Deleting the
        /// items below 3 leaves 6, 7, and adding 1, 2 and re-sorting gives 1, 2, 6, 7.
        /// </summary>
        [Theory]
        [InlineData(4, true, new[] { 1, 2, 3, 5, 6, 7 })]
        [InlineData(4, false, new[] { 1, 2, 6, 7 })]   // no growing: the oldest items are dropped
        public void BufferQueue_GrowsOrDropsOldest(int size, bool grow, int[] expected)
        {
            var b = new BufferQueue<int>(size, grow);
            int lastCount = 0;
            b.DataQueued += (s, e) => lastCount = e.Count;
            b.Enqueue(new[] { 1, 2, 3 });
            Assert.Equal(1, b.DequeueOne());
            b.Enqueue(2).Enqueue(new[] { 4, 5, 6, 7 }, 1, 3); // wraps around the end of the array
            b.Dequeue(x => x == 2);
            b.Enqueue(new[] { 1, 2 });
            b.Delete(x => x < 3);
            b.Enqueue(new[] { 1, 2 });
            b.Resort(x => x);
            // The count from the last DataQueued event matches the final length. The indexer reads
            // by position and gives 0 one past the last item instead of throwing.
            Assert.Equal(expected.Length, lastCount);
            Assert.Equal(expected[1], b[1]);
            Assert.Equal(0, b[expected.Length]);
            Assert.Equal(expected, b.Dequeue());
        }

        [Fact]
        public void BufferQueue_UniqueModeDropsDuplicates_EvenAfterGrowing()
        {
            // Unique mode keys each item by the selector, here the string itself, with a starting
            // size of 2. The final dequeue order b, c, a shows that the repeated "a" in this batch
            // was left out even though TryEnqueue returned true.
            var b = new BufferQueue<string>(true, s => s, 2);
            Assert.True(b.TryEnqueue(new[] { "a", "b", "a" }));
            Assert.False(b.TryEnqueue("b"));
            b.Enqueue("c");
            Assert.False(b.TryEnqueue("a")); // the queue grows first, then drops the duplicate
            Assert.Equal("a", b.DequeueOne());
            // Dequeuing an item releases its key, so "a" can be queued again afterwards.
            Assert.False(b.ContainsKey("a"));
            Assert.True(b.TryEnqueue("a"));
            Assert.Equal(new[] { "b", "c", "a" }, b.Dequeue());
            // Unique mode without a key selector is refused at construction. Offset 2 with count 5
            // exceeds a 3-item array.
            Assert.Throws<ArgumentNullException>(() => new BufferQueue<string>(true, null));
            Assert.Throws<ArgumentOutOfRangeException>(() => new BufferQueue<int>().Enqueue(new int[3], 2, 5));
        }

        [Fact]
        public async Task BufferQueue_UniqueMode_KeysDequeuedWhileEnqueueing_CanBeQueuedAgain()
        {
            int refused = 0;
            // Each of the 100 rounds races a writer against a reader on a small unique queue, so
            // that a key taken out mid-enqueue is likely to occur. Any key the reader removed must
            // be free again, so re-adding all 2000 keys must never be refused.
            for (int round = 0; round < 100; round++)
            {
                var b = new BufferQueue<string>(true, s => s, 2);
                var writer = Task.Factory.StartNew(() => { for (int i = 0; i < 2000; i++) b.Enqueue("k" + i); }, TaskCreationOptions.LongRunning);
                var reader = Task.Factory.StartNew(() => { while (!writer.IsCompleted || b.Count > 0) b.Dequeue(); }, TaskCreationOptions.LongRunning);
                await Task.WhenAll(writer, reader);
                for (int i = 0; i < 2000; i++) if (!b.TryEnqueue("k" + i)) refused++; // every key was dequeued
            }
            Assert.Equal(0, refused);
        }

        /// <summary>
        /// PeekPattern gives the index just past the times-th match, or -1 when there are fewer
        /// matches. In "a;b;c;" the second ';' sits at index 3, giving 4. In "GET /" followed by CR
        /// LF CR LF, the pattern ends at index 8, giving 9.
        /// </summary>
        [Theory]
        [InlineData("GET /\r\n\r\nrest", "\r\n\r\n", 1, 9)]
        [InlineData("a;b;c;", ";", 2, 4)]
        [InlineData("no end", "\n", 1, -1)]
        [InlineData("abc\n", "\n", 1, 4)]    // fills the queue exactly
        public void BufferQueue_PeekPattern(string data, string pattern, int times, int expected)
        {
            // Inputs longer than the starting size of 4 must still be held in full, as the Count
            // check confirms.
            var b = new BufferQueue<byte>(4);
            b.Enqueue(Encoding.ASCII.GetBytes(data));
            Assert.Equal(expected, b.PeekPattern(Encoding.ASCII.GetBytes(pattern), times));
            Assert.Equal(data.Length, b.Count); // peeking takes nothing out
        }

        [Fact]
        public void ByteBufferQueue_GetFIXLine_WaitsForTheWholeChecksum()
        {
            var b = new ByteBufferQueue(64);
            b.Enqueue(Encoding.ASCII.GetBytes("8=FIX.4.2\u00019=5\u000135=0\u000110=16"));
            Assert.False(b.GetFIXLine(out string part));
            Assert.Null(part);
            b.Enqueue(Encoding.ASCII.GetBytes("1\u00018=FIX"));
            Assert.True(b.GetFIXLine(out string msg));
            Assert.Equal("8=FIX.4.2\u00019=5\u000135=0\u000110=161\u0001", msg);
            Assert.Equal("8=FIX", b.AsASCII);
        }

        /// <summary>
        /// PeekJSON gives the length of the first complete top-level value and ignores brackets
        /// inside strings. In the first case the quoted "}" does not close anything, so the object
        /// ends after 13 characters. An unclosed value gives -1, and a mismatched bracket such as
        /// "[1,{2]" gives -2.
        /// </summary>
        [Theory]
        [InlineData("{\"a\":[1,\"}\"]}{\"b\":2}", 13)]
        [InlineData("[1,{2]", -2)]
        [InlineData("{\"open\":", -1)]
        [InlineData("{\"a\":12}", 8)]    // fills the queue exactly
        public void BufferQueue_PeekJSON(string data, int expected)
        {
            var b = new BufferQueue<byte>(8);
            b.Enqueue(Encoding.ASCII.GetBytes(data));
            Assert.Equal(expected, b.PeekJSON());
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void ThrottleQueue_LimitsEntriesPerPeriod(int max)
        {
            // Allows max entries within a 400 ms window, given in ticks.
            var t = new ThrottleQueue(max, TimeSpan.FromMilliseconds(400).Ticks);
            for (int i = 1; i <= max; i++) Assert.True(t.AddAvailable(i));
            Assert.False(t.AddAvailable(99));
            Assert.True(t.ShouldThrottle());
            // With the throttle full, MinWait must be a positive wait no longer than one period.
            long wait = t.MinWait();
            Assert.InRange(wait, 1, TimeSpan.FromMilliseconds(400).Ticks);
            t.Remove(0); // id 0 is never targeted
            // Removing id 1 frees a slot, so id 5 fits again and the throttle is full once more.
            t.Remove(1);
            Assert.True(t.AddAvailable(5));
            // With the throttle full, a wait of 50 ticks is refused and one of 1000 is accepted.
            Assert.False(t.AddWait(50));
            Assert.True(t.AddWait(1000));
        }
    }
}

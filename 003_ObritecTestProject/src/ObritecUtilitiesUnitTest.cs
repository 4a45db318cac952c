/*
 * Unit tests for the lock and object-pool utilities, each checking blocking behaviour through
 * AssertBlocksUntil. That helper starts the blocking action on its own thread, expects it still
 * running after 200 ms, runs the release action, then expects it to finish within 5 s. The lock
 * tests need a waiter to wake once another holder clears the predicate. The pool tests check
 * distinct objects, reset on release, blocking when full, rejected arguments and sizes taken from
 * the config attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Obritec.Utilities;
using Lock = Obritec.Utilities.Lock;

namespace ObritecTestProject
{
    public class PooledItem : IResetable
    {
        public bool Used;

        public void Reset()
        {
            Used = false;
        }
    }

    // Pools are static for each item type, so each test has a type of its own.
    public sealed class ObjectPoolItem : PooledItem
    {
    }

    public sealed class ObjectFromPoolItem : PooledItem
    {
    }

    /// <summary>
    /// AssertPoolHolds expects a pool of 7 for this type.
    /// </summary>
    [ObjectPoolTypeConfig(5, false, 2)]
    public sealed class FixedSizeItem : PooledItem
    {
    }

    /// <summary>
    /// AssertPoolHolds expects a pool of three times the processor count for this type.
    /// </summary>
    [ObjectPoolTypeConfig(3)]
    public sealed class PerProcessorItem : PooledItem
    {
    }

    [TestClass]
    public class ObritecUtilitiesUnitTest
    {
        [TestMethod]
        public void LocksWaitUntilAnotherHolderMakesPredicateFalse()
        {
            object lockObj = new object();
            bool busy = true;
            // The first action waits while busy holds; the second takes the plain lock, clears
            // busy, and leaving the lock lets the waiter finish.
            AssertBlocksUntil(() => { using (new Lock(lockObj, () => busy)) { } },
                () => { using (new Lock(lockObj)) { Assert.IsTrue(Monitor.IsEntered(lockObj)); busy = false; } });
            // Monitor.IsEntered checks only the current thread, so this confirms the test thread
            // holds no lock afterwards.
            Assert.IsFalse(Monitor.IsEntered(lockObj));

            busy = true;
            AssertBlocksUntil(() => { using (new LockWithWait(lockObj, () => busy, null)) { } },
                () => { using (new LockWithWait(lockObj, null)) { Assert.IsTrue(Monitor.IsEntered(lockObj)); busy = false; } });
            Assert.IsFalse(Monitor.IsEntered(lockObj));
        }

        [TestMethod]
        public void ObjectPoolHandsOutResetsAndBlocksWhenFull()
        {
            List<ObjectPoolItem> taken = new List<ObjectPoolItem>();
            // The test expects exactly this many acquisitions to succeed for a type without the
            // attribute, so the next one blocks.
            for (int i = 0; i < 2 * Environment.ProcessorCount + 1; ++i)
            {
                ObjectPoolItem item = ObjectPool<ObjectPoolItem>.Acquire();
                Assert.IsFalse(taken.Contains(item));
                item.Used = true;
                taken.Add(item);
            }

            ObjectPoolItem released = taken[0];
            ObjectPoolItem next = null;
            AssertBlocksUntil(() => next = ObjectPool<ObjectPoolItem>.Acquire(),
                () => ObjectPool<ObjectPoolItem>.Release(ref released));
            // Release clears the caller's reference through the ref parameter.
            Assert.IsNull(released);
            // The freed object is the one handed to the blocked caller, already reset.
            Assert.AreSame(taken[0], next);
            Assert.IsFalse(next.Used);
        }

        [TestMethod]
        public void ObjectPoolRefusesNullAndForeignObject()
        {
            ObjectPoolItem item = null;
            Assert.ThrowsExactly<ArgumentNullException>(() => ObjectPool<ObjectPoolItem>.Release(ref item));
            item = new ObjectPoolItem();
            // An object not taken from the pool is refused.
            Assert.ThrowsExactly<ArgumentException>(() => ObjectPool<ObjectPoolItem>.Release(ref item));
        }

        [TestMethod]
        public void ObjectFromPoolResetsOnDisposeAndBlocksWhenFull()
        {
            List<ObjectFromPool<ObjectFromPoolItem>> held = new List<ObjectFromPool<ObjectFromPoolItem>>();
            // Here the pool is expected to be full after twice the processor count, one fewer than
            // through Acquire above.
            for (int i = 0; i < 2 * Environment.ProcessorCount; ++i)
            {
                ObjectFromPool<ObjectFromPoolItem> pooled = new ObjectFromPool<ObjectFromPoolItem>();
                pooled.Instance.Used = true;
                held.Add(pooled);
            }

            ObjectFromPoolItem next = null;
            AssertBlocksUntil(() => { using (ObjectFromPool<ObjectFromPoolItem> pooled = new ObjectFromPool<ObjectFromPoolItem>()) { next = pooled.Instance; } },
                () => held[0].Dispose());
            // Instance stays readable after Dispose and is the same object handed out next.
            Assert.AreSame(held[0].Instance, next);
            Assert.IsFalse(next.Used);
        }

        [TestMethod]
        public void ObjectFromPoolTakesItsSizeFromTheConfigAttribute()
        {
            AssertPoolHolds<FixedSizeItem>(7);
            AssertPoolHolds<PerProcessorItem>(3 * Environment.ProcessorCount);
        }

        /// <summary>
        /// Takes pooled objects until one blocks, checks that this happens after the given size,
        /// then frees one so that the last is taken.
        /// </summary>
        private static void AssertPoolHolds<T>(int size) where T : class, IResetable, new()
        {
            List<ObjectFromPool<T>> held = new List<ObjectFromPool<T>>();
            // With size 7, seven constructions succeed and the eighth blocks until held[0] is
            // disposed; the loop then stops with 8 entries.
            AssertBlocksUntil(() => { while (held.Count <= size) { held.Add(new ObjectFromPool<T>()); } },
                () => held[0].Dispose());
            Assert.AreEqual(size + 1, held.Count);
        }

        /// <summary>
        /// Runs the blocked action on a thread of its own, checks that it blocks, then that the
        /// release lets it finish.
        /// </summary>
        private static void AssertBlocksUntil(Action blocked, Action release)
        {
            Thread thread = new Thread(() => blocked());
            thread.Start();
            // A false join means the thread is still blocked.
            Assert.IsFalse(thread.Join(200));
            release();
            Assert.IsTrue(thread.Join(5000));
        }
    }
}

/*
 * Tests for a library that hands delegates to schedulers and returns futures, which callers wait
 * on for a result or for the thrown exception. Most tests wrap the shared ThreadpoolScheduler in a
 * Block. Others build their own schedulers: one on a dedicated thread, and ones with a spin-wait
 * or reset-event wait rule. The tests also cover completion callbacks, the shared BlockRunner, and
 * ConvertUtil's mapping of future results to wait handles.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Threading;
using Obritec;
using Obritec.Schedulers;
using Obritec.Utilities;

namespace ObritecTestProject
{
    [TestClass]
    public class ObritecUnitTest
    {
        /// <summary>
        /// Replaced with a new ThreadpoolScheduler before every test method.
        /// </summary>
        private Scheduler Scheduler_;

        [TestInitialize]
        public void MyTestInitialize()
        {
            Scheduler_ = new ThreadpoolScheduler();
        }

        [TestMethod]
        public void SimpleBlockRun()
        {
            Block b = new Block(Scheduler_);
            // The two-second sleep means Wait must block until the value exists. Value, read
            // afterwards, holds the same stored result.
            Future<int> f = b.Run<int>(new RunBlockAction<int>(() => { Thread.Sleep(2000); return 999; }));
            Assert.AreEqual(999, f.Wait());
            Assert.AreEqual(999, f.Value);
        }

        [TestMethod]
        public void SimpleBlockRunWithException()
        {
            Block b = new Block(Scheduler_);
            // Only checks that a throwing delegate still gives back a Future from Run, rather than
            // throwing out of Run itself.
            Future f = b.Run(new RunBlockAction(() => { throw new Exception(); }));
            Assert.IsInstanceOfType(f, typeof(Future));
        }

        [TestMethod]
        public void ThreadSchedulerRunsBlockOnThreadOfItsOwn()
        {
            Block b = new Block(new ThreadScheduler(ThreadPriority.BelowNormal, true));
            // The block name "worker" becomes the thread name. The priority and background flag
            // come from the scheduler's constructor, as the expected "worker/BelowNormal/True"
            // shows.
            Future<string> f = b.Run<string>(() => Thread.CurrentThread.Name + "/" + Thread.CurrentThread.Priority + "/" + Thread.CurrentThread.IsBackground, null, "worker");
            Assert.AreEqual("worker/BelowNormal/True", f.Wait());
        }

        [TestMethod]
        public void SchedulerRunsBlocksTakingInstance()
        {
            List<int> list = new List<int>();
            // The future is built by hand and passed straight to the scheduler, without a Block.
            // Waiting on it ensures the list is filled before the assertion.
            Future f = new Future(null, null);
            Scheduler_.Run(list, l => l.Add(7), f);
            f.Wait();
            CollectionAssert.AreEqual(new[] { 7 }, list);

            Future<int> g = new Future<int>(null, null);
            // The instance 6 is passed to the delegate, so the future completes with 6 * 7 = 42.
            Scheduler_.Run(6, x => x * 7, g);
            Assert.AreEqual(42, g.Wait());
        }

        [TestMethod]
        public void FailingBlockThrowsFromWaitAndSchedulerGoesOn()
        {
            Block b = new Block(Scheduler_);
            Future f = b.Run(() => throw new InvalidOperationException());
            // Wait throws the block's exception with its exact type.
            Assert.ThrowsExactly<InvalidOperationException>(() => f.Wait());
            Future<int> g = b.Run<int>(() => throw new ArgumentException());
            Assert.ThrowsExactly<ArgumentException>(() => g.Wait());
            // After two failures, the same block still runs and returns 5.
            Assert.AreEqual(5, b.Run<int>(() => 5).Wait());
        }

        [TestMethod]
        public void CallbackSeesCompletedFuture()
        {
            Block b = new Block(Scheduler_);
            string plain = null;
            string valued = null;
            // The count of 2 needs both callbacks to fire. The 5000 ms timeout stops a missing
            // callback from hanging the test.
            using (CountdownEvent called = new CountdownEvent(2))
            {
                b.Run(() => { }, fut => { plain = fut.Name; called.Signal(); }, "plain");
                b.Run<int>(() => 3, fut => { valued = fut.Name + fut.Value; called.Signal(); }, "valued");
                Assert.IsTrue(called.Wait(5000));
            }
            Assert.AreEqual("plain", plain);
            // The callback joins the name "valued" with the value 3.
            Assert.AreEqual("valued3", valued);
        }

        [TestMethod]
        public void BlockRunnerRunsOnSharedBlock()
        {
            // Repeated Get calls return one shared instance.
            Assert.AreSame(BlockRunner.Get(), BlockRunner.Get());
            Assert.AreEqual(8, BlockRunner.Run<int>(() => 8, "eight").Wait());
            bool ran = false;
            BlockRunner.Run(() => { ran = true; }).Wait();
            Assert.IsTrue(ran);
        }

        [TestMethod]
        public void WaitRulesLetFutureBeWaitedTwice()
        {
            foreach (Scheduler scheduler in new Scheduler[] { new ThreadpoolScheduler<SpinWaitRule>(), new ThreadScheduler<ManualResetEventWaitRule>() })
            {
                // Each wait rule must allow a second Wait to return the same value, 4.
                Future<int> f = new Block(scheduler).Run<int>(() => { Thread.Sleep(100); return 4; });
                Assert.AreEqual(4, f.Wait());
                Assert.AreEqual(4, f.Wait());
            }
        }

        [TestMethod]
        public void ConvertUtilGivesWaitHandlesInOrder()
        {
            Block b = new Block(Scheduler_);
            using (ManualResetEvent first = new ManualResetEvent(false))
            using (ManualResetEvent second = new ManualResetEvent(true))
            {
                Future[] futures =
                {
                    b.Run(() => new DataWithWaitHandle<int, ManualResetEvent>(1, first)),
                    b.Run(() => 2),
                    b.Run(() => new DataWithWaitHandle<int, ManualResetEvent>(3, second)),
                };
                // The plain int result at index 1 gives a null slot, and the other handles keep
                // the futures' order.
                WaitHandle[] handles = ConvertUtil.ToWaitHandleArray<int, ManualResetEvent>(futures);
                Assert.AreSame(first, handles[0]);
                Assert.IsNull(handles[1]);
                Assert.AreSame(second, handles[2]);
                WaitHandle[] set = { handles[0], handles[2] };
                // Only second starts signaled, so WaitAny returns its index 1 in set.
                Assert.AreEqual(1, WaitHandle.WaitAny(set, 5000));
                first.Set();
                // Once first is set, both handles are signaled and WaitAll succeeds.
                Assert.IsTrue(WaitHandle.WaitAll(set, 5000));
            }
        }
    }
}

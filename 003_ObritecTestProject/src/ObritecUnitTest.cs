using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Threading;
using Obritec;
using Obritec.Schedulers;

namespace ObritecTestProject
{
    [TestClass]
    public class ObritecUnitTest
    {
        private Scheduler Scheduler_;

        [TestInitialize]
        public void MyTestInitialize()
        {
            // MSTest runs this before every test method, so each test gets a fresh scheduler and
            // neither test sees state left by the other.
            Scheduler_ = new ThreadpoolScheduler();
        }

        [TestMethod]
        public void SimpleBlockRun()
        {
            Block b = new Block(Scheduler_);
            // The two-second sleep keeps the job running while Wait blocks, so the assertion
            // checks a result delivered after completion.
            Future<int> f = b.Run<int>(new RunBlockAction<int>(() => { Thread.Sleep(2000); return 999; }));
            Assert.AreEqual(999, f.Wait());
        }

        [TestMethod]
        public void SimpleBlockRunWithException()
        {
            Block b = new Block(Scheduler_);
            // Only the returned future's type is asserted; the thrown exception is never waited on
            // here.
            Future f = b.Run(new RunBlockAction(() => { throw new Exception(); }));
            Assert.IsInstanceOfType(f, typeof(Future));
        }
    }
}

using System;
using System.Threading;

namespace Obritec.Schedulers
{
    /// <summary>
    /// Wait rule used for waiting for <see cref="Future"/>.
    /// </summary>
    public abstract class WaitRule
    {
        /// <summary>
        /// Waits for <see cref="Future"/> to be ready or performs something. (How wait rule behaves is implementation specific.)
        /// </summary>
        public abstract void Wait();

        /// <summary>
        /// Sets wait rule.
        /// </summary>
        public virtual void Set()
        {
            // Ready_ is volatile, so a thread spinning on IsReady sees this write without any
            // lock.
            Ready_ = true;
        }

        /// <summary>
        /// Releases all resources taken by wait rule.
        /// </summary>
        public virtual void Release()
        {
            // Only rules that also implement IDisposable hold anything to free; for others this
            // does nothing.
            IDisposable disposable = this as IDisposable;
            if (null != disposable)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Gets value indicating whether wait rule is ready to be used.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return Ready_;
            }
        }

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected WaitRule()
        {

        }

        /// <summary>
        /// Value indicating whether wait rule is ready to be used.
        /// </summary>
        private volatile bool Ready_;
    }

    /// <summary>
    /// Wait rule based on <see cref="ManualResetEvent"/>.
    /// </summary>
    public sealed class ManualResetEventWaitRule : WaitRule, IDisposable
    {
        /// <summary>
        /// Waits for <see cref="Future"/> to be ready.
        /// </summary>
        public override void Wait()
        {
            // Once ready and disposed, the event is already closed and must not be touched again,
            // so the wait returns at once.
            if (IsReady && Disposed_)
            {
                return;
            }
            else
            {
                // The wait blocks until Set signals, and the event is closed afterwards, which
                // makes this rule good for one wait only. When already ready, Set may still be
                // about to signal, so the wait is kept and ends with that signal.
                Event_.WaitOne();
                Dispose();
            }
        }

        /// <summary>
        /// Sets wait rule.
        /// </summary>
        public override void Set()
        {
            // Set is idempotent: a second call must not touch an event that a waiter may already
            // have closed.
            if (IsReady)
            {
                return;
            }
            else
            {
                // The flag is raised before the event is signalled, so a waiter woken by the event
                // sees IsReady as true.
                base.Set();
                Event_.Set();
            }
        }

        /// <summary>
        /// Releases all resources taken by wait rule.
        /// </summary>
        private void Free(bool suppressFinalization)
        {
            if (!Disposed_)
            {
                // The flag is set before Close, so a repeat call from Dispose or the finalizer
                // skips closing the handle twice.
                Disposed_ = true;
                Event_.Close();
                // Suppression is skipped on the finalizer path, because the object is already
                // being finalized there.
                if (suppressFinalization)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ManualResetEventWaitRule()
        {
            Free(false);
        }

        /// <summary>
        /// Releases all resources taken by wait rule.
        /// </summary>
        public void Dispose()
        {
            Free(true);
        }

        /// <summary>
        /// Internal instance of event.
        /// </summary>
        private ManualResetEvent Event_ = new ManualResetEvent(false);

        /// <summary>
        /// Value indicating whether wait rule was disposed or not.
        /// </summary>
        private volatile bool Disposed_;
    }

    /// <summary>
    /// Wait rule that uses spinning in it's wait mechanism.
    /// </summary>
    /// <remarks>
    /// It's using SpinWait from .NET 2.0 (Environment.ProcessorCount is taken
    /// into account and at intervals thread is put into sleep to give scheduler
    /// a chance to do thread jobs). There are two phases.
    /// 1. for 1 processor sleep(1)
    /// 2. for more than 1 processor spin(25) then sleep(1) every 50 tries
    /// </remarks>
    public sealed class SpinWaitRule : WaitRule
    {
        /// <summary>
        /// Waits for <see cref="Future"/> to be ready
        /// </summary>
        public override void Wait()
        {
            if (IsReady)
            {
                return;
            }
            else
            {
                int loopCount = 0;
                while (!IsReady)
                {
                    // On one CPU, spinning cannot help, since the setter cannot run while this
                    // thread holds the processor, so it sleeps instead. On several CPUs, every
                    // 50th pass sleeps and the other passes spin, giving 49 × 25 spin iterations
                    // between sleeps.
                    if (1 == Environment.ProcessorCount || ((++loopCount) % 50) == 0)
                    {
                        // 1 cpu - always sleep
                        // multicpu - spin 25*50 times then sleep
                        Thread.Sleep(1);
                    }
                    else
                    {
                        Thread.SpinWait(25);
                    }
                }
            }
        }
    }
}

/*
 * Holds a monitor lock on a shared object while a Lock instance lives, and can first wait until a
 * predicate turns false. Disposing wakes all waiters on that object and releases the lock, so it
 * belongs in a using block on the constructing thread.
 */
using System;
using System.Threading;


namespace Obritec.Utilities
{
    public class Lock : IDisposable
    {
        public delegate Boolean WaitPredicate();

        private Object Lock_;


        public Lock(Object lockObj, WaitPredicate waitPredicate) => Init(lockObj, waitPredicate);

        public Lock(Object lockObj) => Init(lockObj, null);


        private void Init(Object lockObj, WaitPredicate waitPredicate)
        {
            Lock_ = lockObj;

            Monitor.Enter(Lock_);

            // Wait frees the lock while blocked and retakes it on wakeup, so the predicate is
            // rechecked each time.
            if (waitPredicate != null)
                while (true)
                    if (waitPredicate())
                        Monitor.Wait(Lock_);
                    else
                        break;
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(Boolean disposing)
        {
            if(disposing == true) //managed
                CleanupManaged();
        }

        // Implement IDisposable
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        private void CleanupManaged()
        {
            // Pulse before exiting so any waiting Lock rechecks its predicate.
            Monitor.PulseAll(Lock_);
            Monitor.Exit(Lock_);
        }
    }
}

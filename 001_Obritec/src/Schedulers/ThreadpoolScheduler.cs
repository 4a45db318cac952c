using System;
using System.Threading;

namespace Obritec.Schedulers
{
    /// <summary>
    /// Internal threadpool scheduler implementation.
    /// </summary>
    internal static class ThreadpoolSchedulerInternal
    {
        /// <summary>
        /// Implementation of method queueing work item to .NET threadpool.
        /// </summary>
        /// <param name="threadRoutine">Thread routine to be queued for executing.</param>
        public static void Run(WaitCallback threadRoutine)
        {
            // The return value of QueueUserWorkItem is ignored, so a work item that fails to queue
            // is never reported and its future is never set.
            ThreadPool.QueueUserWorkItem(threadRoutine);
        }
    }

    /// <summary>
    /// Scheduler using threadpool.
    /// </summary>
    /// <typeparam name="TWaitRule">Wait rule for use when waiting for <see cref="Future"/>.</typeparam>
    public class ThreadpoolScheduler<TWaitRule> : Scheduler
        where TWaitRule : WaitRule, new()
    {
        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected override void RunCore(RunBlockAction codeBlock, Future future)
        {
            // The state argument is not used; everything the routine needs is captured by the
            // anonymous delegate.
            ThreadpoolSchedulerInternal.Run(delegate(object st)
            {
                // Exceptions are caught so that a failing block cannot end the process from a pool
                // thread, and the future records the failure so waiters are released.
                try
                {
                    codeBlock();
                    Scheduler.SetFuture(future);
                }
                catch (Exception e)
                {
                    Scheduler.SetFuture(future, e);
                }
            });
        }

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected override void RunCore<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, Future<TReturnValue> future)
        {
            ThreadpoolSchedulerInternal.Run(delegate(object st)
            {
                try
                {
                    // The result is stored and the future completed in one call, so waiters never
                    // see a completed future without its value.
                    Scheduler.SetFuture(future, codeBlock());
                }
                catch (Exception e)
                {
                    Scheduler.SetFuture(future, e);
                }
            });
        }

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TInstance">Instance type.</typeparam>
        /// <param name="instance">Instance passed to code block.</param>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected override void RunCore<TInstance>(TInstance instance, Action<TInstance> codeBlock, Future future)
        {
            ThreadpoolSchedulerInternal.Run(delegate(object st)
            {
                try
                {
                    codeBlock(instance);
                    Scheduler.SetFuture(future);
                }
                catch (Exception e)
                {
                    Scheduler.SetFuture(future, e);
                }
            });
        }

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TInstance">Instance.</typeparam>
        /// <typeparam name="TReturnValue">Return type.</typeparam>
        /// <param name="instance">Instance passed to code block.</param>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected override void RunCore<TInstance, TReturnValue>(TInstance instance, ReturnAction<TInstance, TReturnValue> codeBlock, Future<TReturnValue> future)
        {
            ThreadpoolSchedulerInternal.Run(delegate(object st)
            {
                try
                {
                    Scheduler.SetFuture(future, codeBlock(instance));
                }
                catch (Exception e)
                {
                    Scheduler.SetFuture(future, e);
                }
            });
        }

        /// <summary>
        /// Gets wait rule for waiting for future to be ready.
        /// </summary>
        protected internal override WaitRule WaitRule
        {
            get
            {
                // Each read returns a new single-use wait rule, matching the thread scheduler.
                return new TWaitRule();
            }
        }
    }

    /// <summary>
    /// Thread pool scheduler using manual reset event wait rule.
    /// </summary>
    public sealed class ThreadpoolScheduler : ThreadpoolScheduler<ManualResetEventWaitRule>
    {
    }
}

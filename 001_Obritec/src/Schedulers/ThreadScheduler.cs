using System;
using System.Threading;

namespace Obritec.Schedulers
{
    /// <summary>
    /// Internal thread scheduler implementation.
    /// </summary>
    internal sealed class ThreadSchedulerInternal
    {
        /// <summary>
        /// Implementation of method starting new thread.
        /// </summary>
        /// <param name="threadRoutine">Thread routine to be run.</param>
        /// <param name="name">Thread's name.</param>
        public void Run(ThreadStart threadRoutine, string name)
        {
            Thread thread = new Thread(threadRoutine);
            thread.Name = name;
            thread.Priority = Priority_;
            thread.IsBackground = IsBackground_;
            thread.Start();
        }

        /// <summary>
        /// Gets or sets priority of started threads.
        /// </summary>
        public ThreadPriority Priority
        {
            get
            {
                return Priority_;
            }
            set
            {
                Priority_ = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether started threads are background or not.
        /// </summary>
        public bool IsBackground
        {
            get
            {
                return IsBackground_;
            }
            set
            {
                IsBackground_ = value;
            }
        }

        /// <summary>
        /// Thread's priority.
        /// </summary>
        private ThreadPriority Priority_ = ThreadPriority.Normal;

        /// <summary>
        /// Value indicating whether thread is background or not.
        /// </summary>
        private bool IsBackground_;
    }

    /// <summary>
    /// Scheduler using threads.
    /// </summary>
    /// <typeparam name="TWaitRule">Wait rule for use when waiting for <see cref="Future"/>.</typeparam>
    public class ThreadScheduler<TWaitRule> : Scheduler
        where TWaitRule : WaitRule, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler{TWaitRule}"/> class.
        /// </summary>
        public ThreadScheduler()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler{TWaitRule}"/> class.
        /// </summary>
        /// <param name="priority">Thread's priority.</param>
        public ThreadScheduler(ThreadPriority priority)
        {
            // Only the priority is set here, so background mode keeps whatever default the
            // internal scheduler holds.
            ThreadSchedulerInternal_.Priority = priority;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler{TWaitRule}"/> class.
        /// </summary>
        /// <param name="isBackground">Value indicating whether thread is background or not.</param>
        public ThreadScheduler(bool isBackground)
        {
            // Only the background flag is set here, so priority keeps whatever default the
            // internal scheduler holds.
            ThreadSchedulerInternal_.IsBackground = isBackground;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler{TWaitRule}"/> class.
        /// </summary>
        /// <param name="priority">Thread's priority.</param>
        /// <param name="isBackground">Value indicating whether thread is background or not.</param>
        public ThreadScheduler(ThreadPriority priority, bool isBackground)
        {
            // Both settings are applied before any work is queued, so every thread started by this
            // scheduler uses them.
            ThreadSchedulerInternal_.Priority = priority;
            ThreadSchedulerInternal_.IsBackground = isBackground;
        }

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected override void RunCore(RunBlockAction codeBlock, Future future)
        {
            // Each call passes the future's name along with the routine, so the thread running the
            // block can carry the same name as the future.
            ThreadSchedulerInternal_.Run(delegate
            {
                // Any exception from the block is caught and stored in the future instead of
                // escaping, since an unhandled exception on a worker thread would end the process
                // and leave waiters blocked for good.
                try
                {
                    codeBlock();
                    // The future is marked complete only after the block returns, so a waiter
                    // woken by it can rely on every side effect of the block.
                    Scheduler.SetFuture(future);
                }
                catch (Exception e)
                {
                    // The failure path also sets the future, so exactly one of the two SetFuture
                    // calls runs and waiters are released on failure as well as on success.
                    Scheduler.SetFuture(future, e);
                }
            }, future.Name);
        }

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected override void RunCore<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, Future<TReturnValue> future)
        {
            ThreadSchedulerInternal_.Run(delegate
            {
                try
                {
                    // The block's result is stored and the future is completed in a single call,
                    // so no waiter can see a completed future that has no value yet.
                    Scheduler.SetFuture(future, codeBlock());
                }
                catch (Exception e)
                {
                    Scheduler.SetFuture(future, e);
                }
            }, future.Name);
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
            // The instance is captured by the anonymous delegate, so the block gets the value
            // passed to this call even if the caller's variable changes later.
            ThreadSchedulerInternal_.Run(delegate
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
            }, future.Name);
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
            ThreadSchedulerInternal_.Run(delegate
            {
                try
                {
                    Scheduler.SetFuture(future, codeBlock(instance));
                }
                catch (Exception e)
                {
                    Scheduler.SetFuture(future, e);
                }
            }, future.Name);
        }

        /// <summary>
        /// Gets wait rule for waiting for future to be ready.
        /// </summary>
        protected internal override WaitRule WaitRule
        {
            get
            {
                // A new wait rule is created on every read, because rules such as the event-based
                // one dispose themselves after one wait and cannot be reused.
                return new TWaitRule();
            }
        }

        /// <summary>
        /// Thread scheduler internal instance.
        /// </summary>
        private ThreadSchedulerInternal ThreadSchedulerInternal_ = new ThreadSchedulerInternal();
    }

    /// <summary>
    /// Thread scheduler using manual reset event wait rule.
    /// </summary>
    public sealed class ThreadScheduler : ThreadScheduler<ManualResetEventWaitRule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler"/> class.
        /// </summary>
        public ThreadScheduler()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler"/> class.
        /// </summary>
        /// <param name="priority">Thread's priority.</param>
        public ThreadScheduler(ThreadPriority priority)
            : base(priority)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler"/> class.
        /// </summary>
        /// <param name="isBackground">Value indicating whether thread is background or not.</param>
        public ThreadScheduler(bool isBackground)
            : base(isBackground)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadScheduler"/> class.
        /// </summary>
        /// <param name="priority">Thread's priority.</param>
        /// <param name="isBackground">Value indicating whether thread is background or not.</param>
        public ThreadScheduler(ThreadPriority priority, bool isBackground)
            : base(priority, isBackground)
        {
        }
    }
}

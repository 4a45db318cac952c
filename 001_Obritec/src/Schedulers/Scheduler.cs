using System;

namespace Obritec.Schedulers
{
    /// <summary>
    /// Action executed inside of method <see cref="Scheduler.Run(RunBlockAction,Future)"/>.
    /// </summary>
    public delegate void RunBlockAction();

    /// <summary>
    /// Action (function with return value) executed inside of method <see cref="Scheduler.Run{TReturnValue}(RunBlockAction{TReturnValue},Future{TReturnValue})"/>.
    /// </summary>
    /// <typeparam name="TReturnValue">Return value type.</typeparam>
    /// <returns>Returns return value of this action.</returns>
    public delegate TReturnValue RunBlockAction<TReturnValue>();

    /// <summary>
    /// Action (function with return value) executed inside of method <see cref="Scheduler.Run{TInstance,TReturnValue}(TInstance,ReturnAction{TInstance,TReturnValue},Future{TReturnValue})"/>.
    /// </summary>
    /// <param name="obj">Object to be passed to this action.</param>
    /// <returns>Returns return value of this action.</returns>
    /// <typeparam name="TInstance">Instance type.</typeparam>
    /// <typeparam name="TReturnValue">Return value type.</typeparam>
    public delegate TReturnValue ReturnAction<TInstance, TReturnValue>(TInstance obj);

    /// <summary>
    /// Base of schedulers running code blocks and setting their futures.
    /// </summary>
    public abstract class Scheduler
    {
        /// <summary>
        /// Runs code block.
        /// </summary>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        public void Run(RunBlockAction codeBlock, Future future)
        {
            future.WaitRule = WaitRule;
            RunCore(codeBlock, future);
        }

        /// <summary>
        /// Runs code block.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        public void Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, Future<TReturnValue> future)
        {
            future.WaitRule = WaitRule;
            RunCore(codeBlock, future);
        }

        /// <summary>
        /// Runs code block.
        /// </summary>
        /// <typeparam name="TInstance">Instance type.</typeparam>
        /// <param name="instance">Instance passed to code block.</param>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        public void Run<TInstance>(TInstance instance, Action<TInstance> codeBlock, Future future)
        {
            future.WaitRule = WaitRule;
            RunCore(instance, codeBlock, future);
        }

        /// <summary>
        /// Runs code block.
        /// </summary>
        /// <typeparam name="TInstance">Instance.</typeparam>
        /// <typeparam name="TReturnValue">Return type.</typeparam>
        /// <param name="instance">Instance passed to code block.</param>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        public void Run<TInstance, TReturnValue>(TInstance instance, ReturnAction<TInstance, TReturnValue> codeBlock, Future<TReturnValue> future)
        {
            future.WaitRule = WaitRule;
            RunCore(instance, codeBlock, future);
        }

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected abstract void RunCore(RunBlockAction codeBlock, Future future);

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected abstract void RunCore<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, Future<TReturnValue> future);

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TInstance">Instance type.</typeparam>
        /// <param name="instance">Instance passed to code block.</param>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected abstract void RunCore<TInstance>(TInstance instance, Action<TInstance> codeBlock, Future future);

        /// <summary>
        /// Implementation of method for running code block.
        /// </summary>
        /// <typeparam name="TInstance">Instance.</typeparam>
        /// <typeparam name="TReturnValue">Return type.</typeparam>
        /// <param name="instance">Instance passed to code block.</param>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="future">Future to be set.</param>
        protected abstract void RunCore<TInstance, TReturnValue>(TInstance instance, ReturnAction<TInstance, TReturnValue> codeBlock, Future<TReturnValue> future);

        /// <summary>
        /// Gets new wait rule for waiting for future to be ready; each rule is used once.
        /// </summary>
        protected internal abstract WaitRule WaitRule { get; }

        /// <summary>
        /// Sets future as completed: wakes its waiters, then calls its callback.
        /// </summary>
        /// <param name="future">Future to be set.</param>
        protected static void SetFuture(Future future)
        {
            future.WaitRule.Set();
            future.OnCompleted();
        }

        /// <summary>
        /// Sets future as completed with exception thrown by code block.
        /// </summary>
        /// <param name="future">Future to be set.</param>
        /// <param name="exception">Exception thrown by code block.</param>
        protected static void SetFuture(Future future, Exception exception)
        {
            future.Exception = exception;
            SetFuture(future);
        }

        /// <summary>
        /// Sets future as completed with value returned by code block.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="future">Future to be set.</param>
        /// <param name="value">Value returned by code block.</param>
        protected static void SetFuture<TReturnValue>(Future<TReturnValue> future, TReturnValue value)
        {
            future.Value = value;
            SetFuture(future);
        }
    }
}

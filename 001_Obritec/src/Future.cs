using System;
using Obritec.Schedulers;

namespace Obritec
{
    /// <summary>
    /// Callback type used as parallel extensions to .NET Framework.
    /// </summary>
    /// <param name="future">Future connected with task.</param>
    public delegate void FutureCallback(Future future);

    /// <summary>
    /// Future connected with code block run by a <see cref="Scheduler"/>.
    /// </summary>
    public class Future
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Future"/> class.
        /// </summary>
        /// <param name="callback">Callback called when code block is completed; may be null.</param>
        /// <param name="name">Name of future.</param>
        public Future(FutureCallback callback, string name)
        {
            Callback_ = callback;
            Name_ = name;
        }

        /// <summary>
        /// Waits for code block to be completed, then throws code block's exception if it failed.
        /// </summary>
        public void Wait()
        {
            WaitRule_.Wait();
            if (null != Exception_)
            {
                throw Exception_;
            }
        }

        /// <summary>
        /// Gets name of future.
        /// </summary>
        public string Name
        {
            get
            {
                return Name_;
            }
        }

        /// <summary>
        /// Gets or sets wait rule given by scheduler.
        /// </summary>
        internal WaitRule WaitRule
        {
            get
            {
                return WaitRule_;
            }
            set
            {
                WaitRule_ = value;
            }
        }

        /// <summary>
        /// Sets exception thrown by code block.
        /// </summary>
        internal Exception Exception
        {
            set
            {
                Exception_ = value;
            }
        }

        /// <summary>
        /// Calls callback, if there is one.
        /// </summary>
        internal virtual void OnCompleted()
        {
            if (null != Callback_)
            {
                Callback_(this);
            }
        }

        /// <summary>
        /// Callback.
        /// </summary>
        private FutureCallback Callback_;

        /// <summary>
        /// Name of future.
        /// </summary>
        private string Name_;

        /// <summary>
        /// Wait rule.
        /// </summary>
        private WaitRule WaitRule_;

        /// <summary>
        /// Exception thrown by code block.
        /// </summary>
        private Exception Exception_;
    }
}

using System.Threading;

namespace Obritec.Utilities
{
    /// <summary>
    /// Internal type used for asynchronous methods of .NET Framework.
    /// </summary>
    /// <typeparam name="TData">Data bounded with wait handle.</typeparam>
    /// <typeparam name="TWaitHandle">Wait handle.</typeparam>
    public sealed class DataWithWaitHandle<TData, TWaitHandle>
        where TWaitHandle : WaitHandle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataWithWaitHandle{TData, TWaitHandle}"/> class.
        /// </summary>
        public DataWithWaitHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataWithWaitHandle{TData, TWaitHandle}"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="handle">Handle.</param>
        public DataWithWaitHandle(
            TData data,
            TWaitHandle handle)
        {
            // The data and handle are only stored here; nothing checks them, and either one may be
            // null.
            Data_ = data;
            WaitHandle_ = handle;
        }

        /// <summary>
        /// Gets or sets data.
        /// </summary>
        public TData Data
        {
            get
            {
                return Data_;
            }
            set
            {
                Data_ = value;
            }
        }

        /// <summary>
        /// Gets or sets wait handle.
        /// </summary>
        public TWaitHandle WaitHandle
        {
            get
            {
                // No lock is used, so a value set on one thread and read on another needs its own
                // synchronization, such as this wait handle being signalled after the data is
                // written.
                return WaitHandle_;
            }
            set
            {
                WaitHandle_ = value;
            }
        }

        /// <summary>
        /// Wait handle.
        /// </summary>
        private TWaitHandle WaitHandle_;

        /// <summary>
        /// Data.
        /// </summary>
        private TData Data_;
    }
}

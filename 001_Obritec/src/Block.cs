using Obritec.Schedulers;

namespace Obritec
{
    /// <summary>
    /// Code block runner handing code blocks with their futures to a <see cref="Scheduler"/>.
    /// </summary>
    public class Block
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Block"/> class.
        /// </summary>
        /// <param name="scheduler">Scheduler running code blocks.</param>
        public Block(Scheduler scheduler)
        {
            Scheduler_ = scheduler;
        }

        /// <summary>
        /// Runs code block.
        /// </summary>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="callback">Callback called when code block is completed; may be null.</param>
        /// <param name="name">Name of future.</param>
        /// <returns>Future connected with code block.</returns>
        public Future Run(RunBlockAction codeBlock, FutureCallback callback, string name)
        {
            Future future = new Future(callback, name);
            Scheduler_.Run(codeBlock, future);
            return future;
        }

        /// <summary>
        /// Runs code block.
        /// </summary>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <returns>Future connected with code block.</returns>
        public Future Run(RunBlockAction codeBlock)
        {
            return Run(codeBlock, null, null);
        }

        /// <summary>
        /// Runs code block returning value.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <param name="callback">Callback called when code block is completed; may be null.</param>
        /// <param name="name">Name of future.</param>
        /// <returns>Future connected with code block.</returns>
        public Future<TReturnValue> Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, FutureCallback<TReturnValue> callback, string name)
        {
            Future<TReturnValue> future = new Future<TReturnValue>(callback, name);
            Scheduler_.Run(codeBlock, future);
            return future;
        }

        /// <summary>
        /// Runs code block returning value.
        /// </summary>
        /// <typeparam name="TReturnValue">Return value.</typeparam>
        /// <param name="codeBlock">Code block to be run.</param>
        /// <returns>Future connected with code block.</returns>
        public Future<TReturnValue> Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock)
        {
            return Run(codeBlock, null, null);
        }

        /// <summary>
        /// Scheduler running code blocks.
        /// </summary>
        private Scheduler Scheduler_;
    }
}

/*
 * Runs code blocks in the background through one shared Block, which is built over a
 * ThreadpoolScheduler when the class is first used. Every overload ends up in one of two
 * three-argument Run methods, one plain and one generic, which forward the block, callback and
 * name to that shared Block. The shorter overloads pass null for whichever callback or name the
 * caller leaves out.
 */
using Obritec.Schedulers;

namespace Obritec.Utilities
{
    public static class BlockRunner
    {
        /// <summary>
        /// Returns the same instance that every Run overload uses, so work started here and work
        /// started through Run share one scheduler.
        /// </summary>
        public static Block Get()
        {
            return Singleton_;
        }

        public static Future Run(RunBlockAction codeBlock, FutureCallback callback, string name)
        {
            return Singleton_.Run(codeBlock, callback, name);
        }

        public static Future Run(RunBlockAction codeBlock, FutureCallback callback)
        {
            return Run(codeBlock, callback, null);
        }

        public static Future Run(RunBlockAction codeBlock, string name)
        {
            return Run(codeBlock, (FutureCallback)null, name);
        }

        public static Future Run(RunBlockAction codeBlock)
        {
            return Run(codeBlock, (FutureCallback)null, null);
        }

        public static Future<TReturnValue> Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, FutureCallback<TReturnValue> callback, string name)
        {
            return Singleton_.Run(codeBlock, callback, name);
        }

        public static Future<TReturnValue> Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, FutureCallback<TReturnValue> callback)
        {
            return Run(codeBlock, callback, null);
        }

        public static Future<TReturnValue> Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock, string name)
        {
            return Run(codeBlock, (FutureCallback<TReturnValue>)null, name);
        }

        public static Future<TReturnValue> Run<TReturnValue>(RunBlockAction<TReturnValue> codeBlock)
        {
            return Run(codeBlock, (FutureCallback<TReturnValue>)null, null);
        }

        /// <summary>
        /// Set by the static initializer, so it exists before any member of the class runs, and
        /// never reassigned afterwards.
        /// </summary>
        private static Block Singleton_ = new Block(new ThreadpoolScheduler());
    }
}

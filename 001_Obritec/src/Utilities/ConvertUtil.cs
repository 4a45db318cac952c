/*
 * Pulls the wait handles out of futures whose value carries one, so a group of futures can be
 * given to WaitHandle-based waiting.
 */
using System.Threading;

namespace Obritec.Utilities
{
    public static class ConvertUtil
    {
        public static WaitHandle[] ToWaitHandleArray<TData, TWaitHandle>(Future[] future) where TWaitHandle : WaitHandle
        {
            // Keeps the input order, so r[i] belongs to future[i]; slots for futures that do not
            // match hold null.
            WaitHandle[] r = new WaitHandle[future.Length];
            for (int i = 0; i < future.Length; ++i)
                r[i] = ToWaitHandle<TData, TWaitHandle>(future[i]);
            return r;
        }

        public static WaitHandle ToWaitHandle<TData, TWaitHandle>(Future future) where TWaitHandle : WaitHandle
        {
            // Matches only the exact closed type, so futures with different type arguments give
            // null.
            if (future is Future<DataWithWaitHandle<TData, TWaitHandle>>)
                return ((Future<DataWithWaitHandle<TData, TWaitHandle>>) future).Value.WaitHandle;
            return null;
        }
    }
}

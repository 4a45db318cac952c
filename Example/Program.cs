using System;
using System.Threading;
using Obritec;
using Obritec.Schedulers;
using Obritec.Utilities;

namespace Example
{
    /// <summary>
    /// Item kept in the example's pools.
    /// </summary>
    internal sealed class Item : IResetable
    {
        /// <summary>
        /// Text written while the item is in use.
        /// </summary>
        public string Text;

        /// <summary>
        /// Clears the text when the item goes back to its pool.
        /// </summary>
        public void Reset()
        {
            Text = null;
        }
    }

    /// <summary>
    /// Runs a few blocks and takes an object from each pool, the way a caller would.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        private static void Main()
        {
            // BlockRunner runs blocks on one shared block backed by the thread pool.
            Future<int> sum = BlockRunner.Run<int>(() => 1 + 2, "sum");
            Console.WriteLine("BlockRunner: " + sum.Name + " = " + sum.Wait());

            // A block on a ThreadScheduler runs each code block on a thread named after its future.
            Block block = new Block(new ThreadScheduler(ThreadPriority.Normal, true));
            Future<string> named = block.Run<string>(() => "ran on thread " + Thread.CurrentThread.Name, null, "worker");
            Console.WriteLine("ThreadScheduler: " + named.Value);

            using (ManualResetEvent called = new ManualResetEvent(false))
            {
                block.Run<int>(() => 6 * 7, f => { Console.WriteLine("Callback: " + f.Name + " = " + f.Value); called.Set(); }, "answer");
                called.WaitOne();
            }

            try
            {
                block.Run(() => throw new InvalidOperationException("the block failed")).Wait();
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine("Failing block: " + e.Message);
            }

            Item item = ObjectPool<Item>.Acquire();
            item.Text = "in use";
            ObjectPool<Item>.Release(ref item);
            Console.WriteLine("ObjectPool: released, reference cleared: " + (null == item));

            Item pooled;
            using (ObjectFromPool<Item> fromPool = new ObjectFromPool<Item>())
            {
                pooled = fromPool.Instance;
                pooled.Text = "in use";
            }
            Console.WriteLine("ObjectFromPool: reset on dispose: " + (null == pooled.Text));
        }
    }
}

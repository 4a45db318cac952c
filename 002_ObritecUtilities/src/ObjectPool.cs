using System.Threading;
using System;

namespace Obritec.Utilities
{
	/// <summary>
	/// Fixed-size static pool per closed type T; each T instance is created once in the static
	/// constructor and reused, never grown.
	/// </summary>
	sealed public class ObjectPool <T> where T:class, IResetable, new ()
	{
		public static T Acquire ()
		{
			var pollSize = global::Obritec.Utilities.ObjectPool <T>.Pool_.Length;

			using (var lockPollSizeOfPool =
				   new global::Obritec.Utilities.Lock (
							ObjectPool <T>.AcquireReleaseSharedLock_,
							ObjectPool <T>.IsPoolBusy_)) {
				for (var I = 0; I < pollSize; ++I) {
					if (ObjectPool <T>.Pool_ [I].InUse) {
						continue;
					}

					ObjectPool <T>.Pool_ [I].InUse = true;
					++ObjectPool <T>.PoolUseCounter_;

					return ObjectPool <T>.Pool_ [I].Instance;
				}
			}

			// Reached only when every slot was marked in use during the locked scan.
			throw new global::System.InvalidOperationException ();
		}

		public static void Release (ref T acquiredObj)
		{
			// Matching is by reference; an object not taken from this pool throws
			// ArgumentException instead.
			if (null == acquiredObj) throw new global::System.ArgumentNullException ();

			for (var I = 0; I < global::Obritec.Utilities.ObjectPool <T>.Pool_.Length; ++I) {
				if (false == object.ReferenceEquals (
					global::Obritec.Utilities.ObjectPool <T>.Pool_ [I].Instance,
					acquiredObj)) {

					continue;
				}

				// Reset runs outside the lock, before the slot is freed, so no other caller can
				// take the object mid-reset.
				acquiredObj.Reset ();

				using (var lockPollIter = new global::Obritec.Utilities.Lock (
				       	ObjectPool <T>.AcquireReleaseSharedLock_)) {
					
					--ObjectPool <T>.PoolUseCounter_;

					ObjectPool <T>.Pool_ [I].InUse = false;
				}

				// Clearing the caller's reference discourages use after return.
				acquiredObj = null;

				return;
			}

			throw new global::System.ArgumentException ();
		}

		[return: global::System.Runtime.InteropServices.MarshalAs (
			global::System.Runtime.InteropServices.UnmanagedType.U1)]
		private static bool IsPoolBusy ()
		{
			return global::Obritec.Utilities.ObjectPool <T>.PoolUseCounter_
					== global::Obritec.Utilities.ObjectPool <T>.Pool_.Length;
		}

		private static int SizeOfPool ()
		{
			return (2 * global::System.Environment.ProcessorCount) + 1;
		}

		private static readonly global::System.Object
			AcquireReleaseSharedLock_;

		private static readonly global::Obritec.Utilities.ObjectPool <T>.PoolSlot []
			Pool_;

		private static int PoolUseCounter_;

		private static readonly global::Obritec.Utilities.Lock.WaitPredicate
			IsPoolBusy_ = IsPoolBusy;

		private class PoolSlot
		{
			public PoolSlot (){ Instance = new T (); }
			public T Instance;
			public bool InUse;
		}

		static ObjectPool ()
		{
			// Pool size is twice the processor count plus one, so eight processors give seventeen
			// slots.
			Pool_ = new PoolSlot [SizeOfPool ()];

			for (var I = 0 ; I < Pool_.Length ; ++I) {
				Pool_ [I] = new PoolSlot ();
			}

			PoolUseCounter_ = 0;
			AcquireReleaseSharedLock_ = new object ();
		}
	}
}

/*
 * Lends out a fixed set of instances for each closed type, built by the static constructor.
 * Acquire marks the first free slot in use under a shared lock. Release finds the slot by
 * reference, resets the object, frees the slot and nulls the caller's reference.
 */
using System;

namespace Obritec.Utilities
{
	sealed public class ObjectPool <T> where T:class, IResetable, new ()
	{
		public static T Acquire ()
		{
			var poolSize = Pool_.Length;

			using (var acquireReleaseLock =
				   new Lock (
							AcquireReleaseSharedLock_,
							IsPoolBusy_)) {
				for (var I = 0; I < poolSize; ++I) {
					if (Pool_ [I].InUse) {
						continue;
					}

					Pool_ [I].InUse = true;
					++PoolUseCounter_;

					return Pool_ [I].Instance;
				}
			}

			// Reached only if every slot was in use when scanned.
			throw new InvalidOperationException ();
		}

		public static void Release (ref T acquiredObj)
		{
			if (null == acquiredObj) throw new ArgumentNullException ();

			for (var I = 0; I < Pool_.Length; ++I) {
				if (false == object.ReferenceEquals (
					Pool_ [I].Instance,
					acquiredObj)) {

					continue;
				}

				// Reset runs before the slot is marked free, so Acquire cannot hand out this
				// object while it is being reset.
				acquiredObj.Reset ();

				using (var acquireReleaseLock = new Lock (
				       	AcquireReleaseSharedLock_)) {
					
					--PoolUseCounter_;

					Pool_ [I].InUse = false;
				}

				acquiredObj = null;

				return;
			}

			// The reference matches no slot's instance.
			throw new ArgumentException ();
		}

		private static bool IsPoolBusy ()
		{
			return PoolUseCounter_
					== Pool_.Length;
		}

		private static int SizeOfPool ()
		{
			// For example, 4 processors give 9 slots.
			return (2 * Environment.ProcessorCount) + 1;
		}

		private static readonly object
			AcquireReleaseSharedLock_;

		private static readonly PoolSlot []
			Pool_;

		private static int PoolUseCounter_;

		private static readonly Lock.WaitPredicate
			IsPoolBusy_ = IsPoolBusy;

		private class PoolSlot
		{
			public PoolSlot (){ Instance = new T (); }
			public T Instance;
			public bool InUse;
		}

		static ObjectPool ()
		{
			Pool_ = new PoolSlot [SizeOfPool ()];

			for (var I = 0 ; I < Pool_.Length ; ++I) {
				Pool_ [I] = new PoolSlot ();
			}

			PoolUseCounter_ = 0;
			AcquireReleaseSharedLock_ = new object ();
		}
	}
}

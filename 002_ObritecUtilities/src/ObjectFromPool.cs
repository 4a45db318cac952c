/*
 * Hands out reusable T instances from a fixed-size pool kept per closed generic type, with the
 * slot count taken from an ObjectPoolTypeConfigAttribute on T or from a per-processor default.
 * Constructing ObjectFromPool<T> takes a shared monitor through LockWithWait, waits while every
 * slot is taken, then claims the first free slot. Disposing it resets the instance and clears the
 * slot under the same lock. LockWithWait holds the monitor from construction until Dispose calls
 * PulseAndExit, so callers should wrap it in using.
 */
using System;
using System.Threading;

namespace Obritec.Utilities
{
  public partial class LockWithWait : IDisposable
  {
    public delegate bool  WaitPredicate();

    private object          Lock_;

    private ValueType        PulseAll_;

    public LockWithWait ( object lockObj, WaitPredicate waitPredicate,  ValueType pulseAll )
    {
      Lock_                     = lockObj;

      PulseAll_                 = pulseAll;

      Monitor.Enter(Lock_);

      // The predicate is checked only after the monitor is entered, so it reads shared state that
      // no other holder of the lock can change at the same time.
      if ( waitPredicate != null && waitPredicate() )
      {
        do
        {
          // Wait gives up the monitor and takes it back before returning, and the loop checks
          // again because another thread may have taken the freed slot first.
          Monitor.Wait(Lock_);
        }
        while(waitPredicate());
      }
    }

    public LockWithWait ( object lockObj,  ValueType pulseAll )
    {
      Lock_                     = lockObj;

      PulseAll_                 = pulseAll;

      Monitor.Enter(Lock_);
    }

    public LockWithWait ( object lockObj )
    {
      Lock_                     = lockObj;

      Monitor.Enter(Lock_);
    }

    protected virtual void Dispose ( bool disposing )
    {
      if ( disposing )
      {
        PulseAndExit();
      }
    }

    public void Dispose ()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  sealed class ObjectPoolTypeConfigAttribute : Attribute
  {
    private int                 Size_;

    private int                 Extra_;

    private bool                MultiplyByNumberOfProcessors_ = true;

    /// <summary>
    /// Extra_ and the multiply flag are set before SetSizeOfPool, because it reads both; with other
    /// constructors Extra_ stays 0.
    /// </summary>
    public ObjectPoolTypeConfigAttribute ( int size, bool multiplyByNumberOfProcessors,  int extraElementInPool )
    {
      Extra_                                  = extraElementInPool;

      MultiplyByNumberOfProcessors_           = multiplyByNumberOfProcessors;

      SetSizeOfPool(size);
    }

    public ObjectPoolTypeConfigAttribute ( int size,  bool multiplyByNumberOfProcessors )
    {
      MultiplyByNumberOfProcessors_           = multiplyByNumberOfProcessors;

      SetSizeOfPool(size);
    }

    public ObjectPoolTypeConfigAttribute ( int size )
    {
      SetSizeOfPool(size);
    }

    /// <summary>
    /// With multiply left true, the default is 2 per processor, so 4 processors give 8 slots.
    /// </summary>
    public ObjectPoolTypeConfigAttribute ()
    {
      SetSizeOfPool(2);
    }

    public int SizeOfPool
    {
      get
      {
        return Size_;
      }
    }

    private void SetSizeOfPool ( int size ) 
    {
      int sop;

      // With multiply set, the size is counted per processor, and the extra slots are added after.
      // For example, size 2 with multiply true and no extra gives 2*4+0 = 8 slots on a 4-processor
      // machine.
      if ( MultiplyByNumberOfProcessors_ )
      {
        sop = size * System.Environment.ProcessorCount + Extra_;
      }
      else
      {
        // Without multiply, size 3 with extra 1 gives 3+1 = 4 slots.
        sop = size + Extra_;
      }

      Size_ = sop;
    }
  }

  sealed class DefaultPoolConfig
  {
    private static ValueType FalseNull_;

    private static ValueType TrueNull_;

    public static int Size ()
    {
      // Two per processor: 4 processors give 8.
      return (System.Environment.ProcessorCount << 1);
    }

    public static ValueType False()
    {
      return FalseNull_;
    }

    private DefaultPoolConfig ()
    {
    }
  }

  public class ObjectFromPool<T> : IDisposable where T : class, IResetable, new()
  {
    public T            Instance
    {
      get
      {
        return Instance_;
      }
    }

    private            T                                              Instance_;

    /// <summary>
    /// Static members exist once per closed type, so ObjectFromPool&lt;A&gt; and
    /// ObjectFromPool&lt;B&gt; have separate pools, counters and locks.
    /// </summary>
    private static     object                                         AcquireReleaseSharedLock_;

    private static     PoolSlot[]                                     Pool_;

    private static     int                                            PoolUseCounter_;

    private static     LockWithWait.WaitPredicate                     IsPoolBusy_;
    
    static ObjectFromPool ()
    {
      IsPoolBusy_                   = IsPoolBusy;

      Pool_                         = new PoolSlot[SizeOfPool()];

      int i                         = 0;

      if ( i < Pool_.Length )
      {
        do
        {
          // Each slot creates its T up front, and that object is reused for every later claim of
          // the slot.
          Pool_[i]                  = new PoolSlot();
        }
        while(++i < Pool_.Length);
      }

      PoolUseCounter_               = 0;

      AcquireReleaseSharedLock_     = new object();
    }

    public ObjectFromPool ()
    {
      int i;

      int plen                        = Pool_.Length;

      // Blocks while IsPoolBusy_ reports all slots taken, so once inside, the counter is below the
      // pool length and the scan below finds a free slot.
      using ( var acquireReleaseLock  = new LockWithWait(AcquireReleaseSharedLock_, IsPoolBusy_, DefaultPoolConfig.False()) )
      {                                
        i                             = 0;

        if ( i < plen )
        {                                
          do
          {                              
            if ( ! Pool_[i].InUse )      
            {                            
              Pool_[i].InUse          = true;
              // The counter is raised inside the same lock as InUse so that IsPoolBusy stays in
              // step with the slots.
              ++PoolUseCounter_;
              
              Instance_               = Pool_[i].Instance;

              break;
            }
          }                              
          while(++i < plen);               
        }
      }
    }

    private void Free ()
    {
      int i                             = 0;

      if ( i < Pool_.Length )
      {
        do
        {
          // The slot is found by reference, since the instance object itself is what links this
          // wrapper to its slot.
          if ( object.ReferenceEquals(Pool_[i].Instance, Instance_) )
          {

            // Reset runs before InUse is cleared, so no other thread can claim the object while it
            // is still being reset.
            Instance_.Reset();

            using ( var acquireReleaseLock  = new LockWithWait(AcquireReleaseSharedLock_, DefaultPoolConfig.False()) )
            {
              
              --PoolUseCounter_;

              Pool_[i].InUse              = false;
            }
            break;
          }
        }
        while(++i < Pool_.Length);
      }
    }

    private static bool IsPoolBusy ()
    {
      // Called only under the shared lock by LockWithWait, where the counter cannot change.
      return PoolUseCounter_ == Pool_.Length;
    }

    private static int SizeOfPool ()
    {
      // Inherited attributes count, and only the first one found is used.
      object[] configAttributes                   = typeof(T).GetCustomAttributes(typeof(ObjectPoolTypeConfigAttribute), true);
      
      if ( configAttributes.Length > 0 )
      {
        return ((ObjectPoolTypeConfigAttribute)configAttributes[0]).SizeOfPool;
      }
      
      return DefaultPoolConfig.Size();
    }

    protected virtual void Dispose ( bool disposing )
    {
      if ( disposing )
      {
        // Free runs only on explicit disposal, so a wrapper that is never disposed keeps its slot
        // taken.
        Free();
      }
    }

    public void Dispose ()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }

    private class PoolSlot
    {
      public T          Instance;

      public bool       InUse;

      public PoolSlot ()
      {
        Instance        = new T();
      }
    }
  }
}

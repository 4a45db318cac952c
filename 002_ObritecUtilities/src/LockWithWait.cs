using System.Threading;

namespace Obritec.Utilities
{
  public partial class LockWithWait
  {
    /// <summary>
    /// Wakes all waiters on the lock object when pulse-all holds true and one otherwise, then
    /// leaves the monitor.
    /// </summary>
    private void PulseAndExit ()
    {
      if ( PulseAll_ is true )
      {
        Monitor.PulseAll(Lock_);
      }
      else
      {
        Monitor.Pulse(Lock_);
      }

      Monitor.Exit(Lock_);
    }
  }
}

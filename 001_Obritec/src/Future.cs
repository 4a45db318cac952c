using Obritec.Schedulers;

namespace Obritec
{
    /// <summary>
    /// Callback type used as parallel extensions to .NET Framework.
    /// </summary>
    /// <param name="future">Future connected with task.</param>
    public delegate void FutureCallback(Future future);
}

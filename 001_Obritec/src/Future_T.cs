namespace Obritec
{
	/// <summary>
	/// Callback type used as parallel extensions to .NET Framework.
	/// </summary>
	/// <typeparam name="T">Return value.</typeparam>
	/// <param name="future">Future connected with task.</param>
	public delegate void FutureCallback<T>( Future<T> future );
}

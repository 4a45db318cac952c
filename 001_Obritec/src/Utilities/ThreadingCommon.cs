using System;

namespace Obritec.Utilities
{
	/// <summary>
	/// Asynchronous method possible to be registered in thread pool.
	/// </summary>
	public delegate IAsyncResult BeginMethod( AsyncCallback callback, object state );

	/// <summary>
	/// End routine of asynchronous method.
	/// </summary>
	public delegate void EndMethod( IAsyncResult result );

	/// <summary>
	/// End routine of asynchronous method.
	/// </summary>
	public delegate T EndMethod<T>( IAsyncResult result );
}

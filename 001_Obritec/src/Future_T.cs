namespace Obritec
{
	/// <summary>
	/// Callback type used as parallel extensions to .NET Framework.
	/// </summary>
	/// <typeparam name="T">Return value.</typeparam>
	/// <param name="future">Future connected with task.</param>
	public delegate void FutureCallback<T>( Future<T> future );

	/// <summary>
	/// Future connected with code block returning value.
	/// </summary>
	/// <typeparam name="T">Return value.</typeparam>
	public class Future<T> : Future
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Future{T}"/> class.
		/// </summary>
		/// <param name="callback">Callback called when code block is completed; may be null.</param>
		/// <param name="name">Name of future.</param>
		public Future( FutureCallback<T> callback, string name )
			: base( null, name )
		{
			Callback_ = callback;
		}

		/// <summary>
		/// Waits for code block to be completed and returns its value.
		/// </summary>
		/// <returns>Value returned by code block.</returns>
		public new T Wait()
		{
			base.Wait();
			return Value_;
		}

		/// <summary>
		/// Gets value returned by code block, waiting as <see cref="Wait"/> does.
		/// </summary>
		public T Value
		{
			get
			{
				return Wait();
			}
			internal set
			{
				Value_ = value;
			}
		}

		/// <summary>
		/// Calls callback, if there is one.
		/// </summary>
		internal override void OnCompleted()
		{
			if ( null != Callback_ )
			{
				Callback_( this );
			}
		}

		/// <summary>
		/// Callback.
		/// </summary>
		private FutureCallback<T> Callback_;

		/// <summary>
		/// Value returned by code block.
		/// </summary>
		private T Value_;
	}
}

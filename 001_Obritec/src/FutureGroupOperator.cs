namespace Obritec
{
	/// <summary>
	/// Tells parallel task status.
	/// </summary>
	public enum FutureGroupOperator
	{
        /// <summary>
        /// Any of tasks is completed.
        /// </summary>
		Or,

        /// <summary>
        /// All tasks are completed.
        /// </summary>
        And,
	}
}

using System;

namespace Obritec.Schedulers
{
    /// <summary>
    /// Action executed inside of method &lt;see cref="Scheduler.Run(RunBlockAction,Future)"/&gt;.
    /// </summary>
    public delegate void RunBlockAction();

    /// <summary>
    /// Action (function with return value) executed inside of method &lt;see cref="Scheduler.Run(RunBlockAction{TReturnValue},Future{TReturnValue})"/&gt;.
    /// </summary>
    /// <typeparam name="TReturnValue">Return value type.</typeparam>
    /// <returns>Returns return value of this action.</returns>
    public delegate TReturnValue RunBlockAction<TReturnValue>();

    /// <summary>
    /// Action (function with return value) executed inside of method &lt;see cref="Scheduler.Run{TInstance,TReturnValue}(TInstance,ReturnAction{TInstance,TReturnValue},Future{TReturnValue})"/&gt;.
    /// </summary>
    /// <param name="obj">Object to be passed to this action.</param>
    /// <returns>Returns return value of this action.</returns>
    /// <typeparam name="TInstance">Instance type.</typeparam>
    /// <typeparam name="TReturnValue">Return value type.</typeparam>
    public delegate TReturnValue ReturnAction<TInstance, TReturnValue>(TInstance obj);
}

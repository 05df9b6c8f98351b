/*
 * Delegate that takes a callback producing TResult and returns a TResult.
 */
using System;

namespace LanteLor.Delegates
{
    public delegate TResult DispatcherInvoke<TResult>(Func<TResult> callback);
}

/*
 * Redux-style thunk taking the dispatcher and a state getter and returning a Task.
 */
using System;
using System.Threading.Tasks;

namespace Redux
{
    public delegate Task AsyncActionCreator<TState>(Dispatcher dispatcher, Func<TState> getState);
}

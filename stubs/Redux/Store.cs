// Stand-in for the Redux.NET library (not served here), written from this project's callers.
using System.Reactive.Subjects;

namespace Redux
{
    /// <summary>
    /// Holds the state, runs the reducer on each dispatched action and publishes the result.
    /// Dispatch is serialized by a lock because callers dispatch from background tasks; the
    /// lock is held while subscribers are notified, so they see states in reducer order.
    /// </summary>
    public class Store<TState> : IStore<TState>
    {
        private readonly object _gate = new object();
        private readonly Reducer<TState> _reducer;
        private readonly BehaviorSubject<TState> _states;

        public Store(Reducer<TState> reducer, TState initialState)
        {
            _reducer = reducer ?? throw new ArgumentNullException(nameof(reducer));
            _states = new BehaviorSubject<TState>(initialState);
        }

        public IAction Dispatch(IAction action)
        {
            lock (_gate)
            {
                var next = _reducer(_states.Value, action);
                _states.OnNext(next);
            }
            return action;
        }

        public TState GetState() => _states.Value;

        public IDisposable Subscribe(IObserver<TState> observer) => _states.Subscribe(observer);
    }
}

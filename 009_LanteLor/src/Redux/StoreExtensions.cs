using System.Threading.Tasks;

namespace Redux
{
    public static class StoreExtensions
    {
        /// <summary>
        /// Runs an async action creator against the store; the returned task ends when the creator
        /// has finished dispatching.
        /// </summary>
        public static Task Dispatch<TState>(this IStore<TState> store, AsyncActionCreator<TState> actionCreator) => actionCreator(store.Dispatch, store.GetState);
    }
}

// Stand-in for the Redux.NET library (not served here), written from this project's callers.
namespace Redux
{
    /// <summary>Marker for everything dispatched to a store (the app's *Action classes implement it).</summary>
    public interface IAction
    {
    }
}

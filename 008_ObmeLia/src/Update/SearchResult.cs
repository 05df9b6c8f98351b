namespace ObmeLia.Update
{
    /// <summary>
    /// The outcome of a search for updates that are not installed yet.
    /// </summary>
    public class SearchResult
    {
        public SearchResult(int pendingUpdatesCount)
        {
            PendingUpdatesCount = pendingUpdatesCount;
        }

        public int PendingUpdatesCount { get; }

        public bool HasPendingUpdates => PendingUpdatesCount > 0;
    }
}

/*
 * Asynchronous update search, plus an auto update flag that may be null.
 */
using System.Threading.Tasks;

namespace ObmeLia.Update
{
    public interface IUpdateService
    {
        Task<SearchResult> CheckForUpdates(bool searchOnline);

        bool? IsAutoUpdateEnabled();
    }
}

/*
 * Disposable SQLite connection running a query asynchronously; each row is an object array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Utilities
{
    public interface ISqliteConnection : IDisposable
    {
        Task<IEnumerable<object[]>> ExecuteQuery(string query);
    }
}

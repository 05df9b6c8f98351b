/*
 * Opens SQLite connections by path, read-only unless told otherwise.
 */
using Microsoft.Data.Sqlite;

namespace ObmeLia.Utilities
{
    public interface ISqliteDbService
    {
        ISqliteConnection GetConnection(string dbPath, bool readOnly = true);
    }
}

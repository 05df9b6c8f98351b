using Microsoft.Data.Sqlite;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Opens SQLite database files, read-only unless asked otherwise.
    /// </summary>
    public class SqliteDbService : ISqliteDbService
    {
        /// <summary>
        /// The caller owns the returned connection and must dispose it, which also disposes the
        /// SqliteConnection. Neither mode creates a missing file, so Open throws instead.
        /// </summary>
        public ISqliteConnection GetConnection(string dbPath, bool readOnly = true)
        {
            var connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = dbPath,
                Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite
            }.ToString();
            var connection = new SqliteConnection(connectionString);
            // Opened here so that a bad path or mode fails in GetConnection and not at the first
            // query.
            connection.Open();
            return new SqliteDbConnection(connection);
        }

        private sealed class SqliteDbConnection(SqliteConnection connection) : ISqliteConnection
        {
            /// <summary>
            /// Every row of the result, each as its column values in order.
            /// </summary>
            public async Task<IEnumerable<object[]>> ExecuteQuery(string query)
            {
                using var command = connection.CreateCommand();
                command.CommandText = query;
                using var reader = await command.ExecuteReaderAsync();
                var rows = new List<object[]>();
                while (await reader.ReadAsync())
                {
                    var row = new object[reader.FieldCount];
                    // SQL NULLs come back as DBNull.Value, not null.
                    reader.GetValues(row);
                    rows.Add(row);
                }
                return rows;
            }

            public void Dispose()
            {
                connection.Dispose();
            }
        }
    }
}

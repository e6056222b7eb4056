using System;
using Veldabex.DataAccess;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// One SQL Server stand-in for all data tests (collection "Database"); the library's connection string points at it.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        public SqlServerStandIn Server { get; }

        public DatabaseFixture()
        {
            Server = new SqlServerStandIn();
            Database.SetSqlConnectionStringForTesting(Server.ConnectionString);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}

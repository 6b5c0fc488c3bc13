/*
 * Registers Entity Framework provider factories, provider services and execution strategies for
 * SQL Server Compact 4.0 and for SQL Server, each keyed by its invariant provider name.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Data.Entity.SqlServerCompact;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace BraneDor.Repository.Database
{
    public class DatabaseConfiguration:DbConfiguration
    {
        public DatabaseConfiguration()
        {
            // The strategy is passed as a method group that converts to a factory delegate, not as
            // a ready instance.
            SetExecutionStrategy(@"System.Data.SqlServerCe.4.0", DatabaseExecutionStrategy);
            SetProviderFactory(@"System.Data.SqlServerCe.4.0", SqlCeProviderFactory.Instance);
            SetProviderServices(@"System.Data.SqlServerCe.4.0", SqlCeProviderServices.Instance);

            // SqlClient gets its own factory method, though it builds the same kind of strategy as
            // the compact provider.
            SetExecutionStrategy(@"System.Data.SqlClient", DatabaseServerExecutionStartegy);
            SetProviderFactory(@"System.Data.SqlClient", SqlClientFactory.Instance);
            SetProviderServices(@"System.Data.SqlClient", SqlProviderServices.Instance);
        }

        /// <summary>
        /// Both factories return DefaultExecutionStrategy, which does not retry failed operations.
        /// </summary>
        private static IDbExecutionStrategy DatabaseExecutionStrategy()
        {
            return new DefaultExecutionStrategy();
        }

        private static IDbExecutionStrategy DatabaseServerExecutionStartegy()
        {
            return new DefaultExecutionStrategy();
        }

    }
}

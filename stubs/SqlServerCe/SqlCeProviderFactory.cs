// Stand-in for System.Data.SqlServerCe.SqlCeProviderFactory (SQL Server Compact 4.0, not served and
// Windows-only): its Instance, the one member that BraneDor.Repository's DatabaseConfiguration
// registers, hands on to System.Data.SQLite's provider factory, so the
// "System.Data.SqlServerCe.4.0" provider of the repository is SQLite.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public static class SqlCeProviderFactory
    {
        public static readonly DbProviderFactory Instance = SQLiteFactory.Instance;
    }
}

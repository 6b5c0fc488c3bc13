// Stand-in for System.Data.Entity.SqlServerCompact.SqlCeProviderServices (the EF6 provider of SQL
// Server Compact, not served): its Instance, the one member that BraneDor.Repository's
// DatabaseConfiguration registers, hands on to the EF6 provider services of System.Data.SQLite.EF6.
using System.Data.Entity.Core.Common;
using System.Data.SQLite.EF6;

namespace System.Data.Entity.SqlServerCompact
{
    public static class SqlCeProviderServices
    {
        public static readonly DbProviderServices Instance =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));
    }
}

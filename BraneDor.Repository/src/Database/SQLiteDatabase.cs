using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using BraneDor.Repository.Database.Model;

namespace BraneDor.Repository.Database
{
    /// <summary>
    /// The database in a SQLite file that the connection string names ("Data Source=file"),
    /// through the provider that DatabaseConfiguration registers. Each table is made from the
    /// model the first time it is used. GUIDs are kept as text (BinaryGUID=False), so that lookups
    /// by a GUID and comparisons of a GUID's text both match.
    /// </summary>
    public class SQLiteDatabase : IDatabase
    {
        private static DbCompiledModel _model;

        private string _connectionString;
        private SQLiteConnection _connection;
        private ObjectContext _context;
        private IRepository<IEventEntity> _eventRepository;
        private IRepository<ISignaturePolicyEntity> _signaturePolicyRepository;
        private IRepository<IStorageEntity> _storageRepository;

        static SQLiteDatabase()
        {
            DbConfiguration.SetConfiguration(new SQLiteConfiguration());
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                // Another connection string points the instance at another database.
                Dispose();
                _connectionString = value;
            }
        }

        public ObjectContext Context
        {
            get
            {
                if (_context == null)
                {
                    _connection = new SQLiteConnection(new SQLiteConnectionStringBuilder(_connectionString) { BinaryGUID = false }.ToString());
                    _context = Model(_connection).CreateObjectContext<ObjectContext>(_connection);
                }
                return _context;
            }
        }

        public IRepository<IEventEntity> EventRepository
        {
            get { return _eventRepository ?? (_eventRepository = Open<IEventEntity, EventEntity>()); }
        }

        public IRepository<ISignaturePolicyEntity> SignaturePolicyRepository
        {
            get { return _signaturePolicyRepository ?? (_signaturePolicyRepository = Open<ISignaturePolicyEntity, SignaturePolicyEntity>()); }
        }

        public IRepository<IStorageEntity> StorageRepository
        {
            get { return _storageRepository ?? (_storageRepository = Open<IStorageEntity, StorageEntity>()); }
        }

        /// <summary>
        /// Another instance on connectionString; an empty one keeps this instance's database.
        /// </summary>
        public IDatabase NewInstance(string connectionString = "")
        {
            return new SQLiteDatabase { ConnectionString = connectionString.IsNullOrEmpty() ? ConnectionString : connectionString };
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Dispose();
                _connection.Dispose();
            }
            _context = null;
            _connection = null;
            _eventRepository = null;
            _signaturePolicyRepository = null;
            _storageRepository = null;
        }

        private IRepository<T> Open<T, TEntity>() where T : class, IEntity where TEntity : class, T, new()
        {
            var repository = new EntityRepository<T, TEntity>(Context);
            if (!repository.Exists)
            {
                repository.CreateRepository();
            }
            return repository;
        }

        /// <summary>
        /// One model for every SQLite database: a table for each entity class, named as the
        /// class.
        /// </summary>
        private static DbCompiledModel Model(DbConnection connection)
        {
            if (_model == null)
            {
                var builder = new DbModelBuilder();
                builder.Conventions.Remove<PluralizingTableNameConvention>();
                builder.Entity<EventEntity>();
                builder.Entity<SignaturePolicyEntity>();
                builder.Entity<StorageEntity>().Ignore(o => o.File);
                _model = builder.Build(connection).Compile();
            }
            return _model;
        }

        /// <summary>
        /// DatabaseConfiguration, with the provider factory of a SQLite connection: the
        /// netstandard build of System.Data.SQLite does not give it through
        /// DbConnection.DbProviderFactory, where Entity Framework looks for it.
        /// </summary>
        private sealed class SQLiteConfiguration : DatabaseConfiguration
        {
            public SQLiteConfiguration()
            {
                SetProviderFactoryResolver(new ProviderFactoryResolver());
            }
        }

        private sealed class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}

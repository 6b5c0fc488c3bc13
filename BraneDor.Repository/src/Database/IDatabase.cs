/*
 * Abstracts a disposable database that exposes an Entity Framework ObjectContext and typed
 * repositories for event, signature-policy and stored-file entities.
 */
using System;
using System.Data.Entity.Core.Objects;
using BraneDor.Repository.Database.Model;


namespace BraneDor.Repository.Database
{
    /// <summary>
    /// Database interface
    /// </summary>
    public interface IDatabase : IDisposable
    {
        /// <summary>
        /// RepositoryFactory assigns this right after creating an instance, expanding any
        /// %RootDirectory% placeholder first.
        /// </summary>
        string ConnectionString { get; set; }
        ObjectContext Context { get; }
        IRepository<IEventEntity> EventRepository { get; }
        IRepository<ISignaturePolicyEntity> SignaturePolicyRepository { get; }
        IRepository<IStorageEntity> StorageRepository { get; }
        IDatabase NewInstance(string connectionString = "");
    }
}

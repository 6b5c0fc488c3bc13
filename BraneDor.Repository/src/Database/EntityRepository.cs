/*
 * Gives one entity class of an Entity Framework ObjectContext the IRepository view of its
 * interface T. Reads go through the object set seen as IQueryable<T>, so predicates written over T
 * are translated into store queries. Add, Remove and Edit only change what the context tracks, and
 * nothing reaches the database until SaveChanges. Exists and CreateRepository let the caller make
 * the table before first use.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;

namespace BraneDor.Repository.Database
{
    /// <summary>
    /// A table of the database as IRepository of its entity interface T: TEntity is the class
    /// that the model maps, and the table carries its name.
    /// </summary>
    internal class EntityRepository<T, TEntity> : IRepository<T>
        where T : class, IEntity
        where TEntity : class, T, new()
    {
        private readonly ObjectContext _context;
        /// <summary>
        /// The set of TEntity objects that _context tracks; Add puts new entities here.
        /// </summary>
        private readonly ObjectSet<TEntity> _set;

        public EntityRepository(ObjectContext context)
        {
            _context = context;
            _set = context.CreateObjectSet<TEntity>();
        }

        private static string TableName
        {
            get { return typeof(TEntity).Name; }
        }

        /// <summary>
        /// ObjectSet&lt;TEntity&gt; converts to IQueryable&lt;T&gt; because TEntity derives from T
        /// and IQueryable is covariant, so queries over the interface run on the mapped class.
        /// </summary>
        private IQueryable<T> Query
        {
            get { return _set; }
        }

        public bool Exists
        {
            get { return _context.TableExists(TableName); }
        }

        public void CreateRepository()
        {
            _context.ExecuteStoreCommand(((EntityConnection)_context.Connection).CreateTableString(TableName));
        }

        /// <summary>
        /// Returns null when no row has the id.
        /// </summary>
        public T Find(int id)
        {
            return Query.FirstOrDefault(o => o.Id == id);
        }

        public IEnumerable<T> FindAll()
        {
            return Query.ToList();
        }

        /// <summary>
        /// ToList runs the query at once, while Where below returns the query unexecuted so the
        /// caller can compose it further.
        /// </summary>
        public IEnumerable<T> FindAll(Expression<Func<T, bool>> predicate)
        {
            return Query.Where(predicate).ToList();
        }

        public IQueryable<T> Where(Expression<Func<T, bool>> predicate)
        {
            return Query.Where(predicate);
        }

        public bool Any(Expression<Func<T, bool>> predicate)
        {
            return Query.Any(predicate);
        }

        public bool All(Expression<Func<T, bool>> predicate)
        {
            return Query.All(predicate);
        }

        public T First()
        {
            return Query.First();
        }

        public T First(Expression<Func<T, bool>> predicate)
        {
            return Query.First(predicate);
        }

        public T FirstOrDefault()
        {
            return Query.FirstOrDefault();
        }

        public T FirstOrDefault(Expression<Func<T, bool>> predicate)
        {
            return Query.FirstOrDefault(predicate);
        }

        public void Remove(int id)
        {
            Remove(Find(id));
        }

        public void Remove(T item)
        {
            _context.DeleteObject(item);
        }

        /// <summary>
        /// FindAll has already loaded every match into a list before the first DeleteObject, so
        /// deleting does not disturb a query that is still being read.
        /// </summary>
        public void Remove(Expression<Func<T, bool>> predicate)
        {
            FindAll(predicate).ToList().ForEach(Remove);
        }

        /// <summary>
        /// The cast throws InvalidCastException if item is an implementation of T other than
        /// TEntity.
        /// </summary>
        public void Add(T item)
        {
            _set.AddObject((TEntity)item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// The new entity is not added to the set; pass it to Add and then call SaveChanges to
        /// store it.
        /// </summary>
        public T Create(IEnumerable<EntityProperty> parameters = null)
        {
            var entity = new TEntity();
            entity.SetEntityProperties(parameters);
            return entity;
        }

        public void Edit(T item, IEnumerable<EntityProperty> parameters = null)
        {
            // The context sees the changed values when it saves.
            ((TEntity)item).SetEntityProperties(parameters);
        }

        /// <summary>
        /// Reads the properties of a newly constructed, default-valued TEntity.
        /// </summary>
        public IEnumerable<EntityProperty> GetEntityProperties()
        {
            return new TEntity().GetEntityProperties();
        }

        public void SaveChanges()
        {
            _context.SaveChanges();
        }
    }
}

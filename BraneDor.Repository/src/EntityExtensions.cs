using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Reflection;
using System.Text;
using BraneDor.Repository;

/// <summary>
/// extensions methods for Object Context
/// </summary>
public static class EntityExtensions
{
    /// <summary>
    /// Create sql server compact table script
    /// </summary>
    /// <param name="connection">current connection</param>
    /// <param name="tableName">table name for script</param>
    /// <returns>script string</returns>
    public static string CreateTableString(this EntityConnection connection,string tableName)

    {
        var createTableString = string.Empty;
        // Reads store-space (SSpace) metadata, so the names and types are database-side rather
        // than conceptual-model ones.
        var items = connection.GetMetadataWorkspace().GetItems(DataSpace.SSpace);
        // Null when no entity type has exactly this name; the loop over its properties would then
        // throw.
        var entityType = items.Where(s => s.BuiltInTypeKind == BuiltInTypeKind.EntityType)
                  .Select(s => s as EntityType)
                  .FirstOrDefault(o => o.Name == tableName);

        var columns = new StringBuilder();
        // Example: "Policy" gives "CREATE TABLE IF NOT EXISTS [Policy] (" followed by a newline.
        createTableString = string.Format("CREATE TABLE IF NOT EXISTS [{1}] ({0} ", System.Environment.NewLine, tableName);
        columns.Append(createTableString);
        string key = string.Empty;
        foreach (var property in entityType.Properties)
        {
            // A column whose store-generated pattern is Identity becomes the key; if several are,
            // the last one wins.
            if (property.TypeUsage.Facets.Any(o => o.Name == "StoreGeneratedPattern" && o.Value.ToString() == "Identity"))
            {
                key = property.Name;
            }

            // Example: a non-nullable int column Id gives " [Id] int NOT NULL," followed by a
            // newline.
            createTableString = string.Format(" [{0}] {1}{2} NULL{3},", property.Name, property.TypeUsage.EdmType.Name, !property.Nullable ? " NOT" : string.Empty, System.Environment.NewLine);
            columns.Append(createTableString);
        }
        createTableString = columns.ToString();
        // Without a key, the trailing comma goes; TrimEnd only strips commas at the very end.
        if (key.IsNullOrEmpty())
        {
            createTableString = createTableString.TrimEnd(',');
            createTableString = string.Format("{0});", createTableString);
        }
        else
        {
            // With a key, the comma after the last column is kept and the PRIMARY KEY constraint
            // follows it.
            createTableString = string.Format("{2} CONSTRAINT [sqlite_master_PK_{0}] PRIMARY KEY ([{1}]));", entityType.Name, key, createTableString);
        }

        return createTableString;
    }

    /// <summary>
    /// Load the table sqlite_master from the database and check table name
    /// </summary>
    /// <param name="context">Current Object Context</param>
    /// <param name="tableName">Table name for check</param>
    /// <returns>True or false depend of if table name exists</returns>
    public static bool TableExists(this ObjectContext context, string tableName)
    {
        var sql = "SELECT name FROM sqlite_master WHERE name={0} AND type='table'";
        // Any result row means the table exists; the name is passed as a query parameter.
        return context.ExecuteStoreQuery<string>(sql, tableName).Any();
    }
}
/// <summary>
/// Extensions class for POCO entities
/// </summary>
public static class TypeExtensions
{
    /// <summary>
    /// Extract all properties for poco object
    /// </summary>
    /// <typeparam name="T">Type of poco object</typeparam>
    /// <param name="obj">POCO object</param>
    /// <returns>List of EntityProperty</returns>
    public static IEnumerable<EntityProperty> GetEntityProperties<T>(this T obj) where T : class
    {
        // Only public, writable instance properties declared on the runtime type itself; inherited
        // ones are left out.
        var properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(o=>o.CanWrite).ToList();
        List<EntityProperty> retValue = new List<EntityProperty>();
        // Every value starts as null until the caller sets it.
        properties.ForEach(o => retValue.Add(new EntityProperty(o)));
        return retValue;
    }

    /// <summary>
    /// Set values for PropertyInfo of POCO object
    /// </summary>
    /// <typeparam name="T">POCO object</typeparam>
    /// <param name="entity">POCO object</param>
    /// <param name="parameters">Entity properties</param>
    public static void SetEntityProperties<T>(this T entity, IEnumerable<EntityProperty> parameters) where T : class
    {
        // A null entity, or null or empty parameters, leaves the entity unchanged.
        if (entity == null || parameters.IsNullOrEmpty())
        {
            return;
        }

        // Uses the compile-time type T, which can differ from the runtime type used by
        // GetEntityProperties.
        var properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(o=>o.CanWrite).ToList();

        // Matched by name only; the PropertyInfo that is carried along is the one that sets the
        // value.
        foreach (var item in parameters.Where(item => properties.Any(o => o.Name == item.Property.Name)))
        {
            item.Property.SetValue(entity, item.Value, null);
        }
    }
}

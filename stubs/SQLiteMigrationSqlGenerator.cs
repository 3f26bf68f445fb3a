// Part of the SQLite stand-in for SQL Server Compact 4.0: the EF6 SQLite provider has no
// MigrationSqlGenerator, and automatic migration needs one. Only what migrating this model from an
// empty file asks: tables (keys, identity and foreign keys inline, as SQLite takes them), indexes
// and the history rows.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace NavisDb.Stubs
{
  public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
  {
    private readonly DbProviderServices _services;

    public SQLiteMigrationSqlGenerator(DbProviderServices services)
    {
      _services = services;
    }

    public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
    {
      ProviderManifest = _services.GetProviderManifest(providerManifestToken);
      var operations = migrationOperations.ToList();
      var foreignKeys = operations.OfType<AddForeignKeyOperation>().ToList();
      var createdTables = operations.OfType<CreateTableOperation>().Select(t => t.Name).ToList();
      var statements = new List<string>();
      foreach (MigrationOperation operation in operations)
      {
        if (operation is CreateTableOperation table)
        {
          statements.Add(CreateTable(table, foreignKeys.Where(fk => fk.DependentTable == table.Name)));
        }
        else if (operation is AddForeignKeyOperation foreignKey && createdTables.Contains(foreignKey.DependentTable))
        {
          // already inline in its CREATE TABLE
        }
        else if (operation is CreateIndexOperation index)
        {
          statements.Add(string.Format("CREATE {0}INDEX {1} ON {2} ({3})", index.IsUnique ? "UNIQUE " : "",
            Quote(index.Name), Quote(TableName(index.Table)), string.Join(", ", index.Columns.Select(Quote))));
        }
        else if (operation is HistoryOperation history)
        {
          statements.AddRange(history.CommandTrees.Select(Render));
        }
        else
        {
          throw new NotSupportedException("SQLite migration: " + operation.GetType().Name);
        }
      }
      return statements.Select(sql => new MigrationStatement { Sql = sql });
    }

    private string CreateTable(CreateTableOperation table, IEnumerable<AddForeignKeyOperation> foreignKeys)
    {
      var parts = table.Columns.Select(Column).ToList();
      if (table.PrimaryKey != null && !table.Columns.Any(c => c.IsIdentity))
      {
        parts.Add("PRIMARY KEY (" + string.Join(", ", table.PrimaryKey.Columns.Select(Quote)) + ")");
      }
      parts.AddRange(foreignKeys.Select(fk => string.Format("FOREIGN KEY ({0}) REFERENCES {1} ({2}){3}",
        string.Join(", ", fk.DependentColumns.Select(Quote)), Quote(TableName(fk.PrincipalTable)),
        string.Join(", ", fk.PrincipalColumns.Select(Quote)), fk.CascadeDelete ? " ON DELETE CASCADE" : "")));
      return "CREATE TABLE " + Quote(TableName(table.Name)) + " (" + string.Join(", ", parts) + ")";
    }

    private string Column(ColumnModel column)
    {
      // An identity key is SQLite's rowid alias, which must be declared INTEGER PRIMARY KEY.
      string type = column.IsIdentity ? "INTEGER PRIMARY KEY AUTOINCREMENT"
        : column.StoreType ?? ProviderManifest.GetStoreType(column.TypeUsage).EdmType.Name;
      // Text compares without regard to case, as in SQL Server Compact's default collation.
      return Quote(column.Name) + " " + type + (column.Type == PrimitiveTypeKind.String ? " COLLATE NOCASE" : "")
        + (column.IsNullable == false ? " NOT NULL" : "");
    }

    /// <summary>
    /// A migration statement carries text only, so the history row's values go in as literals.
    /// </summary>
    private string Render(DbModificationCommandTree commandTree)
    {
      DbCommand command = _services.CreateCommandDefinition(ProviderManifest, commandTree).CreateCommand();
      string sql = command.CommandText;
      foreach (DbParameter parameter in command.Parameters.Cast<DbParameter>().OrderByDescending(p => p.ParameterName.Length))
      {
        sql = sql.Replace("@" + parameter.ParameterName.TrimStart('@'), Literal(parameter.Value));
      }
      return sql;
    }

    private static string Literal(object value)
    {
      if (value == null || value is DBNull) return "NULL";
      if (value is byte[] bytes) return "X'" + Convert.ToHexString(bytes) + "'";
      if (value is string text) return "'" + text.Replace("'", "''") + "'";
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static string TableName(string name)
    {
      // SQLite has no schemas: "dbo.Routes" is the table Routes.
      return name.Substring(name.LastIndexOf('.') + 1);
    }

    private static string Quote(string identifier)
    {
      return "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }
  }
}

// Part of the SQLite stand-in for SQL Server Compact 4.0 (no Linux build, no EF provider served):
// registers System.Data.SQLite with EF6 in code, since EF6 on .NET reads no system.data section.
// Named by App.config's codeConfigurationType.
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace NavisDb.Stubs
{
  public class SQLiteConfiguration : DbConfiguration
  {
    public const string INVARIANT_NAME = "System.Data.SQLite";

    public SQLiteConfiguration()
    {
      SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));
      var services = new SQLiteProviderServicesAdapter();
      SetProviderFactory(INVARIANT_NAME, SQLiteFactory.Instance);
      SetProviderServices(INVARIANT_NAME, services);
      SetMigrationSqlGenerator(INVARIANT_NAME, () => new SQLiteMigrationSqlGenerator(services));
    }
  }

  /// <summary>
  /// Hands on to the EF6 provider's services; its row check calls last_rows_affected(), which only
  /// the old engine has, so changes() takes its place.
  /// </summary>
  public class SQLiteProviderServicesAdapter : DbProviderServices
  {
    private readonly DbProviderServices _provider =
      (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

    protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
    {
      DbCommand command = _provider.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
      command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
      return CreateCommandDefinition(command);
    }

    protected override string GetDbProviderManifestToken(DbConnection connection)
    {
      return _provider.GetProviderManifestToken(connection);
    }

    protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
    {
      return _provider.GetProviderManifest(manifestToken);
    }
  }

  /// <summary>
  /// CHARINDEX(needle, haystack), which the provider emits for StartsWith, Contains and IndexOf:
  /// 1-based position, 0 when absent, NULL when either argument is NULL. The needle is found ignoring
  /// case, as SQL Server Compact's default collation does.
  /// </summary>
  [SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
  public class CharIndexFunction : SQLiteFunction
  {
    public override object Invoke(object[] args)
    {
      if (args[0] is DBNull || args[1] is DBNull || args[0] == null || args[1] == null) return null;
      return Convert.ToString(args[1]).IndexOf(Convert.ToString(args[0]), StringComparison.OrdinalIgnoreCase) + 1;
    }
  }
}

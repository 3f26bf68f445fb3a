/*
 * Entity Framework context for the application's database, which is stored in the user-local data
 * folder. Its static constructor points DataDirectory at that folder and registers an initializer
 * that migrates the database to the latest version, so both are set before any instance is used.
 */
namespace WELNEVEL.NAVIS.NavisDb
{
  using System;
  using System.Data.Entity;
  using System.IO;
  using System.Windows;
  using WELNEVEL.SystemEx.Extension.StringExtensions;
  using WELNEVEL.NAVIS.NavisDb.Migrations;

  public class NavisDbContext : DbContext
  {

    public const int NAVIS_DB_VERSION = 5;
    public const string NAVIS_DB_DATA_DIR = "data";
    public const string NAVIS_DB_TRACKS_DIR = "tracks";
    private const string NAVIS_DB_FILE = "NavisDb43.sdf";

    static NavisDbContext()
    {
      // ADO.NET substitutes this AppDomain value for |DataDirectory| in connection strings;
      // getting the path also creates the folder if it is missing.
      AppDomain.CurrentDomain.SetData("DataDirectory", NavisDbContext.GetNavisDbPath());
      Database.SetInitializer<NavisDbContext>(new NavisContextInitializer());
    }

    /// <summary>
    /// Connection settings come from the configuration entry named NavisDbContext.
    /// </summary>
    public NavisDbContext()
      : base("name=NavisDbContext")
    {
    }

    public DbSet<Manifest> Manifests { get; set; }
    public DbSet<Route> Routes { get; set; }
    public DbSet<RouteWaypoint> RouteWaypoints { get; set; }
    public DbSet<Track> Tracks { get; set; }
    public DbSet<Waypoint> Waypoints { get; set; }

    /// <summary>
    /// Mappings come from separate configuration classes, one for each entity set above.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
      modelBuilder.Configurations.Add(new ModelConfiguration.ManifestConfiguration());
      modelBuilder.Configurations.Add(new ModelConfiguration.RouteConfiguration());
      modelBuilder.Configurations.Add(new ModelConfiguration.RouteWaypointConfiguration());
      modelBuilder.Configurations.Add(new ModelConfiguration.TrackConfiguration());
      modelBuilder.Configurations.Add(new ModelConfiguration.WaypointConfiguration());
    }

    public static string GetNavisDbPath()
    {
      string path = "$(APPLICATION_USERLOCAL_DIRECTORY)\\data";
      path = path.EvaluateEnvironmentVariables();
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
      return path;
    }

    /// <summary>
    /// Backup validation looks for this file name under the "data/" folder of an archive.
    /// </summary>
    public static string GetNavisDbFileName()
    {
      return NAVIS_DB_FILE;
    }
  }

  /// <summary>
  /// Applies the migrations defined by the Migrations configuration when the database is
  /// initialized.
  /// </summary>
  internal class NavisContextInitializer : MigrateDatabaseToLatestVersion<NavisDbContext, WELNEVEL.NAVIS.NavisDb.Migrations.Configuration>
  {
    public NavisContextInitializer() : base() { }
  }

}

namespace WELNEVEL.NAVIS.NavisDb.Migrations
{
  using System.Data.Entity.Migrations;

  /// <summary>
  /// Automatic migrations: the first context creates the schema of the model, later ones find it
  /// up to date.
  /// </summary>
  internal sealed class Configuration : DbMigrationsConfiguration<NavisDbContext>
  {
    public Configuration()
    {
      AutomaticMigrationsEnabled = true;
    }
  }
}

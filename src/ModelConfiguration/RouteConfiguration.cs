/*
 * Entity Framework mapping that makes RouteId the primary key of Route.
 */
using System.Data.Entity.ModelConfiguration;

namespace WELNEVEL.NAVIS.NavisDb.ModelConfiguration
{
    internal class RouteConfiguration : EntityTypeConfiguration<Route>
    {
        internal RouteConfiguration()
        {
            this.HasKey(i => i.RouteId);
        }
    }
}

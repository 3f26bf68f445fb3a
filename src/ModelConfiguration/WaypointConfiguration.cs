/*
 * Entity Framework mapping that makes WaypointId the primary key of Waypoint.
 */
using System.Data.Entity.ModelConfiguration;

namespace WELNEVEL.NAVIS.NavisDb.ModelConfiguration
{
    internal class WaypointConfiguration : EntityTypeConfiguration<Waypoint>
    {
        internal WaypointConfiguration()
        {
            this.HasKey(i => i.WaypointId);
        }
    }
}

/*
 * Maps RouteWaypoint as the join between Route and Waypoint, each side having many RouteWaypoints,
 * with a database-generated Id key.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WELNEVEL.NAVIS.NavisDb.ModelConfiguration
{
    internal class RouteWaypointConfiguration : EntityTypeConfiguration<RouteWaypoint>
    {
        internal RouteWaypointConfiguration()
        {
            this.HasKey(i => new { i.Id });

            Property(i => i.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Cascade is off on both links, so rows referencing a Route or Waypoint must be
            // removed before it can be deleted.
            this.HasRequired(rw => rw.Route)
                .WithMany(r => r.RouteWaypoints)
                .HasForeignKey(rw => rw.RouteId)
                .WillCascadeOnDelete(false);

            this.HasRequired(rw => rw.Waypoint)
                .WithMany(w => w.RouteWaypoints)
                .HasForeignKey(rw => rw.WaypointId)
                .WillCascadeOnDelete(false);
        }
    }
}

/*
 * Entity Framework mapping that makes ManifId the primary key of Manifest.
 */
using System.Data.Entity.ModelConfiguration;

namespace WELNEVEL.NAVIS.NavisDb.ModelConfiguration
{
    internal class ManifestConfiguration : EntityTypeConfiguration<Manifest>
    {
        internal ManifestConfiguration()
        {
            this.HasKey(i => i.ManifId);
        }
    }
}

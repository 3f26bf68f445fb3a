/*
 * Translator for this namespace, whose keys are looked up through a resx provider built over the
 * Resources class.
 */
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.NavisDb
{
    public class TH : ATranslator<TH>
    {
        /// <summary>
        /// Values below are lookup keys, written in lowercase.
        /// </summary>
        public const string C_NEW_DATABASE_CREATED = "c_new_database_created";
        public const string C_DUPLICATE_ROUTE_COPY = "c_duplicate_route_copy";
        public const string C_ROUTE = "c_route";
        public const string C_PREFIX_WPT = "c_prefix_wpt";
        public const string C_PREFIX_POI = "c_prefix_poi";
        public const string C_PREFIX_MOB = "c_prefix_mob";

        public const string M_ZIP_DOES_NOT_CONTAIN_DB = "M_ZIP_DOES_NOT_CONTAIN_DB";
        public const string M_NOT_COMPTIBLE_MODEL_RESTORE = "M_NOT_COMPTIBLE_MODEL_RESTORE";
        public const string M_NOT_COMPTIBLE_MODEL = "M_NOT_COMPTIBLE_MODEL";

        public override string Resource
        {
            // Yields the namespace name, WELNEVEL.NAVIS.NavisDb, not the type name.
            get { return this.GetType().Namespace; }
        }

        public override ITranslationProvider Provider
        {
            // A new provider instance is created on every read of this property.
            get { return new ResxTranslationProvider(typeof(Resources)); }
        }
    }
}

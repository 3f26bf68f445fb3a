/*
 * Holds a manifest's integer id and version as plain get/set properties, with no checks on either
 * value.
 */
namespace WELNEVEL.NAVIS.NavisDb
{
    public class Manifest
    {
        private int _manifId;
        private int _version;

        public int ManifId
        {
            get { return _manifId; }
            set { _manifId = value; }
        }

        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }
    }
}

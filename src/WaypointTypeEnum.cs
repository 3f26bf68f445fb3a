/*
 * Kinds of waypoint; noname is 0, so it is the default value.
 */
using System.Xml.Serialization;

namespace WELNEVEL.NAVIS.NavisDb
{
    public enum WaypointTypeEnum
    {
        noname,
        poi,
        mob
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using NLog;
using System.Xml.Linq;
using System.Xml;
using System.Security;

namespace WELNEVEL.NAVIS.NavisDb.DataAccess
{
    //
    // Contains static methods for import/export of database objects.
    // Import/Export of routes/waypoints is supported in both GPX and plain TXT (CSV) format
    //
    public static class NavisDbImpExp
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Header and footer are written as raw text, not through an XML writer, so the encoding
        /// named here must match the writer's encoding. The nmea namespace is declared, but no
        /// element in this file uses it.
        /// </summary>
        private const string GPX_FILE_HEADER_TEMPLATE = "<?xml version=\"1.0\" encoding=\"{0}\" ?>\n<gpx version=\"1.1\" creator=\"Navis\" xmlns=\"http://www.topografix.com/GPX/1/1\" xmlns:nmea=\"http://welnevel.cz/2010/06/navis/gpx/nmea/\">";

        private const string GPX_FILE_FOOTER = "</gpx>";
        /// <summary>
        /// Only the GPX 1.1 namespace is declared. The import methods read the default namespace
        /// from each document instead, so GPX files in other versions load as well.
        /// </summary>
        private static readonly XNamespace GPX_NAMESPACE = "http://www.topografix.com/GPX/1/1";

        #region Route Export
        /// <summary>
        /// Exports routes to GPX format
        /// </summary>
        /// <param name="routes">Routes to be exported</param>
        /// <param name="fileName">File name to export to</param>
        public static void ExportRoutesToGpx(IEnumerable<Route> routes, string fileName)
        {
            const string GPX_RTE_HEADER_TEMPLATE = "  <rte>\n    <name>{0}</name>\n    <desc>{1}</desc>\n    <src>{2}</src>";
            // Values are XML-escaped before they go into the templates, so a name or description
            // that contains '<' or '&' reads back unchanged.
            const string GPX_FILE_RTEPT_SIMPLE_TEMPLATE = "    <rtept lat=\"{0}\" lon=\"{1}\">\n      <name>{2}</name>\n      <desc>{3}</desc>\n    </rtept>";
            const string GPX_RTE_FOOTER = "  </rte>";

            // Passing false for append overwrites any existing file. Encoding.UTF8 writes a byte
            // order mark, which XDocument.Load accepts.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                sw.WriteLine(string.Format(GPX_FILE_HEADER_TEMPLATE, Encoding.UTF8.WebName));
                // The route description is always written empty and src is always "Navis". Points
                // come from route.Waypoints, which orders them by IndexInRoute as the TXT export
                // does.
                routes.ForEach(route =>
                {
                    sw.WriteLine(string.Format(GPX_RTE_HEADER_TEMPLATE,
                            SecurityElement.Escape(route.Name),
                            "",
                            "Navis"));
                    // GPX uses lat = Y and lon = X, so the two values are swapped relative to the
                    // template order. Invariant culture keeps '.' as the decimal separator, e.g.
                    // 49.5, not 49,5.
                    route.Waypoints.ForEach(wpt => sw.WriteLine(string.Format(GPX_FILE_RTEPT_SIMPLE_TEMPLATE,
                                                                      wpt.Y.ToString(CultureInfo.InvariantCulture),
                                                                      wpt.X.ToString(CultureInfo.InvariantCulture),
                                                                      SecurityElement.Escape(wpt.Name),
                                                                      SecurityElement.Escape(wpt.Description))));

                    sw.WriteLine(GPX_RTE_FOOTER);
                });
                sw.WriteLine(GPX_FILE_FOOTER);
            }
        }

        /// <summary>
        /// Exports Routes to plain TXT (CSV) format->
        /// - Each route starts with a line holding the route name
        /// - Each following line holds one waypoint of the route, ordered by its index in the route:
        ///   longitude, latitude and waypoint name enclosed in double quotes, separated by single commas
        /// </summary>
        /// <param name="routes">Routes to be exported</param>
        /// <param name="fileName">File name to export to</param>
        public static void ExportRoutesToTxt(IEnumerable<Route> routes, string fileName)
        {
            // The writer below already overwrites because append is false, so deleting the file
            // first only makes a failure surface earlier.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // ASCII encoding replaces any non-ASCII character in names with '?'. Such text does
            // not survive an export and re-import.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.ASCII))
            {
                routes.ForEach(r =>
                {
                    // IndexInRoute decides the point order, so a re-import rebuilds the route in
                    // the same sequence.
                    var waypoints = from rw in r.RouteWaypoints
                                    orderby rw.IndexInRoute
                                    select rw.Waypoint;
                    sw.WriteLine(r.Name);
                    // A name containing '"' or a coordinate containing ',' produces a line that
                    // the import regex rejects. The rejected line is then taken as a new route
                    // name.
                    waypoints.ForEach(waypoint => sw.WriteLine(string.Format("{0},{1},\"{2}\"",
                                          waypoint.X.ToString(CultureInfo.InvariantCulture),
                                          waypoint.Y.ToString(CultureInfo.InvariantCulture),
                                          waypoint.Name)));
                });
            }
        }
        #endregion

        #region Route Import

        /// <summary>
        /// Return true to save the route. The DAO is passed so the callback can look up existing
        /// data, e.g. to check for duplicate names.
        /// </summary>
        public delegate bool RouteImportCallBack(NavisDAO dao, Route route);
        //        
        // Imports Routes from GPX format
        //
        public static IEnumerable<Route> ImportRoutesFromGpx(string fileName,
                                                             RouteImportCallBack routeImportCallBack = null)
        {
            // Routes are kept in file order with their names. Two routes may share a name, including
            // two unnamed routes sharing "".
            var importedRoutes = new List<KeyValuePair<string, List<Waypoint>>>(); // Key = Route Name, Value = list of waypoints

            List<Route> result = null;
            using (var dao = new NavisDAO())
            {
                var doc = XDocument.Load(fileName);
                // The document's own default namespace is used, so GPX 1.0 files match as well as
                // 1.1. A file with no namespace yields an empty ns and still works.
                XNamespace ns = doc.Root.GetDefaultNamespace();

                IEnumerable<XElement> routeElements = doc.Descendants(ns + "rte");
                foreach (XElement rte in routeElements)
                {
                    XElement nameElement = rte.Element(ns + "name");
                    // Empty string is used as a valid route name. It is not treated as a missing
                    // name.
                    string name = nameElement != null ? nameElement.Value : "";         // Empty string is a valid route name

                    var waypoints = new List<Waypoint>();
                    importedRoutes.Add(new KeyValuePair<string, List<Waypoint>>(name, waypoints));
                    IEnumerable<XElement> rteptList = rte.Elements(ns + "rtept");
                    foreach (XElement rtept in rteptList)
                    {
                        Waypoint wpt = ReadWaypointFromGpx(rtept);
                        waypoints.Add(wpt);
                    }
                }

                result = new List<Route>();
                // All files are parsed before anything is added. A parse error therefore leaves
                // the database untouched, because nothing is saved until SaveChanges.
                importedRoutes.ForEach(r =>
                {
                    var rte = new Route {RouteNameValue = r.Key, CreateTime = DateTime.Now};
                    // A route is saved only when there is no callback or the callback returns
                    // true. Rejected routes are dropped together with their waypoints, and only
                    // saved routes are returned.
                    if (routeImportCallBack == null || routeImportCallBack(dao, rte))
                    {
                        dao.Context.Routes.Add(rte);
                        r.Value.ForEach(wpt => dao.AddWaypoint(rte, wpt));
                        // The length is computed after every waypoint has been added, so it covers
                        // the whole path.
                        rte.UpdateRouteLength();
                        result.Add(rte);
                    }
                });

                // One SaveChanges call for all routes. If it fails, none of the routes are stored.
                dao.SaveChanges();
            }
            // Returns null only when an exception is thrown before this point. Otherwise the
            // result is a list, possibly empty.
            return result;
        }

        //        
        // Imports Routes from plain TXT (CSV) format - see ExportRoutesToTxt for detailed format
        // description.
        public static IEnumerable<Route> ImportRoutesFromTxt(string fileName,
                                                             int aSRS,
                                                             RouteImportCallBack routeImportCallBack = null)
        {
            var importedRoutes = new List<KeyValuePair<string, List<Waypoint>>>(); // Key = Route Name, Value = list of waypoints

            List<Waypoint> currentWaypoints = null;
            List<Route> result = null;
            using (var dao = new NavisDAO())
            {
                using (StreamReader sReader = new StreamReader(fileName, Encoding.ASCII))
                {
                    // Format: lon,lat,"name". The name may not contain '"', and the coordinates
                    // may not contain ','.
                    var regex = new Regex(@"^(?<longitude>[^,]*),(?<latitude>[^,]*),""(?<name>[^""]*)""$");
                    while (!sReader.EndOfStream)
                    {
                        // Trim lets indented or trailing-space lines still match. An empty line
                        // is skipped.
                        var line = sReader.ReadLine().Trim();
                        if (line.Length == 0) continue;
                        var match = regex.Match(line);
                        // Any other line that is not a waypoint starts a new route under that
                        // name. A repeated name starts a second route.
                        if (!match.Success)
                        {
                            currentWaypoints = new List<Waypoint>();
                            importedRoutes.Add(new KeyValuePair<string, List<Waypoint>>(line, currentWaypoints));
                        }
                        else
                        {
                            // A waypoint line before any route-name line breaks the format. The
                            // whole import fails before anything is saved.
                            if (currentWaypoints == null)
                                throw new FileFormatException(
                                    "The file format doesn't meet specification => Route name is missing");

                            var waypoint = new Waypoint
                            {
                                X = Double.Parse(match.Groups["longitude"].Value, CultureInfo.InvariantCulture),
                                Y = Double.Parse(match.Groups["latitude"].Value, CultureInfo.InvariantCulture),
                                Name = match.Groups["name"].Value,
                                SRS = aSRS
                            };
                            currentWaypoints.Add(waypoint);
                        }
                    }

                    result = new List<Route>();
                    importedRoutes.ForEach(r =>
                    {
                        var rte = new Route { RouteNameValue = r.Key, CreateTime = DateTime.Now };
                        if (routeImportCallBack == null || routeImportCallBack(dao, rte))
                        {
                            dao.Context.Routes.Add(rte);
                            r.Value.ForEach(wpt => dao.AddWaypoint(rte, wpt));
                            rte.UpdateRouteLength();
                            result.Add(rte);
                        }
                    });

                    dao.SaveChanges();
                }
            }
            return result;
        }
        #endregion

        #region Waypoint Export
        /// <summary>
        /// Exports waypoints to GPX format
        /// </summary>
        /// <param name="waypoints">Waypoints to be exported</param>
        /// <param name="fileName">File name to export to</param>
        public static void ExportWaypointsToGpx(IEnumerable<Waypoint> waypoints, string fileName)
        {
            // {4} is either an empty string or a complete <time> line ending in '\n'. The </wpt>
            // indent follows directly after it.
            const string GPX_FILE_WPT_SIMPLE_TEMPLATE = "    <wpt lat=\"{0}\" lon=\"{1}\">\n      <name>{2}</name>\n      <desc>{3}</desc>\n      {4}    </wpt>";

            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                sw.WriteLine(string.Format(GPX_FILE_HEADER_TEMPLATE, Encoding.UTF8.WebName));
                waypoints.ForEach(wpt => sw.WriteLine(string.Format(GPX_FILE_WPT_SIMPLE_TEMPLATE,
                                                           wpt.Y.ToString(CultureInfo.InvariantCulture),
                                                           wpt.X.ToString(CultureInfo.InvariantCulture),
                                                           SecurityElement.Escape(wpt.Name),
                                                           SecurityElement.Escape(wpt.Description),
                                                           wpt.CreateTime.HasValue
                                                               ? string.Format("<time>{0}</time>\n",
                                                                               XmlConvert.ToString(
                                                                                   wpt.CreateTime.Value.ToUniversalTime(),
                                                                                   XmlDateTimeSerializationMode.Utc))
                                                               : string.Empty)));
                sw.WriteLine(GPX_FILE_FOOTER);
            }
        }

        /// <summary>
        /// Exports Waypoints to plain TXT (CSV) format->
        /// Each record on a line contains of:
        /// - Longitude, 
        /// - Latitude
        /// - Waypoint name enclosed in double quotes
        /// Members are separated by single comma delimiter.
        /// </summary>
        public static void ExportWaypointsToTxt(IEnumerable<Waypoint> waypoints,
                                                string headerText,
                                                string fileName,
                                                bool append = false)
        {
            // With append true, a second call adds another header line and its block after the
            // existing content. The reader in ImportWaypointsFromTxt skips only the first line's
            // header and rejects such later header lines.
            using (StreamWriter sw = new StreamWriter(fileName, append, Encoding.ASCII))
            {
                sw.WriteLine(headerText);
                waypoints.ForEach(waypoint => sw.WriteLine(string.Format("{0},{1},\"{2}\"",
                                                  waypoint.X.ToString(CultureInfo.InvariantCulture),
                                                  waypoint.Y.ToString(CultureInfo.InvariantCulture),
                                                  waypoint.Name)));
            }
        }
        #endregion

        #region Waypoint Import
        /// <summary>
        /// Return true to save the waypoint. Rejected waypoints are still included in the returned
        /// list.
        /// </summary>
        public delegate bool WaypointImportCallBack(NavisDAO dao, Waypoint wpt);
        //
        // Imports waypoints from GPX format
        //
        public static IEnumerable<Waypoint> ImportWaypointsFromGpx(string fileName, WaypointImportCallBack waypointImportCallBack = null)
        {
            var importedWaypoints = new List<Waypoint>();

            var doc = XDocument.Load(fileName);
            XNamespace ns = doc.Root.GetDefaultNamespace();

            // Descendants matches only <wpt>. Route points (<rtept>) and track points in the same
            // file are ignored.
            var wptElements = doc.Descendants(ns + "wpt");
            foreach (XElement wptElement in wptElements)
            {
                Waypoint wpt = ReadWaypointFromGpx(wptElement);
                importedWaypoints.Add(wpt);
            }
            using (var dao = new NavisDAO())
            {
                importedWaypoints.ForEach(wpt =>
                {
                    // Every imported waypoint is set to shared and to type poi, whatever the file
                    // says.
                    wpt.IsShared = true;
                    wpt.WaypointType = WaypointTypeEnum.poi;
                    if (waypointImportCallBack == null || waypointImportCallBack(dao, wpt))
                        dao.AddWaypoint(wpt, false);
                });
                dao.SaveChanges();
            }
            // The returned list contains all parsed waypoints, including those the callback
            // rejected.
            return importedWaypoints;
        }

        public static IEnumerable<Waypoint> ImportWaypointsFromTxt(string fileName,
                                                                   int aSRS,
                                                                   WaypointImportCallBack waypointImportCallBack = null)
        {
            var importedWaypoints = new List<Waypoint>();

            using (StreamReader sReader = new StreamReader(fileName, Encoding.ASCII))
            {
                var regex = new Regex(@"^(?<longitude>[^,]*),(?<latitude>[^,]*),""(?<name>[^""]*)""$");
                var lineNumber = 0;
                while (!sReader.EndOfStream)
                {
                    var line = sReader.ReadLine().Trim();
                    var match = regex.Match(line);
                    // A first line that is not a record is the header line that
                    // ExportWaypointsToTxt writes, and is skipped.
                    if (++lineNumber == 1 && !match.Success) continue;
                    // Every other line must be a record. A blank line, including a trailing
                    // blank line, aborts the import before anything is saved.
                    if (!match.Success)
                    {
                        throw new FileFormatException(string.Format("Invalid record format: '{0}'", line));
                    }
                    var waypoint = new Waypoint
                                       {
                                           X = Double.Parse(match.Groups["longitude"].Value, CultureInfo.InvariantCulture),
                                           Y = Double.Parse(match.Groups["latitude"].Value, CultureInfo.InvariantCulture),
                                           Name = match.Groups["name"].Value,
                                           SRS = aSRS
                                       };
                    importedWaypoints.Add(waypoint);
                }
            }
            using (var dao = new NavisDAO())
            {
                importedWaypoints.ForEach(wpt =>
                {
                    wpt.IsShared = true;
                    wpt.WaypointType = WaypointTypeEnum.poi;
                    if (waypointImportCallBack == null || waypointImportCallBack(dao, wpt))
                        dao.AddWaypoint(wpt, false);
                });
                dao.SaveChanges();
            }
            // Includes waypoints the callback rejected, in the same way as the GPX import.
            return importedWaypoints;
        }

        /// <summary>
        /// Reads the lat/lon attributes and the optional name, desc and time children from any GPX
        /// wptType element, such as wpt or rtept. A missing lat or lon throws
        /// NullReferenceException.
        /// </summary>
        public static Waypoint ReadWaypointFromGpx(XElement wptTypeElement)
        {
            XNamespace ns = wptTypeElement.GetDefaultNamespace();

            var waypoint = new Waypoint();

            // GPX coordinates are always WGS84, so SRS 4326 is fixed here. In the TXT imports the
            // caller supplies the SRS instead.
            waypoint.SRS = 4326;
            waypoint.X = Double.Parse(wptTypeElement.Attribute("lon").Value, CultureInfo.InvariantCulture);
            waypoint.Y = Double.Parse(wptTypeElement.Attribute("lat").Value, CultureInfo.InvariantCulture);

            XElement nameElement = wptTypeElement.Element(ns + "name");
            // Absent name and desc become empty strings, never null.
            waypoint.WptNameValue = nameElement != null ? nameElement.Value : String.Empty;

            XElement descElement = wptTypeElement.Element(ns + "desc");
            waypoint.Description = descElement != null ? descElement.Value : String.Empty;

            XElement timeElement = wptTypeElement.Element(ns + "time");
            if (timeElement != null)
                waypoint.CreateTime = XmlConvert.ToDateTime(timeElement.Value, XmlDateTimeSerializationMode.Utc);
            return waypoint;
        }
        #endregion
    }

}

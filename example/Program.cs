/*
 * Command-line run of the route import, list, export and backup steps against the data folder
 * named by APPLICATION_USERLOCAL_DIRECTORY. It returns 2 when that variable is missing or there is
 * not exactly one argument, and 0 otherwise. The backup is made only after the DAO is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELNEVEL.NAVIS.NavisDb.DataAccess;

namespace WELNEVEL.NAVIS.NavisDb.Example
{
    /// <summary>
    /// Imports the routes of a .gpx or .txt file, lists every stored route, exports them all to GPX
    /// beside the input and writes a backup of the data folder.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY")))
            {
                Console.Error.WriteLine("usage: APPLICATION_USERLOCAL_DIRECTORY=<folder> Example <routes.gpx|routes.txt>");
                return 2;
            }
            string input = Path.GetFullPath(args[0]);
            // Only a .txt extension, in any letter case, picks the text importer, with 4326 passed
            // as the SRS of its coordinates. Any other extension is read as GPX.
            IEnumerable<Route> imported = Path.GetExtension(input).Equals(".txt", StringComparison.OrdinalIgnoreCase)
                ? NavisDbImpExp.ImportRoutesFromTxt(input, 4326)
                : NavisDbImpExp.ImportRoutesFromGpx(input);
            Console.WriteLine("Imported {0} route(s) from {1}", imported.Count(), input);

            using (var dao = new NavisDAO())
            {
                // This lists every stored route, not just the ones imported above, and the export
                // below writes all of them.
                var routes = dao.GetRoutes();
                foreach (Route route in routes)
                {
                    Console.WriteLine("{0} ({1:F0} m): {2}", route.Name, route.Length, string.Join(", ", route.Waypoints.Select(w => w.Name)));
                }
                // For /data/trip.txt the export goes to /data/trip-export.gpx. The output is GPX
                // whatever the input's format.
                string export = Path.Combine(Path.GetDirectoryName(input), Path.GetFileNameWithoutExtension(input) + "-export.gpx");
                NavisDbImpExp.ExportRoutesToGpx(routes, export);
                Console.WriteLine("Exported {0} route(s) to {1}", routes.Count, export);
            }

            Console.WriteLine("Backup: {0}", new NavisDbBackup().AutomaticBackupFile());
            return 0;
        }
    }
}

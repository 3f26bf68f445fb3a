/*
 * xUnit tests of NavisDbBackup on the database under APPLICATION_USERLOCAL_DIRECTORY. They cover
 * manual and automatic backup zips, a restore, a zip without the database, and a backup whose
 * stored EF model differs from this one. Routes are stored with the Unique, StoreRoute and Wpt
 * helpers of NavisDAOTests, and each check looks routes up by their unique names, so routes other
 * tests leave behind do not confuse it. Messages shown during a restore are checked by capturing
 * Console.Out around ImportDbBackup.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ionic.Zip;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using Xunit;
using static WELNEVEL.NAVIS.NavisDb.Tests.NavisDAOTests;

namespace WELNEVEL.NAVIS.NavisDb.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// This is the database's entry path inside a backup zip: the data folder plus the database
        /// file name. The tests look it up and RenameInStoredModel replaces it.
        /// </summary>
        private static readonly string DbEntry = "data/" + NavisDbContext.GetNavisDbFileName();

        private static string[] Entries(string zip)
        {
            using (var file = Ionic.Zip.ZipFile.Read(zip))
            {
                return file.Entries.Select(e => e.FileName).ToArray();
            }
        }

        private static bool RouteExists(string name)
        {
            using (var dao = new NavisDAO())
            {
                // A new NavisDAO for each lookup, so the check reads whatever database a restore
                // has just put in place.
                return dao.FindRouteByName(name) != null;
            }
        }

        /// <summary>
        /// Runs ImportDbBackup and returns what it showed the user.
        /// </summary>
        private static string Restore(string zip, bool doBackup)
        {
            TextWriter console = Console.Out;
            var shown = new StringWriter();
            // Console.Out is swapped for a StringWriter, and the finally block puts it back even
            // if the restore throws. Trim drops the trailing newline, so a restore that shows
            // nothing returns "".
            Console.SetOut(shown);
            try
            {
                new NavisDbBackup().ImportDbBackup(zip, doBackup);
            }
            finally
            {
                Console.SetOut(console);
            }
            return shown.ToString().Trim();
        }

        [Fact]
        public void BackupsHoldTheDatabase()
        {
            string zip = Path.Combine(Path.GetTempPath(), Unique("backup") + ".zip");
            var backup = new NavisDbBackup();

            backup.CreateDbBackup(zip);
            // The automatic file must lie in <APPLICATION_USERLOCAL_DIRECTORY>/backups, and its
            // name must be "backup_", one space, then non-blank characters and ".zip", as the
            // regex below demands.
            string automatic = backup.AutomaticBackupFile();

            Assert.Contains(DbEntry, Entries(zip));
            Assert.Contains(DbEntry, Entries(automatic));
            Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY"), "backups"), Path.GetDirectoryName(automatic));
            Assert.Matches(@"^backup_ \S+\.zip$", Path.GetFileName(automatic));
        }

        [Fact]
        public void RestoreBringsTheBackupsDataBack()
        {
            string before = Unique("Before"), after = Unique("After");
            StoreRoute(before, Wpt("A", 14.0));
            string zip = Path.Combine(Path.GetTempPath(), Unique("backup") + ".zip");
            new NavisDbBackup().CreateDbBackup(zip);
            // This route is stored after the backup, so a successful restore must remove it.
            StoreRoute(after, Wpt("A", 14.0));

            Assert.Equal("", Restore(zip, true));

            Assert.True(RouteExists(before));
            Assert.False(RouteExists(after));
        }

        [Fact]
        public void ZipWithoutTheDatabaseLeavesTheDataAsItWas()
        {
            string kept = Unique("Kept");
            StoreRoute(kept, Wpt("A", 14.0));
            string zip = Path.Combine(Path.GetTempPath(), Unique("other") + ".zip");
            using (var other = new Ionic.Zip.ZipFile())
            {
                // The zip has a data/ entry but no database file, so the restore is refused and
                // the current data is left alone.
                other.AddEntry("data/other.txt", "not a database");
                other.Save(zip);
            }

            Assert.Equal(TH.Localise(TH.M_ZIP_DOES_NOT_CONTAIN_DB), Restore(zip, false));

            Assert.True(RouteExists(kept));
        }

        [Fact]
        public void BackupOfAnotherModelIsRolledBack()
        {
            string kept = Unique("Kept"), later = Unique("Later");
            StoreRoute(kept, Wpt("A", 14.0));
            string good = Path.Combine(Path.GetTempPath(), Unique("good") + ".zip"), zip = good.Replace("good", "foreign");
            new NavisDbBackup().CreateDbBackup(good);
            File.Copy(good, zip);
            // Renaming a name throughout the stored model makes the backup's database belong to
            // another model as far as EF is concerned.
            RenameInStoredModel(zip, "TrackNotes", "TrackRemarks");

            // Without doBackup the incompatible database is still put in place, which the
            // compatibility check below confirms.
            Assert.Equal(TH.Localise(TH.M_NOT_COMPTIBLE_MODEL), Restore(zip, false));
            using (var dao = new NavisDAO())
            {
                Assert.False(dao.Context.Database.CompatibleWithModel(true));
            }
            // The good backup brings back a compatible database that still holds the kept route.
            Restore(good, false);
            StoreRoute(later, Wpt("A", 14.0));

            // With doBackup the refusal shows a different message, and the data goes back to its
            // state just before this restore, including the route stored after the good restore.
            Assert.Equal(TH.Localise(TH.M_NOT_COMPTIBLE_MODEL_RESTORE), Restore(zip, true));

            Assert.True(RouteExists(kept));
            Assert.True(RouteExists(later));
            using (var dao = new NavisDAO())
            {
                Assert.True(dao.Context.Database.CompatibleWithModel(true));
            }
        }

        /// <summary>
        /// Makes the backup's database one of another model: a name changed throughout the model
        /// stored in its migration history.
        /// </summary>
        private static void RenameInStoredModel(string zip, string name, string newName)
        {
            string db = Path.GetTempFileName();
            using (var file = Ionic.Zip.ZipFile.Read(zip))
            using (var output = File.Create(db))
            {
                file[DbEntry].Extract(output);
            }
            using (var connection = new SQLiteConnection("Data Source=" + db))
            {
                connection.Open();
                var read = new SQLiteCommand("SELECT Model FROM __MigrationHistory", connection);
                string model;
                // The Model column holds gzip-compressed text. After decompression, Replace
                // renames every occurrence of the name.
                using (var gzip = new GZipStream(new MemoryStream((byte[])read.ExecuteScalar()), CompressionMode.Decompress))
                using (var reader = new StreamReader(gzip))
                {
                    model = reader.ReadToEnd().Replace(name, newName);
                }
                var changed = new MemoryStream();
                // The GZipStream must be disposed before ToArray below so its last compressed
                // block is written. ToArray still works on the closed MemoryStream.
                using (var gzip = new GZipStream(changed, CompressionMode.Compress))
                using (var writer = new StreamWriter(gzip))
                {
                    writer.Write(model);
                }
                // With no WHERE clause, every history row gets the changed model.
                var update = new SQLiteCommand("UPDATE __MigrationHistory SET Model = @model", connection);
                update.Parameters.AddWithValue("@model", changed.ToArray());
                update.ExecuteNonQuery();
            }
            using (var file = Ionic.Zip.ZipFile.Read(zip))
            {
                // The database entry in the same zip is overwritten and the archive saved in
                // place.
                file.UpdateEntry(DbEntry, File.ReadAllBytes(db));
                file.Save();
            }
        }
    }
}

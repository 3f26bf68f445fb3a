/*
 * Backs up and restores the application's user-local data and tracks folders as zip archives. A
 * backup stores the data folder under "data" and the tracks folder under "tracks" in the archive.
 * An import can first take an automatic backup into the backups folder. It then checks that the
 * archive holds the database file, wipes both folders and extracts the archive over them. Finally
 * it asks the entity context whether the restored database matches the model, and rolls back to
 * the automatic backup when it does not.
 */
namespace WELNEVEL.NAVIS.NavisDb.DataAccess
{
  using Ionic.Zip;
  using NLog;
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Windows;

  public class NavisDbBackup
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Used only after an import, to test the restored database against the current model; the
    /// property lets callers replace it.
    /// </summary>
    private NavisDbContext _context;

    public NavisDbContext Context { get => _context; set => _context = value; }

    public NavisDbBackup()
    {
      Context = new NavisDbContext();
    }

    public void CreateDbBackup(string outputFile)
    {
      CreateBackupFile(GetNavisDbPath(), GetNavisTracksPath(), outputFile);
    }

    /// <summary>
    /// Uses local time: the day without a leading zero, the month abbreviation from the current
    /// culture, a four-digit year, then 24-hour time down to seconds.
    /// </summary>
    public static string NavisBackupFilenameGenerator()
    {
      return "backup_ " + DateTime.Now.ToString("dMMMyyyyHHmmss");
    }

    /// <summary>
    /// Returns the full archive path so that ImportDbBackup can later restore from this file.
    /// </summary>
    public string AutomaticBackupFile()
    {
      string outputFile = Path.Combine(GetNavisBackupsPath(), NavisBackupFilenameGenerator() + ".zip");
      CreateBackupFile(GetNavisDbPath(), GetNavisTracksPath(), outputFile);
      return outputFile;
    }

    /// <summary>
    /// The entry folder names must match what ValidateBackupFile looks for ("data/" plus the
    /// database file name). They must also match what UnzipBackupFile needs to put each entry back
    /// in its own subfolder of the user-local folder. A null data directory returns before Save, so
    /// no archive is written.
    /// </summary>
    private void CreateBackupFile(string dataDir, string tracksDir, string resultPath)
    {
      // create zip file
      using (ZipFile backup = new ZipFile(System.Text.Encoding.UTF8))
      {
        if (dataDir != null)
        {
          backup.AddDirectory(dataDir, "data");
        }
        else
        {
          return;
        }

        if (tracksDir != null)
        {
          backup.AddDirectory(tracksDir, "tracks");
        }

        backup.Save(resultPath);
      }
    }

    public void ImportDbBackup(string filename, bool doBackup)
    {
      // 1 - create an automatic backup file
      string autoBackup = null;
      // autoBackup stays null when doBackup is false; the rollback branch below checks the same
      // flag before it uses it.
      if (doBackup)
      {
        autoBackup = AutomaticBackupFile();
      }

      // 2 - ensure user's db directory exists
      string targetDirectory = GetNavisUserLocalPath();

      // 3 - ensure that backupfile is good navis
      if (ValidateBackupFile(filename))
      {
        // 4 - unzip target file
        UnzipBackupFile(filename, targetDirectory);

        // 5 - check if compatible with model
        if (!Context.Database.CompatibleWithModel(true))
        {
          // Restores the state captured in step 1 by extracting the automatic backup over the
          // rejected files. Without that backup, the incompatible files stay in place and only a
          // message is shown.
          if (doBackup)
          {
            UnzipBackupFile(autoBackup, targetDirectory);
            MessageBox.Show(WELNEVEL.SystemEx.Localization.ATranslator<TH>.Localise(TH.M_NOT_COMPTIBLE_MODEL_RESTORE));
          }
          else
          {
            MessageBox.Show(WELNEVEL.SystemEx.Localization.ATranslator<TH>.Localise(TH.M_NOT_COMPTIBLE_MODEL));
          }
        }
      }
      else
      {
        MessageBox.Show(WELNEVEL.SystemEx.Localization.ATranslator<TH>.Localise(TH.M_ZIP_DOES_NOT_CONTAIN_DB));
      }
    }

    /// <summary>
    /// Returns true only if the archive has an entry named exactly "data/" plus the database file
    /// name, compared case-sensitively; the loop stops at the first match.
    /// </summary>
    private static bool ValidateBackupFile(string filename)
    {
      bool res = false;
      ReadOptions options = new ReadOptions();
      using (var zip = Ionic.Zip.ZipFile.Read(filename, options))
      {
        string dbfile = "data/" + NavisDbContext.GetNavisDbFileName();
        var entries = from e in zip.Entries where e.FileName.Equals(dbfile) select e;
        foreach (ZipEntry entry in entries)
        {
          res = true;
          break;
        }
      }
      return res;
    }

    /// <summary>
    /// Deleting both folders first keeps files that are absent from the archive from surviving the
    /// restore. The path helpers create a missing folder before returning, so each delete always
    /// finds a folder to remove.
    /// </summary>
    static void UnzipBackupFile(string filename, string targetDirectory)
    {
      // first, clear all existing files
      Directory.Delete(GetNavisDbPath(), true);
      Directory.Delete(GetNavisTracksPath(), true);

      string basePath = Path.GetFullPath(targetDirectory);
      // The trailing separator makes the prefix test below match whole folders only, so a sibling
      // folder whose name merely starts with the base name does not pass.
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        basePath += Path.DirectorySeparatorChar;
      }

      ReadOptions options = new ReadOptions();
      using (var zip = Ionic.Zip.ZipFile.Read(filename, options))
      {
        foreach (ZipEntry e in zip)
        {
          // Each entry is resolved to an absolute path and skipped if it lands outside the base.
          // For example, with base C:\U\ an entry named ../x resolves to C:\x, which fails the
          // test, so it is logged and skipped.
          string entryPath = Path.GetFullPath(Path.Combine(basePath, e.FileName));
          if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
          {
            _logger.Warn("Skipping zip entry outside the target directory: {0}", e.FileName);
            continue;
          }
          // OverwriteSilently lets a second extraction, as in the rollback, replace files written
          // by the first.
          e.Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
        }
      }
    }

    /// <summary>
    /// Each path helper expands the $(...) placeholder and creates the folder if it is missing, so
    /// calling one has that side effect.
    /// </summary>
    private static string GetNavisUserLocalPath()
    {
      string path = "$(APPLICATION_USERLOCAL_DIRECTORY)";
      path = SystemEx.Extension.StringExtensions.StringExtensions.EvaluateEnvironmentVariables(path);
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
      return path;
    }

    private static string GetNavisDbPath()
    {
      string path = "$(APPLICATION_USERLOCAL_DIRECTORY)\\data";
      path = SystemEx.Extension.StringExtensions.StringExtensions.EvaluateEnvironmentVariables(path);
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
      return path;
    }

    private static string GetNavisDbTmpPath()
    {
      string path = "$(APPLICATION_USERLOCAL_DIRECTORY)\\datatmp";
      path = SystemEx.Extension.StringExtensions.StringExtensions.EvaluateEnvironmentVariables(path);
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
      return path;
    }

    private static string GetNavisTracksPath()
    {
      string path = "$(APPLICATION_USERLOCAL_DIRECTORY)\\tracks";
      path = SystemEx.Extension.StringExtensions.StringExtensions.EvaluateEnvironmentVariables(path);
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
      return path;
    }

    private static string GetNavisBackupsPath()
    {
      string path = "$(APPLICATION_USERLOCAL_DIRECTORY)\\backups";
      path = SystemEx.Extension.StringExtensions.StringExtensions.EvaluateEnvironmentVariables(path);
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }
      return path;
    }

  }
}

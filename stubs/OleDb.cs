// Stand-in for System.Data.OleDb and its Jet 4.0 provider, which are Windows-only: the members
// MdbLoader calls, answered by Debian's mdbtools (mdb-sql) on the connection's Data Source file.
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace System.Data.OleDb
{
  public class OleDbConnection
  {
    public string ConnectionString { get; set; }

    internal string DataSource
    {
      get { return new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"].ToString().Trim(); }
    }
  }

  public class OleDbCommand
  {
    public string CommandText { get; set; }

    public OleDbConnection Connection { get; set; }
  }

  public class OleDbException : Exception
  {
    public OleDbException(string message) : base(message)
    {
    }
  }

  public class OleDbDataAdapter
  {
    public OleDbCommand SelectCommand { get; set; }

    public DataTableMappingCollection TableMappings { get; } = new DataTableMappingCollection();

    public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType, string srcTable)
    {
      return new[] { Load(dataSet, srcTable, false) };
    }

    public int Fill(DataSet dataSet)
    {
      // This returns the table's whole row count, including rows already there. The real Fill
      // returns only the number of rows it added or refreshed.
      return Load(dataSet, "Table", true).Rows.Count;
    }

    /// <summary>
    /// Runs the select through mdb-sql and puts its columns (and rows) into the mapped table.
    /// </summary>
    private DataTable Load(DataSet dataSet, string srcTable, bool withRows)
    {
      string name = DataTableMappingCollection.GetTableMappingBySchemaAction(TableMappings, srcTable, srcTable, MissingMappingAction.Passthrough).DataSetTable;
      string[] lines = Run();
      DataTable table = dataSet.Tables[name] ?? dataSet.Tables.Add(name);
      foreach (string column in lines[0].Split('\t'))
      {
        // Every column is typed string here. The real provider gives each column its field's
        // database type.
        if (!table.Columns.Contains(column)) table.Columns.Add(column, typeof(string));
      }
      if (withRows)
      {
        for (int i = 1; i < lines.Length; i++) table.Rows.Add(lines[i].Split('\t'));
      }
      return table;
    }

    private string[] Run()
    {
      var start = new ProcessStartInfo("mdb-sql") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
      foreach (string arg in new[] { "-P", "-F", "-d", "\t", SelectCommand.Connection.DataSource }) start.ArgumentList.Add(arg);
      using (Process process = Process.Start(start))
      {
        process.StandardInput.Write(SelectCommand.CommandText + "\ngo\n");
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        string[] lines = output.Trim('\n').Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (error.Result.Length > 0 || lines.Length == 0) throw new OleDbException(error.Result.Trim());
        return lines;
      }
    }
  }
}

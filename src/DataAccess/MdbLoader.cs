namespace WELNEVEL.NAVIS.NavisDb.DataAccess
{
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using NLog;

    /// <summary>
    /// The MdbLoader class
    /// </summary>
    public class MdbLoader
    {
        #region Fields

        /// <summary>
        /// The access connection
        /// </summary>
        private OleDbConnection _accessConnection = new OleDbConnection();

        /// <summary>
        /// The access data adapter
        /// </summary>
        private OleDbDataAdapter _accessDataAdapter;

        /// <summary>
        /// The data source file
        /// </summary>
        private string _dataSourceFile;

        /// <summary>
        /// The logger
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MdbLoader" /> class
        /// </summary>
        /// <param name="dataSourceFile">data source file name</param>
        public MdbLoader(string dataSourceFile)
        {
            // The Jet 4.0 provider is used, so the process must be able to load that provider for
            // Open and Fill to succeed.
            string provider = "Microsoft.Jet.OLEDB.4.0";
            _accessConnection.ConnectionString = string.Format("Provider={0};Data Source= {1}", provider, dataSourceFile);
            _dataSourceFile = dataSourceFile;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Loads the data table data by executing the select * from
        /// </summary>
        /// <param name="tableName">represents the table name</param>
        /// <returns>returns the fully loaded data</returns>
        public DataTable LoadDataTable(string tableName)
        {
            // By default, the Fill method opens the Connection, if it was not already open, and leaves in the same state when it completes.
            // fills the table in data
            // this is use because if mdb option is invoked there is a need for that navis uses msaccess
            // instead of checking all related rows we make this blanket select statement
            // the table name is quoted as an identifier
            string strSelect = string.Format("SELECT * FROM [{0}]", (tableName ?? string.Empty).Replace("]", "]]"));
            // A null tableName is quoted as an empty identifier, so the query fails and LoadData
            // returns an empty DataSet. The lookup below then yields null rather than throwing.
            DataSet ds = this.LoadData(strSelect, tableName);
            // Returns null when the query failed, because the error was only logged and the
            // DataSet holds no tables.
            DataTable dt = ds.Tables[tableName];
            return dt;
        }

        /// <summary>
        /// Method that executes the interested select statement
        /// </summary>
        /// <param name="selectString">the select statement to execute</param>
        /// <param name="table">represents the data table</param>
        /// <returns>returns the data set</returns>
        private DataSet LoadData(string selectString, string table)
        {
            DataSet ds = null;

            // The DataSet is created first inside the try, so a failure after it still returns a
            // non-null, possibly partly filled set.
            try
            {
                // creates an instance of the dataset
                ds = new DataSet();

                // The table is looked up into dt but never returned; the caller reads it from the
                // DataSet by name.
                DataTable dt;

                // instantiate the oledb command class
                OleDbCommand oledbCmd = new OleDbCommand();

                // refresh the data adapter
                // clear resources if some other dta was previously inserted
                _accessDataAdapter = null;

                // instantiate the data adapter
                _accessDataAdapter = new OleDbDataAdapter();

                // No explicit Open is done here; Fill and FillSchema open the connection and
                // restore its closed state afterwards.
                oledbCmd.CommandText = selectString;
                oledbCmd.Connection = _accessConnection;

                // sets the select command property for the data adapter
                _accessDataAdapter.SelectCommand = oledbCmd;

                // this is necessary for proper assigning of values
                // otherwise dataadapter will name it stupidly
                _accessDataAdapter.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] { new System.Data.Common.DataTableMapping("Table", table) });

                // retrieve schema for the datatable
                _accessDataAdapter.FillSchema(ds, SchemaType.Source, table);

                // fills the data adapter by calling the fill command
                _accessDataAdapter.Fill(ds);

                // stores the fully filled datatable in memroty by assigning it to a new datatable variable
                dt = ds.Tables[table];
            }
            catch (OleDbException acex)
            {
                // Only OleDbException is logged and swallowed; any other exception propagates to
                // the caller.
                logger.ErrorException("OleDB Exception", acex);
            }

            // passes the fully filled dataset
            return ds;
        }

        #endregion Methods
    }
}

// Stand-in for CFrontDotNet, Microsoft's C/FRONT .NET client of a Navision database server.
// No server here: the database is one XML file holding a DataSet with its schema. The DataSet's
// name is the company; each table and column carries its Navision number ("No") and each column
// its NavisionFieldType ("Type") as extended properties; a table's primary key is its Navision key.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Microsoft.Navision.CFront
{
    /// <summary>
    /// Imitates the C/FRONT client over an in-memory DataSet loaded from, and saved back to, an XML
    /// file. Table handles and record handles come from one shared counter. They index DataTables
    /// and detached DataRows, and fields are found by their "No" property. FindRecord copies the
    /// first or last filtered row, in primary-key order, into a record. EndWriteTransaction writes
    /// the whole DataSet back to the file.
    /// </summary>
    public class CFrontDotNet
    {
        private class TableHandle
        {
            public DataTable Table;
            public readonly Dictionary<DataColumn, object> Filters = new Dictionary<DataColumn, object>();
        }

        private readonly Dictionary<int, TableHandle> _tables = new Dictionary<int, TableHandle>();
        private readonly Dictionary<int, DataRow> _records = new Dictionary<int, DataRow>();
        private int _lastHandle;
        private bool _allowRecordNotFound;
        private DataSet _database;
        private string _fileName;

        public static NavisionDriverType DriverType { get; set; }

        public void ConnectServerAndOpenDatabase(string serverName, NavisionNetType netType, string databaseName, int cacheSize,
            bool useCommitCache, bool useWindowsAuthentication, string user, string password)
        {
            _database = new DataSet();
            _database.ReadXml(databaseName, XmlReadMode.ReadSchema);
            _database.AcceptChanges();
            _fileName = databaseName;
        }

        public void OpenCompany(string companyName)
        {
            if (companyName != _database.DataSetName)
                throw new InvalidOperationException(string.Format("The company {0} does not exist.", companyName));
        }

        public void CloseCompany()
        {
        }

        public void CloseDatabase()
        {
            _database = null;
        }

        /// <summary>
        /// The error argument is ignored in this stub: any call only lets the next FindRecord
        /// return false instead of throwing.
        /// </summary>
        public void Allow(NavisionAllowedError error)
        {
            _allowRecordNotFound = true;
        }

        public void BeginWriteTransaction()
        {
            _database.AcceptChanges();
        }

        public void EndWriteTransaction()
        {
            _database.AcceptChanges();
            _database.WriteXml(_fileName, XmlWriteMode.WriteSchema);
        }

        public void AbortWriteTransaction()
        {
            _database.RejectChanges();
        }

        public int NextTable(int tableNo)
        {
            return _database.Tables.Cast<DataTable>().Select(t => Number(t.ExtendedProperties)).Where(n => n > tableNo).DefaultIfEmpty().Min();
        }

        public int OpenTable(int tableNo)
        {
            var table = _database.Tables.Cast<DataTable>().Single(t => Number(t.ExtendedProperties) == tableNo);
            _tables.Add(++_lastHandle, new TableHandle { Table = table });
            return _lastHandle;
        }

        public void CloseTable(int tableHandle)
        {
            _tables.Remove(tableHandle);
        }

        public string TableName(int tableHandle)
        {
            return _tables[tableHandle].Table.TableName;
        }

        public int[] GetCurrentKey(int tableHandle)
        {
            return _tables[tableHandle].Table.PrimaryKey.Select(c => Number(c.ExtendedProperties)).ToArray();
        }

        public int NextField(int tableHandle, int fieldNo)
        {
            return _tables[tableHandle].Table.Columns.Cast<DataColumn>().Select(c => Number(c.ExtendedProperties)).Where(n => n > fieldNo).DefaultIfEmpty().Min();
        }

        public string FieldName(int tableHandle, int fieldNo)
        {
            return Field(tableHandle, fieldNo).ColumnName;
        }

        public NavisionFieldType FieldType(int tableHandle, int fieldNo)
        {
            return TypeOf(Field(tableHandle, fieldNo));
        }

        /// <summary>
        /// Empty in this stub, so FlowFields are never calculated, unlike the real call, which
        /// fills them into the record.
        /// </summary>
        public void CalcFields(int tableHandle, int recordHandle, int[] fieldNoArray)
        {
        }

        public void CalcSums(int tableHandle, int recordHandle, int[] fieldNoArray)
        {
        }

        public int AllocRecord(int tableHandle)
        {
            _records.Add(++_lastHandle, _tables[tableHandle].Table.NewRow());
            InitRecord(tableHandle, _lastHandle);
            return _lastHandle;
        }

        public void FreeRecord(int recordHandle)
        {
            _records.Remove(recordHandle);
        }

        public void InitRecord(int tableHandle, int recordHandle)
        {
            foreach (DataColumn column in _tables[tableHandle].Table.Columns)
                _records[recordHandle][column] = column.DataType == typeof(string) ? "" : Activator.CreateInstance(column.DataType);
        }

        public void SetFieldData(int tableHandle, int recordHandle, int fieldNo, NavisionFieldType fieldType, byte[] data)
        {
            var column = Field(tableHandle, fieldNo);
            _records[recordHandle][column] = NavisionValue.Decode(TypeOf(column), Encoding.UTF8.GetString(data));
        }

        public NavisionValue GetFieldData(int tableHandle, int recordHandle, int fieldNo)
        {
            var column = Field(tableHandle, fieldNo);
            return NavisionValue.Create(TypeOf(column), _records[recordHandle][column]);
        }

        /// <summary>
        /// This stub keeps one exact value per field and matches rows by equality. Navision filter
        /// expressions such as ranges or wildcards are not understood.
        /// </summary>
        public void SetFilter(int tableHandle, int fieldNo, string value)
        {
            var column = Field(tableHandle, fieldNo);
            var filters = _tables[tableHandle].Filters;
            if (string.IsNullOrEmpty(value))
                filters.Remove(column);
            else
                filters[column] = NavisionValue.Decode(TypeOf(column), value);
        }

        public int RecordCount(int tableHandle)
        {
            return Filtered(tableHandle).Count();
        }

        public bool FindRecord(int tableHandle, int recordHandle, string searchMethod)
        {
            var allowed = _allowRecordNotFound;
            _allowRecordNotFound = false;

            var rows = Filtered(tableHandle).ToList();
            if (rows.Count == 0)
            {
                if (allowed)
                    return false;
                throw new InvalidOperationException(string.Format("The {0} does not exist.", TableName(tableHandle)));
            }

            _records[recordHandle].ItemArray = (searchMethod == "+" ? rows.Last() : rows.First()).ItemArray;
            return true;
        }

        public bool InsertRecord(int tableHandle, int recordHandle)
        {
            var table = _tables[tableHandle].Table;
            table.Rows.Add(_records[recordHandle].ItemArray);
            return true;
        }

        public bool ModifyRecord(int tableHandle, int recordHandle)
        {
            var table = _tables[tableHandle].Table;
            var record = _records[recordHandle];
            var row = table.Rows.Find(table.PrimaryKey.Select(c => record[c]).ToArray());
            if (row == null)
                throw new InvalidOperationException(string.Format("The {0} does not exist.", table.TableName));

            row.ItemArray = record.ItemArray;
            return true;
        }

        private IEnumerable<DataRow> Filtered(int tableHandle)
        {
            var handle = _tables[tableHandle];
            var sort = string.Join(",", handle.Table.PrimaryKey.Select(c => "[" + c.ColumnName + "]"));
            return handle.Table.Select(null, sort).Where(row => handle.Filters.All(f => row[f.Key].Equals(f.Value)));
        }

        private DataColumn Field(int tableHandle, int fieldNo)
        {
            return _tables[tableHandle].Table.Columns.Cast<DataColumn>().Single(c => Number(c.ExtendedProperties) == fieldNo);
        }

        private static NavisionFieldType TypeOf(DataColumn column)
        {
            return (NavisionFieldType) Enum.Parse(typeof(NavisionFieldType), (string) column.ExtendedProperties["Type"]);
        }

        private static int Number(PropertyCollection properties)
        {
            return int.Parse((string) properties["No"]);
        }
    }
}

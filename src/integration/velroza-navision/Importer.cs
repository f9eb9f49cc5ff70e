/*
 * Writes an order XML document into Navision tables inside one write transaction and returns the
 * sales header's "No.", or null when no sales header is read. The XML becomes a DataSet whose
 * NameMapping, Reference, RequiredItem and Series tables steer the import instead of being
 * written: they translate names, carry field values from earlier records into later ones, list
 * records that must already exist, and name number series for generated fields. Open must precede
 * Import and AddXsltExtensions, because it creates the helper both use. Tables are written in
 * document order, so a table that feeds reference values or sales lines must come before the
 * tables that read them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using log4net;

namespace Selletec.ErpLink.Navision
{
	public class Importer : IImporter
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(Importer));
		/// <summary>
		/// These control tables are never written to Navision; Process skips them by
		/// case-insensitive name.
		/// </summary>
		private static readonly string[] _ignoredTables = new[] { REFERENCE_TABLE, REQUIRED_ITEM_TABLE, NAME_MAPPING_TABLE, SERIES_TABLE };
		private const string REFERENCE_TABLE = "Reference";
		private const string REQUIRED_ITEM_TABLE = "RequiredItem";
		private const string NAME_MAPPING_TABLE = "NameMapping";
		private const string SERIES_TABLE = "Series";
		private const string CUSTOMER_TABLE = "Customer";
		/// <summary>
		/// Columns whose names start with this prefix, in any case, carry import instructions such
		/// as the row action. GetNavisionColumnName maps them to null, so they never reach
		/// Navision.
		/// </summary>
		private const string FAKE_PREFIX = "Wmx2Nav_";

		private const string TABLE_COLUMN = "Table";
		private const string FIELD_COLUMN = "Field";
		private const string VALUE_COLUMN = "Value";
		private const string VALUE_FORMAT_COLUMN = "ValueFormat";
		private const string INNER_KEY_COLUMN = "InnerKey";
		private const string SOURCE_TABLE_COLUMN = "SourceTable";
		private const string DEST_TABLE_COLUMN = "DestTable";
		private const string SOURCE_COLUMN_COLUMN = "SourceColumn";
		private const string DEST_COLUMN_COLUMN = "DestColumn";
		private const string XML_NAME_COLUMN = "XmlName";
		private const string DB_NAME_COLUMN = "DBName";
		private const string ORDER_NUMBER_COLUMN = "No.";
		private const string SERIES_CODE_COLUMN = "Code";
		private const string DOCUMENT_NO_COLUMN = "Document No.";
		private const string PURCHASE_ORDER_NO_COLUMN = "Purchase_Order_No.";
		private const string PURCHASE_ORDER_LINE_NO_COLUMN = "Purch._Order_Line_No.";
		private const string SAVE_CUSTOMER_NO_COLUMN = FAKE_PREFIX + "SaveCustomerNo";
		private const string ACTION_COLUMN = FAKE_PREFIX + "RowAction";

		public bool IsXsltExtensionsExists
		{
			get
			{
				return true;
			}
		}

		private readonly NavisionProvider _provider;
		private readonly TableNames _tableNames;
		/// <summary>
		/// Holds the sales lines of the current import, keyed by their Navision "Line No.".
		/// ProcessBackReferences later writes their purchase data back, and the dictionary is
		/// cleared after every Import.
		/// </summary>
		private readonly Dictionary<string, ProductInfo> _lines;
		private NavisionHelper _helper;

		private DataSet _dataSet;
		private DataTable _referenceTable;
		private DataTable _requiredItemTable;
		private DataTable _nameMapping;
		private DataTable _seriesTable;
		private string _orderNumber;

		public Importer(NavisionProvider provider, TableNames tableNames)
		{
			if( provider == null )
				throw new ArgumentNullException("provider");

			if( tableNames == null )
				throw new ArgumentNullException("tableNames");

			_provider = provider;
			_tableNames = tableNames;
			_lines = new Dictionary<string, ProductInfo>();
		}

		public void Open()
		{
			_provider.Open();
			_helper = new NavisionHelper(_provider);
		}

		public void Close()
		{
			_provider.Close();
		}

		public string Import(XmlDocument order)
		{
			if( order == null )
				throw new ArgumentNullException("order");

			// The XML is read before the transaction starts, so a malformed document fails without
			// opening one.
			InitializeData(order);

			_log.Debug("Begin transaction");
			_provider.BeginWriteTransaction();
			try
			{
				// Reset on each call, so an order without a sales header returns null instead of
				// the previous call's number.
				_orderNumber = null;
				Process();

				_log.Debug("Commit transaction");
				_provider.EndWriteTransaction();
				return _orderNumber;
			}
			catch
			{
				_log.Info("Rollback changes");
				_provider.AbortWriteTransaction();
				throw;
			}
			finally
			{
				// Cleared on success and on failure, so sales lines never carry over into the next
				// order.
				_lines.Clear();
			}
		}

		public void AddXsltExtensions(XsltArgumentList argumentList)
		{
			argumentList.AddExtensionObject(TransformationExtension.Namespace, new TransformationExtension(_helper));
		}

		private void InitializeData(IXPathNavigable order)
		{
			_dataSet = ReadDataSet(order);
			// Absent control tables are replaced by empty tables kept outside the DataSet, so
			// later Select calls still work. Series may stay null, which SetSeriesFields and
			// GetSeriesCode check.
			_nameMapping = _dataSet.Tables[NAME_MAPPING_TABLE] ?? new DataTable(NAME_MAPPING_TABLE);
			_referenceTable = _dataSet.Tables[REFERENCE_TABLE] ?? new DataTable(REFERENCE_TABLE);
			_requiredItemTable = _dataSet.Tables[REQUIRED_ITEM_TABLE] ?? new DataTable(REQUIRED_ITEM_TABLE);
			_seriesTable = _dataSet.Tables[SERIES_TABLE];

			// Adds absent columns, because a Select filter naming a missing column would throw.
			FixTablesStructure();
		}

		private static DataSet ReadDataSet(IXPathNavigable order)
		{
			DataSet result = new DataSet();
			XPathNavigator navigator = order.CreateNavigator();
			if( navigator == null )
				throw new InvalidOperationException("Wrong order document: navigator is a null reference");

			using( XmlReader reader = navigator.ReadSubtree() )
				result.ReadXml(reader);

			return result;
		}

		private void Process()
		{
			// Every required record is checked before any table is written; the first missing one
			// aborts the import.
			foreach( DataRow row in _requiredItemTable.Rows )
			{
				string rowValue = (string)row[VALUE_COLUMN];
				string tableName = GetNavisionTableName((string)row[TABLE_COLUMN]);
				string fieldName = GetNavisionColumnName((string)row[FIELD_COLUMN]);

				if( !_helper.RecordExists(tableName, fieldName, rowValue) )
					throw new RequiredRecordNotFoundException(
						string.Format(
							"Record with [{1}] = '{2}' in '{0}' table not found",
							tableName,
							fieldName,
							rowValue
						)
					);
			}

			// Order matters here: StoreParentValues saves reference values while a source table is
			// written, and SetChildValues and GetColumnValue read them for later tables.
			foreach( DataTable table in _dataSet.Tables )
			{
				if( IsIgnoredTable(table) )
					continue;

				_log.Debug(string.Format("Process table {0}", table.TableName));
				ProcessTable(table);
			}
			// Runs last, after both the sales lines and their purchase lines have been seen.
			ProcessBackReferences();
		}


		private void ProcessBackReferences()
		{
			_log.Debug("Write purchase order info");

			// One record buffer is reused for every sales line. It is freed, and the table closed,
			// even when a lookup fails.
			int tableHandle = _helper.OpenTable(GetNavisionTableName(_tableNames.SalesLine));
			int recordHandle = _provider.AllocRecord(tableHandle);

			try
			{
				foreach( ProductInfo info in _lines.Values )
				{
					// Only sales lines matched by a purchase line in StorePurchaseOrderLineData
					// have purchase data; the rest are skipped.
					if( info.SalesLineKey == null || info.PurchaseOrderNo == null )
						continue;

					PrimaryKeyInfo key = info.SalesLineKey;
					// Finds the sales line again by the key saved when it was imported.
					if( !_helper.GetRecord(tableHandle, recordHandle, key.Fields, key.Values) )
						throw new ApplicationException("Could not find record");


					_log.Debug(
						string.Format(
							"Set [{0}].[{1}] = '{2}'",
							GetNavisionTableName(_tableNames.SalesLine),
							GetNavisionColumnName(PURCHASE_ORDER_NO_COLUMN),
							info.PurchaseOrderNo
						)
					);

					_helper.SetField(tableHandle, recordHandle, GetNavisionColumnName(PURCHASE_ORDER_NO_COLUMN), info.PurchaseOrderNo);

					_log.Debug(
						string.Format(
							"Set [{0}].[{1}] = '{2}'",
							GetNavisionTableName(_tableNames.SalesLine),
							GetNavisionColumnName(PURCHASE_ORDER_LINE_NO_COLUMN),
							info.PurchaseLineNo
						)
					);
					_helper.SetField(tableHandle, recordHandle, GetNavisionColumnName(PURCHASE_ORDER_LINE_NO_COLUMN), info.PurchaseLineNo);

					_log.Debug("Save changes");
					_provider.ModifyRecord(tableHandle, recordHandle);
				}
			}
			finally
			{
				_provider.FreeRecord(recordHandle);
				_provider.CloseTable(tableHandle);
			}
		}

		private static bool IsIgnoredTable(DataTable table)
		{
			return Array.Exists(_ignoredTables, item => item.Equals(table.TableName, StringComparison.OrdinalIgnoreCase));
		}

		private void FixTablesStructure()
		{
			AddColumns(_referenceTable, new []{
				DEST_TABLE_COLUMN,
				DEST_COLUMN_COLUMN,
				SOURCE_TABLE_COLUMN,
				SOURCE_COLUMN_COLUMN,
				INNER_KEY_COLUMN,
				VALUE_COLUMN,
				VALUE_FORMAT_COLUMN
			});

			AddColumns(_nameMapping, new[] {
				XML_NAME_COLUMN,
				DB_NAME_COLUMN
			});
		}

		private void ProcessTable(DataTable table)
		{
			string navTableName = GetNavisionTableName(table.TableName);
			int tableHandle = _helper.OpenTable(navTableName);

			try
			{
				// Key fields come from XML columns whose names end in "-"; they are resolved once
				// per table and shared by all its rows.
				NavisionField[] keyFields = GetKeyFields(table, tableHandle);
				foreach( DataRow row in table.Rows )
				{
					ImportRecord(tableHandle, row, keyFields);
				}
			}
			finally
			{
				_provider.CloseTable(tableHandle);
			}
		}

		private void ImportRecord(int tableHandle, DataRow row, NavisionField[] keyFields)
		{
			// Without marked key columns, the record is looked up by the table's primary key.
			if( keyFields.Length == 0 )
				keyFields = _helper.GetPrimaryKey(tableHandle);

			string[] values = GetValues(keyFields, row);

			int recordHandle = _provider.AllocRecord(tableHandle);
			try
			{
				// The lookup decides between insert and update. With CreateUpdate, a missing
				// record is inserted and an existing one modified. With None, a missing record is
				// skipped, while an existing one is left unsaved but still feeds references and
				// order data.
				bool recordIsNew = !_helper.GetRecord(tableHandle, recordHandle, keyFields, values);
				RowAction action = GetRowAction(row);

				if( recordIsNew && action == RowAction.None )
				{
					_log.Debug("Record not exists, insert not allowed.");
					return;
				}

				bool modifyEnabled = recordIsNew || action == RowAction.CreateUpdate;

				// A new record gets a freshly generated key; an existing one keeps the values used
				// to find it. Sales lines save this key for ProcessBackReferences.
				PrimaryKeyInfo keyInfo = (recordIsNew ? InitRecord(recordHandle, row, tableHandle) : new PrimaryKeyInfo(keyFields, values));
				// The XML value of the first key field selects which Reference rows belong to this
				// row.
				string innerKeyValue = keyFields.Length > 0 ? row[GetXmlColumnName(row.Table, keyFields[0].Name)].ToString() : null;

				// Child values are set first, so the row's own columns, written next by
				// SetColumns, take precedence.
				if( modifyEnabled && innerKeyValue != null )
					SetChildValues(row.Table.TableName, tableHandle, recordHandle, innerKeyValue);

				if( modifyEnabled )
					SetColumns(tableHandle, recordHandle, row);

				// Runs after the columns are set, so it sees this row's data, but not the fields
				// that SetSeriesFields fills later.
				if( innerKeyValue != null )
					StoreParentValues(row, tableHandle, recordHandle, innerKeyValue);

				// XML table names are compared here. The line checks match by prefix, so several
				// line tables can share one name start.
				if( row.Table.TableName == _tableNames.SalesHeader )
					_orderNumber = _helper.GetFieldData(tableHandle, recordHandle, ORDER_NUMBER_COLUMN).ToString();
				else if( row.Table.TableName.StartsWith(_tableNames.SalesLine) )
				{
					string lineNo = _helper.GetFieldData(tableHandle, recordHandle, "Line No.").ToString();
					// Add throws on a repeated "Line No.", which rolls back the whole import.
					_lines.Add(lineNo, new ProductInfo(keyInfo));
				}
				else if( row.Table.TableName.StartsWith(_tableNames.PurchaseLine) )
					StorePurchaseOrderLineData(tableHandle, recordHandle);
				else if( row.Table.TableName == CUSTOMER_TABLE )
					TrySaveCustomerNumber(recordHandle, row, tableHandle);

				if( recordIsNew )
				{
					// Series fields are filled only for new records, just before the insert.
					SetSeriesFields(row.Table.TableName, tableHandle, recordHandle);
					_log.Debug("Insert record");
					_provider.InsertRecord(tableHandle, recordHandle);
				}
				else if( modifyEnabled )
				{
					_log.Debug("Modify record");
					_provider.ModifyRecord(tableHandle, recordHandle);
				}
				else
				{
					_log.Debug("Record exists, modification not allowed.");
				}
			}
			finally
			{
				_provider.FreeRecord(recordHandle);
			}
		}

		private static RowAction GetRowAction(DataRow row)
		{
			// A missing or empty action column means CreateUpdate. Any other text must name a
			// RowAction member, ignoring case, or Enum.Parse throws.
			if (!row.Table.Columns.Contains(ACTION_COLUMN))
				return RowAction.CreateUpdate;

			string actionValue = row[ACTION_COLUMN] as string;
			if (string.IsNullOrEmpty(actionValue))
				return RowAction.CreateUpdate;

			return (RowAction)Enum.Parse(typeof(RowAction), actionValue, true);
		}

		private void StorePurchaseOrderLineData(int tableHandle, int recordHandle)
		{
			// "Sales Order Line No." links this purchase line to a sales line of this import;
			// lines without a match are ignored.
			string purchaseOrderNo = _helper.GetFieldData(tableHandle, recordHandle, DOCUMENT_NO_COLUMN).ToString();
			string purchaseOrderLineNo = _helper.GetFieldData(tableHandle, recordHandle, "Line No.").ToString();
			string salesOrderLineNo = _helper.GetFieldData(tableHandle, recordHandle, "Sales Order Line No.").ToString();

			ProductInfo info;
			if( !_lines.TryGetValue(salesOrderLineNo, out info) )
				return;

			info.PurchaseOrderNo = purchaseOrderNo;
			info.PurchaseLineNo = purchaseOrderLineNo;
		}

		private void TrySaveCustomerNumber(int recordHandle, DataRow row, int tableHandle)
		{
			if( !row.Table.Columns.Contains(SAVE_CUSTOMER_NO_COLUMN) )
				return;

			// A DBNull cell gives null here, so nothing is sent.
			string idCustomer = row[SAVE_CUSTOMER_NO_COLUMN] as string;
			if( idCustomer == null )
				return;

			string customerNumber = _helper.GetFieldData(tableHandle, recordHandle, ORDER_NUMBER_COLUMN).ToString();

			_log.Info(string.Format("Save customer number '{0}' to contact '{1}'", customerNumber, idCustomer));
			ServiceAgent.Current.SaveCustomerNumber(idCustomer, customerNumber);
		}

		private void SetSeriesFields(string tableName, int tableHandle, int recordHandle)
		{
			if( _seriesTable == null )
				return;

			// Series rows whose PrimaryKey is null or '0' describe non-key fields, and each draws
			// a new number from its series.
			DataRow[] seriesRows = _seriesTable.Select(string.Format("Table='{0}' AND ( PrimaryKey IS NULL OR PrimaryKey='0' )", tableName));
			foreach( DataRow seriesRow in seriesRows )
			{
				string seriesValue = _helper.GenerateValueBySeries((string)seriesRow[SERIES_CODE_COLUMN]);
				string fieldName = seriesRow[FIELD_COLUMN] as string;

				if( fieldName != null )
				{
					_log.Debug(string.Format("Set [{0}].[{1}] = '{2}'", tableName, fieldName, seriesValue));
					_helper.SetField(tableHandle, recordHandle, GetNavisionColumnName(fieldName), seriesValue);
				}
			}
		}

		private PrimaryKeyInfo InitRecord(int recordHandle, DataRow row, int tableHandle)
		{
			_log.Debug("Init new record");
			// Key values given in the XML are passed to the helper, which returns last values for
			// the key; GenerateNewPrimaryKey then derives the new key from them.
			NavisionField[] primaryKeyFields = _helper.GetPrimaryKey(tableHandle);
			object[] lastValues = new object[primaryKeyFields.Length];
			for( int i = 0; i < primaryKeyFields.Length; i++ )
			{
				string xmlColumn = GetXmlColumnName(row.Table, primaryKeyFields[i].Name);
				if( row.Table.Columns.Contains(xmlColumn) )
					lastValues[i] = GetColumnValue(row, xmlColumn);
			}

			lastValues = _helper.GetLastValues(GetNavisionTableName(row.Table.TableName), primaryKeyFields, lastValues);
			GenerateNewPrimaryKey(row, primaryKeyFields, lastValues);
			_provider.InitRecord(tableHandle, recordHandle);

			for( int i = 0; i < primaryKeyFields.Length; i++ )
			{
				_log.Debug(string.Format("Set [{0}].[{1}] = '{2}'", row.Table.TableName, primaryKeyFields[i].Name, lastValues[i]));
				// The key fields are written only after the provider's InitRecord call on the
				// buffer.
				_provider.SetFieldData(tableHandle, recordHandle, primaryKeyFields[i], lastValues[i]);
			}

			return new PrimaryKeyInfo(primaryKeyFields, lastValues);
		}

		private void GenerateNewPrimaryKey(DataRow row, NavisionField[] primaryKeyFields, object[] values)
		{
			// Each key field takes, by priority, a value from a series with PrimaryKey='1', the
			// row's own XML value, or the last value plus one. For example, a last "20000" becomes
			// "20001", while a non-numeric "SO-7" stays as it is.
			for( int i = 0; i < primaryKeyFields.Length; i++ )
			{
				string xmlColumn = GetXmlColumnName(row.Table, primaryKeyFields[i].Name);
				string seriesCode = GetSeriesCode(row.Table.TableName, xmlColumn);

				if( seriesCode != null )
				{
					values[i] = _helper.GenerateValueBySeries(seriesCode);
				}
				else if( row.Table.Columns.Contains(xmlColumn) )
				{
					values[i] = GetColumnValue(row, xmlColumn);
				}
				else
				{
					string strValue = values[i].ToString();
					try
					{
						int intValue = int.Parse(strValue);
						values[i] = (intValue + 1).ToString();
					}
					catch( FormatException )
					{
					}
				}
			}
		}

		private void StoreParentValues(DataRow row, int tableHandle, int recordHandle, string innerKeyValue)
		{
			string tableName = row.Table.TableName;

			// Selects Reference rows whose source is this XML table and whose InnerKey equals this
			// row's inner key or is null. Single quotes in the key are doubled to fit the filter
			// syntax.
			string filter = string.Format("{0}='{1}' AND ( {2}='{3}' OR {2} IS NULL )", SOURCE_TABLE_COLUMN, tableName, INNER_KEY_COLUMN, innerKeyValue.Replace("'", "''"));
			// The view is editable because stored values are written back into its rows.
			DataView view = new DataView(_referenceTable, filter, null, DataViewRowState.CurrentRows)
			                	{ AllowEdit = true };

			foreach( DataRowView referenceRow in view )
			{
				string sourceTable = (string)referenceRow[SOURCE_TABLE_COLUMN];
				string destTable = (string)referenceRow[DEST_TABLE_COLUMN];
				string sourceColumn = GetNavisionColumnName((string)referenceRow[SOURCE_COLUMN_COLUMN]);
				string destColumn = GetNavisionColumnName((string)referenceRow[DEST_COLUMN_COLUMN]);

				string sourceValue;
				try
				{
					sourceValue = _helper.GetFieldData(tableHandle, recordHandle, sourceColumn).ToString();
				}
				catch(NavisionException ex)
				{
					_log.DebugFormat("Can't store reference for [{0}].[{1}]: {2}", sourceColumn, destTable, ex.Message);
					continue;
				}

				sourceValue = PrepareReferenceValue(referenceRow, sourceValue);

				// For another table, the value is parked in the Reference row for SetChildValues
				// or GetColumnValue to apply later. For this same table, it is copied straight
				// into the current record.
				if( !string.Equals(destTable, sourceTable, StringComparison.OrdinalIgnoreCase) )
				{
					_log.Debug(
						string.Format(
							"Store value from [{0}]='{1}' for [{2}].[{3}] with innerKey={4}",
							sourceColumn,
							sourceValue,
							destTable,
							destColumn,
							innerKeyValue
						)
					);
					referenceRow[VALUE_COLUMN] = sourceValue;
					continue;
				}

				_log.Debug(
					string.Format(
						"Set field [{0}]='{1}' from field [{2}] with innerKey={3}",
						destColumn,
						sourceValue,
						sourceColumn,
						innerKeyValue
					)
				);

				_helper.SetField(tableHandle, recordHandle, destColumn, sourceValue);
			}
		}

		private static string PrepareReferenceValue(DataRowView referenceRow, string value)
		{
			// ValueFormat is a composite format string with the value as {0}; for example,
			// "{0}-01" turns "SO1001" into "SO1001-01".
			string format = referenceRow[VALUE_FORMAT_COLUMN] != DBNull.Value ? (string)referenceRow[VALUE_FORMAT_COLUMN] : null;
			if( format == null )
				return value;

			return string.Format(format, value);
		}

		private void SetChildValues(string tableName, int tableHandle, int recordHandle, string innerKeyValue)
		{
			string filter = string.Format("{0}='{1}' AND ( {2}='{3}' OR {2} IS NULL )", DEST_TABLE_COLUMN, tableName, INNER_KEY_COLUMN, innerKeyValue.Replace("'", "''"));

			foreach( DataRow referenceRow in _referenceTable.Select(filter) )
			{
				// Skips rows whose Value no earlier record has filled yet.
				if( referenceRow[VALUE_COLUMN] == DBNull.Value )
					continue;

				string destColumn = GetNavisionColumnName((string)referenceRow[DEST_COLUMN_COLUMN]);
				string value = (string)referenceRow[VALUE_COLUMN];

				_log.Debug(
					string.Format(
						"Set child field [{0}]='{1}' for table {2} with innerKey={3}",
						destColumn,
						value,
						tableName,
						innerKeyValue
					)
				);
				_helper.SetField(tableHandle, recordHandle, destColumn, value);
			}
		}

		private string[] GetValues(IEnumerable<NavisionField> fields, DataRow row)
		{
			List<string> list = new List<string>();
			foreach( NavisionField field in fields )
			{
				string dataColumn = GetXmlColumnName(row.Table, field.Name);
				string val = GetColumnValue(row, dataColumn);
				list.Add(val);
			}
			return list.ToArray();
		}

		private NavisionField[] GetKeyFields(DataTable dataTable, int tableHandle)
		{
			List<NavisionField> keyFields = new List<NavisionField>(2);

			foreach( DataColumn column in dataTable.Columns )
			{
				string name = column.ColumnName;
				// A trailing "-" marks a lookup key column; GetNavisionColumnName strips the mark.
				if( name.EndsWith("-") )
					keyFields.Add(_helper.GetField(tableHandle, GetNavisionColumnName(column.ColumnName)));
			}

			return keyFields.ToArray();
		}

		private void SetColumns(int tableHandle, int recordHandle, DataRow row)
		{
			string navTableName = GetNavisionTableName(row.Table.TableName);
			foreach( DataColumn column in row.Table.Columns )
			{
				string navColumnName = GetNavisionColumnName(column.ColumnName);
				// Instruction columns map to null and empty cells give null, so neither is
				// written. Key columns are written too, without their "-".
				if( navColumnName == null )
					continue;

				string value = GetColumnValue(row, column.ColumnName);
				if( value == null )
					continue;

				_log.Debug(string.Format("Set [{0}].[{1}] = '{2}'", navTableName, navColumnName, value));
				_helper.SetField(tableHandle, recordHandle, navColumnName, value);
			}
		}

		private string GetColumnValue(DataRow row, string columnName)
		{
			object value = row.IsNull(columnName) ? null : row[columnName];
			string result = value == null || value == DBNull.Value ? null : value.ToString();

			// A Reference row for this table whose DestColumn equals the XML column name overrides
			// the cell when its InnerKey equals the cell's own value or is null; a null cell is
			// matched as ''. The last match wins, and a match whose Value is still DBNull gives an
			// empty string.
			string filter = string.Format("{0}='{1}' AND {2}='{3}' AND ( {4}='{5}' OR {4} IS NULL )", DEST_TABLE_COLUMN, row.Table.TableName, DEST_COLUMN_COLUMN, columnName, INNER_KEY_COLUMN, value == null ? "" : value.ToString().Replace("'", "''"));
			DataRow[] matches = _referenceTable.Select(filter);
			if( matches.Length > 0 )
				result = matches[matches.Length - 1][VALUE_COLUMN].ToString();

			return result;
		}

		private string GetXmlColumnName(DataTable table, string navisionName)
		{
			// A mapping is used only when exactly one row matches. Otherwise spaces become
			// underscores, and if no such column exists the key form with "-" is assumed: "Sell-to
			// Customer No." gives "Sell-to_Customer_No." or "Sell-to_Customer_No.-".
			DataRow[] matches = _nameMapping.Select(string.Format("{0}='{1}'", DB_NAME_COLUMN, navisionName));
			if( matches.Length == 1 )
				return (string)matches[0][XML_NAME_COLUMN];

			string withUnderscores = navisionName.Replace(" ", "_");
			if( table.Columns.Contains(withUnderscores) )
				return withUnderscores;

			return withUnderscores + "-";
		}

		private string GetNavisionTableName(string tableName)
		{
			DataRow[] matches = _nameMapping.Select(string.Format("{0}='{1}'", XML_NAME_COLUMN, tableName));

			if( matches.Length == 1 )
				return (string)matches[0][DB_NAME_COLUMN];

			// Without exactly one mapping row, underscores become spaces: "Sales_Header" gives
			// "Sales Header".
			return tableName.Replace("_", " ");
		}

		private string GetNavisionColumnName(string columnName)
		{
			if (columnName.StartsWith(FAKE_PREFIX, StringComparison.OrdinalIgnoreCase))
				return null;

			// The mapping lookup uses the full XML name, including any "-". The fallback then
			// turns underscores into spaces and drops the "-", so "No.-" gives "No.".
			DataRow[] matches = _nameMapping.Select(string.Format("{0}='{1}'", XML_NAME_COLUMN, columnName));

			if (matches.Length == 1)
				return (string)matches[0][DB_NAME_COLUMN];

			columnName = columnName.Replace("_", " ");
			if( !columnName.EndsWith("-") )
				return columnName;

			return columnName.Substring(0, columnName.Length - 1);
		}

		private string GetSeriesCode(string table, string field)
		{
			if( _seriesTable == null )
				return null;

			DataRow[] seriesSources = _seriesTable.Select(string.Format("Table='{0}' AND Field='{1}' AND PrimaryKey='1'", table, field));
			// A key field draws from a series only when exactly one Series row with PrimaryKey='1'
			// matches the XML table and column.
			if( seriesSources.Length != 1 )
				return null;

			return (string)seriesSources[0][SERIES_CODE_COLUMN];
		}

		private static void AddColumns(DataTable table, IEnumerable<string> columnNames)
		{
			foreach (string column in columnNames)
			{
				// DataColumnCollection.Add with only a name creates a string column.
				if (!table.Columns.Contains(column))
					table.Columns.Add(column);
			}
		}
	}
}

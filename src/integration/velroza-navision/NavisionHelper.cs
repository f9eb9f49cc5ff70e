/*
 * Provides name-based table and field operations on top of a NavisionProvider, which works only
 * with numbers and handles. The constructor opens every table once to build a case-insensitive map
 * from table name to table number. Later calls resolve names through that map and through a scan
 * of the table's fields, then filter, find, read or write records. Methods that open a table or
 * allocate a record release them in finally blocks; methods that take a handle leave it with the
 * caller. Filters set on a table handle stay there until ResetFilter clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using log4net;

namespace Selletec.ErpLink.Navision
{
    public class NavisionHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NavisionHelper));
        /// <summary>
        /// Every FindRecord call in this class passes this search method, which is named for the
        /// last record.
        /// </summary>
        private const string SEARCH_METHOD_LAST_RECORD = "+";

        private readonly NavisionProvider _provider;
        /// <summary>
        /// Case-insensitive map from table name to table number. The constructor fills it once and
        /// nothing updates it later, so a table added after construction is not found.
        /// </summary>
        private readonly Hashtable _tablesHash;

        public NavisionProvider Provider
        {
            get
            {
                return _provider;
            }
        }

        public NavisionHelper(NavisionProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            _provider = provider;
            // Building the map calls the provider at once, so the provider must already be able to
            // enumerate and open tables when the helper is constructed.
            _tablesHash = GetTablesHash();
        }

        public int OpenTable(string tableName)
        {
            // An empty or unknown name fails in GetTableNo before anything is opened. The caller
            // must close the returned handle.
            int tableNo = GetTableNo(tableName);
            return _provider.OpenTable(tableNo);
        }

        public void CloseTable(int tableHandle)
        {
            _provider.CloseTable(tableHandle);
        }

        public int GetTableNo(string tableName)
        {
            if (String.IsNullOrEmpty(tableName))
            {
                throw new ArgumentOutOfRangeException("tableName");
            }

            object tableNo = _tablesHash[tableName];
            if (tableNo == null)
            {
                throw new NavisionException(String.Format("Cannot find table with name \"{0}\".", tableName));
            }

            // The map stores boxed ints, so this cast unboxes the stored number directly.
            return (int)tableNo;            
        }

        public NavisionField GetField(int tableHandle, string fieldName)
        {
            // NextField, starting from 0, walks the table's field numbers until it returns 0.
            // Every call rescans from the start, costing one provider call per field until a match
            // is found.
            for (int fieldNo = 0; (fieldNo = _provider.NextField(tableHandle, fieldNo)) != 0;)
            {
                string name = _provider.FieldName(tableHandle, fieldNo);                
                // Matching ignores case, and the returned field carries the provider's own
                // spelling, so "series code" finds and returns "Series Code".
                if (String.Equals(name, fieldName, StringComparison.OrdinalIgnoreCase))
                {
                    return new NavisionField(name, fieldNo, _provider.FieldType(tableHandle, fieldNo));
                }
            }

            throw new NavisionException(String.Format("Cannot find column with name \"{0}\".", fieldName));
        }

        public void SetField(int tableHandle, int recordHandle, string fieldName, string value)
        {
            try
            {
                NavisionField navField = GetField(tableHandle, fieldName);                
                _provider.SetFieldData(tableHandle, recordHandle, navField, value);                
            }
            catch (NavisionException ex)
            {
                // An unknown field is only logged as a warning and the value is skipped, so the
                // caller is not told that nothing was written. Other exception types still
                // propagate.
                _log.Warn(ex.Message);                
            }
        }

        public bool GetRecord(int tableHandle, int recordHandle, NavisionField[] fields, object[] values)
        {
            return GetRecord(tableHandle, recordHandle, fields, values, false);
        }

        /// <summary>
        /// Filters are applied field by field at matching indexes, so values needs at least as many
        /// entries as fields. The filters remain on the table handle after this method returns.
        /// </summary>
        public bool GetRecord(int tableHandle, int recordHandle, NavisionField[] fields, object[] values, bool writeLog)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (values[i] == null)
                {
                    // Unlike SetFilter, which skips a null value, this method treats a null value
                    // as an error.
                    throw new ApplicationException(String.Format("Filter field '{0}' is null", fields[i].Name));                                        
                }

                var filterValue = values[i].ToString();
                if (writeLog)
                {
                    _log.Debug(String.Format("Set filter [{0}]={1}", fields[i].Name, values[i]));
                }                   
                _provider.SetFilter(tableHandle, fields[i], filterValue);
            }

            // Checking the count first returns false for an empty filtered set without calling
            // FindRecord.
            if (_provider.RecCount(tableHandle) == 0)
            {
                return false;
            }

            return _provider.FindRecord(tableHandle, recordHandle, SEARCH_METHOD_LAST_RECORD);
        }

        /// <summary>
        /// Returns the listed fields' values from the record found by the last-record search, as
        /// the provider's GetFieldData returns them. When nothing matches it returns an array of
        /// boxed int zeros of the same length, so callers must handle both cases.
        /// </summary>
        public object[] GetLastValues(string tableName, NavisionField[] fields, object[] filterValues)
        {
            int tableHandle = OpenTable(tableName);                       
            var recordHandle = _provider.AllocRecord(tableHandle);

            try
            {
                _log.Debug("Last record search");

                SetFilter(tableHandle, fields, filterValues);
                // This is set right before FindRecord, whose false result is then handled as the
                // not-found case below.
                _provider.AllowRecordNotFound();

                if (_provider.FindRecord(tableHandle, recordHandle, SEARCH_METHOD_LAST_RECORD))
                {
                    var values = new List<object>();

                    foreach (var field in fields)
                    {
                        var value = _provider.GetFieldData(tableHandle, recordHandle, field.Number);
                        _log.Debug(String.Format("Last value of [{0}] = '{1}'", field.Name, value));
                        values.Add(value);
                    }

                    return values.ToArray();
                }

                // not found
                var emptyValues = new object[fields.Length];
                for (var i = 0; i < fields.Length; i++)
                {
                    emptyValues[i] = 0;
                }

                return emptyValues;
            }
            finally
            {
                // Filters are cleared on every path, including when the find throws, before the
                // record is freed and the table is closed.
                ResetFilter(tableHandle, fields);
                _provider.FreeRecord(recordHandle);
                _provider.CloseTable(tableHandle);
            }
        }

        /// <summary>
        /// Returns the next number of a series and saves it as Last No. Used on the open (Open = 1)
        /// No. Series Line for that code, found by the last-record search.
        /// </summary>
        public string GenerateValueBySeries(string seriesCode)
        {
            _log.Debug(String.Format("Generate series value by code '{0}'", seriesCode));

            var noSeriesHandle = OpenTable("No. Series Line");
            var recordHandle = _provider.AllocRecord(noSeriesHandle);                        
            var filterFields = new[] { GetField(noSeriesHandle, "Series Code"), GetField(noSeriesHandle, "Open") };

            SetFilter(noSeriesHandle, filterFields, new object[] { seriesCode, 1 });
            _provider.AllowRecordNotFound();

            if (!_provider.FindRecord(noSeriesHandle, recordHandle, SEARCH_METHOD_LAST_RECORD))
            {
                throw new ApplicationException(String.Format("Could not find [No. Series Line] record whith code '{0}'", seriesCode));
            }
            
            try
            {
                var lastNoUsed = GetField(noSeriesHandle, "Last No. Used");
                // Increment-by No. is read as text and parsed, so a non-numeric value raises
                // FormatException, which is wrapped below.
                var incrementBy = int.Parse(_provider.GetFieldData(noSeriesHandle, recordHandle, GetField(noSeriesHandle, "Increment-by No.").Number).ToString());
                var lastValue = (string)_provider.GetFieldData(noSeriesHandle, recordHandle, lastNoUsed.Number);

                string nextValue;
                // For example, if Last No. Used is blank and Starting No. is "SO0001", the method
                // returns "SO0001" and stores it. Otherwise IdGenerator.Next builds the value from
                // the last number and the increment.
                if (lastValue.Trim().Length == 0)
                {
                    _log.Debug("Used start value of series");

                    nextValue = (string)_provider.GetFieldData(noSeriesHandle, recordHandle, GetField(noSeriesHandle, "Starting No.").Number);                    
                    _provider.SetFieldData(noSeriesHandle, recordHandle, lastNoUsed, nextValue);
                }
                else
                {
                    _log.Debug(String.Format("Generate new value: {0} + {1}", lastValue, incrementBy));

                    nextValue = IdGenerator.Next(lastValue, incrementBy);
                    _provider.SetFieldData(noSeriesHandle, recordHandle, lastNoUsed, nextValue);                    
                }
                
                _log.Debug(String.Format("Series with code '{0}' updated to '{1}'", seriesCode, nextValue));

                // The new Last No. Used is saved to the database only by this ModifyRecord call.
                _provider.ModifyRecord(noSeriesHandle, recordHandle);

                return nextValue;
            }
            catch (FormatException ex)
            {
                // Format errors are wrapped here with the original kept as the inner exception;
                // other exceptions pass through unchanged.
                throw new ApplicationException(String.Format("Could not generate new value for series '{0}'", seriesCode), ex);                
            }
            finally
            {
                _provider.FreeRecord(recordHandle);
                _provider.CloseTable(noSeriesHandle);                
            }
        }

        public void SetFilter(int tableHandle, NavisionField[] fields, object[] filterValues)
        {
            for (var i = 0; i < fields.Length; i++)
            {
                // A null value skips that field and leaves any existing filter on it in place.
                // filterValues must have at least as many entries as fields.
                if (filterValues[i] != null)
                {
                    _provider.SetFilter(tableHandle, fields[i], filterValues[i].ToString());
                }
            }
        }

        public void ResetFilter(int tableHandle, NavisionField[] fields)
        {
            for (var i = 0; i < fields.Length; i++)
            {                
                // Each listed field gets an empty filter string; fields that are not listed keep
                // their filters.
                _provider.SetFilter(tableHandle, fields[i], String.Empty);
            }
        }

        public NavisionField[] GetPrimaryKey(int tableHandle)
        {
            // Uses the key the provider reports as current, so the result depends on which key is
            // current on that handle.
            int[] key = _provider.GetCurrentKey(tableHandle);

            var fields = new List<NavisionField>();
            foreach (int fieldNo in key)
            {
                string name = _provider.FieldName(tableHandle, fieldNo);
                int fieldType = _provider.FieldType(tableHandle, fieldNo);

                fields.Add(new NavisionField(name, fieldNo, fieldType));
            }

            return fields.ToArray(); 
        }

        private Hashtable GetTablesHash()
        {
            // Lookups in this map ignore case, and for duplicate names the first table number
            // found is kept.
            var hash = CollectionsUtil.CreateCaseInsensitiveHashtable();

            // NextTable, starting from 0, walks the table numbers until it returns 0. Each table
            // is opened just long enough to read its name.
            for (int tableNo = 0; (tableNo = _provider.NextTable(tableNo)) != 0; )
            {
                int tableHandle = _provider.OpenTable(tableNo);
                try
                {
                    string name = _provider.TableName(tableHandle);
                    if (!hash.ContainsKey(name))
                    {
                        hash.Add(name, tableNo);
                    }
                }
                finally
                {
                    _provider.CloseTable(tableHandle);
                }
            }
            return hash;
        }

        public bool RecordExists(string table, string field, string value)
        {
            _log.Debug(String.Format("Search required record in [{0}]", table));

            int tableHandle = OpenTable(table);
            try
            {
                var fields = new[] { GetField(tableHandle, field) };
                var values = new string[] { value };

                int recordHandle = _provider.AllocRecord(tableHandle);
                try
                {
                    // A null value makes GetRecord throw ApplicationException; the record and
                    // table are still released by the finally blocks.
                    return GetRecord(tableHandle, recordHandle, fields, values, false);
                }
                finally
                {
                    _provider.FreeRecord(recordHandle);
                }
            }
            finally
            {
                CloseTable(tableHandle);
            }
        }

        public object GetFieldData(int tableHandle, int recordHandle, string fieldName)
        {
            // The field is resolved by name on every call, then read by its number.
            var fieldNo = GetField(tableHandle, fieldName).Number;
            return _provider.GetFieldData(tableHandle, recordHandle, fieldNo);
        }
    }
}

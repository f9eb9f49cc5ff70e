/*
 * Answers whether a Navision table holds a record that matches a text search expression, using a
 * NavisionHelper passed to the constructor. RecordExists parses the expression into conditions and
 * resolves each condition's field on the opened table. The helper's GetRecord then applies the
 * conditions as filters and runs the search. The table, and the record if one was allocated, are
 * released afterwards whether the search succeeds or throws. Table and field names have
 * underscores turned into spaces before lookup.
 */
using System;
using System.Linq;
using log4net;

namespace Selletec.ErpLink.Navision
{
    public class TransformationExtension
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TransformationExtension));
        private const string NAMESPACE = "urn:navision";

        private readonly NavisionHelper _api;

        public TransformationExtension(NavisionHelper api)
        {            
            _api = api;            
        }

        /// <summary>
        /// Returns the fixed string "urn:navision" and needs no instance.
        /// </summary>
        public static string Namespace {
            get { return NAMESPACE; }
        }        

        public bool RecordExists(string tableName, string searchExpression)
        {
            // The logged line starts with the table and the expression. The result is appended
            // only on success, so after an exception the line ends at the colon.
            var debugLog = string.Format("RecordExists( {0}, \"{1}\" ): ", tableName, searchExpression);

            var tableHandle = _api.OpenTable(ConvertName(tableName));
            int? recordHandle = null;
            try
            {
                var filter = Filter.Parse(searchExpression);

                // An expression that yields no conditions is rejected before any record is
                // allocated.
                if (filter.Conditions.Count == 0)
                {
                    throw new InvalidOperationException("Invalid search expression.");
                }

                var fields = filter.Conditions
                                   .Select(condition => _api.GetField(tableHandle, ConvertName(condition.Field)))
                                   .ToArray();
                var filterValues = filter.Conditions.Select(condition => condition.Value).ToArray();

                recordHandle = _api.Provider.AllocRecord(tableHandle);
                var exists = _api.GetRecord(tableHandle, (int) recordHandle, fields, filterValues);

                debugLog += exists;

                return exists;
            }
            finally
            {
                _log.Debug(debugLog);

                // recordHandle stays null if parsing or field lookup threw before AllocRecord, so
                // only a record that was actually allocated is freed.
                if (recordHandle != null)
                {
                    _api.Provider.FreeRecord(recordHandle.Value);
                }
                _api.Provider.CloseTable(tableHandle);
            }
        }

        /// <summary>
        /// For example, "Sales_Header" becomes "Sales Header". A null name throws
        /// NullReferenceException.
        /// </summary>
        private static string ConvertName(string name)
        {
            return name.Replace("_", " ");
        }
    }
}

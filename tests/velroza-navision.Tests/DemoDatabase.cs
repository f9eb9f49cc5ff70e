/*
 * Each test gets its own temporary database file, deleted again on Dispose, so no test sees
 * another's writes. Field reads back a single value through NavisionHelper, which lets tests check
 * what an import wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Selletec.ErpLink.Navision;

namespace Selletec.ErpLink.Navision.Tests
{
    // A copy of the C/FRONT stand-in's demo database, with the program's shipped settings pointed at it.
    internal class DemoDatabase : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file; the constructor then overwrites it with the demo
        /// copy.
        /// </summary>
        public readonly string FileName = Path.GetTempFileName();
        public readonly Settings Settings;

        public DemoDatabase()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "demo-database.xml"), FileName, true);
            using (var reader = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "settings.xml")))
            {
                Settings = (Settings) new XmlSerializer(typeof(Settings)).Deserialize(reader);
            }
            // Only the database name is redirected. Everything else keeps its shipped value, and
            // tests may change Settings further before they use it.
            Settings.Navision.DatabaseName = FileName;
        }

        // The field of the last record that the filter ({field, value, ...}) lets through, or null.
        public static string Field(NavisionHelper helper, string table, string field, params string[] filter)
        {
            var tableHandle = helper.OpenTable(table);
            var recordHandle = helper.Provider.AllocRecord(tableHandle);
            try
            {
                // Even positions of filter are field names and odd positions their values.
                // ("Document No.", "SO1001", "Line No.", "20000") gives two fields and two values.
                var fields = filter.Where((_, i) => i % 2 == 0).Select(name => helper.GetField(tableHandle, name)).ToArray();
                var values = filter.Where((_, i) => i % 2 == 1).ToArray<object>();
                return helper.GetRecord(tableHandle, recordHandle, fields, values) ? helper.GetFieldData(tableHandle, recordHandle, field).ToString() : null;
            }
            finally
            {
                // The record is freed before the table is closed, and both happen even when the
                // lookup throws.
                helper.Provider.FreeRecord(recordHandle);
                helper.CloseTable(tableHandle);
            }
        }

        public void Dispose()
        {
            File.Delete(FileName);
        }
    }
}

/*
 * Tests Importer and NavisionHelper. xUnit creates a new instance for each test, so each test
 * opens an importer over its own database copy, and Dispose closes it and deletes the file. Import
 * documents have an Import root that holds Series, NameMapping, Reference and RequiredItem rows,
 * followed by data rows named after tables. Order builds a customer, a sales header and two sales
 * lines with such rows. The checks read values back by the database's table and field names, which
 * have spaces where the element names have underscores.
 */
using System;
using System.Xml;
using Xunit;

namespace Selletec.ErpLink.Navision.Tests
{
    // Importer over NavisionProvider.Create over the C/FRONT stand-in, joined as Program.CreateImporter joins them.
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// Customer numbers come from the CUST series; both Order and the row-action test start
        /// with this row.
        /// </summary>
        private const string CUSTOMER_SERIES = "<Series><Table>Customer</Table><Field>No.-</Field><Code>CUST</Code><PrimaryKey>1</PrimaryKey></Series>";

        private readonly DemoDatabase _database = new DemoDatabase();
        private readonly Importer _importer;
        private readonly NavisionHelper _helper;

        public ImportTests()
        {
            var provider = NavisionProvider.Create(_database.Settings.Navision);
            _importer = new Importer(provider, _database.Settings.Tables);
            _importer.Open();
            // The helper uses the same provider object as the importer.
            _helper = new NavisionHelper(provider);
        }

        public void Dispose()
        {
            // The importer is closed before its database file is deleted.
            _importer.Close();
            _database.Dispose();
        }

        private static XmlDocument Data(string rows)
        {
            var document = new XmlDocument();
            document.LoadXml("<Import>" + rows + "</Import>");
            return document;
        }

        /// <summary>
        /// extraRows goes after the two sales lines, so added rules or rows come last in the
        /// document.
        /// </summary>
        private static XmlDocument Order(string extraRows)
        {
            return Data(CUSTOMER_SERIES +
                "<Series><Table>Sales_Header</Table><Field>No.-</Field><Code>S-ORD</Code><PrimaryKey>1</PrimaryKey></Series>" +
                "<NameMapping><XmlName>Mail-</XmlName><DBName>E-Mail</DBName></NameMapping>" +
                "<Reference><SourceTable>Customer</SourceTable><SourceColumn>No.</SourceColumn><DestTable>Sales_Header</DestTable><DestColumn>Sell-to_Customer_No.</DestColumn></Reference>" +
                "<Reference><SourceTable>Sales_Header</SourceTable><SourceColumn>No.</SourceColumn><DestTable>Sales_Line</DestTable><DestColumn>Document_No.-</DestColumn></Reference>" +
                "<RequiredItem><Table>Item</Table><Field>No.</Field><Value>1000</Value></RequiredItem>" +
                "<Customer><Mail->new@shop.example</Mail-><Name>New Customer</Name></Customer>" +
                "<Sales_Header><Document_Type>1</Document_Type><External_Document_No.->W1</External_Document_No.-></Sales_Header>" +
                "<Sales_Line><Document_Type>1</Document_Type><Document_No.->W1</Document_No.-><Line_No.->10000</Line_No.-><No.>1000</No.></Sales_Line>" +
                "<Sales_Line><Document_Type>1</Document_Type><Document_No.->W1</Document_No.-><Line_No.->20000</Line_No.-><No.>1100</No.></Sales_Line>" +
                extraRows);
        }

        private string Field(string table, string field, params string[] filter)
        {
            return DemoDatabase.Field(_helper, table, field, filter);
        }

        [Fact]
        public void OrderIsImportedWithNumbersFromSeriesCarriedIntoTheLines()
        {
            // The returned number is the sales header's number, drawn from S-ORD, whose first
            // value is SO1001.
            Assert.Equal("SO1001", _importer.Import(Order("")));

            // The Mail- element reaches E-Mail through the NameMapping row, and the new customer
            // takes C00030 from CUST.
            Assert.Equal("C00030", Field("Customer", "No.", "E-Mail", "new@shop.example"));
            // The Customer-to-Sales_Header Reference carries the new customer number into Sell-to
            // Customer No.
            Assert.Equal("C00030", Field("Sales Header", "Sell-to Customer No.", "No.", "SO1001"));
            Assert.Equal("W1", Field("Sales Header", "External Document No.", "No.", "SO1001"));
            // The lines are found under the header's generated number SO1001, not the W1 given in
            // their data.
            Assert.Equal("1000", Field("Sales Line", "No.", "Document No.", "SO1001", "Line No.", "10000"));
            Assert.Equal("1100", Field("Sales Line", "No.", "Document No.", "SO1001", "Line No.", "20000"));
        }

        [Fact]
        public void RowActionDecidesWhetherRecordsAreCreatedOrUpdated()
        {
            // Five customer rows: None on a new and on an existing address, OnlyCreate on a new
            // and on an existing address, then CreateUpdate on the address OnlyCreate has just
            // created.
            _importer.Import(Data(CUSTOMER_SERIES +
                "<Customer><E-Mail->none@shop.example</E-Mail-><Name>X</Name><Wmx2Nav_RowAction>None</Wmx2Nav_RowAction></Customer>" +
                "<Customer><E-Mail->info@adatum.example</E-Mail-><Name>X</Name><Wmx2Nav_RowAction>None</Wmx2Nav_RowAction></Customer>" +
                "<Customer><E-Mail->only@shop.example</E-Mail-><Name>Created</Name><Wmx2Nav_RowAction>OnlyCreate</Wmx2Nav_RowAction></Customer>" +
                "<Customer><E-Mail->orders@trey.example</E-Mail-><Name>X</Name><Wmx2Nav_RowAction>OnlyCreate</Wmx2Nav_RowAction></Customer>" +
                "<Customer><E-Mail->only@shop.example</E-Mail-><Name>Updated</Name><Wmx2Nav_RowAction>CreateUpdate</Wmx2Nav_RowAction></Customer>"));

            // None creates no record for a new address.
            Assert.Null(Field("Customer", "No.", "E-Mail", "none@shop.example"));
            // None leaves an existing record's Name as it was.
            Assert.Equal("Adatum Corporation", Field("Customer", "Name", "E-Mail", "info@adatum.example"));
            // OnlyCreate leaves an existing record untouched.
            Assert.Equal("Trey Research", Field("Customer", "Name", "E-Mail", "orders@trey.example"));
            // CreateUpdate overwrote the record that OnlyCreate made earlier in the same import.
            Assert.Equal("Updated", Field("Customer", "Name", "E-Mail", "only@shop.example"));
        }

        [Fact]
        public void FailedOrderLeavesNothingInTheDatabase()
        {
            // The extra RequiredItem asks for item 9999, which the demo data lacks, so Import
            // throws.
            Assert.Throws<RequiredRecordNotFoundException>(() =>
                _importer.Import(Order("<RequiredItem><Table>Item</Table><Field>No.</Field><Value>9999</Value></RequiredItem>")));

            // Neither the customer nor the header from the failed import remains.
            Assert.Null(Field("Customer", "No.", "E-Mail", "new@shop.example"));
            Assert.Null(Field("Sales Header", "No.", "External Document No.", "W1"));

            // a failure after the first records were written drops them too
            Assert.Throws<ArgumentException>(() =>
                _importer.Import(Order("<Customer><Mail->bad@shop.example</Mail-><Wmx2Nav_RowAction>Unknown</Wmx2Nav_RowAction></Customer>")));
            // Here the unknown row action fails after the earlier rows were processed, and still
            // no customer remains.
            Assert.Null(Field("Customer", "No.", "E-Mail", "new@shop.example"));
            // CUST still gives C00030, so the number the failed import drew was not kept either.
            Assert.Equal("C00030", _helper.GenerateValueBySeries("CUST"));
        }

        [Fact]
        public void PurchaseLineIsWrittenBackOntoItsSalesLine()
        {
            _importer.Import(Order(
                "<Series><Table>Purchase_Header</Table><Field>No.-</Field><Code>P-ORD</Code><PrimaryKey>1</PrimaryKey></Series>" +
                "<Reference><SourceTable>Purchase_Header</SourceTable><SourceColumn>No.</SourceColumn><DestTable>Purchase_Line</DestTable><DestColumn>Document_No.-</DestColumn></Reference>" +
                "<Purchase_Header><Document_Type>1</Document_Type><Your_Reference->W1</Your_Reference-><Buy-from_Vendor_No.>V0010</Buy-from_Vendor_No.></Purchase_Header>" +
                "<Purchase_Line><Document_Type>1</Document_Type><Document_No.->W1</Document_No.-><Line_No.->10000</Line_No.-><No.>1100</No.><Sales_Order_Line_No.>20000</Sales_Order_Line_No.></Purchase_Line>"));

            Assert.Equal("PO1001", Field("Sales Line", "Purchase Order No.", "Document No.", "SO1001", "Line No.", "20000"));
            Assert.Equal("10000", Field("Sales Line", "Purch. Order Line No.", "Document No.", "SO1001", "Line No.", "20000"));
            Assert.Equal("", Field("Sales Line", "Purchase Order No.", "Document No.", "SO1001", "Line No.", "10000"));
        }

        [Fact]
        public void NumberSeriesStartsThenIncrementsAndFailsWithoutAnOpenLine()
        {
            // S-ORD gives SO1001 and then SO1002, and CUST gives C00030. With this demo data, VEND
            // throws ApplicationException.
            Assert.Equal("SO1001", _helper.GenerateValueBySeries("S-ORD"));
            Assert.Equal("SO1002", _helper.GenerateValueBySeries("S-ORD"));
            Assert.Equal("C00030", _helper.GenerateValueBySeries("CUST"));
            Assert.Throws<ApplicationException>(() => _helper.GenerateValueBySeries("VEND"));
        }

        [Fact]
        public void RecordExistsAnswersForTheDemoData()
        {
            var extension = new TransformationExtension(_helper);

            // A filter is field=value lines, joined by \n for several conditions. Table and field
            // names use underscores for spaces.
            Assert.True(extension.RecordExists("Customer", "E-Mail=info@adatum.example"));
            Assert.False(extension.RecordExists("No._Series_Line", "Series_Code=S-ORD\nOpen=0"));
            // An empty filter throws instead of matching any record.
            Assert.Throws<InvalidOperationException>(() => extension.RecordExists("Customer", ""));
        }

        [Fact]
        public void FieldTypeConverterRoundTripsEachFieldTypeOfTheDemoDatabase()
        {
            // Each case is table, field, text written and text expected back. Code values come
            // back upper-cased, and a Boolean written as 1 reads back as True.
            var cases = new[]
            {
                new[] { "Customer", "Name", "Fabrikam Inc.", "Fabrikam Inc." },
                new[] { "Customer", "No.", "c00099", "C00099" },
                new[] { "Sales Line", "Document Type", "1", "1" },
                new[] { "Sales Line", "Line No.", "20000", "20000" },
                new[] { "Sales Line", "Quantity", "2.5", "2.5" },
                new[] { "Sales Header", "Order Date", "2026-12-10", "2026-12-10" },
                new[] { "No. Series Line", "Open", "1", "True" }
            };

            foreach (var c in cases)
            {
                var tableHandle = _helper.OpenTable(c[0]);
                var recordHandle = _helper.Provider.AllocRecord(tableHandle);
                // Raw text is written through the provider, then read back as text through the
                // helper.
                _helper.Provider.SetFieldData(tableHandle, recordHandle, _helper.GetField(tableHandle, c[1]), c[2]);
                Assert.Equal(c[3], _helper.GetFieldData(tableHandle, recordHandle, c[1]));
                _helper.Provider.FreeRecord(recordHandle);
                _helper.CloseTable(tableHandle);
            }
        }
    }
}

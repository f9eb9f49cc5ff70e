using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using Selletec.ErpLink.ErpLinkWS;
using Xunit;

namespace Selletec.ErpLink.Navision.Tests
{
    public class EndToEndTest
    {
        [Fact]
        public void ProgramImportsTheDemoOrdersFromTheServiceStandIn()
        {
            var ordersFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(ordersFolder, "jalnoria"));
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "orders", "jalnoria")))
                File.Copy(file, Path.Combine(ordersFolder, "jalnoria", Path.GetFileName(file)));

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
            probe.Stop();

            using (var database = new DemoDatabase())
            {
                database.Settings.ServiceUrl = url;
                var settingsFile = Path.Combine(ordersFolder, "settings.xml");
                // The program reads its settings from this file, passed as the first argument, so
                // the new URL and database name are serialized first.
                using (var writer = File.Create(settingsFile))
                    new XmlSerializer(typeof(Settings)).Serialize(writer, database.Settings);

                var service = ErpLinkService.Program.Start(url, ordersFolder);
                try
                {
                    new Program().Start(ImportProgram.jalnoria, new[] { settingsFile });
                }
                finally
                {
                    // The listener is stopped in finally, so a failing import does not leave it
                    // holding the port.
                    service.Stop();
                }

                // Order 1003 fails on a missing item, yet orders 1001 and 1002 are still imported
                // in the same pass.
                Assert.Equal(new[]
                {
                    "contact 5017: customer number C00030",
                    "order 1001: number SO1001",
                    "order 1002: number SO1002",
                    "order 1003: error Record with [No.] = '9999' in 'Item' table not found"
                }, File.ReadAllLines(Path.Combine(ordersFolder, "results.log")));

                var provider = NavisionProvider.Create(database.Settings.Navision);
                provider.Open();
                var helper = new NavisionHelper(provider);
                Assert.Equal("C00030", DemoDatabase.Field(helper, "Customer", "No.", "E-Mail", "sales@fabrikam.example"));
                Assert.Equal("C00010", DemoDatabase.Field(helper, "Sales Header", "Sell-to Customer No.", "No.", "SO1002"));
                Assert.Equal("PO1001", DemoDatabase.Field(helper, "Sales Line", "Purchase Order No.", "Document No.", "SO1001", "Line No.", "20000"));
                Assert.Equal("V0010", DemoDatabase.Field(helper, "Purchase Header", "Buy-from Vendor No.", "No.", "PO1001"));
                Assert.Null(DemoDatabase.Field(helper, "Customer", "No.", "E-Mail", "buy@litware.example"));
                provider.Close();
            }
            // There is no finally here, so the folder is deleted only when every assert passes.
            Directory.Delete(ordersFolder, true);
        }
    }
}

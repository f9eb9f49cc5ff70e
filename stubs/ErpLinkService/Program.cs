// Stand-in for the ErpLink web service, the web shop's side that velroza-navision talks to.
// Serves the order files of a folder (orders/{program}/{id}.xml) as pending orders over plain HTTP
// on a loopback address, and records what comes back on the console and in results.log beside them.
// Usage: ErpLinkService http://127.0.0.1:8085/ orders
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ErpLinkService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("ErpLink service stand-in listening on {0}, orders in {1}", args[0], Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string ordersFolder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    Handle(context, ordersFolder);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Handle(HttpListenerContext context, string ordersFolder)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var status = 200;
            var answer = "";

            if (request.HttpMethod == "GET" && path.Length == 1 && path[0] == "orders")
            {
                answer = PendingOrders(Path.Combine(ordersFolder, request.QueryString["program"] ?? ""));
            }
            else if (request.HttpMethod == "POST" && path.Length >= 2 && path.Length <= 3 && path[0] == "orders")
            {
                var files = Directory.GetFiles(ordersFolder, path[1] + ".xml", SearchOption.AllDirectories);
                if (files.Length == 1)
                {
                    File.Move(files[0], files[0] + ".done");
                    Record(ordersFolder, string.Format("order {0}: {1} {2}", path[1], path.Length == 3 ? "error" : "number", ReadBody(request)));
                }
                else
                {
                    status = 404;
                }
            }
            else if (request.HttpMethod == "POST" && path.Length == 3 && path[0] == "contacts" && path[2] == "customer-number")
            {
                Record(ordersFolder, string.Format("contact {0}: customer number {1}", path[1], ReadBody(request)));
            }
            else
            {
                status = 404;
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string PendingOrders(string programFolder)
        {
            var orders = new XmlDocument();
            var root = orders.AppendChild(orders.CreateElement("Orders"));
            if (Directory.Exists(programFolder))
            {
                foreach (var file in Directory.GetFiles(programFolder, "*.xml").OrderBy(f => f))
                {
                    var order = new XmlDocument();
                    order.Load(file);
                    var element = orders.CreateElement("Order");
                    element.SetAttribute("Id", Path.GetFileNameWithoutExtension(file));
                    element.AppendChild(orders.ImportNode(order.DocumentElement, true));
                    root.AppendChild(element);
                }
            }
            return orders.OuterXml;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Record(string ordersFolder, string line)
        {
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(ordersFolder, "results.log"), line + Environment.NewLine);
        }
    }
}

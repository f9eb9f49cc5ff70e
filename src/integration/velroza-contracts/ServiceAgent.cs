/*
 * Blocking HTTP client for the order service. It fetches the pending orders of one import program
 * as XML and posts back order numbers, errors and customer numbers as plain-text bodies. One
 * static HttpClient is shared by every instance, and each call waits on the async result.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Xml;
using Selletec.ErpLink.ErpLinkWS;

namespace Selletec.ErpLink
{
    public class ServiceAgent
    {
        private static readonly HttpClient _client = new HttpClient();

        private readonly string _url;
        private readonly ImportProgram _program;

        public static ServiceAgent Current { get; internal set; }

        public ServiceAgent(string url, ImportProgram program)
        {
            _url = url.TrimEnd('/');
            _program = program;
        }

        public IDictionary<string, XmlDocument> GetOrders()
        {
            var orders = new Dictionary<string, XmlDocument>();
            var list = new XmlDocument();
            // The enum member's name is sent, as in program=jalnoria.
            list.LoadXml(_client.GetStringAsync(_url + "/orders?program=" + _program).GetAwaiter().GetResult());

            // Expects Orders/Order elements, each carrying an Id. The first child element of each
            // Order becomes the root of that order's own document.
            foreach (XmlElement element in list.SelectNodes("/Orders/Order"))
            {
                var order = new XmlDocument();
                order.AppendChild(order.ImportNode(element.SelectSingleNode("*"), true));
                // Dictionary.Add throws on a repeated Id, so one duplicate fails the whole fetch.
                orders.Add(element.GetAttribute("Id"), order);
            }

            return orders;
        }

        public void SaveOrderNumber(string idOrder, string orderNumber)
        {
            Post("/orders/" + idOrder, orderNumber);
        }

        public void SaveError(string idOrder, string message)
        {
            Post("/orders/" + idOrder + "/error", message);
        }

        public void SaveCustomerNumber(string idCustomer, string customerNumber)
        {
            Post("/contacts/" + idCustomer + "/customer-number", customerNumber);
        }

        private void Post(string path, string body)
        {
            // A null body is posted as empty text.
            var content = new StringContent(body ?? "", Encoding.UTF8, "text/plain");
            // A non-success status throws HttpRequestException, which reaches the caller, for
            // example ProgramBase's per-order catch.
            _client.PostAsync(_url + path, content).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }
    }
}

// Stand-in for the membership platform's POS API, which can't be had here: a small working
// replacement written from POSService's calls. Credentials and members come from a JSON file;
// orders and payments are kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PVPOSConnect.Models;

namespace PosApi
{
    public class PosApiServer
    {
        public const string DownloadPath = "/pos/download";

        // The sources each payment type charges, in order: the gift-card balance, the card on
        // file, the house account.
        private static readonly Dictionary<string, string[]> PaymentSources = new Dictionary<string, string[]>
        {
            { "paywithbalance", new[] { "balance" } },
            { "cardonfile", new[] { "card" } },
            { "house", new[] { "house" } },
            { "balancethencard", new[] { "balance", "card" } },
            { "cardtheninvoice", new[] { "card", "house" } },
            { "auto", new[] { "balance", "card", "house" } }
        };

        private readonly Data _data;
        private readonly string _version;
        private readonly string _downloadFolder;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<NameValueCollection, string, GenericResult>> _routes;
        private readonly Dictionary<int, Order> _openOrders = new Dictionary<int, Order>();
        private readonly Dictionary<string, KeptPayment> _payments = new Dictionary<string, KeptPayment>();
        private int _lastOrderNo;
        private int _lastTransactionNo;

        public PosApiServer(string dataFile, string version, string downloadFolder)
        {
            _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
            _version = version;
            _downloadFolder = downloadFolder;
            _routes = new Dictionary<string, Func<NameValueCollection, string, GenericResult>>
            {
                { "/pos/members", (query, body) => GetMembers(query["input"]) },
                { "/pos/member", (query, body) => GetMember(query["input"]) },
                { "/pos/order", (query, body) => CreateOrder(JsonConvert.DeserializeObject<Order>(body)) },
                { "/pos/cancel_order", (query, body) => CancelOrder(JsonConvert.DeserializeObject<Order>(body)) },
                { "/pos/payment", (query, body) => ProcessPayment(JsonConvert.DeserializeObject<Payment>(body)) },
                { "/pos/refund", (query, body) => ProcessRefund(query["transaction_id"]) },
                { "/pos/log_message", (query, body) => LogMessage(query["msg_type"], body) }
            };
        }

        /// <summary>The logged messages, each as "type: text".</summary>
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        public void Start(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Stop, not Close: under Mono, Close at times crashes the process that hosts the server.
            _listener.Stop();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    if (_listener.IsListening) continue;
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Write(context.Response, HttpStatusCode.InternalServerError, new GenericResult { reason = ex.Message });
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Func<NameValueCollection, string, GenericResult> route;

            if (path == "/pos/version")
                Write(context.Response, HttpStatusCode.OK, new GenericResult { success = true, message = _version, reason = DownloadPath });
            else if (path == DownloadPath + "/ElreLin.dll" || path == DownloadPath + "/PVPOSConnect.dll")
                SendFile(context.Response, Path.Combine(_downloadFolder, path.Substring(DownloadPath.Length + 1)));
            else if (!_routes.TryGetValue(path, out route))
                Write(context.Response, HttpStatusCode.NotFound, new GenericResult { reason = "Not found" });
            else if (!IsAuthorized(request.QueryString))
                Write(context.Response, HttpStatusCode.Unauthorized, new GenericResult { reason = "Unauthorized" });
            else
                Write(context.Response, HttpStatusCode.OK, route(request.QueryString, body));
        }

        private bool IsAuthorized(NameValueCollection query)
        {
            return query["auth_id"] == _data.auth_id && query["company"] == _data.company.ToString()
                && query["user"] == _data.user && query["pass"] == _data.pass;
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode status, GenericResult result)
        {
            Send(response, status, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)));
        }

        private static void SendFile(HttpListenerResponse response, string file)
        {
            if (File.Exists(file)) Send(response, HttpStatusCode.OK, "application/octet-stream", File.ReadAllBytes(file));
            else Write(response, HttpStatusCode.NotFound, new GenericResult { reason = "Not found" });
        }

        private static void Send(HttpListenerResponse response, HttpStatusCode status, string contentType, byte[] data)
        {
            response.StatusCode = (int)status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private GenericResult GetMembers(string input)
        {
            input = input ?? string.Empty;
            Func<string, bool> matches = value => value != null && value.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0;
            return new MembersResult
            {
                success = true,
                members = _data.members.Where(m => matches(m.customer_name) || matches(m.email) || matches(m.membership_id)).ToList()
            };
        }

        private GenericResult GetMember(string input)
        {
            Func<string, bool> equals = value => string.Equals(value, input, StringComparison.OrdinalIgnoreCase);
            var member = _data.members.FirstOrDefault(m => equals(m.membership_id) || equals(m.email));
            if (member == null) return new MemberResult { reason = "Member not found" };
            var result = JObject.FromObject(member).ToObject<MemberResult>();
            result.success = true;
            return result;
        }

        private int FindOpenOrder(string externalOrderNo)
        {
            return externalOrderNo == null ? 0 : _openOrders.FirstOrDefault(o => o.Value.order_info.external_order_no == externalOrderNo).Key;
        }

        private GenericResult CreateOrder(Order order)
        {
            int orderNo = order.order_info.updateIfExists ? FindOpenOrder(order.order_info.external_order_no) : 0;
            if (orderNo == 0) orderNo = ++_lastOrderNo;
            order.order_info.order_no = orderNo;
            _openOrders[orderNo] = order;
            return new CreateOrderResult { success = true, order_id = orderNo };
        }

        private GenericResult CancelOrder(Order order)
        {
            int orderNo = _openOrders.ContainsKey(order.order_info.order_no) ? order.order_info.order_no : FindOpenOrder(order.order_info.external_order_no);
            if (!_openOrders.Remove(orderNo)) return new GenericResult { reason = "No open order" };
            return new GenericResult { success = true };
        }

        private GenericResult ProcessPayment(Payment payment)
        {
            var member = _data.members.FirstOrDefault(m => m.customer_no == payment.customer_no);
            string[] sources;
            if (member == null) return new PaymentResult { reason = "Member not found" };
            if (payment.payment_type == null || !PaymentSources.TryGetValue(payment.payment_type, out sources))
                return new PaymentResult { reason = "Unknown payment type" };

            decimal rest = payment.amount, fromBalance = 0, toHouse = 0;
            foreach (var source in sources)
            {
                if (rest <= 0) break;
                if (source == "balance")
                {
                    fromBalance = Math.Min(rest, member.giftcard_balance);
                    rest -= fromBalance;
                }
                else if (source == "card" && member.has_card_on_file) rest = 0;
                else if (source == "house" && member.is_house_account)
                {
                    toHouse = rest;
                    rest = 0;
                }
            }
            decimal charged = payment.amount - rest;
            if (charged <= 0) return new PaymentResult { reason = "Nothing could be charged" };
            // Only a balance payment may take less than the amount.
            if (rest > 0 && payment.payment_type != "paywithbalance") return new PaymentResult { reason = "The amount can't be covered" };

            member.giftcard_balance -= fromBalance;
            member.house_account_balance += toHouse;
            _payments[payment.payment_id ?? string.Empty] = new KeptPayment { Member = member, FromBalance = fromBalance, ToHouse = toHouse };
            return new PaymentResult { success = true, amount = charged, transaction_no = ++_lastTransactionNo };
        }

        private GenericResult ProcessRefund(string paymentId)
        {
            KeptPayment payment;
            if (paymentId == null || !_payments.TryGetValue(paymentId, out payment) || payment.Refunded)
                return new GenericResult { reason = "No payment to refund" };
            payment.Member.giftcard_balance += payment.FromBalance;
            payment.Member.house_account_balance -= payment.ToHouse;
            payment.Refunded = true;
            return new GenericResult { success = true };
        }

        private GenericResult LogMessage(string type, string text)
        {
            string message = type + ": " + text;
            Messages.Enqueue(message);
            Console.WriteLine(message);
            return new GenericResult { success = true };
        }

        private class Data
        {
            public string auth_id { get; set; }
            public int company { get; set; }
            public string user { get; set; }
            public string pass { get; set; }
            public List<Member> members { get; set; }
        }

        private class KeptPayment
        {
            public Member Member { get; set; }
            public decimal FromBalance { get; set; }
            public decimal ToHouse { get; set; }
            public bool Refunded { get; set; }
        }
    }
}

/*
 * Runs each POSService call against a PosApiServer on a loopback port and checks the results
 * against the server's in-memory effects. The constructor picks a free port, loads data.json from
 * the output folder and starts the server, and Dispose stops its listener. xUnit creates a new
 * instance for each test, so every test gets its own server, a fresh copy of the members and order
 * and transaction counters starting at zero. Balances changed in one test are therefore never seen
 * by another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PosApi;
using PVPOSConnect.Models;
using Xunit;

namespace PVPOSConnect.Tests
{
    /// <summary>
    /// Drives POSService the way the extension does, against the platform's stand-in started on a
    /// free loopback port.
    /// </summary>
    public class POSServiceTests : IDisposable
    {
        private const string NewestVersion = "20250101";
        /// <summary>
        /// Both the member data and the update download are read from the test's output folder, so
        /// data.json and PVPOSConnect.dll must be copied there.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _host;
        private readonly PosApiServer _server;

        public POSServiceTests()
        {
            int port = FreePort();
            _host = "http://127.0.0.1:" + port;
            _server = new PosApiServer(Path.Combine(Folder, "data.json"), NewestVersion, Folder);
            _server.Start(port);
        }

        public void Dispose()
        {
            _server.Stop();
        }

        /// <summary>
        /// Binding port 0 lets the operating system pick an unused loopback port. The listener is
        /// stopped at once so that the number is free for the server, or stays unused for a test
        /// that needs nothing listening.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The server accepts a request only if all four credentials match data.json, with the
        /// company compared as text. Any other pass therefore yields 401 Unauthorized.
        /// </summary>
        private POSService Service(string pass = "pos-secret", string host = null)
        {
            return new POSService(host ?? _host, "local-auth", 1, "pos", pass, "region 1");
        }

        private static Order CheckOrder(string checkId, int orderNo = 0)
        {
            // updateIfExists makes a second order for the same check id replace the open one
            // instead of opening another; order_no 0 means no known server order.
            var info = new Orderinfo { order_no = orderNo, customer_no = 1001, company_no = 1, external_order_no = checkId, order_total = 54.00m, updateIfExists = true };
            var items = new List<OrderItem> { new OrderItem { id = "101", name = "Ribeye", rate = 50.00m, quantity = 1 } };
            return new Order { order_info = info, items = items, payments = new List<OrderPayment>() };
        }

        /// <summary>
        /// The server files each payment under payment_id, so a refund must name the same id; here
        /// it defaults to the check id.
        /// </summary>
        private static Payment MemberPayment(int customerNo, string type, decimal amount, string paymentId = "check-1")
        {
            return new Payment { customer_no = customerNo, payment_type = type, amount = amount, payment_id = paymentId, external_order_no = "check-1", processor = "pos", reference_type = "order", tipIncluded = true };
        }

        [Fact]
        public void GetMembers_FindsMembersByNameEmailOrMembershipId()
        {
            // The server matches the input case-insensitively as a substring of name, email or
            // membership id. Each query here must hit exactly one member of data.json.
            Assert.Equal(new[] { "Bob Stone" }, Service().GetMembers("STONE").members.Select(m => m.customer_name));
            Assert.Equal(new[] { "Cara Diaz" }, Service().GetMembers("cara.diaz@").members.Select(m => m.customer_name));
            Assert.Equal(new[] { "Dan Ortiz" }, Service().GetMembers("m1004").members.Select(m => m.customer_name));
        }

        [Fact]
        public void GetMember_ReturnsTheMemberOfTheMembershipId()
        {
            // The lookup needs an exact, case-insensitive match on membership id or email; the
            // whole member record comes back on the result.
            var result = Service().GetMember("M1001");

            Assert.True(result.success);
            Assert.Equal(1001, result.customer_no);
            Assert.Equal(0.10m, result.member_discount);
            Assert.Equal(50.00m, result.giftcard_balance);
            Assert.True(result.has_card_on_file);
        }

        [Fact]
        public void CreateOrder_UpdatesTheOpenOrderOfTheSameCheck()
        {
            // Trace: the first call finds no open order for check-1 and takes number 1. The second
            // finds order 1 by its external number and keeps it, and check-2 gets 2.
            var first = Service().CreateOrder(CheckOrder("check-1"));
            var again = Service().CreateOrder(CheckOrder("check-1"));
            var other = Service().CreateOrder(CheckOrder("check-2"));

            Assert.True(first.success);
            Assert.True(first.order_id > 0);
            Assert.Equal(first.order_id, again.order_id);
            Assert.NotEqual(first.order_id, other.order_id);
        }

        [Fact]
        public void CancelOrder_CancelsTheOpenOrderOnce()
        {
            int orderId = Service().CreateOrder(CheckOrder("check-1")).order_id;

            Assert.True(Service().CancelOrder(CheckOrder("check-1", orderId)).success);
            // The first cancel removed orderId. This one finds neither that number nor an open
            // order for check-1, falls back to key 0, which no order gets, and is answered "No
            // open order".
            Assert.False(Service().CancelOrder(CheckOrder("check-1", orderId)).success);
        }

        [Fact]
        public void ProcessPayment_ChargesTheMember()
        {
            // Member 1001 starts with 50.00 on the gift card. Paying 30.00 from the balance takes
            // the full 30.00, leaving 20.00, and makes transaction number 1.
            var result = Service().ProcessPayment(MemberPayment(1001, "paywithbalance", 30.00m));

            Assert.True(result.success);
            Assert.Equal(30.00m, result.amount);
            Assert.True(result.transaction_no > 0);
            Assert.Equal(20.00m, Service().GetMember("M1001").giftcard_balance);
        }

        [Fact]
        public void ProcessRefund_UndoesThePaymentOnce()
        {
            // A house payment adds its 40.00 to the house balance and the refund subtracts it
            // again. The asserted 120.00 is thus the starting balance, and the refunded flag makes
            // the second refund fail.
            Service().ProcessPayment(MemberPayment(1002, "house", 40.00m, "check-1_1"));

            Assert.True(Service().ProcessRefund("check-1_1").success);
            Assert.Equal(120.00m, Service().GetMember("M1002").house_account_balance);
            Assert.False(Service().ProcessRefund("check-1_1").success);
        }

        [Fact]
        public void GetVersion_NamesTheNewestVersionAndWhereItDownloads()
        {
            // The server answers the version request before any credential check, with the newest
            // version as message and the download path as reason. The test joins the host, that
            // path and the file name to fetch the DLL.
            var result = Service().GetVersion("Simphony", "1.0");

            Assert.True(result.success);
            Assert.Equal(NewestVersion, result.message);
            using (var client = new WebClient())
            {
                var dll = client.DownloadData(_host + result.reason + "/PVPOSConnect.dll");
                Assert.Equal(File.ReadAllBytes(Path.Combine(Folder, "PVPOSConnect.dll")), dll);
            }
        }

        [Fact]
        public void LogMessage_ReachesTheServer()
        {
            Service().LogMessage("info", "OpsCloseCheckEvent ID:12");

            // Polls every 50 ms for up to ten seconds for the "type: text" line the server queues,
            // instead of checking only once.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!_server.Messages.Contains("info: OpsCloseCheckEvent ID:12") && DateTime.Now < deadline) Thread.Sleep(50);
            Assert.Contains("info: OpsCloseCheckEvent ID:12", _server.Messages);
        }

        [Fact]
        public void WrongCredentials_GiveTheHttpStatusAsReason()
        {
            // Every call carries a wrong pass, so the server answers 401 before reaching any
            // handler and no data changes. The test expects each result to carry "HTTP status
            // Unauthorized" as its reason.
            var service = Service(pass: "wrong");
            var results = new GenericResult[]
            {
                service.GetMembers("a"), service.GetMember("M1001"), service.CreateOrder(CheckOrder("check-1")),
                service.CancelOrder(CheckOrder("check-1")), service.ProcessPayment(MemberPayment(1001, "auto", 5m)), service.ProcessRefund("check-1")
            };

            Assert.All(results, r => Assert.False(r.success));
            Assert.All(results, r => Assert.Equal("HTTP status Unauthorized", r.reason));
        }

        [Fact]
        public void UnreachableHost_GivesTheExceptionText()
        {
            // A port just released by FreePort has nothing listening, so every request fails to
            // connect. The test expects the error text in message for these five calls and in
            // reason for payment and refund.
            var service = Service(host: "http://127.0.0.1:" + FreePort());
            var inMessage = new GenericResult[]
            {
                service.GetMembers("a"), service.GetMember("M1001"), service.CreateOrder(CheckOrder("check-1")),
                service.CancelOrder(CheckOrder("check-1")), service.GetVersion("Simphony", "1.0")
            };
            var inReason = new GenericResult[] { service.ProcessPayment(MemberPayment(1001, "auto", 5m)), service.ProcessRefund("check-1") };

            Assert.All(inMessage, r => Assert.False(string.IsNullOrEmpty(r.message)));
            Assert.All(inReason, r => Assert.False(string.IsNullOrEmpty(r.reason)));
            Assert.All(inMessage.Concat(inReason), r => Assert.False(r.success));
        }

        [Fact]
        public void PaymentThatCantBeCovered_ComesBackUnsuccessful()
        {
            // Cara Diaz has 20.00 on her gift card, no card on file and no house account.
            Assert.False(Service().ProcessPayment(MemberPayment(1003, "cardonfile", 10.00m)).success);
            // The balance first covers 20.00 and leaves 10.00 that no card can cover. The
            // uncovered rest is rejected before any balance is deducted, so the 20.00 stays, as
            // the last assert confirms.
            Assert.False(Service().ProcessPayment(MemberPayment(1003, "balancethencard", 30.00m)).success);
            // A balance-only payment may come back short, so it fails only when nothing at all can
            // be charged for customer 1004.
            Assert.False(Service().ProcessPayment(MemberPayment(1004, "paywithbalance", 10.00m)).success);
            Assert.Equal(20.00m, Service().GetMember("M1003").giftcard_balance);
        }
    }
}

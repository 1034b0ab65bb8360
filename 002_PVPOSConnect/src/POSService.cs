/*
 * Client for a remote POS API. Each public method builds a URL on _host, sends it through
 * Helpers.HTTP and maps the reply to a result model. Every endpoint except version gets the stored
 * credentials as query parameters built by credentialQuery. Failures are not thrown to the caller:
 * a non-200 or empty reply sets reason to the status name, and an exception sets message, or
 * reason in ProcessPayment and ProcessRefund. Request bodies are JSON from serializeObject, which
 * drops null properties.
 */
using Newtonsoft.Json;
using PVPOSConnect.Models;
using System;
using System.Net;

namespace PVPOSConnect
{
    public class POSService
    {
        #region Fields
        /// <summary>
        /// Connection settings set by the constructor and reused on every call; no method here
        /// changes them.
        /// </summary>
        string _host;
        string _auth_id;
        int _company;
        string _user;
        string _pass;
        /// <summary>
        /// _region goes out as the host query parameter, while _host is the base of every URL.
        /// </summary>
        string _region;
        #endregion

        #region Constructors
        public POSService(string host, string auth_id, int company, string user, string pass, string region)
        {
            _host = host;
            _auth_id = auth_id;
            _company = company;
            _user = user;
            _pass = pass;
            _region = region;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// NullValueHandling.Ignore leaves null properties out of the JSON. Value-type properties
        /// such as int and decimal are still written, as 0 when unset.
        /// </summary>
        private string serializeObject(object obj)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;

            return JsonConvert.SerializeObject(obj, settings);
        }

        private static string escape(string value)
        {
            // A null value becomes empty, so a missing user gives "user=". Other strings are
            // percent-encoded, e.g. "a&b" becomes "a%26b", so the value cannot split the query.
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        private string credentialQuery()
        {
            // _company is an int and needs no escaping. With auth_id "k", company 5, user "u",
            // pass "p" and region "r", this returns auth_id=k&company=5&user=u&pass=p&host=r.
            return $"auth_id={escape(_auth_id)}&company={_company}&user={escape(_user)}&pass={escape(_pass)}&host={escape(_region)}";
        }
        #endregion

        #region Public Methods
        public MemberResult GetMember(string input)
        {
            // The default result has success false, so every failure path below returns an
            // unsuccessful result without having to set it.
            var result = new MemberResult();

            try
            {
                // GET calls use a 20-second timeout; the POST calls below use the default of 30.
                var httpResult = Helpers.HTTP("GET", "application/json", $"{_host}/pos/member?{credentialQuery()}&input={escape(input)}", null, 20);
                // A 200 reply with an empty body is also treated as failure and reported as "HTTP
                // status OK".
                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    // The whole result is replaced by the server's JSON, so success, reason and
                    // message all come from the reply.
                    result = JsonConvert.DeserializeObject<MemberResult>(httpResult.Text);
                }
                else
                {
                    // StatusCode.ToString gives the enum name: a 404 yields "HTTP status
                    // NotFound".
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions that reach here include transport failures rethrown by Helpers.HTTP
                // and JSON parse errors.
                result.message = ex.Message;
            }

            return result;
        }

        public MembersResult GetMembers(string input)
        {
            var result = new MembersResult();

            try
            {
                var httpResult = Helpers.HTTP("GET", "application/json", $"{_host}/pos/members?{credentialQuery()}&input={escape(input)}", null, 20);
                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    result = JsonConvert.DeserializeObject<MembersResult>(httpResult.Text);
                }
                else
                {
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
            }

            return result;
        }

        public CreateOrderResult CreateOrder(Order order)
        {
            var result = new CreateOrderResult();

            try
            {
                // The whole Order is serialized here, including its nested order_info, items,
                // payments and user, with nulls left out.
                var json = serializeObject(order);
                var httpResult = Helpers.HTTP("POST", "application/json", $"{_host}/pos/order?{credentialQuery()}", json);

                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    result = JsonConvert.DeserializeObject<CreateOrderResult>(httpResult.Text);
                }
                else
                {
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
            }

            return result;
        }

        public GenericResult CancelOrder(Order order)
        {
            var result = new GenericResult();

            try
            {
                var json = serializeObject(order);
                // Posts the same Order shape as CreateOrder to a different path and reads back
                // only the generic status fields.
                var httpResult = Helpers.HTTP("POST", "application/json", $"{_host}/pos/cancel_order?{credentialQuery()}", json);

                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    result = JsonConvert.DeserializeObject<GenericResult>(httpResult.Text);
                }
                else
                {
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
            }

            return result;
        }

        public PaymentResult ProcessPayment(Payment payment)
        {
            var result = new PaymentResult();

            try
            {
                var json = serializeObject(payment);
                var httpResult = Helpers.HTTP("POST", "application/json", $"{_host}/pos/payment?{credentialQuery()}", json);
                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    result = JsonConvert.DeserializeObject<PaymentResult>(httpResult.Text);
                }
                else
                {
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are written to reason, not message.
                result.reason = ex.Message;
            }

            return result;
        }

        public GenericResult ProcessRefund(string transactionID)
        {
            var result = new GenericResult();

            try
            {
                // The refund is requested by GET, with the transaction id as a query parameter and
                // no body.
                var httpResult = Helpers.HTTP("GET", "application/json", $"{_host}/pos/refund?{credentialQuery()}&transaction_id={escape(transactionID)}", null, 20);
                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    result = JsonConvert.DeserializeObject<GenericResult>(httpResult.Text);
                }
                else
                {
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                // As in ProcessPayment, exceptions are stored in reason.
                result.reason = ex.Message;
            }

            return result;
        }

        public GenericResult GetVersion(string pos, string version)
        {
            var result = new GenericResult();

            try
            {
                // This is the only call without credentialQuery: just the pos and version values
                // are sent.
                var httpResult = Helpers.HTTP("GET", "application/json", $"{_host}/pos/version?pos={escape(pos)}&version={escape(version)}", null, 20);
                if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Text))
                {
                    result = JsonConvert.DeserializeObject<GenericResult>(httpResult.Text);
                }
                else
                {
                    result.reason = "HTTP status " + httpResult.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                result.message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Fire-and-forget: the request runs on a thread-pool task, and this method returns at once
        /// without waiting for or reporting the outcome.
        /// </summary>
        public void LogMessage(string type, string message)
        {
            try
            {
                // The catch below covers only starting the task; an exception thrown by
                // Helpers.HTTP inside the task does not reach it.
                System.Threading.Tasks.Task.Run(() =>
                {
                    // The message is sent as the raw request body labelled text/xml, not JSON.
                    // Helpers.HTTP sends no body when the message is empty.
                    Helpers.HTTP("POST", "text/xml", $"{_host}/pos/log_message?{credentialQuery()}&msg_type={escape(type)}", message, 20);
                });
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}

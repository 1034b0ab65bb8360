/*
 * Sends one HTTP request through HttpWebRequest and turns the reply into an HTTPResponse holding
 * the status, headers and body text. Error statuses that come back with a response are returned
 * the same way as successes, not thrown, so callers such as POSService branch on StatusCode. Only
 * failures with no reply at all, such as a timeout or an unreachable host, escape as exceptions.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace PVPOSConnect
{
    public class Helpers
    {
        #region Public Methods
        public static Models.HTTPResponse HTTP(string method, string contentType, string url, string body = null, int timeout = 30, Dictionary<string, string> headers = null)
        {
            var responseText = string.Empty;

            try
            {
                // This setting is process-wide, so it also applies to every later request made
                // through ServicePointManager, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var wRequest = (HttpWebRequest)WebRequest.Create(url);

                wRequest.Method = method;
                wRequest.ContentType = contentType;
                // HttpWebRequest.Timeout is in milliseconds, so the default of 30 seconds becomes
                // 30000.
                wRequest.Timeout = timeout * 1000;

                if (headers != null)
                {
                    foreach (var key in headers.Keys)
                        wRequest.Headers[key] = headers[key];
                }

                if (!string.IsNullOrEmpty(body))
                {
                    var byteArray = Encoding.UTF8.GetBytes(body);
                    // ContentLength counts encoded bytes, not characters: a body of "é" is one
                    // character but two UTF-8 bytes.
                    wRequest.ContentLength = byteArray.Length;
                    using (var requestStream = wRequest.GetRequestStream())
                        requestStream.Write(byteArray, 0, byteArray.Length);
                }

                // HttpWebRequest throws a WebException here for 4xx and 5xx statuses, and the
                // catch below turns that into an ordinary result.
                var wResponse = (HttpWebResponse)wRequest.GetResponse();

                using (StreamReader reader = new StreamReader(wResponse.GetResponseStream(), Encoding.UTF8))
                {
                    responseText = reader.ReadToEnd();
                }

                return new Models.HTTPResponse
                {
                    StatusCode = wResponse.StatusCode,
                    Headers = wResponse.Headers,
                    Text = responseText
                };
            }
            catch (WebException wex)
            {
                // No response means the request never got a reply, so the original exception is
                // rethrown unchanged.
                if (wex.Response == null)
                    throw;
                using (HttpWebResponse wResponse = (HttpWebResponse)wex.Response)
                {
                    using (StreamReader reader = new StreamReader(wResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        responseText = reader.ReadToEnd();
                    }
                    
                    // Headers is left null on this path, so callers cannot read headers for error
                    // statuses.
                    return new Models.HTTPResponse
                    {
                        StatusCode = wResponse.StatusCode,
                        Text = responseText
                    };
                }
            }
        }
        #endregion
    }
}

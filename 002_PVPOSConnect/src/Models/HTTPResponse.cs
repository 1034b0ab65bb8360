/*
 * Reply from Helpers.HTTP; Headers stays null for replies read from an error response.
 */
using System.Net;

namespace PVPOSConnect.Models
{
    public class HTTPResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public string Text { get; set; }
    }
}

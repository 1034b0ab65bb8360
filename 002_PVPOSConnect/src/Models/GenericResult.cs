/*
 * Base reply shape for POSService calls; on a failed call POSService fills reason or message
 * itself.
 */
namespace PVPOSConnect.Models
{
    public class GenericResult
    {
        #region Public Proeprties
        public bool success { get; set; }
        public string reason { get; set; }
        public string message { get; set; }
        #endregion
    }
}

/*
 * Reply to an order creation: the shared status fields plus the returned order_id.
 */
namespace PVPOSConnect.Models
{
    public class CreateOrderResult : GenericResult
    {
        #region Public Proeprties
        public int order_id { get; set; }
        #endregion
    }
}

/*
 * Payment reply: the status fields plus the returned amount and transaction_no.
 */
namespace PVPOSConnect.Models
{
    public class PaymentResult : GenericResult
    {
        #region Public Proeprties
        public decimal amount { get; set; }
        public int transaction_no { get; set; }
        #endregion
    }
}

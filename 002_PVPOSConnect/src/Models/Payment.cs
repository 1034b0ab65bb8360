/*
 * Request body that ProcessPayment serializes and posts to the payment endpoint.
 */
namespace PVPOSConnect.Models
{
    public class Payment
    {
        #region Public Properties
        public decimal tax_amount { get; set; }
        public decimal discount_amount { get; set; }
        public string processor { get; set; }

        /// <summary>
        /// Every int and decimal here is non-nullable, so each one is sent even when unset, as 0.
        /// Only null strings are left out of the JSON.
        /// </summary>
        public int card_no { get; set; }
        public int membership_no { get; set; }
        public string membership_id { get; set; }
        public int membership_card_no { get; set; }
        public int customer_no { get; set; }
        public int default_customer_no { get; set; }
        public int company_no { get; set; }
        public string ticketID { get; set; }
        public string external_order_no { get; set; }

        public string provider { get; set; }
        public string payment_type { get; set; }
        public decimal amount { get; set; }
        public decimal tip { get; set; }
        public string payment_id { get; set; }
        public string reference_type { get; set; }
        public int order_no { get; set; }
        public bool tipIncluded { get; set; }
        #endregion
    }
}

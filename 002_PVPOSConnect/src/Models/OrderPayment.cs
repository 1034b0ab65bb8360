/*
 * Payment entry inside an Order's payments list, sent as part of the order JSON.
 */
using System;

namespace PVPOSConnect.Models
{
    public class OrderPayment
    {
        #region Public Properties
        /// <summary>
        /// The DateTime fields here cannot be null, so an unset date is still serialized as
        /// DateTime.MinValue and is not omitted.
        /// </summary>
        public DateTime created_on { get; set; }
        public DateTime paid_on { get; set; }
        /// <summary>
        /// service_fee is an int while the other amounts are decimal, so it holds only whole
        /// numbers.
        /// </summary>
        public int service_fee { get; set; }
        public decimal discount_total { get; set; }
        public decimal tax_amount { get; set; }
        public string incoming_id { get; set; }
        public int incoming_authenticate_no { get; set; }
        public int authenticate_no { get; set; }
        public string transaction_data { get; set; }
        public string payment_type { get; set; }
        public string transaction_status { get; set; }
        public DateTime charged_on { get; set; }
        public string transaction_id { get; set; }
        public decimal transaction_amount { get; set; }
        public string t_card_type { get; set; }
        public string t_card_four { get; set; }
        public bool tipIncluded { get; set; }
        #endregion
    }
}

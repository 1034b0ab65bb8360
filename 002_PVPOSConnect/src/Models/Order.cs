/*
 * Order payload that CreateOrder and CancelOrder serialize to JSON; parts that are null are left
 * out of the request body.
 */
using System.Collections.Generic;

namespace PVPOSConnect.Models
{
    public class Order
    {
        #region Public Properties
        public Orderinfo order_info { get; set; }
        public List<OrderItem> items { get; set; }
        public List<OrderPayment> payments { get; set; }
        public string order_details { get; set; }
        #endregion
    }
}

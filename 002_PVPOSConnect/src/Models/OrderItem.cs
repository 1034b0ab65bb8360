/*
 * One line of an Order. Quantity and rate are decimals, so fractional quantities are allowed, and
 * attributes is a single string.
 */
namespace PVPOSConnect.Models
{
    public class OrderItem
    {
        #region Public Properties
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public decimal quantity { get; set; }
        public decimal rate { get; set; }
        public decimal discount { get; set; }
        public string attributes { get; set; }
        #endregion
    }
}

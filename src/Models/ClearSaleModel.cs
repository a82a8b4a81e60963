namespace Nop.Plugin.Orders.ClearSale.Models
{
    public class ClearSaleModel
    {
        /// <summary>
        /// The order status that the ClearSale service posts back
        /// </summary>
        public class OrderScoreStatus
        {
            public string ID { get; set; }
            public string Status { get; set; }
            public decimal Score { get; set; }
        }
    }
}

/*
 * The shopper's basket as BasketController answers it: totals as numbers and as formatted text,
 * the line items and the discounts.
 */
using System.Collections.Generic;

namespace Wellenix.Services.Model
{
    public class Basket
    {
        public decimal? SubTotal { get; set; }
        public decimal? TaxTotal { get; set; }
        public decimal? DiscountTotal { get; set; }
        public decimal? OrderTotal { get; set; }
        public int TotalItems { get; set; }
        public string FormattedSubTotal { get; set; }
        public string FormattedTaxTotal { get; set; }
        public string FormattedDiscountTotal { get; set; }
        public string FormattedShippingTotal { get; set; }
        public string FormattedPaymentTotal { get; set; }
        public string FormattedOrderTotal { get; set; }
        public string FormattedProductsTotal { get; set; }
        public string FormattedTotalItems { get; set; }
        public List<LineItem> LineItems { get; set; }
        public List<Discount> Discounts { get; set; }
    }
}

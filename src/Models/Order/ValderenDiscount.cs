/*
 * One discount applied to an order, without and with tax, in the order summary.
 */
namespace Wellenix.Models.Order
{
    public class ValderenDiscount
    {
        public string Description { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountWithTax { get; set; }
    }
}

/*
 * One line of the basket as BasketController answers it.
 */
namespace Wellenix.Services.Model
{
    public class LineItem
    {
        public int OrderLineId { get; set; }
        public int Quantity { get; set; }
        public string Sku { get; set; }
        public string VariantSku { get; set; }
        public string ProductName { get; set; }
        public string Url { get; set; }
        public string ImageUrl { get; set; }
        public decimal Price { get; set; }
        public string FormattedPrice { get; set; }
        /// <summary>
        /// Total and UnitDiscount are nullable while Price is not, so they can be absent.
        /// FormattedPrice and FormattedTotal are separate strings that nothing here keeps in step
        /// with the numbers.
        /// </summary>
        public decimal? Total { get; set; }
        public string FormattedTotal { get; set; }
        public decimal? UnitDiscount { get; set; }
        public decimal VAT { get; set; }
        public decimal VATRate { get; set; }
        public bool HasDiscount { get; set; }
    }
}

/*
 * Carries one purchased line of an order for the order summary. GetOrderLines fills the identity,
 * price, quantity, discount and extra-data fields, but it never sets the image, color, lens or
 * link fields.
 */
using Newtonsoft.Json;

namespace Wellenix.Models
{
    public class ValderenOrderLine
    {
        public int ID { get; set; }

        public string SKU { get; set; }

        public string Description { get; set; }

        public decimal Discount { get; set; }

        /// <summary>
        /// Price (excluding taxes).
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Price (including taxes).
        /// </summary>
        public decimal PriceWithTax { get; set; }

        public int Quantity { get; set; }

        public string ImageUrl { get; set; }

        public string Color { get; set; }

        public string Lens { get; set; }

        /// <summary>
        /// Product links stay on unless a caller turns them off.
        /// </summary>
        public bool EnableProductLink { get; set; } = true;

        public string Url { get; set; }

        public string ExtraData { get; set; }
    }
}

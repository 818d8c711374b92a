/*
 * Carries one listed product to the client. ProductsController leaves ListPrice and YourPrice
 * empty when price calculation fails, and sets HasVariants only for more than one variant.
 */
using System.Collections.Generic;

namespace Wellenix.Services.Model
{
    public class ProductVariation
    {
        public string Sku { get; set; }
        public string VariantSku { get; set; }
        public string ProductName { get; set; }
        public string Url { get; set; }
        public string PrimaryImageUrl { get; set; }
        public string SecondaryImageUrl { get; set; }
        public string ListPrice { get; set; }
        public string YourPrice { get; set; }
        public bool CanOrder { get; set; }
        public bool HasVariants { get; set; }
        public List<ProductProperty> Properties { get; set; }
    }
}

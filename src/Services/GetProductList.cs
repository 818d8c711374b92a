/*
 * Builds a product summary list for a comma-separated set of product IDs sent in a POST body. The
 * controller first switches the thread culture to the requested one, then looks up each ID, drops
 * products without a positive list price, and maps the rest into ProductVariation entries with
 * prices, URLs, images and properties. Everything is gathered in one ProductListResponse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web.Http;
using UCommerce;
using UCommerce.EntitiesV2;
using UCommerce.EntitiesV2.Definitions;
using Wellenix.Helpers;
using Wellenix.Services.Model;
using Umbraco.Web.WebApi;
namespace Wellenix.Services
{
    public class GetProductList
    {
        /// <summary>
        /// Comma-separated IDs, split as given, with no trimming or de-duplication.
        /// </summary>
        public string ProductIds { get; set; }
        public string Culture { get; set; }
        public string BaseUrl { get; set; }
    }
    
    public class ProductListResponse
    {
        public ICollection<ProductVariation> Products { get; set; }
        public int TotalResults { get; set; }
    }

    public class ProductListController : UmbracoApiController
    {
        [HttpPost]
        public ProductListResponse GetProductList(GetProductList request)
        {
            // TotalResults is never assigned here, so it stays 0 whatever the number of products.
            var response = new ProductListResponse();
            string[] productIds;
            // The culture is set before any price is turned into text, so culture-sensitive
            // formatting follows the request. If the culture name is invalid, the error is
            // swallowed and the thread keeps its previous culture.
            try
            {
                var ci = new CultureInfo(request.Culture);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
            catch { }

            productIds = request.ProductIds.Split(',');
            response.Products = new List<ProductVariation>();

            // A repeated ID yields a repeated entry, and output order matches input order.
            foreach (string productId in productIds)
            {
                Product product = ProductHelper.GetProductById(productId);

                // Products whose list price amount is zero or negative are left out entirely.
                if (UCommerce.Api.CatalogLibrary.CalculatePrice(product, null).ListPrice.Amount.Value > 0)
                { 

                    #region Collect Property values
                    string listprice = "";
                    string yourprice = "";
                    // If price calculation throws here, both prices stay empty strings while the
                    // product is still added.
                    try
                    {
                         listprice = UCommerce.Api.CatalogLibrary.CalculatePrice(product, null).ListPrice.AmountInclTax.ToString();
                         yourprice = UCommerce.Api.CatalogLibrary.CalculatePrice(product, null).YourPrice.AmountInclTax.ToString();
                    }
                    catch (Exception) { }

                    var definitionProperties = new List<Model.ProductProperty>();

                    // Only definition fields flagged for display on the site are included.
                    foreach (var field in product.ProductProperties)
                    {
                        if (field.ProductDefinitionField.DisplayOnSite)
                        {
                            definitionProperties.Add(new Model.ProductProperty { Name = field.ProductDefinitionField.Name, Value = field.GetValue()?.ToString() });
                        }
                    }


                    // Culture-specific properties are appended after the definition fields without
                    // merging, so the same name can appear twice.
                    foreach (IProperty property in product.GetProperties(request.Culture).ToList())
                    {
                        var field = property.GetDefinitionField();
                        var value = property.GetValue()?.ToString();

                        definitionProperties.Add(new Model.ProductProperty { Name = field.Name, Value = value });
                    }

                    #endregion


                    response.Products.Add(new ProductVariation
                        {
                            Sku = product.Sku,
                            VariantSku = product.VariantSku,
                            ProductName = product.GetDescription(request.Culture).DisplayName,
                            Url = ProductHelper.GetUrl(request.BaseUrl, request.Culture, product),
                            ListPrice = listprice,
                            YourPrice = yourprice,
                            PrimaryImageUrl = ProductHelper.GetPrimaryImage(product),
                            SecondaryImageUrl = ProductHelper.GetSecondaryImage(product),
                            CanOrder = product.AllowOrdering,
                            HasVariants = product.Variants.Count > 1,
                            Properties = definitionProperties
                        }
                    );
                }
                
            }

            return response;
        }
    }
}

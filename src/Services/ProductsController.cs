/*
 * Serves a POST endpoint that returns one page of products for a set of categories, filtered by
 * facets, sorted and localised. The comma-separated category ids and the JSON filter become a
 * facet list that is searched once per category. Results are merged, de-duplicated, sorted by the
 * chosen order and counted before paging. The thread culture is switched to the request culture
 * before sorting and formatting, so name order and price strings follow it. Each remaining hit is
 * reloaded as a catalog product and mapped to a ProductVariation with prices, image URLs and
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using UCommerce.Api;
using UCommerce.Documents;
using UCommerce.EntitiesV2;
using UCommerce.Runtime;
using UCommerce.Search;
using UCommerce.Search.Facets;
using Umbraco.Web;
using Umbraco.Web.WebApi;
using Wellenix.Services.Model;
using Wellenix.Helpers;
using Facet = UCommerce.Search.Facets.Facet;
using Product = UCommerce.EntitiesV2.Product;
using ProductVariation = Wellenix.Services.Model.ProductVariation;
using UCommerce.EntitiesV2.Definitions;
using FacetValue = UCommerce.Search.Facets.FacetValue;

namespace Wellenix.Services
{
    public class ProductsController : UmbracoApiController
    {
        [HttpPost]
        public ProductResponse GetProducts(GetProducts request)
        {
            // Splits on commas only, so ids must come without spaces: "12, 15" yields " 15", which
            // matches no CategoryId string.
            var categoryIds = request.CategoryList.Split(',');
            // The filter is a JSON object of facet name to list of values, e.g.
            // {"Color":["Red","Blue"]}. Each key becomes one facet holding its list, and an empty
            // object {} yields no facets.
            Dictionary<string, List<string>> deserialized = new JavaScriptSerializer().Deserialize<Dictionary<string, List<string>>>(request.Filter);

            var foundProducts = new List<UCommerce.Documents.Product>();
            var response = new ProductResponse();

            foreach (var categoryId in categoryIds)
            {
                // Finds the category by comparing its id as text with the request id. An id with
                // no match leaves category null, and that null is still passed to the search.
                var category = Category.FirstOrDefault(c => c.CategoryId.ToString() == categoryId);
                var facets = new List<Facet>();

                // The same facet list is rebuilt for every category, since it depends only on the
                // filter.
                foreach (var key in deserialized.Keys)
                {
                    var values = deserialized[key];

                    var f = new Facet();
                    f.FacetValues = new List<FacetValue>();
                    f.Name = key;
                    foreach (string pairString in values)
                    {
                        f.FacetValues.Add(new FacetValue()
                        {
                            Value = pairString
                        });
                    }

                    facets.Add(f);
                }

                // Hits from every category are appended, so a product in two requested categories
                // is added twice here. Distinct below drops repeats that compare equal.
                foundProducts.AddRange(SearchLibrary.GetProductsFor(category, facets).ToList());
            }
            foundProducts = foundProducts.Distinct().ToList();

            // An unknown or null culture makes the CultureInfo constructor throw, and the empty
            // catch leaves the thread's existing culture in place.
            try
            {
                CultureInfo ci = new CultureInfo(request.Culture);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
            catch
            {

            }

            // 1 orders by the calculated YourPrice incl. tax, using 0 when there is
            // no YourPrice. 2 and any unknown id order by name, 3 keeps search order, and 4 orders
            // by creation date, oldest first.
            switch (request.SortOrderId)
            {
                case 1:
                    foundProducts = foundProducts.OrderBy(x => CatalogLibrary.CalculatePrice(CatalogLibrary.GetProduct(x.Id)).YourPrice != null ? CatalogLibrary.CalculatePrice(CatalogLibrary.GetProduct(x.Id)).YourPrice.AmountInclTax.Value : 0).ToList();
                    break;
                case 2:
                    foundProducts = foundProducts.OrderBy(x => x.Name).ToList();
                    break;
                case 3:
                    foundProducts = foundProducts.ToList();
                    break;
                case 4:
                    foundProducts = foundProducts.OrderBy(x => x.CreatedOn).ToList();
                    break;
                default:
                    foundProducts = foundProducts.OrderBy(x => x.Name).ToList();
                    break;
            }

            // The total is taken before paging, so it counts every hit rather than only the page
            // returned.
            response.TotalResults = foundProducts.Count();

            // CurrentPage is zero-based: Amount 12 with CurrentPage 2 skips 24 and returns items
            // 25 to 36. An Amount of 0 or less returns every hit.
            if (request.Amount > 0)
            {
                foundProducts = foundProducts.Skip((request.CurrentPage)*request.Amount).Take(request.Amount).ToList();
            }
            
            response.Products = new List<ProductVariation>();
            var catalog = SiteContext.Current.CatalogContext.CurrentCatalog;
            foreach (var p in foundProducts)
            {
                var product = CatalogLibrary.GetProduct(p.Id);
                var productListPrice = "";
                var productYourPrice = "";
                var properties = new List<Model.ProductProperty>();
                // If price calculation throws, the prices stay empty strings. A ListPrice computed
                // before YourPrice fails is kept.
                try
                {
                    productListPrice = CatalogLibrary.CalculatePrice(product).ListPrice.AmountInclTax.ToString();
                    productYourPrice = CatalogLibrary.CalculatePrice(product).YourPrice.AmountInclTax.ToString();
                }
                catch (Exception)
                {
                }

                // Two property sources are merged: first the fields flagged DisplayOnSite, then
                // every culture-specific property, which is added without that check.
                foreach (var pp in product.ProductProperties)
                {
                    if (pp.ProductDefinitionField.DisplayOnSite)
                    {
                        properties.Add(new Model.ProductProperty
                        {
                            Name = pp.ProductDefinitionField.Name,
                            Value = pp.GetValue()?.ToString()
                        });
                    }
                }

                var productDefFields = product.GetProperties(request.Culture).ToList();
                foreach (var pdf in productDefFields)
                {
                    IDefinitionField definition = pdf.GetDefinitionField();

                    properties.Add(
                            new Model.ProductProperty()
                            {
                                Name = definition.Name,
                                Value = pdf.GetValue()?.ToString()
                            }
                        );
                }

                // HasVariants is true only with more than one variant, so a product with a single
                // variant reports none.
                response.Products.Add(new ProductVariation
                {
                    Sku = product.Sku,
                    VariantSku = product.VariantSku,
                    ProductName = product.GetDescription(request.Culture).DisplayName,
                    Url = ProductHelper.GetUrl(request.BaseUrl, request.Culture, product),
                    ListPrice = productListPrice,
                    YourPrice = productYourPrice,
                    PrimaryImageUrl = ProductHelper.GetPrimaryImage(product),
                    SecondaryImageUrl = ProductHelper.GetSecondaryImage(product),
                    CanOrder = product.AllowOrdering,
                    HasVariants = product.Variants.Count > 1,
                    Properties = properties
                });
            }
            return response;
        }
    }
}

/*
 * Tests the product catalogue from two sides. One side is the products, productlist and search Web
 * API, each call made through a new Site. The other is the data service and helper classes, called
 * directly after Host.Request(). The API tests compare SKU order, formatted prices and
 * culture-specific names and URLs. The helper tests check index rows, filter options, URLs,
 * images, URL cleaning and keyword search against the same sample catalogue.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using Wellenix.DataServices;
using Wellenix.Helpers;
using Xunit;

namespace Wellenix.Tests
{
    public class CatalogTests
    {
        /// <summary>
        /// A page and amount of 0 give the whole result: the sort tests rely on this, and each gets
        /// all four products of category 11.
        /// </summary>
        private static JObject GetProducts(string categories, string filter, int sort, int page = 0, int amount = 0)
        {
            return new Site().Api("products/getproducts", new { CategoryList = categories, Filter = filter, SortOrderId = sort, CurrentPage = page, Amount = amount, Culture = "en-US", BaseUrl = "/en" });
        }

        private static string[] Skus(JObject response)
        {
            return response["Products"].Select(x => (string)x["Sku"]).ToArray();
        }

        [Fact]
        public void Products_of_two_categories_are_filtered_by_facet_and_merged_without_repeats()
        {
            // The comma-separated categories are merged so each SKU comes once; the filter is JSON
            // mapping a facet name to accepted values, here red, and sort 2 puts CAP before
            // MITTENS.
            var response = GetProducts("10,11", "{\"Color\":[\"red\"]}", 2);

            Assert.Equal(new[] { "CAP", "MITTENS" }, Skus(response));
            var cap = response["Products"][0];
            Assert.Equal("Red Cap", (string)cap["ProductName"]);
            Assert.Equal("/en/shop/red-cap/p-1", (string)cap["Url"]);
            Assert.Equal("125.00 SEK", (string)cap["ListPrice"]);
            Assert.Equal("/media/cap-back.jpg", (string)cap["SecondaryImageUrl"]);
            Assert.True((bool)cap["HasVariants"]);
            Assert.Equal(new[] { "Color", "Material" }, cap["Properties"].Select(x => (string)x["Name"]));
            // MITTENS, which the helper test below leaves out of the priced list, gives an empty
            // YourPrice string rather than null.
            Assert.Equal("", (string)response["Products"][1]["YourPrice"]);
        }

        /// <summary>
        /// Each sort id gives its own order of the same four products of category 11; sort 2 is
        /// alphabetical by SKU.
        /// </summary>
        [Theory]
        [InlineData(1, "MITTENS,SOCKS,CAP,SCARF")]
        [InlineData(2, "CAP,MITTENS,SCARF,SOCKS")]
        [InlineData(3, "CAP,SCARF,SOCKS,MITTENS")]
        [InlineData(4, "SCARF,MITTENS,CAP,SOCKS")]
        public void Each_sort_order(int sort, string skus)
        {
            Assert.Equal(skus, string.Join(",", Skus(GetProducts("11", "{}", sort))));
        }

        [Fact]
        public void A_page_is_cut_after_the_total_is_counted()
        {
            // Pages count from 0: page 1 of size 3 in the sort-2 order CAP, MITTENS, SCARF, SOCKS
            // skips three and leaves SOCKS, while TotalResults still counts all 4.
            var response = GetProducts("11", "{}", 2, page: 1, amount: 3);

            Assert.Equal(new[] { "SOCKS" }, Skus(response));
            Assert.Equal(4, (int)response["TotalResults"]);
        }

        [Fact]
        public void Product_list_keeps_products_with_a_list_price()
        {
            // Of ids 1 and 6 only product 1 has a list price, so one product comes back, with its
            // Swedish name and a /sv/butik URL.
            var response = new Site().Api("productlist/getproductlist", new { ProductIds = "1,6", Culture = "sv-SE", BaseUrl = "/sv" });

            var product = response["Products"].Single();
            Assert.Equal("Röd Keps", (string)product["ProductName"]);
            Assert.Equal("/sv/butik/rod-keps/p-1", (string)product["Url"]);
        }

        [Fact]
        public void Search_finds_products_by_name()
        {
            var response = new Site().Api("search/products", new { Keyword = "Scarf", CurrentPage = 0, Amount = 10, BaseUrl = "/" });

            // The search reply names its count TotalResult, unlike TotalResults in getproducts.
            Assert.Equal(1, (int)response["TotalResult"]);
            Assert.Equal("225.00 SEK", (string)response["Products"][0]["YourPrice"]);
        }

        [Fact]
        public void Index_data_has_a_row_per_product_and_language()
        {
            Host.Request();
            // One row per product and language, 10 in all; each row names its culture, and the
            // culture-bound fields are keyed as field_culture, such as Color_sv-SE.
            var rows = new ProductDataService().GetAllData("product").ToList();

            Assert.Equal(10, rows.Count);
            var capInSwedish = rows.Single(x => x.NodeDefinition.NodeId == 1 && x.RowData["Culture"] == "sv-SE").RowData;
            Assert.Equal("Röd Keps", capInSwedish["name"]);
            // Multiple values are joined with a pipe after each one, so red and blue give
            // red|blue|.
            Assert.Equal("red|blue|", capInSwedish["Color_sv-SE"]);
            Assert.Equal("Bomull", capInSwedish["Material_sv-SE"]);
            // The row has no SecondaryImage_sv-SE key, though CAP has a secondary image, as
            // ProductHelper shows below.
            Assert.False(capInSwedish.ContainsKey("SecondaryImage_sv-SE"));
        }

        [Fact]
        public void Catalog_helper_lists_priced_products_and_filter_options_with_display_names()
        {
            Host.Request();
            // The sort tests show four products in category 11, but only the three with a price
            // come back; MITTENS is the one left out.
            var products = CatalogHelper.GetProductsInCatalog("11").ToList();
            Assert.Equal(new[] { "CAP", "SCARF", "SOCKS" }, products.Select(x => x.Sku));
            Assert.Equal("Hats", CatalogHelper.GetCategoryById("10").Name);

            products.Add(CatalogLibrary.GetProduct("MITTENS"));
            products.Add(CatalogLibrary.GetProduct("GIFT"));
            // Each option is listed once, in first-seen order; its display name is the sv-SE value
            // where one exists and otherwise the raw value, as green shows.
            var options = CatalogHelper.BuildFilterList(products, "Color", "sv-SE");

            Assert.Equal(new[] { "red:Röd", "blue:Blå", "green:green" }, options.Select(x => x["FilterName"] + ":" + x["DisplayName"]));
        }

        [Fact]
        public void Product_helper_gives_urls_prices_and_images()
        {
            Host.Request();
            var cap = ProductHelper.GetProductById("1");
            var catalog = ProductCatalog.Get(1);

            // Given a catalogue and category, the URL is made from the category and product,
            // /shop/hats/cap, not the /shop/red-cap/p-1 form the API gives.
            Assert.Equal("/shop/hats/cap", ProductHelper.GetUrl(catalog, Category.Get(10), cap));
            Assert.Equal("125.00 SEK", ProductHelper.GetPrice(cap, catalog));
            Assert.Null(ProductHelper.GetProductById(""));
            Assert.Equal("/media/cap.jpg", ProductHelper.GetPrimaryImage(cap));
            Assert.Equal("/media/cap-back.jpg", ProductHelper.GetSecondaryImage(cap));
            // A product without a secondary image gives an empty string, not null.
            Assert.Equal("", ProductHelper.GetSecondaryImage(ProductHelper.GetProductById("5")));
        }

        [Fact]
        public void Product_url_falls_back_without_a_site_for_the_culture()
        {
            Host.Request();
            var scarf = ProductHelper.GetProductById("4");

            // sv-SE has a site, so the URL uses its butik segment and the cleaned Swedish name
            // bla-halsduk; fi-FI has none and falls back to a product segment and scarf.
            Assert.Equal("/sv/butik/bla-halsduk/p-4", ProductHelper.GetUrl("/sv", "sv-SE", scarf));
            Assert.Equal("/fi/product/scarf/p-4", ProductHelper.GetUrl("/fi", "fi-FI", scarf));
        }

        /// <summary>
        /// Letters are lower-cased, ø becomes oe, ö becomes o and ß becomes ss; &amp;, %, €, / and
        /// dots are dropped and each run of spaces becomes one dash, so the space left before €
        /// gives the trailing dash of grosse-50-.
        /// </summary>
        [Theory]
        [InlineData("Søren & Co.", "soeren-co")]
        [InlineData("Größe 50% €", "grosse-50-")]
        [InlineData("a/b..", "ab")]
        public void Clean_for_url(string text, string expected)
        {
            Assert.Equal(expected, UrlHelper.CleanForUrl(text));
        }

        [Fact]
        public void Product_search_reads_spaces_as_wildcards()
        {
            Host.Request();
            // Each space acts as a wildcard between the words, so red cap finds only the product
            // named Red Cap.
            Assert.Equal(new[] { "CAP" }, SearchHelper.ProductSearch("red cap").Select(x => x.Sku));
        }
    }
}

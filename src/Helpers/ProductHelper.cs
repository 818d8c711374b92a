/*
 * Builds presentation data for products: links, price text, image URLs and an average rating.
 * Links come either from the uCommerce URL service or are assembled from the culture's site node,
 * with a simpler pattern when that lookup fails. Image lookups resolve Umbraco media ids and
 * return an empty string instead of null.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using UCommerce.Infrastructure;
using Umbraco.Web;
using Wellenix.Models;
using UCommerce.Catalog;
using System.Web.UI.WebControls;

namespace Wellenix.Helpers
{
    public class ProductHelper
    {

        public static string GetUrl(ProductCatalog catalog, Category category, Product product)
        {

            IUrlService urlService = ObjectFactory.Instance.Resolve<IUrlService>();

            return urlService.GetUrl(catalog, category, product);
        }

        public static string GetPrice(Product product, ProductCatalog catalog)
        {
            var priceResult = CatalogLibrary.CalculatePrice(product, catalog);
            // Returns the tax-inclusive amount as text in the current culture's number format, and
            // throws if the product has no YourPrice.
            return priceResult.YourPrice.AmountInclTax.ToString();
        }

        public static Product GetProductById(string productId)
        {
            // An empty id gives null. A non-numeric id makes int.Parse throw outside the try, so
            // only lookup failures become null.
            if (productId != "") { 
                int id = int.Parse(productId);
                try
                {
                    return CatalogLibrary.GetProduct(id);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public static string GetPrimaryImage(Product product)
        {
            var imageService = new UmbracoHelper(UmbracoContext.Current);

            if(product.PrimaryImageMediaId != null)
            {
                var primaryImage = imageService.TypedMedia(product.PrimaryImageMediaId);
                if(primaryImage != null)
                {
                    return primaryImage.Url;
                }
                return "";
            }
            return "";
        }

        public static string GetSecondaryImage(Product product)
        {
            var imageService = new UmbracoHelper(UmbracoContext.Current);
            var secondaryImageValue = product.GetProperty("SecondaryImage");

            if (secondaryImageValue != null)
            {
                // The SecondaryImage value is turned into text and used as the media id; a missing
                // property or media item gives an empty string.
                var secondaryImage = imageService.TypedMedia(secondaryImageValue.GetValue().ToString());
                if (secondaryImage != null)
                {
                    return secondaryImage.Url;
                }
                return "";
            }
            return "";
        }

        public static string GetUrl(string baseUrl,string CultureCode, Product product)
        {
            try
            {
                //fetch the site that belongs 
                var site = ContentHelper.GetSiteByCulture(CultureCode);

                // Any failure here, such as no matching site or no 'product' node under it, falls
                // through to the catch and its shorter pattern.
                var catalog = site.Descendants("product").First();

                string catalogName = HttpUtility.UrlEncode(catalog.Name.ToLower());

                // Spaces become hyphens, the text is lowercased and four accented letters are
                // folded, so 'Blå Jacka' becomes 'bla-jacka'.
                string productName = product.GetDescription(CultureCode).DisplayName;
                productName = productName.Replace(' ', '-').ToLower();
                productName = productName.Replace('ö', 'o');
                productName = productName.Replace('ø', 'o');
                productName = productName.Replace('ä', 'a');
                productName = productName.Replace('å', 'a');

                if (!baseUrl.EndsWith("/"))
                {
                    baseUrl += "/"; //to be sure that we do not miss a / 
                }

                // For example, baseUrl '/en', a catalog node 'Shop' and product 42 named 'Red Cap'
                // give '/en/shop/red-cap/p-42'.
                return $"{baseUrl}{catalogName}/{productName}/p-{product.ProductId}";
            }
            catch
            {
                // The fallback keeps the hyphen and lowercase steps but not the letter folding,
                // and it uses a fixed 'product' segment.
                string productName = product.GetDescription(CultureCode).DisplayName;
                productName = productName.Replace(' ', '-').ToLower();
                return $"{baseUrl?.TrimEnd('/')}/product/{productName}/p-{product.ProductId}";
            }

        }

        public static double GetAvarageRating(Product product)
        {
            // Only reviews whose status is named 'Approved' count; with none, the result is 0.
            var ApprovedReviews = product.ProductReviews.Where(x => x.ProductReviewStatus.Name == "Approved");

            if (ApprovedReviews.Any())
            {
                int accumulatedRating = 0;
                foreach (var review in ApprovedReviews)
                {
                    // Each rating is integer-divided by 20 before summing, so 90 counts as 4 and
                    // 100 as 5. Those two average 4.5, which Math.Round rounds half to even,
                    // giving 4.
                    accumulatedRating += review.Rating.Value/20;
                }

                double avarageRating = (double)accumulatedRating / ApprovedReviews.Count();

                return Math.Round(avarageRating);
            }
            else
            {
                return 0;
            }
            

        }

    }
}

// Stand-in for Raven.Goggles, the full-text product search over the uCommerce store.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UCommerce.EntitiesV2;

namespace Raven.Goggles.Extensions.API
{
    public static class SearchLibrary
    {
        /// <summary>Products whose name, sku or descriptions hold the query; "*" stands for any text.</summary>
        public static IEnumerable<UCommerce.Documents.Product> ProductsFullTextSearch(string query, bool displayOnSiteOnly)
        {
            var pattern = new Regex(string.Join(".*", query.Split('*').Select(Regex.Escape)), RegexOptions.IgnoreCase);
            return Product.Find(p => p.VariantSku == null && (p.DisplayOnSite || !displayOnSiteOnly)
                    && new[] { p.Name, p.Sku }.Concat(p.ProductDescriptions.SelectMany(d => new[] { d.DisplayName, d.ShortDescription, d.LongDescription }))
                        .Any(text => text != null && pattern.IsMatch(text)))
                .Select(UCommerce.Api.SearchLibrary.Document);
        }
    }
}

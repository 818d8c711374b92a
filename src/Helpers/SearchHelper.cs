/*
 * Runs a full-text product search with spaces turned into wildcards.
 */
using System.Collections.Generic;
using System.Linq;
using Raven.Goggles.Extensions.API;
using UCommerce.Documents;


namespace Wellenix.Helpers
{
    public static class SearchHelper
    {
        public static List<Product> ProductSearch(string Query)
        {
            // For example, "red shoe" becomes "red*shoe".
            Query = Query.Replace(' ', '*');
            return SearchLibrary.ProductsFullTextSearch(Query, true).ToList();
        }
    }
}

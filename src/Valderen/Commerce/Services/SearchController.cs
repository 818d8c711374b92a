/*
 * Handles a POST search that finds base products shown on site whose SKU or name contains the
 * keyword, or whose descriptions' display name or short description does. It pages the matches and
 * maps each one to a ProductVariation with a localized name, URL, prices and images. The total
 * match count is reported separately from the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using UCommerce.Infrastructure;
using UCommerce.Runtime;
using UCommerce.Search;
using Umbraco.Web.WebApi;
using Wellenix.Services.Model;
using Wellenix.Helpers;
using System.Threading;

namespace Valderen.Commerce.Services
{
	public class SearchRequest
	{
		public string Keyword { get; set; }
		public int CurrentPage { get; set; }
		public int Amount { get; set; }
		public string BaseUrl { get; set; }
	}

	public class SearchResponse
	{
		public ICollection<ProductVariation> Products { get; set; }
		public int TotalResult { get; set; }
	}

	public class SearchController : UmbracoApiController
	{
		[HttpPost]
		public SearchResponse Products(SearchRequest request)
		{
			// Products with a VariantSku are left out, so only base products match. ToList loads
			// every match into memory so it can be counted and paged there.
			var allProducts = UCommerce.EntitiesV2.Product.Find(p => p.VariantSku == null && p.DisplayOnSite &&
				(p.Sku.Contains(request.Keyword) || p.Name.Contains(request.Keyword) || p.ProductDescriptions.Any(d => d.DisplayName.Contains(request.Keyword) || d.ShortDescription.Contains(request.Keyword))))
				.ToList();

			// This is counted before paging, so it is the full number of matches and not the size
			// of the page.
			var totalItems = allProducts.Count();

			var response = new SearchResponse();
			response.Products = new List<ProductVariation>();

			var catalog = SiteContext.Current.CatalogContext.CurrentCatalog;
			// The lowercased culture name, for example en-US becoming en-us, is passed to
			// GetDescription and GetUrl.
			var language = Thread.CurrentThread.CurrentCulture.Name.ToLower();

			//Skip past previous items
			if (request.Amount > 0)
				allProducts = allProducts.Skip(request.CurrentPage * request.Amount).Take(request.Amount).ToList();

			// Pages are zero-based: with Amount 10 and CurrentPage 2, the first 20 matches are
			// skipped and the next 10 are kept. When Amount is zero or negative, every match is
			// returned.
			foreach (var p in allProducts)
			{
				string listPrice = "";
				string yourPrice = "";
				// If a price calculation throws, that price and any set after it stay as empty
				// strings, and the product is still listed.
				try
				{
					listPrice = CatalogLibrary.CalculatePrice(p).ListPrice.AmountInclTax.ToString();
					yourPrice = CatalogLibrary.CalculatePrice(p).YourPrice.AmountInclTax.ToString();
				}
				catch (Exception e)
				{ }

				response.Products.Add(new ProductVariation()
				{
					Sku = p.Sku,
					VariantSku = p.VariantSku,
					ProductName = p.GetDescription(language).DisplayName,
					Url = ProductHelper.GetUrl(request.BaseUrl, language, p),
					ListPrice = listPrice,
					YourPrice = yourPrice,
					PrimaryImageUrl = ProductHelper.GetPrimaryImage(p),
					SecondaryImageUrl = ProductHelper.GetSecondaryImage(p),
					CanOrder = p.AllowOrdering
				});
			}


			// The client can divide this count by Amount to work out the number of pages.
			response.TotalResult = totalItems;
			return response;
		}
	}
}

/*
 * Data shapes for product listing: GetProducts carries filter, category list, sort order, paging
 * and culture inputs; ProductResponse returns ProductVariation items with a total count; Products
 * wraps a list of uCommerce products.
 */
using System.Collections.Generic;
using System.Web.Http;
using UCommerce.Api;
using UCommerce.Infrastructure;
using UCommerce.Runtime;
using Umbraco.Web.WebApi;
using Wellenix.Services.Model;
using Wellenix.Helpers;
using UCommerce.EntitiesV2;

namespace Wellenix.Services
{
	public class Products
	{
		public List<UCommerce.EntitiesV2.Product> ProductList { get; set; }
	}

	
	public class GetProducts
	{
		public string Filter { get; set; }
		public string CategoryList { get; set; }
		public int SortOrderId { get; set; }
		public int CurrentPage { get; set; }
		public int Amount { get; set; }
		public string Culture { get; set; }
		public string BaseUrl { get; set; }
	}

	public class ProductResponse
	{
		public ICollection<ProductVariation> Products { get; set; }
		public int TotalResults { get; set; }
	}
}

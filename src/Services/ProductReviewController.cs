/*
 * Request and response shapes for posting a product review; ProductReviewController.Add multiplies
 * Rating by 20, and the response is empty.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using UCommerce.Api;
using UCommerce.Runtime;

using Umbraco.Web.WebApi;


namespace Wellenix.Services
{
	public class ProductReviewRequest
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Title { get; set; }
		public string Comments { get; set; }
		public string Sku { get; set; }
		public int Rating { get; set; }
	}

	public class ProductReviewResponse
	{
	}
}

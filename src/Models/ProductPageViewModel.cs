/*
 * Wraps the page Umbraco is currently rendering with the product data and two flags about the last
 * add-to-basket attempt.
 */
using System.Web;
using Umbraco.Web;
using Umbraco.Web.Models;

namespace Wellenix.Models
{
    public class ProductPageViewModel : RenderModel
    {
        /// <summary>
        /// Needs a routed Umbraco request, because it reads the current published content.
        /// </summary>
        public ProductPageViewModel() : base(UmbracoContext.Current.PublishedContentRequest.PublishedContent)
        {

        }

        public ProductViewModel ProductViewModel { get; set; }

        public bool AddedToBasket { get; set; }

        public bool ItemAlreadyExists { get; set; }
    }
}

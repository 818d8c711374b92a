/*
 * Records a product review posted from the site. The reviewer's name and email are written onto
 * the current basket's purchase-order customer, and that customer is saved. A review is then built
 * for the product looked up by SKU, with status "New", the current catalog group and the caller's
 * IP address. The review is added to the product and the "ProductReview" pipeline is run on it.
 */
using System;
using System.Linq;
using System.Web.Http;
using UCommerce;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using UCommerce.Pipelines;
using UCommerce.Runtime;
using Umbraco.Web.WebApi;
using Wellenix.Services;
using System.Web;

public class ProductReviewController : UmbracoApiController
{
    [HttpPost]
    public ProductReviewResponse Add(ProductReviewRequest request)
    {
        var basket = SiteContext.Current.OrderContext.GetBasket();

        //Get request param data
        var fullName = request.Name;
        var email = request.Email;
        // Scales the submitted rating by 20, so a rating of 4 is stored as 80 and a rating of 5 as
        // 100.
        var rating = Convert.ToInt32(request.Rating)*20;
        var title = request.Title;
        var comments = request.Comments;

        //Fetch the added product
        var product = CatalogLibrary.GetProduct(request.Sku);

        //Update or create new customer row
        if (basket.PurchaseOrder.Customer == null)
        {
            // The request carries a single full name, so it goes into FirstName and LastName is
            // set to an empty string.
            basket.PurchaseOrder.Customer = new Customer()
            {
                FirstName = fullName,
                LastName = string.Empty,
                EmailAddress = email
            };
        }
        else
        {
            basket.PurchaseOrder.Customer.FirstName = fullName;
            // An existing customer keeps its last name, but a null last name is replaced with an
            // empty string.
            if (basket.PurchaseOrder.Customer.LastName == null)
            {
                basket.PurchaseOrder.Customer.LastName = string.Empty;
            }
            basket.PurchaseOrder.Customer.EmailAddress = email;
        }

        basket.PurchaseOrder.Customer.Save();

        //Get ipaddress
        var ipAddress = System.Web.HttpContext.Current.Request.UserHostAddress;
        //Hook upp product review with client and product
        var review = new ProductReview
        {
            ProductCatalogGroup = SiteContext.Current.CatalogContext.CurrentCatalogGroup,
            ProductReviewStatus = ProductReviewStatus.SingleOrDefault(s => s.Name == "New"),
            CreatedOn = DateTime.Now,
            CreatedBy = "System",
            Product = product,
            Customer = basket.PurchaseOrder.Customer,
            Rating = rating,
            ReviewHeadline = title,
            ReviewText = comments,
            Ip = ipAddress
        };

        // The review is attached to the product before the pipeline runs, so the pipeline receives
        // a review already linked to product, customer and status.
        product.AddProductReview(review);

        var pipeline = PipelineFactory.Create<ProductReview>("ProductReview");
        pipeline.Execute(review);

        // The response carries no data; callers only learn that the request completed.
        return new ProductReviewResponse();
    }
    
}

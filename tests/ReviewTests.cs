/*
 * Checks product reviews: one is posted over the live site's web API, and the rest run the
 * controller and catalog helpers in-process after Host.Request, then read back what was stored on
 * the product, its customer and the average rating.
 */
using System.Linq;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using Wellenix.Helpers;
using Wellenix.Services;
using Xunit;

namespace Wellenix.Tests
{
    public class ReviewTests
    {
        [Fact]
        public void A_review_is_posted_on_the_site()
        {
            var response = new Site().Post("umbraco/api/productreview/add", new { Name = "Ann", Email = "ann@example.com", Title = "Warm", Comments = "Very warm", Sku = "SCARF", Rating = 4 });

            // An accepted review answers with an empty JSON object.
            Assert.Equal("{}", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void A_review_is_kept_on_its_product_as_new_with_the_customer_made_then_updated()
        {
            Host.Request();
            var controller = new ProductReviewController();

            controller.Add(new ProductReviewRequest { Name = "Ann", Email = "ann@example.com", Title = "Soft", Comments = "Nice", Sku = "SOCKS", Rating = 4 });
            var customer = TransactionLibrary.GetBasket(false).PurchaseOrder.Customer;
            var firstId = customer.Id;
            controller.Add(new ProductReviewRequest { Name = "Ann Berg", Email = "ann.berg@example.com", Sku = "SOCKS", Rating = 2 });

            var reviews = CatalogLibrary.GetProduct("SOCKS").ProductReviews.Where(x => x.Customer == customer).ToList();
            Assert.Equal(2, reviews.Count);
            // Stored ratings are the posted value times 20, so 4 becomes 80 and 2 becomes 40.
            Assert.Equal("New 80 Soft Nice", string.Join(" ", reviews[0].ProductReviewStatus.Name, reviews[0].Rating, reviews[0].ReviewHeadline, reviews[0].ReviewText));
            Assert.Equal(40, reviews[1].Rating);
            Assert.Equal("Wellenix", reviews[0].ProductCatalogGroup.Name);
            Assert.True(reviews.All(x => ProductReview.All().Contains(x)));
            // The second review, sent with a new name and email, lands on the same basket
            // customer, whose id stays while the details are overwritten.
            Assert.Equal(firstId, customer.Id);
            // The whole name goes into FirstName and LastName stays empty, hence the two spaces.
            Assert.Equal("Ann Berg  ann.berg@example.com", customer.FirstName + " " + customer.LastName + " " + customer.EmailAddress);
        }

        [Fact]
        public void Average_rating_counts_approved_reviews_only_and_rounds_half_to_even()
        {
            Host.Request();
            Assert.Equal(4, ProductHelper.GetAvarageRating(CatalogLibrary.GetProduct("CAP")));
            // Reviews posted through the site start as New, not approved, so SCARF stays at 0.
            Assert.Equal(0, ProductHelper.GetAvarageRating(CatalogLibrary.GetProduct("SCARF")));
        }
    }
}

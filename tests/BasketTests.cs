/*
 * Exercises the shop's basket and voucher Web API from outside. Each test makes a new Site, which
 * keeps one visitor's basket across its calls. It changes the basket through basket/add,
 * basket/update and voucher/set, then reads it back with basket/get. Refused input goes through
 * Post, which gives the raw response so its status code can be checked, while Api gives the parsed
 * JSON reply.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Wellenix.Tests
{
    public class BasketTests
    {
        /// <summary>
        /// Always reads under the en-US culture; the tests compare the formatted price strings of
        /// the reply's Basket object, such as 225.00 SEK.
        /// </summary>
        private static JToken Basket(Site visitor)
        {
            return visitor.Api("basket/get", new { Culture = "en-US" })["Basket"];
        }

        [Fact]
        public void A_new_visitor_gets_an_empty_basket()
        {
            var basket = Basket(new Site());

            Assert.Equal(0, (int)basket["TotalItems"]);
            Assert.Empty(basket["LineItems"]);
        }

        [Fact]
        public void A_second_add_of_an_item_adds_to_its_line_and_the_totals_carry_vat_and_discount()
        {
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "SCARF" });
            visitor.Api("basket/add", new { Quantity = 2, Sku = "SCARF" });

            var basket = Basket(visitor);
            var line = basket["LineItems"].Single();
            Assert.Equal(3, (int)line["Quantity"]);
            Assert.Equal("Blue Scarf", (string)line["ProductName"]);
            Assert.Equal("/shop/blue-scarf/p-4", (string)line["Url"]);
            Assert.Equal("/media/cap-back.jpg", (string)line["ImageUrl"]);
            Assert.Equal("225.00 SEK", (string)line["FormattedPrice"]);
            Assert.True((bool)line["HasDiscount"]);
            Assert.Equal("675.00 SEK", (string)basket["FormattedOrderTotal"]);
            Assert.Equal("135.00 SEK", (string)basket["FormattedTaxTotal"]);
            Assert.Equal("Scarf 10% off: 75.00 SEK", basket["Discounts"].Select(x => x["Name"] + ": " + x["Price"]).Single());
        }

        [Fact]
        public void A_quantity_of_zero_to_add_or_below_zero_to_update_is_a_bad_request()
        {
            var visitor = new Site();
            Assert.Equal(HttpStatusCode.BadRequest, visitor.Post("umbraco/api/basket/add", new { Quantity = 0, Sku = "CAP" }).StatusCode);
            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP" });
            var id = (int)Basket(visitor)["LineItems"][0]["OrderLineId"];
            Assert.Equal(HttpStatusCode.BadRequest, visitor.Post("umbraco/api/basket/update", new { OrderLineId = id, NewQuantity = -1 }).StatusCode);
        }

        [Fact]
        public void Update_sets_the_quantity_and_zero_takes_the_line_away()
        {
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP", VariantSku = "CAP-L" });
            var id = (int)Basket(visitor)["LineItems"][0]["OrderLineId"];

            // Adding with VariantSku put the CAP-L variant in the basket; 300.00 for two means
            // 150.00 each, not the 125.00 of the plain CAP in the voucher test.
            var updated = visitor.Api("basket/update", new { OrderLineId = id, NewQuantity = 2 })["UpdatedLine"];
            Assert.Equal("300.00 SEK", (string)updated["FormattedTotal"]);

            // Zero removes the line, so the returned line carries the default id 0 and the
            // basket's item count falls to 0.
            updated = visitor.Api("basket/update", new { OrderLineId = id, NewQuantity = 0 })["UpdatedLine"];
            Assert.Equal(0, (int)updated["OrderLineId"]);
            Assert.Equal(0, (int)Basket(visitor)["TotalItems"]);
        }

        [Fact]
        public void A_known_voucher_takes_its_discount_off_and_an_unknown_one_changes_nothing()
        {
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP" });

            // An unknown code leaves the 125.00 CAP total as it was; WELCOME then takes 50.00 off,
            // giving 75.00, and is listed as the only discount.
            visitor.Api("voucher/set", new { VoucherCode = "NOSUCHCODE" });
            Assert.Equal("125.00 SEK", (string)Basket(visitor)["FormattedOrderTotal"]);

            visitor.Api("voucher/set", new { VoucherCode = "WELCOME" });
            var basket = Basket(visitor);
            Assert.Equal("75.00 SEK", (string)basket["FormattedOrderTotal"]);
            Assert.Equal("Welcome voucher: 50.00 SEK", basket["Discounts"].Select(x => x["Name"] + ": " + x["Price"]).Single());
        }
    }
}

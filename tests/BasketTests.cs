using Xunit;

namespace Wellenix.Tests
{
    public class BasketTests
    {
        [Fact]
        public void A_new_visitor_gets_an_empty_basket()
        {
            var basket = new Site().Api("basket/get", new { Culture = "en-US" })["Basket"];

            Assert.Equal(0, (int)basket["TotalItems"]);
            Assert.Empty(basket["LineItems"]);
        }
    }
}

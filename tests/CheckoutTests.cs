/*
 * Exercises checkout in two ways. One is through the site's JSON API, using a Site visitor that
 * carries its own basket from call to call. The other calls TransactionLibrary, OrderController
 * and CommerceHelper directly, after Host.Request has made a new HttpContext. Each test opens its
 * own request or visitor before it touches the basket, and every Single() check depends on that
 * basket holding only the one CAP line. Prices are SEK with 25 % tax. The 125 line, the 40/50
 * postal fee, the 20/25 invoice fee and the 40/50 WELCOME discount add up to the totals asserted
 * below.
 */
using System.Linq;
using System.Web;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using UCommerce.Runtime;
using Wellenix.Helpers;
using Wellenix.Services;
using Xunit;

namespace Wellenix.Tests
{
    public class CheckoutTests
    {
        [Fact]
        public void Shipping_and_payment_methods_of_a_country()
        {
            // A fresh Site is a fresh visitor, so the basket starts empty and the add leaves
            // exactly one line.
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP" });

            // Country 2 is used here, while the totals test uses country 1. That lets this test
            // pin down which shipping and payment methods a country offers.
            var methods = visitor.Api("checkout/getshippingandpaymentmethods", new { CountryId = 2 });

            // Single() asserts that country 2 offers only Postal. The price is formatted with a
            // comma decimal, unlike the "225.00 SEK" total in the next test.
            Assert.Equal("Postal: 50,00 SEK: Leverans inom 3 dagar", methods["ShippingMethods"].Select(x => x["Name"] + ": " + x["Price"] + ": " + x["Description"]).Single());
            // Both payment methods come back in this order with their fee and image, and Klarna
            // Checkout has no fee.
            Assert.Equal(new[] { "Invoice: 20,00 SEK: /media/invoice.png", "Klarna Checkout: 0,00 SEK: /media/klarna.png" },
                methods["PaymentMethods"].Select(x => x["Name"] + ": " + x["Price"] + ": " + x["ImageUrl"]));
        }

        [Fact]
        public void Set_payment_and_shipping_answers_the_order_total_after_both()
        {
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP" });
            // The WELCOME voucher is added before shipping and payment are chosen, so the answered
            // total must already reflect the discount.
            visitor.Api("voucher/set", new { VoucherCode = "WELCOME" });

            var response = visitor.Api("checkout/setpaymentandshipping", new { PaymentId = 1, ShipmentId = 2, CountryId = 1 });

            // 225 = 125 for the cap + 125 for shipment 2 + 25 for the invoice fee − 50 for the
            // voucher. That is the 275 of the submit test below, less the discount.
            Assert.Equal("225.00 SEK", (string)response["OrderTotal"]);
            Assert.Equal("Welcome voucher", (string)response["Discounts"].Single()["Name"]);
        }

        [Fact]
        public void Order_submit_places_the_order_and_answers_the_return_url()
        {
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP" });

            // All ids are sent as strings, matching the string fields of PlaceOrderRequest.
            var response = visitor.Api("order/submit", new { PaymentId = "1", ShipmentId = "1", CountryId = "2", FirstName = "Ann", LastName = "Berg", City = "Oslo", Address = "Gate 1", Email = "ann@example.com", Phone = "070", PostalCode = "0150" });

            Assert.Equal("/order-complete/", (string)response["Order"]["ReturnUrl"]);
            // After submit the visitor's basket reads as empty, so placing the order also ends the
            // basket.
            Assert.Equal(0, (int)visitor.Api("basket/get", new { Culture = "en-US" })["Basket"]["TotalItems"]);
        }

        [Fact]
        public void Order_submit_places_the_basket_with_the_chosen_shipment_payment_and_addresses()
        {
            // Host.Request sets HttpContext.Current, which TransactionLibrary needs for its
            // basket. It has to run before AddToBasket.
            Host.Request();
            TransactionLibrary.AddToBasket(1, "CAP");
            // The PurchaseOrder is kept before Submit so the assertions can read what Submit
            // changed on that same object.
            var order = TransactionLibrary.GetBasket(false).PurchaseOrder;

            new OrderController().Submit(new PlaceOrderRequest { PaymentId = "1", ShipmentId = "2", CountryId = "1", FirstName = "Ann", City = "Lund", Address = "Storgatan 1" });

            // The order number is "WX-" plus 1000 + OrderId. For OrderId 7 the expected text is
            // "NewOrder WX-1007".
            Assert.Equal("NewOrder WX-" + (1000 + order.OrderId), order.OrderStatus + " " + order.OrderNumber);
            // ShipmentId "2" resolves to the Express method, and the address from the request
            // becomes the shipment's first line.
            Assert.Equal("Express Storgatan 1", order.Shipments.Single().ShipmentName + " " + order.Shipments.Single().ShipmentAddress.Line1);
            Assert.Equal("Invoice Ann Lund", order.Payments.Single().PaymentMethodName + " " + order.BillingAddress.FirstName + " " + order.BillingAddress.City);
            // 125 line + 125 express shipping + 25 invoice fee. No voucher is applied here. The
            // line and invoice amounts match the summary test, which leaves 125 for Express.
            Assert.Equal(125m + 125m + 25m, order.OrderTotal);
        }

        /// <summary>
        /// Builds a basket with one CAP line in a new request. With complete, it also fills in
        /// billing for country 1, Postal (1), Invoice (1), the WELCOME voucher and an "Extra" order
        /// property on the line. ExecuteBasketPipeline runs last so that totals, fees and the
        /// discount are worked out after every edit.
        /// </summary>
        private static PurchaseOrder Basket(bool complete)
        {
            Host.Request();
            TransactionLibrary.AddToBasket(1, "CAP");
            var order = TransactionLibrary.GetBasket(false).PurchaseOrder;
            if (complete)
            {
                TransactionLibrary.EditBillingInformation("Ann", "Berg", "ann@example.com", "08", "070", "", "Storgatan 1", "", "22222", "Lund", "", "Att", 1);
                TransactionLibrary.CreateShipment(1);
                TransactionLibrary.CreatePayment(1);
                MarketingLibrary.AddVoucher("WELCOME");
                // The property is added straight to the line, so CommerceHelper has something to
                // turn into ExtraData.
                order.OrderLines.Single().OrderProperties.Add(new OrderProperty { Key = "Extra", Value = "abc" });
            }
            TransactionLibrary.ExecuteBasketPipeline();
            return order;
        }

        [Fact]
        public void Order_summary_with_address_shipment_payment_and_discount()
        {
            // The second argument is true here and false in the incomplete-basket test. It is
            // passed through as given.
            var order = CommerceHelper.FromPurchaseOrder(Basket(true), true);

            Assert.Equal("SEK", order.Currency);
            // The address reads as ISO code, id, name and city. So the summary resolves country id
            // 1 to both "SE" and "Sweden".
            Assert.Equal("SE 1 Sweden Lund", string.Join(" ", order.ShippingAddress.ShippingCountry, order.ShippingAddress.ShippingCountryId, order.ShippingAddress.ShippingCountryName, order.ShippingAddress.ShippingCity));
            // The fee is 40 without tax and 50.00 with 25 % tax. The with-tax value is formatted
            // with two decimals; the plain one is not.
            Assert.Equal("Postal 40 50.00", string.Join(" ", order.ShippingMethod, order.ShippingFee, order.ShippingFeeWithTax));
            Assert.Equal("Invoice Invoice 20 25.00", string.Join(" ", order.PaymentMethod, order.PaymentMethodProvider, order.PaymentFee, order.PaymentFeeWithTax));
            Assert.Equal(25m, order.TaxPercent);
            // 150 = 125 line + 50 shipping + 25 payment − 50 discount.
            Assert.Equal(150m, order.OrderTotal);
            var line = order.Lines.Single();
            Assert.Equal(125m, line.PriceWithTax);
            // ExtraData comes from the "Extra" property set in Basket(true). The incomplete basket
            // has no such property and gets null.
            Assert.Equal("YWJj", line.ExtraData);
            var discount = order.AppliedDiscounts.Single();
            // The voucher shows up as an applied discount with the same 40 / 50.00 split as the
            // fees.
            Assert.Equal("Welcome voucher 40 50.00", string.Join(" ", discount.Description, discount.Discount, discount.DiscountWithTax));
        }

        [Fact]
        public void Order_summary_without_address_shipment_or_payment()
        {
            // With no address, shipment or payment, these summary parts come back null rather than
            // empty, and the total is just the 125 line.
            var order = CommerceHelper.FromPurchaseOrder(Basket(false), false);

            Assert.Null(order.ShippingAddress);
            Assert.Null(order.ShippingMethod);
            Assert.Null(order.PaymentMethod);
            Assert.Equal(125m, order.OrderTotal);
            Assert.Null(order.Lines.Single().ExtraData);
        }

        /// <summary>
        /// Each case is offered currencies, incoming cookie, cookie expected to be written (null if
        /// none) and resulting price group. A lone EUR writes its cookie. SEK first with no cookie
        /// writes none. A cookie naming an offered currency is kept without rewriting. A cookie for
        /// USD, which is not offered, is replaced by the first offered currency, EUR.
        /// </summary>
        [Theory]
        [InlineData("EUR", null, "EUR", "EUR")]
        [InlineData("SEK,EUR", null, null, "SEK")]
        [InlineData("SEK,EUR", "EUR", null, "EUR")]
        [InlineData("EUR,SEK", "USD", "EUR", "EUR")]
        public void Currency_resolver(string offered, string cookie, string cookieWritten, string currency)
        {
            var http = Host.Request(cookies: cookie == null ? null : "currency=" + cookie);

            CommerceHelper.CurrencyResolver(offered.Split(','));

            // Reads only the response cookies, so a cookie that was merely on the request does not
            // count as written.
            Assert.Equal(cookieWritten, http.Response.Cookies.AllKeys.Contains("currency") ? http.Response.Cookies["currency"].Value : null);
            Assert.Equal(currency, SiteContext.Current.CatalogContext.CurrentPriceGroup.Currency.ISOCode);
        }

        [Fact]
        public void Set_currency_applies_the_cookie_price_group_and_ignores_an_unknown_one()
        {
            // USD has no price group, so the cookie is ignored and the price group stays SEK.
            Host.Request(cookies: "currency=USD");
            CommerceHelper.SetCurrency();
            Assert.Equal("SEK", SiteContext.Current.CatalogContext.CurrentPriceGroup.Currency.ISOCode);

            // A new request is needed so that the second cookie replaces the first.
            Host.Request(cookies: "currency=EUR");
            CommerceHelper.SetCurrency();
            Assert.Equal("EUR", SiteContext.Current.CatalogContext.CurrentPriceGroup.Currency.ISOCode);
        }
    }
}

/*
 * Checks the Klarna Checkout payment provider against a test Klarna endpoint. A basket in SEK is
 * built and pushed through KlarnaApiClient, and the stored Klarna order is then fetched back. The
 * client keeps the Klarna order id in an ISessionService, so CreateOrUpdateOrder must run first.
 * Order.Complete then stands in for the customer finishing on Klarna's side, and only after that
 * does ConfirmOrder have an address and reference to copy. Amounts in the Klarna cart are in
 * hundredths: 25000 is 250.00, and 2500 is a 25 % rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using Klarna.Checkout;
using Newtonsoft.Json.Linq;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using Wellenix.PaymentProviders;
using Xunit;

namespace Wellenix.Tests
{
    public class KlarnaTests
    {
        /// <summary>
        /// An in-memory session, so client tests can read back the stored Klarna order id without
        /// an ASP.NET session. An unknown key gives null.
        /// </summary>
        private class MemorySession : ISessionService
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            public object GetFromSession(string key) { object value; return _values.TryGetValue(key, out value) ? value : null; }
            public void SetSession(string key, object value) { _values[key] = value; }
        }

        /// <summary>
        /// Returns the data-order id from the markup, plus " with cap" when the markup mentions the
        /// cap. One string comparison then checks both the order id and the cart contents.
        /// </summary>
        private static string OrderId(Site visitor)
        {
            var markup = (string)visitor.Api("checkout/getklarnamarkup", new { CountryId = 1 })["Markup"];
            Assert.Contains("klarna-checkout-container", markup);
            return Regex.Match(markup, "data-order=\"(\\w+)\"").Groups[1].Value + (markup.Contains("Cap") ? " with cap" : "");
        }

        [Fact]
        public void Markup_comes_from_a_new_order_and_a_second_call_resumes_it_with_the_new_cart()
        {
            var visitor = new Site();
            visitor.Api("basket/add", new { Quantity = 1, Sku = "SCARF" });
            visitor.Api("checkout/setpaymentandshipping", new { PaymentId = 2, ShipmentId = 1, CountryId = 1 });
            var first = OrderId(visitor);

            visitor.Api("basket/add", new { Quantity = 1, Sku = "CAP" });
            // The second call keeps the same Klarna order and sends the updated cart, which now
            // includes the cap.
            Assert.Equal(first + " with cap", OrderId(visitor));

            var other = new Site();
            other.Api("basket/add", new { Quantity = 1, Sku = "SCARF" });
            other.Api("checkout/setpaymentandshipping", new { PaymentId = 2, ShipmentId = 1, CountryId = 1 });
            // Another visitor has its own session, so it gets a different Klarna order.
            Assert.NotEqual(first, OrderId(other));
        }

        /// <summary>
        /// A basket for the given country in an https checkout request, with billing and shipping
        /// in that country, Postal (1), Klarna (2) and the WELCOME voucher. The pipeline runs last
        /// so that totals and discounts are set before the client reads them.
        /// </summary>
        private static PurchaseOrder Basket(int countryId)
        {
            Host.Request("https://shop.example/checkout");
            TransactionLibrary.AddToBasket(1, "SCARF");
            TransactionLibrary.EditBillingInformation("-", "-", "-", "-", "-", "", "-", "-", "-", "-", "", "", countryId);
            TransactionLibrary.EditShippingInformation("-", "-", "-", "-", "-", "", "-", "-", "-", "-", "", "", countryId);
            TransactionLibrary.CreateShipment(1);
            TransactionLibrary.CreatePayment(2);
            MarketingLibrary.AddVoucher("WELCOME");
            TransactionLibrary.ExecuteBasketPipeline();
            return TransactionLibrary.GetBasket(false).PurchaseOrder;
        }

        private static KlarnaApiClient Client(int countryId, ISessionService session)
        {
            return new KlarnaApiClient(PaymentMethod.Get(2), Country.Get(countryId)) { SessionService = session };
        }

        private static Order Klarna(string id)
        {
            // Reads the order as Klarna stored it, so the checks see what the client actually
            // sent.
            var order = new Order(Connector.Create("klarna-test-secret", new Uri("https://checkout.klarna.test/")), id);
            order.Fetch();
            return order;
        }

        [Theory]
        [InlineData(1, "SE", "sv-SE")]
        [InlineData(2, "NO", "nb-NO")]
        [InlineData(3, "FI", "fi-FI")]
        public void The_order_is_made_for_the_country_with_its_locale_and_the_basket_as_cart(int countryId, string country, string locale)
        {
            var session = new MemorySession();
            var basket = Basket(countryId);
            Client(countryId, session).CreateOrUpdateOrder(basket);

            var order = Klarna((string)session.GetFromSession("klarna_order_id"));
            // The currency is SEK for every country; only the purchase country and locale follow
            // the country id.
            Assert.Equal(country + " SEK " + locale, order.GetValue("purchase_country") + " " + order.GetValue("purchase_currency") + " " + order.GetValue("locale"));
            Assert.Equal("4711 #ff0000", ((JObject)order.GetValue("merchant"))["id"] + " " + ((JObject)order.GetValue("options"))["color_button"]);
            var items = ((JObject)order.GetValue("cart"))["items"].Select(x => x["name"] + " " + x["unit_price"] + " " + x["discount_rate"] + " " + x["tax_rate"]);
            // Scarf: 250.00 with a 10 % discount rate. Postal: 50.00 with no discount rate at all.
            // The voucher is a negative 50.00 line with rate 0. All three carry 25 % tax.
            Assert.Equal(new[] { "Scarf 25000 1000 2500", "Postal 5000  2500", "Welcome voucher -5000 0 2500" }, items);
        }

        [Fact]
        public void A_line_discount_rate_keeps_fractions_of_a_percent()
        {
            var session = new MemorySession();
            var basket = Basket(1);
            basket.OrderLines.Single().UnitDiscount = 25m; // 12.5 % of 200

            Client(1, session).CreateOrUpdateOrder(basket);

            var scarf = ((JObject)Klarna((string)session.GetFromSession("klarna_order_id")).GetValue("cart"))["items"][0];
            // Rates are sent in hundredths of a percent, so 12.5 % is sent as 1250.
            Assert.Equal(1250, (int)scarf["discount_rate"]);
        }

        [Fact]
        public void Confirm_sets_the_payment_addresses_and_order_number_once()
        {
            var basket = Basket(1);
            var session = new MemorySession();
            var client = Client(1, session);
            client.CreateOrUpdateOrder(basket);
            var klarnaId = (string)session.GetFromSession("klarna_order_id");
            // Marks the Klarna order complete with the customer's address, which ConfirmOrder then
            // copies onto the basket.
            Order.Complete(klarnaId, JObject.FromObject(new { given_name = "Ann", family_name = "Berg", street_address = "Storgatan 1", postal_code = "22222", city = "Lund", country = "se", email = "ann@example.com", phone = "070" }));

            client.ConfirmOrder(klarnaId, basket.OrderId);

            var payment = basket.Payments.Single();
            // The test expects this payment status id after confirming; the unconfirmed basket in
            // a later test keeps 10000001.
            Assert.Equal(10000003, payment.PaymentStatus.PaymentStatusId);
            Assert.Equal(basket.OrderTotal, payment.Amount);
            Assert.Equal((string)Klarna(klarnaId).GetValue("reference"), payment.ReferenceId);
            Assert.Equal("Ann Lund SE", basket.BillingAddress.FirstName + " " + basket.BillingAddress.City + " " + basket.BillingAddress.Country.TwoLetterISORegionName);
            Assert.Equal("Storgatan 1", basket.Shipments.Single().ShipmentAddress.Line1);
            // The same WX-(1000 + OrderId) numbering as an order placed through checkout.
            Assert.Equal("WX-" + (1000 + basket.OrderId), basket.OrderNumber);
            Assert.Contains("checkout_complete", client.ConfirmationSnippet);
            // The order number is written back to Klarna as orderid1 in the merchant reference.
            Assert.Equal(basket.OrderNumber, (string)((JObject)Klarna(klarnaId).GetValue("merchant_reference"))["orderid1"]);
            // The session entry is cleared, so the next checkout starts a new Klarna order.
            Assert.Null(session.GetFromSession("klarna_order_id"));

            // ConfirmOrder is called again after a marker is put in. Since the marker survives, a
            // second confirm does not redo the payment update.
            payment.ReferenceId = "kept";
            client.ConfirmOrder(klarnaId, basket.OrderId);
            Assert.Equal("kept", payment.ReferenceId);
        }

        [Fact]
        public void An_order_without_shipment_is_confirmed_with_its_billing_address()
        {
            var basket = Basket(1);
            // Without a shipment there is no shipment address to fill in, yet the billing address
            // and order number are still set.
            basket.Shipments.Clear();
            var session = new MemorySession();
            var client = Client(1, session);
            client.CreateOrUpdateOrder(basket);
            var klarnaId = (string)session.GetFromSession("klarna_order_id");
            Order.Complete(klarnaId, JObject.FromObject(new { given_name = "Ann", city = "Lund", country = "se" }));

            client.ConfirmOrder(klarnaId, basket.OrderId);

            Assert.Equal("Ann Lund", basket.BillingAddress.FirstName + " " + basket.BillingAddress.City);
            Assert.Equal("WX-" + (1000 + basket.OrderId), basket.OrderNumber);
        }

        [Fact]
        public void A_klarna_order_for_another_order_is_left_alone()
        {
            var session = new MemorySession();
            var basket = Basket(1);
            var client = Client(1, session);
            client.CreateOrUpdateOrder(basket);
            var klarnaId = (string)session.GetFromSession("klarna_order_id");
            Order.Complete(klarnaId, JObject.FromObject(new { given_name = "Ann", country = "se" }));
            // A second basket whose id differs from the one the Klarna order was made for.
            var other = Basket(1);

            client.ConfirmOrder(klarnaId, other.OrderId);

            // Confirming with the wrong order id leaves that order's payment status and order
            // number untouched.
            Assert.Equal(10000001, other.Payments.Single().PaymentStatus.PaymentStatusId);
            Assert.Null(other.OrderNumber);
        }

        [Fact]
        public void Site_session_keeps_the_klarna_order_id_in_the_request_session()
        {
            var http = Host.Request();
            // Attaches a real in-process session to the request, since SiteSession reads
            // HttpContext.Current's session.
            SessionStateUtility.AddHttpSessionStateToContext(http, new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));

            SiteSession.Current.KlarnaOrderId = "k-1";

            Assert.Equal("k-1", SiteSession.Current.KlarnaOrderId);
        }
    }
}

/*
 * Connects the basket to Klarna Checkout. CreateOrUpdateOrder sends the current basket to Klarna,
 * keeps the Klarna order id in the session under "klarna_order_id" and exposes the checkout iframe
 * HTML in CheckoutSnippet. When Klarna returns to the confirmation URI, ConfirmOrder reloads the
 * Klarna order and, once it is complete and matches the internal order, marks the payment and
 * copies the shipping address. It then runs the "Checkout" pipeline, exposes ConfirmationSnippet
 * and clears the session id. Credentials, endpoint, terms URI and colours come from the payment
 * method's dynamic properties, and SessionService must be assigned by the caller before any
 * session-using method runs.
 */
using Klarna.Checkout;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using UCommerce.Api;
using UCommerce.EntitiesV2;
using UCommerce.Extensions;
using UCommerce.Pipelines;

namespace Wellenix.PaymentProviders
{
    /// <summary>
    /// One instance carries one configuration, and its two snippet properties are filled as side
    /// effects of CreateOrUpdateOrder and ConfirmOrder.
    /// </summary>
    public class KlarnaApiClient
    {
        private Uri KlarnaEndpoint;
        private string Eid;
        private string SharedSecret;
        private string TermsUri;
        private string Color_button; /* Main color of the checkout button */
        private string Color_button_text; /* Button text color */
        private string Color_checkbox; /* Color selected in the terms in checkbox */
        private string Color_checkbox_checkmark; /* Color of the checkmark when checkbox is selected */
        private string Color_header; /* Header color in the Klarna Checkout iFrame */
        private string Color_link; /* Color of text links */
        public Country Country { get; set; }
        public string CheckoutSnippet { get; set; }
        public string ConfirmationSnippet { get; set; }
        public string LanguagePrefix { get; set; }

        public ISessionService SessionService { get; set; }

        private string OrderContentType = "application/vnd.klarna.checkout.aggregated-order-v2+json"; // => V2 of Klarna Checkout

        /// <summary>
        /// Country is used later for purchase_country and the locale, so this constructor is the
        /// one that leaves the client ready to create new orders.
        /// </summary>
        public KlarnaApiClient(PaymentMethod paymentMethod, Country country)
        {
            this.Country = country;
            ConfigureKlarna(paymentMethod);
        }

        /// <summary>
        /// Picks the first payment method whose definition is named "Klarna". If there is none, all
        /// credentials stay null. Country is never set here, so it must be assigned before
        /// CreateOrUpdateOrder has to build a new order.
        /// </summary>
        public KlarnaApiClient()
        {
            var methods = TransactionLibrary.GetPaymentMethods();

            var method = methods.FirstOrDefault(x => x.Definition != null && x.Definition.Name == "Klarna");
            if (method != null)
            {
                ConfigureKlarna(method);
            }
        }

        /// <summary>
        /// Copies every setting from the payment method's dynamic properties. Endpoint and TermsUri
        /// are read as strings, and the endpoint is parsed into a Uri, so a value that isn't a
        /// valid URI throws here.
        /// </summary>
        private void ConfigureKlarna(PaymentMethod pm)
        {
            this.Eid = pm.DynamicProperty<string>().EID;
            this.SharedSecret = pm.DynamicProperty<string>().SharedSecret;
            this.KlarnaEndpoint = new Uri(pm.DynamicProperty<string>().Endpoint.ToString());
            this.TermsUri = pm.DynamicProperty<string>().TermsUri.ToString();
            this.Color_button = pm.DynamicProperty<string>().Color_button;
            this.Color_button_text = pm.DynamicProperty<string>().Color_button_text;
            this.Color_checkbox = pm.DynamicProperty<string>().Color_checkbox;
            this.Color_checkbox_checkmark = pm.DynamicProperty<string>().Color_checkbox_checkmark;
            this.Color_header = pm.DynamicProperty<string>().Color_header;
            this.Color_link = pm.DynamicProperty<string>().Color_link;
        }

        /// <summary>
        /// Returns silently when there is no order or no basket. A stored Klarna id is reused by
        /// fetching that order and replacing only its cart. Any failure while resuming drops the
        /// stale id, and a fresh order is created with country, currency, locale, merchant URIs,
        /// options and cart.
        /// </summary>
        public void CreateOrUpdateOrder(PurchaseOrder purchaseOrder)
        {
            if (purchaseOrder == null)
                return;

            if (!TransactionLibrary.HasBasket())
                return;

            IConnector connector = Connector.Create(SharedSecret, KlarnaEndpoint);
            Order order = null;
            string klarnaOrderId = SessionService.GetFromSession("klarna_order_id") as string;

            if (klarnaOrderId != null)
            {
                try
                {
                    // Resume session
                    order = GetKlarnaOrder(klarnaOrderId);
                    // Fetch loads the order's current state before the partial update, so only
                    // "cart" is sent in the update.
                    order.Fetch();
                    var updateData = new Dictionary<string, object>
                    {
                        { "cart", GetCartItems() }
                    };

                    order.Update(updateData);
                }
                catch (Exception)
                {
                    // Clearing both the local order and the session id makes the block below
                    // create a new Klarna order instead of retrying the broken one.
                    order = null;
                    ResetOrder();
                }

            }

            if (order == null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    { "purchase_country", Country.TwoLetterISORegionName },
                    { "purchase_currency", purchaseOrder.BillingCurrency.ISOCode },
                    { "locale", GetLocale() },
                    { "merchant", GetMerchant() },
                    { "options", GetOptions() },
                    { "cart", GetCartItems() }
                };

                order = new Order(connector)
                {
                    ContentType = OrderContentType
                };

                order.Create(data);

                // Create does not fill the local resource, so the order is fetched to read the id
                // and gui values used below.
                order.Fetch();
            }

            // Store order ID in current HttpSession
            SessionService.SetSession("klarna_order_id", order.GetValue("id") as string);

            // The gui object's snippet is the HTML the page embeds to show the Klarna Checkout
            // iframe.
            var gui = order.GetValue("gui") as JObject;
            CheckoutSnippet = gui["snippet"].ToString();
        }
        
        /// <summary>
        /// Only Sweden, Norway and Finland are mapped, and any other country falls back to Swedish,
        /// e.g. "DK" gives "sv-SE".
        /// </summary>
        private string GetLocale()
        {
            switch (Country.TwoLetterISORegionName)
            {
                case "SE":
                    return "sv-SE";
                case "NO":
                    return "nb-NO";
                case "FI":
                    return "fi-FI";
                default:
                    return "sv-SE";
            }
        }

        /// <summary>
        /// Does nothing unless Klarna reports "checkout_complete" and the order's confirmation URI
        /// names this internal order. Both the confirmation redirect and Klarna's push can arrive
        /// for the same order, so the payment status check below makes repeat calls return early.
        /// </summary>
        public void ConfirmOrder(string klarnaOrderId, int internalOrderID)
        {
            Order order = GetKlarnaOrder(klarnaOrderId);
            order.Fetch();
    
            if ((string)order.GetValue("status") == "checkout_complete")
            {
                if (!IsCheckoutForOrder(order, internalOrderID))
                    return;

                PurchaseOrder saleOrder = PurchaseOrder.Get(internalOrderID);
                var payment = saleOrder.Payments.FirstOrDefault();
                // An order with no payment at all ends in KlarnaAlreadyConfirmedException, not a
                // silent return.
                if (payment == null)
                    throw new KlarnaAlreadyConfirmedException();

                // 10000003 is the status this method writes just below, so finding it means an
                // earlier call already confirmed this payment.
                if (payment.PaymentStatus.PaymentStatusId == 10000003)
                {
                    // CheckoutAPI will trigger an push for the same confirmation causing double orders
                    // This will effectively prevent the same event getting triggered twice (for the same order file)
                    return;
                }

                var referenceId = (string)order.GetValue("reference");

                //Fix for default V1 transaction
                payment.PaymentStatus = PaymentStatus.Get(10000003);
                payment.ReferenceId = referenceId;

                // A null OrderTotal gives an amount of 0.
                payment.Amount = saleOrder.OrderTotal.GetValueOrDefault();
                payment.Save();

                saleOrder.PaymentTotal = saleOrder.OrderTotal;

                // Save delivery address
                UpdateOrderAddresses(saleOrder, order.GetValue("shipping_address"));

                // Save order
                saleOrder.Save();
                var pipeline = PipelineFactory.Create<PurchaseOrder>("Checkout");

                if (pipeline != null)
                {
                    pipeline.Execute(saleOrder);

                    // ConfirmationSnippet is only set when the pipeline exists. The session id is
                    // still cleared either way.
                    var gui = order.GetValue("gui") as JObject;
                    ConfirmationSnippet = gui["snippet"].ToString();

                    var ucOrderNumber = saleOrder.OrderNumber;

                    // Falls back to the database id when the pipeline produced no order number, so
                    // orderid1 is never empty.
                    if (string.IsNullOrEmpty(ucOrderNumber))
                    {
                        ucOrderNumber = saleOrder.Id.ToString();
                    }

                    var merchantData = new Dictionary<string, string>()
                    {
                        { "status", "created" },
                        { "orderid1", ucOrderNumber }
                    };

                    var updateData = new Dictionary<string, object>()
                    {
                        {"merchant_reference", merchantData}
                    };

                    try
                    {
                        order.Update(updateData);
                    }
                    catch (Exception)
                    {
                        // Updating the reference is a none essential step
                    }
                }

                // Clearing the id makes the next CreateOrUpdateOrder start a new Klarna order
                // rather than resume this completed one.
                ResetOrder();
            }
        }

        /// <summary>
        /// Klarna's single address fills both the billing address, which is created if missing, and
        /// only the first shipment's address. Phone goes to both phone fields, and care_of becomes
        /// Line2.
        /// </summary>
        private void UpdateOrderAddresses(PurchaseOrder SaleOrder, dynamic klarnaAddress)
        {
            var FirstName = (string)klarnaAddress.given_name;
            var LastName = (string)klarnaAddress.family_name;
            var Address1 = (string)klarnaAddress.street_address;
            var Address2 = (string)klarnaAddress.care_of;
            var Zip = (string)klarnaAddress.postal_code;
            var City = (string)klarnaAddress.city;
            // The code is upper-cased before lookup, so "se" matches "SE". First throws if no
            // stored country has that code.
            var CountryCode = (string)klarnaAddress.country.ToString().ToUpper();
            var Email = (string)klarnaAddress.email;
            var Phone = (string)klarnaAddress.phone;

            if (!SaleOrder.HasBillingAddress)
                SaleOrder.BillingAddress = new OrderAddress();

            SaleOrder.BillingAddress.AddressName = "Billing";
            SaleOrder.BillingAddress.PurchaseOrder = SaleOrder;

            SaleOrder.BillingAddress.FirstName = FirstName;
            SaleOrder.BillingAddress.LastName = LastName;
            SaleOrder.BillingAddress.EmailAddress = Email;

            SaleOrder.BillingAddress.PhoneNumber = Phone;
            SaleOrder.BillingAddress.MobilePhoneNumber = Phone;

            SaleOrder.BillingAddress.Line1 = Address1;
            SaleOrder.BillingAddress.Line2 = Address2;
            SaleOrder.BillingAddress.PostalCode = Zip;
            SaleOrder.BillingAddress.City = City;
            SaleOrder.BillingAddress.Country = UCommerce.EntitiesV2.Country.All().First(x => x.TwoLetterISORegionName == CountryCode);


            var shipment = SaleOrder.Shipments.FirstOrDefault();
            if (shipment == null)
                return;
            shipment.ShipmentAddress.FirstName = FirstName;
            shipment.ShipmentAddress.LastName = LastName;
            shipment.ShipmentAddress.EmailAddress = Email;
            shipment.ShipmentAddress.PhoneNumber = Phone;
            shipment.ShipmentAddress.MobilePhoneNumber = Phone;
            shipment.ShipmentAddress.Line1 = Address1;
            shipment.ShipmentAddress.Line2 = Address2;
            shipment.ShipmentAddress.PostalCode = Zip;
            shipment.ShipmentAddress.City = City;
            // Company name is cleared because Klarna's address supplies none here.
            shipment.ShipmentAddress.CompanyName = string.Empty;
            shipment.ShipmentAddress.Country = UCommerce.EntitiesV2.Country.All().First(x => x.TwoLetterISORegionName == CountryCode);
        }

        /// <summary>
        /// Reads the sid query parameter that GetMerchant put into confirmation_uri. For example,
        /// "...&amp;sid=1042&amp;..." matches internalOrderID 1042. A missing merchant object, a
        /// missing URI or a non-absolute URI returns false.
        /// </summary>
        private static bool IsCheckoutForOrder(Order order, int internalOrderID)
        {
            var merchant = order.GetValue("merchant") as JObject;
            var confirmationUri = merchant != null ? (string)merchant["confirmation_uri"] : null;
            Uri uri;
            if (confirmationUri == null || !Uri.TryCreate(confirmationUri, UriKind.Absolute, out uri))
                return false;

            return HttpUtility.ParseQueryString(uri.Query)["sid"] == internalOrderID.ToString();
        }

        /// <summary>
        /// Builds a fresh connector on each call. The returned order has only an id, so callers
        /// call Fetch before reading values.
        /// </summary>
        private Order GetKlarnaOrder(string id)
        {
            IConnector connector = Connector.Create(SharedSecret, KlarnaEndpoint);
            return new Order(connector, id);
        }

        public void AcknowledgeOrder(string checkoutId, int orderID)
        {
        }

        public void ResetOrder()
        {
            SessionService.SetSession("klarna_order_id", null);
        }

        /// <summary>
        /// Builds Klarna's cart with all amounts in minor units and VAT included. Each order line,
        /// the first shipment as a shipping fee and each discount not tied to order lines become
        /// items.
        /// </summary>
        private Dictionary<string, object> GetCartItems()
        {
            var basket = TransactionLibrary.GetBasket(false);
            var list = new List<Dictionary<string, object>>();

            foreach (var item in basket.PurchaseOrder.OrderLines)
            {
                decimal discount = 0;

                if (item.Discount > 0)
                {
                    // The rate is a percentage, then scaled by FormatPrice. For example,
                    // UnitDiscount 25 on Price 100 gives 0.25, then 25.00, then 2500.
                    discount = Math.Round(item.UnitDiscount.GetValueOrDefault() / item.Price, 4) * 100;
                }

                list.Add(new Dictionary<string, object>
                {
                    {"reference",item.Sku },
                    {"name",item.ProductName  },
                    {"quantity",item.Quantity },
                    {"unit_price",FormatPrice(item.Price + (item.Price * item.VATRate)) },
                    {"discount_rate",FormatPrice(discount) },
                    {"tax_rate",FormatPrice(item.VATRate*100)}
                });
            }

            var shipment = basket.PurchaseOrder.Shipments.FirstOrDefault();
            if (shipment != null)
            {
                list.Add(new Dictionary<string, object>
                {
                    {"type", "shipping_fee"},
                    {"reference", "SHIPPING"},
                    {"name",shipment.ShipmentName },
                    {"quantity",1 },
                    {"unit_price",FormatPrice(shipment.ShipmentPrice+(shipment.ShipmentPrice * shipment.TaxRate)) },
                    {"tax_rate",FormatPrice(shipment.TaxRate*100)}
                });
            }

            // Order-level discounts take the VAT rate of the first order line. With no lines the
            // rate is null and becomes 0.
            var vatRate =  basket.PurchaseOrder.OrderLines.FirstOrDefault()?.VATRate;
            foreach (var discount in basket.PurchaseOrder.Discounts)
            {
                if (discount.OrderLines.Count() == 0)
                {
                    // AmountOffTotal 50 at rate 0.25 gives 62.5, which becomes 6250 and is sent
                    // negated as -6250.
                    var unitPrice = FormatPrice( discount.AmountOffTotal + (discount.AmountOffTotal * vatRate.GetValueOrDefault()));

                    list.Add(new Dictionary<string, object>
                    {
                        {"type", "discount"},
                        {"reference", ""},
                        {"name",discount.CampaignItemName },
                        {"quantity",1 },
                        {"unit_price",0 - unitPrice},
                        {"discount_rate",0 },
                        {"tax_rate",FormatPrice(vatRate.GetValueOrDefault()*100) }
                    });
                }
            }

            return new Dictionary<string, object>
            {
                {"items",list},
            };
        }

        /// <summary>
        /// Converts to minor units by truncating toward zero, so 12.345 gives 1234 and -0.999 gives
        /// -99.
        /// </summary>
        private int FormatPrice(decimal price)
        {
            return (int)(price * 100);
        }

        /// <summary>
        /// The base URL is the current request host over https, or a fixed localhost port when a
        /// debugger is attached. The {checkout.order.id} placeholder is sent as literal text inside
        /// the URIs.
        /// </summary>
        private Dictionary<string, object> GetMerchant()
        {
            var basket = TransactionLibrary.GetBasket(false).PurchaseOrder;

            var baseUrl = string.Format("https://{0}", HttpContext.Current.Request.Url.Host);

            if (System.Diagnostics.Debugger.IsAttached)
            {
                baseUrl = "https://localhost:44322";
            }

            var merchant = new Dictionary<string, object>();
            merchant.Add("id", Eid.ToString());
            merchant.Add("terms_uri", TermsUri);
            merchant.Add("checkout_uri", baseUrl + "/checkout");
            // The sid parameter carries the basket's OrderId, which IsCheckoutForOrder later
            // compares against the internal order id.
            merchant.Add("confirmation_uri", baseUrl + "/order-complete/?method=klarna&sid=" + basket.OrderId + "&klarna_order_id={checkout.order.id}");
            merchant.Add("push_uri", baseUrl + "/ucommerceapi/checkout/acknowledge?sid=" + basket.OrderId + "&klarna_order_id={checkout.order.id}");

            return merchant;
        }

        /// <summary>
        /// All six colours are sent only when a button colour is configured. Otherwise the options
        /// object is empty, even if other colours are set.
        /// </summary>
        private Dictionary<string, object> GetOptions()
        {
            if (!string.IsNullOrEmpty(Color_button))
            {
                return new Dictionary<string, object>
                {
                    {"color_button",Color_button},
                    {"color_button_text",Color_button_text},
                    {"color_checkbox",Color_checkbox},
                    {"color_checkbox_checkmark",Color_checkbox_checkmark},
                    {"color_header",Color_header},
                    {"color_link",Color_link}
                };
            }

            return new Dictionary<string, object>();
        }
    }
}

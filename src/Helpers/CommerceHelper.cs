/*
 * Maps a placed uCommerce purchase order into the site's ValderenOrder summary and manages the
 * shopper's currency through a 'currency' cookie. FromPurchaseOrder copies the header fields, the
 * first shipment and payment, the totals, the tax rate and the discounts, and calls GetOrderLines
 * for the lines. CurrencyResolver decides which currency applies from the currencies a site
 * offers, writes the cookie when needed and switches the uCommerce price group. SetCurrency
 * applies a price group from an existing cookie. The currency methods need a live HttpContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Wellenix.Models;
using Wellenix.Models.Order;
using Umbraco.Web;
using UCommerce.Api;
using UCommerce.EntitiesV2;

namespace Wellenix.Helpers
{
    public class CommerceHelper
    {
        /// <summary>
        /// encodeExtraData is passed through to GetOrderLines and decides whether each line's extra
        /// data is Base64-encoded.
        /// </summary>
        public static ValderenOrder FromPurchaseOrder(PurchaseOrder purchaseOrder, bool encodeExtraData)
        {
            ValderenOrder orderModel = new ValderenOrder();

            orderModel.OrderID = purchaseOrder.OrderId;
            orderModel.OrderNumber = purchaseOrder.OrderNumber;
            orderModel.Store = string.Format("{0}/{1}", "shop.example", 25);
            orderModel.Currency = purchaseOrder.BillingCurrency.ISOCode;
            orderModel.Note = purchaseOrder.Note;

            // The address block stays null when the order has no billing address. When the address
            // is present, its Country must be set, because three fields read from it.
            if (purchaseOrder.BillingAddress != null)
            {
                orderModel.ShippingAddress = new ValderenAddress();
                orderModel.ShippingAddress.ShippingAttention = purchaseOrder.BillingAddress.Attention;
                orderModel.ShippingAddress.ShippingCity = purchaseOrder.BillingAddress.City;
                orderModel.ShippingAddress.ShippingEmailAddress = purchaseOrder.BillingAddress.EmailAddress;
                orderModel.ShippingAddress.ShippingFirstName = purchaseOrder.BillingAddress.FirstName;
                orderModel.ShippingAddress.ShippingLastName = purchaseOrder.BillingAddress.LastName;
                orderModel.ShippingAddress.ShippingLine1 = purchaseOrder.BillingAddress.Line1;
                orderModel.ShippingAddress.ShippingLine2 = purchaseOrder.BillingAddress.Line2;
                orderModel.ShippingAddress.ShippingMobilePhoneNumber = purchaseOrder.BillingAddress.MobilePhoneNumber;
                orderModel.ShippingAddress.ShippingPostalCode = purchaseOrder.BillingAddress.PostalCode;
                orderModel.ShippingAddress.ShippingState = purchaseOrder.BillingAddress.State;
                orderModel.ShippingAddress.ShippingCountry = purchaseOrder.BillingAddress.Country.TwoLetterISORegionName;
                orderModel.ShippingAddress.ShippingCountryId = purchaseOrder.BillingAddress.Country.CountryId;
                orderModel.ShippingAddress.ShippingCountryName = purchaseOrder.BillingAddress.Country.Name;
            }

            // Only the first shipment and the first payment are reported; when there are none, the
            // related fields keep their defaults.
            var shipment = purchaseOrder.Shipments.FirstOrDefault();
            if (shipment != null)
            {
                orderModel.ShippingMethodID = shipment.ShippingMethod.Id;
                orderModel.ShippingMethod = shipment.ShipmentName;
                // The net shipping fee is the shipment price minus its discounts, so a price of 50
                // with discounts of 10 and 5 gives 35. The with-tax figure is taken directly from
                // ShipmentTotal.
                orderModel.ShippingFee = shipment.ShipmentPrice - shipment.Discounts.Sum(x => x.AmountOffTotal);
                orderModel.ShippingFeeWithTax = shipment.ShipmentTotal;
            }

            var payment = purchaseOrder.Payments.FirstOrDefault();
            if (payment != null)
            {
                orderModel.PaymentMethod = payment.PaymentMethodName;
                orderModel.PaymentMethodProvider = payment.PaymentMethod.Definition.Name;
                orderModel.PaymentMethodID = payment.PaymentMethod.Id;
                orderModel.PaymentFee = payment.Fee;
                orderModel.PaymentFeeWithTax = payment.FeeTotal;
            }
            // Null totals become 0.
            orderModel.SubTotal = purchaseOrder.SubTotal.GetValueOrDefault();
            orderModel.TaxAmount = purchaseOrder.TaxTotal.GetValueOrDefault();
            // The tax percent comes from the price group of the catalog group's first catalog, not
            // from the order lines. A VATRate of 0.25 gives 25, and First throws if the group has
            // no catalogs.
            orderModel.TaxPercent = (purchaseOrder.ProductCatalogGroup.ProductCatalogs.First()).PriceGroup.VATRate * 100;
            orderModel.Lines = GetOrderLines(purchaseOrder, encodeExtraData);
            orderModel.AppliedDiscounts = new List<ValderenDiscount>();
            foreach (var discount in purchaseOrder.Discounts)
            {
                // DiscountWithTax scales the net amount by that single tax percent, so 40 off at
                // 25 percent gives 40 + 10 = 50.
                orderModel.AppliedDiscounts.Add(new ValderenDiscount()
                {
                    Description = discount.CampaignItemName,
                    Discount = discount.AmountOffTotal,
                    DiscountWithTax = discount.AmountOffTotal + (discount.AmountOffTotal * (orderModel.TaxPercent / 100))
                });
            }
            orderModel.OrderTotal = purchaseOrder.OrderTotal.GetValueOrDefault();

            return orderModel;
        }

        public static List<ValderenOrderLine> GetOrderLines(PurchaseOrder purchaseOrder, bool encodeExtraData)
        {
            var lines = new List<ValderenOrderLine>();
            var umbracoHelper = new UmbracoHelper(UmbracoContext.Current);

            foreach (var orderLine in purchaseOrder.OrderLines)
            {

                var ProductItem = CatalogLibrary.GetProduct(orderLine.Sku);

                // PriceWithTax is Price plus the VAT stored on the line, so 100 + 25 gives 125.
                var line = new ValderenOrderLine
                {
                    ID = orderLine.OrderLineId,
                    SKU = orderLine.Sku,
                    Description = orderLine.ProductName,
                    Quantity = orderLine.Quantity,
                    Price = orderLine.Price,
                    PriceWithTax = orderLine.Price + orderLine.VAT,
                    Discount = orderLine.Discount
                };

                // Extra data is read from the order property keyed 'Extra'. It stays null when
                // there is no such property or no property collection.
                line.ExtraData = orderLine.OrderProperties?.FirstOrDefault(x => x.Key == "Extra")?.Value;
                // A null or empty value passes through unencoded.
                if ((!string.IsNullOrEmpty(line.ExtraData) && encodeExtraData))
                {
                    line.ExtraData = Base64Encode(line.ExtraData);
                }

                lines.Add(line);
            }

            return lines;
        }

        /// <summary>
        /// The UTF-8 bytes are Base64-encoded, so 'abc' becomes 'YWJj'.
        /// </summary>
        private static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Does nothing when the cookie is missing or when no price group uses that ISO code.
        /// Otherwise it switches to the first matching price group.
        /// </summary>
        public static void SetCurrency()
        {
            HttpCookie currencyCookie = System.Web.HttpContext.Current.Request.Cookies["currency"];
            if (currencyCookie != null)
            {
                var priceGroup = PriceGroup.FirstOrDefault(x => x.Currency.ISOCode == currencyCookie.Value);
                if (priceGroup != null)
                {
                    CatalogLibrary.ChangePriceGroup(priceGroup, true);
                }
            }
        }

        /// <summary>
        /// currencies must not be null, and it is enumerated several times.
        /// </summary>
        public static void CurrencyResolver(IEnumerable<string> currencies)
        {
            // A single offered currency always wins. The cookie is rewritten for seven days and
            // its price group, if there is one, is applied, even if that currency was already set.
            if (currencies.Count() == 1)
            {
                var cookie = new HttpCookie("currency", currencies.FirstOrDefault());
                cookie.Expires = DateTime.Now.AddDays(7);
                HttpContext.Current.Response.SetCookie(cookie);
                var SinglePriceGroup = UCommerce.EntitiesV2.PriceGroup.FirstOrDefault(x => x.Currency.ISOCode == currencies.FirstOrDefault());
                if (SinglePriceGroup != null)
                    CatalogLibrary.ChangePriceGroup(SinglePriceGroup, true);
            }
            else
            {

                bool didMatch = false;
                // With several currencies and no cookie yet, nothing is set or changed.
                if (System.Web.HttpContext.Current.Request.Cookies["currency"] != null)
                {
                    // The cookie is kept only if its value exactly equals one of the offered
                    // codes, including case.
                    foreach (string currency in currencies)
                    {
                        if (System.Web.HttpContext.Current.Request.Cookies["currency"].Value == currency)
                        {
                            didMatch = true;
                        }
                    }
                    // An unknown cookie value is replaced with the first offered currency; for
                    // example, a cookie of 'SEK' checked against EUR and USD becomes EUR.
                    if (!didMatch)
                    {
                        var cookie = new HttpCookie("currency", currencies.FirstOrDefault());
                        cookie.Expires = DateTime.Now.AddDays(7);
                        HttpContext.Current.Response.SetCookie(cookie);
                        var priceGroup = PriceGroup.FirstOrDefault(x => x.Currency.ISOCode == currencies.FirstOrDefault());
                        if (priceGroup != null)
                        {
                            CatalogLibrary.ChangePriceGroup(priceGroup, true);
                        }


                    }
                    else
                    {
                        // A valid cookie is re-applied through SetCurrency on every call.
                        SetCurrency();
                    }
                }
            }
        }
    }
}

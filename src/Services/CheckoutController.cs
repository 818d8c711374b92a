/*
 * Web-API endpoints for the checkout steps. They fill the basket with placeholder billing and
 * shipping addresses so that shipping and payment methods can be listed and chosen before the
 * customer enters real details. After each choice the basket pipeline is rerun, and the new order
 * total and VAT-inclusive discounts are returned. GetKlarnaMarkup passes the basket to
 * KlarnaApiClient and returns its checkout snippet. Prices are formatted with Money in the current
 * price group's currency.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Umbraco.Web.WebApi;
using UCommerce.EntitiesV2;
using UCommerce.Api;
using UCommerce.Runtime;
using Wellenix.PaymentProviders;
using UCommerce.Infrastructure.Logging;
using UCommerce;
using System.Threading;
using System.Globalization;
using Umbraco.Core;
using Umbraco.Core.Models;
using Wellenix.Services.Model;

namespace Wellenix.Services
{
	public class SetPaymentAndShipping
	{
		public int PaymentId { get; set; }
		public int ShipmentId { get; set; }
		public int CountryId { get; set; }
	}

	public class SetPaymentAndShippingResponse
	{
		public SetPaymentAndShippingResponse() { }

		/// <summary>
		/// Formats the order total and each discount in the current price group's currency, adding
		/// VAT at the group's rate to each discount amount.
		/// </summary>
		public SetPaymentAndShippingResponse(decimal orderTotal, ICollection<UCommerce.EntitiesV2.Discount> discounts) {
			this.Discounts = new List<Wellenix.Services.Model.Discount>();
			var currency = SiteContext.Current.CatalogContext.CurrentPriceGroup.Currency;
			this.OrderTotal = new Money(orderTotal, currency).ToString();
			var pricegroup = SiteContext.Current.CatalogContext.CurrentPriceGroup;
			foreach (UCommerce.EntitiesV2.Discount discount in discounts)
			{
				Money vat = new Money(discount.AmountOffTotal * pricegroup.VATRate, currency);
				string formattedDiscount = new Money(discount.AmountOffTotal + vat.Value, currency).ToString();

				Discounts.Add(new Wellenix.Services.Model.Discount() { Name = discount.CampaignItemName, Price = formattedDiscount });
			}
		}

		public string OrderTotal { get; set; }
		public ICollection<Wellenix.Services.Model.Discount> Discounts { get; set; }
	}

	public class CheckoutController : UmbracoApiController
	{
		[System.Web.Http.HttpPost]
		public SetPaymentAndShippingResponse SetPaymentAndShipping(SetPaymentAndShipping request)
		{
			// dummy data for the basket to be valid
			TransactionLibrary.EditBillingInformation(
				"UNKNOWN-firstname",
				"UNKNOWN-lastname",
				"UNKNOWN-email",
				"UNKNOWN-phone",
				"UNKNOWN-mobile",
				"",
				"UNKNOWN-line1",
				"UNKNOWN-line2",
				"UNKNOWN-postcode",
				"UNKNOWN-city",
				"",
				"",
				request.CountryId);

			// Shipping gets the same placeholder values and the requested country as billing.
			TransactionLibrary.EditShippingInformation(
				"UNKNOWN-firstname",
				"UNKNOWN-lastname",
				"UNKNOWN-email",
				"UNKNOWN-phone",
				"UNKNOWN-mobile",
				"",
				"UNKNOWN-line1",
				"UNKNOWN-line2",
				"UNKNOWN-postcode",
				"UNKNOWN-city",
				"",
				"",
				request.CountryId);

			TransactionLibrary.CreatePayment(request.PaymentId, -1, false, true);
			// The pipeline runs after the payment and again after the shipment, so the total read
			// below includes both fees.
			TransactionLibrary.ExecuteBasketPipeline();

			TransactionLibrary.CreateShipment(request.ShipmentId);
			TransactionLibrary.ExecuteBasketPipeline();

			var order = TransactionLibrary.GetBasket(false).PurchaseOrder;
			var discounts = order.Discounts;
			// Convert.ToDecimal turns a null OrderTotal into 0.
			decimal orderTotal = Convert.ToDecimal(order.OrderTotal);
			return new SetPaymentAndShippingResponse(orderTotal, discounts);
		}

		[System.Web.Http.HttpPost]
		public GetShippingAndPaymentMethodsResponse GetShippingAndPaymentMethods(GetShippingAndPaymentMethodsRequest request)
		{
			var shippingInfo = TransactionLibrary.GetShippingInformation();
			// Placeholders are written only when no shipping address name is set, so details the
			// customer already entered are kept.
			if (String.IsNullOrEmpty(shippingInfo.AddressName))
			{
				TransactionLibrary.EditShippingInformation("UNKNOWN-firstname", "UNKNOWN-lastname", "UNKNOWN-email", "UNKNOWN-phone", "UNKNOWN-mobile",
					"", "UNKNOWN-line1", "UNKNOWN-line2", "UNKNOWN-postcode", "UNKNOWN-city", "", "", request.CountryId);
				TransactionLibrary.EditBillingInformation("UNKNOWN-firstname", "UNKNOWN-lastname", "UNKNOWN-email", "UNKNOWN-phone", "UNKNOWN-mobile",
					"", "UNKNOWN-line1", "UNKNOWN-line2", "UNKNOWN-postcode", "UNKNOWN-city", "", "", request.CountryId);
			}

			// Read again because the edit above may have replaced the shipping information.
			shippingInfo = TransactionLibrary.GetShippingInformation();
			var shippingCountry = shippingInfo.Country;


			// Shipping methods are limited to those for the shipping country; payment methods are
			// not filtered by country.
			var shippingMethods = TransactionLibrary.GetShippingMethods(shippingCountry);
			var paymentMethods = TransactionLibrary.GetPaymentMethods();
			return new GetShippingAndPaymentMethodsResponse(shippingMethods, paymentMethods);
		}

		[System.Web.Http.HttpPost]
		public GetKlarnaMarkupResponse GetKlarnaMarkup(GetKlarnaMarkupRequest request)
		{
			var order = TransactionLibrary.GetBasket(false).PurchaseOrder;
			Country country = UCommerce.EntitiesV2.Country.Get(request.CountryId);
			// The client needs the country and a session service before CreateOrUpdateOrder;
			// CheckoutSnippet is read only after that call.
			var client = new KlarnaApiClient() { Country = country, SessionService = new ServiceStackSessionService() };
			client.CreateOrUpdateOrder(order);
			return new GetKlarnaMarkupResponse(client.CheckoutSnippet);
		}

		public class GetShippingAndPaymentMethodsRequest
		{
			public int CountryId { get; set; }
		}

		public class GetShippingAndPaymentMethodsResponse
		{
			public GetShippingAndPaymentMethodsResponse() { }

			public GetShippingAndPaymentMethodsResponse(ICollection<ShippingMethod> shippingMethods, ICollection<PaymentMethod> paymentMethods)
			{
				// For UCommerce.EntitiesV2.ShippingMethod.GetDescription(...ll...) to work, the culture must parse culture name like this
				ShippingMethods = new List<Shipping>();
				// Sets the thread culture to sv-SE for the rest of the request, so language
				// becomes "sv-se" for the description lookups below.
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("sv-SE");
				var language = System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToLower();

				var currency = SiteContext.Current.CatalogContext.CurrentPriceGroup.Currency;
				var pricegroup = SiteContext.Current.CatalogContext.CurrentPriceGroup;
				foreach (var sm in shippingMethods)
				{
					// Shipping prices are shown including VAT: 49 at a rate of 0.25 adds 12.25,
					// shown as 61.25.
					Money vat = new Money(sm.GetPriceForCurrency(currency).Price * pricegroup.VATRate, currency);					
					string formattedPrice = new Money(sm.GetPriceForCurrency(currency).Price + vat.Value, currency).ToString();
					ShippingMethods.Add(new Shipping()
					{
						Id = sm.Id,
						Name = sm.Name,
						Description = sm.GetDescription(language).Description,
						Price = formattedPrice
					});
				}

				PaymentMethods = new List<Wellenix.Services.Model.Payment>();
				var umbracoHelper = new Umbraco.Web.UmbracoHelper(Umbraco.Web.UmbracoContext.Current);
				foreach (var pm in paymentMethods)
				{
					string formattedPrice = new Money(pm.GetFeeForCurrency(currency).Fee, currency).ToString();
					// A payment method with no media item gets an empty image URL.
					var imageTypedMedia = umbracoHelper.TypedMedia(pm.ImageMediaId);
					var imageUrl = imageTypedMedia != null ? imageTypedMedia.Url : "";
					PaymentMethods.Add(new Wellenix.Services.Model.Payment()
					{
						Id = pm.Id,
						Name = pm.Name,
						Description = pm.GetDescription(language).Description,
						Price = formattedPrice,
						ImageUrl = imageUrl
					});
				}
			}

			public ICollection<Wellenix.Services.Model.Shipping> ShippingMethods { get; set; }
			public ICollection<Wellenix.Services.Model.Payment> PaymentMethods { get; set; }
		}

		public class GetKlarnaMarkupRequest
		{
			public int CountryId { get; set; }
		}

		public class GetKlarnaMarkupResponse
		{
			public GetKlarnaMarkupResponse() { }

			public GetKlarnaMarkupResponse(string markup)
			{
				this.Markup = markup;
			}

			public string Markup { get; set; }
		}
	}
}

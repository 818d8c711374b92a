/*
 * Web-API endpoints for the shopping basket. Get turns the current purchase order into a display
 * model, formatting totals with Money in a currency chosen per request, and adds per-line prices,
 * product URLs, images and campaign discounts. Add and Update change line quantities through
 * TransactionLibrary. Update reruns the basket pipeline so that the line it returns carries
 * recalculated totals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Web.WebApi;
using UCommerce;
using UCommerce.Api;
using Wellenix.Providers;
using UCommerce.EntitiesV2;
using Wellenix.Helpers;
using UCommerce.Runtime;
using Wellenix.Services.Model;

namespace Wellenix.Services
{
	/// <summary>
	/// Currency names a currency to format prices in; Culture selects product descriptions and
	/// URLs.
	/// </summary>
	public class BasketRequest
	{
		public string Currency { get; set; }
		public string Culture { get; set; }
	}

	public class BasketResponse
	{
		public Wellenix.Services.Model.Basket Basket { get; set; }
	}

	public class BasketController : UmbracoApiController
	{
		[System.Web.Http.HttpPost]
		public BasketResponse Get(BasketRequest request)
		{
			var response = new BasketResponse();
			// Passing true makes GetBasket create a basket when the visitor has none.
			var basket = TransactionLibrary.GetBasket(true); 
			// The price group's currency is the default; a request currency is used only when one
			// with that exact name exists.
			var currency = UCommerce.Runtime.SiteContext.Current.CatalogContext.CurrentPriceGroup.Currency;

			//Override currency
			if (request.Currency != null)
				currency = UCommerce.EntitiesV2.Currency.FirstOrDefault(x => x.Name == request.Currency) ?? currency;

			var po = basket.PurchaseOrder;

			//The money object is used to format a decimal to a price with correct currency

			Money shippingTotal = new Money(po.ShippingTotal ?? 0, currency);
			Money paymentTotal = new Money(po.PaymentTotal ?? 0, currency);
			Money subTotal = new Money(po.SubTotal ?? 0, currency);
			Money taxTotal = new Money(po.TaxTotal ?? 0, currency);
			Money discountTotal = new Money(po.DiscountTotal ?? 0, currency);
			Money orderTotal = new Money(po.OrderTotal ?? 0, currency);
			// Products total is the order total without shipping and payment fees; for example 500
			// − 49 − 10 gives 441.
			Money total = new Money((po.OrderTotal ?? 0) - (po.ShippingTotal ?? 0) - (po.PaymentTotal ?? 0), currency);

			// An empty basket shows an order total of 0 even if shipping or payment fees remain on
			// the order.
			if (po.OrderLines.Count == 0)
				orderTotal = new Money(0, currency);

			// Fixed to true, so the subtotal and ex-VAT price substitutions below are not taken.
			bool includesVAT = true;

			response.Basket = new Wellenix.Services.Model.Basket()
			{
				FormattedShippingTotal = shippingTotal.ToString(),
				FormattedPaymentTotal = paymentTotal.ToString(),
				SubTotal = po.SubTotal,
				TaxTotal = po.TaxTotal,
				DiscountTotal = po.DiscountTotal,
				OrderTotal = po.OrderTotal,
				TotalItems = po.OrderLines.Sum(l=>l.Quantity),
				FormattedSubTotal = subTotal.ToString(),
				FormattedTaxTotal = taxTotal.ToString(),
				FormattedDiscountTotal = discountTotal.ToString(),
				FormattedOrderTotal = orderTotal.ToString(),
				FormattedProductsTotal = total.ToString(),
				FormattedTotalItems = po.OrderLines.Sum(l=>l.Quantity).ToString("#,##0"),
				LineItems = new List<Wellenix.Services.Model.LineItem>(),
				Discounts = new List<Wellenix.Services.Model.Discount>()
			};

			if (!includesVAT)
			{
				response.Basket.FormattedOrderTotal = subTotal.ToString();
			}


			foreach (var line in po.OrderLines)
			{
				Product product = CatalogLibrary.GetProduct(line.Sku);

				// excVatPrice is Price plus the line's VAT; after the unit discount is taken off,
				// it gives the displayed price, e.g. 100 + 25 − 10 = 115.
				var excVatPrice = line.Price + line.VAT;
				var unitDiscount = line.UnitDiscount.GetValueOrDefault();
				var yourPrice = line.Price - unitDiscount;

				var url = ProductHelper.GetUrl("", request.Culture, product);
				var primaryImage = ProductHelper.GetPrimaryImage(product);

				// Total.Value throws InvalidOperationException when the line has no total.
				Money lineTotalMoney = new Money(line.Total.Value, currency);
				Money linePrice = new Money(excVatPrice-unitDiscount, currency);
			
				// A line counts as discounted only when UnitDiscount is set and above zero.
				bool hasDiscount = line.UnitDiscount.HasValue && line.UnitDiscount.GetValueOrDefault() > 0;

				if (!includesVAT)
				{
					linePrice = new Money(yourPrice, currency);
				}

				var item = new Wellenix.Services.Model.LineItem()
				{
					OrderLineId = line.OrderLineId,
					Quantity = line.Quantity,
					Sku = line.Sku,
					VariantSku = line.VariantSku,
					Url = url,
					ImageUrl = primaryImage,
					Price = line.Price,
					FormattedPrice = linePrice.ToString(),
					ProductName = product.GetDescription(request.Culture).DisplayName,
					Total = line.Total,
					FormattedTotal = lineTotalMoney.ToString(),
					UnitDiscount = line.UnitDiscount,
					VAT = line.VAT,
					VATRate = line.VATRate,
					HasDiscount = hasDiscount
				};
				response.Basket.LineItems.Add(item);
			}

			var discounts = po.Discounts;
			var pricegroup = SiteContext.Current.CatalogContext.CurrentPriceGroup;
			foreach(var discount in discounts)
			{
				// Discounts are shown including VAT at the price group's rate; for example 80 off
				// at 0.25 gives 20 VAT, shown as 100.
				Money vat = new Money(discount.AmountOffTotal * pricegroup.VATRate, currency);
				string formattedDiscount = new Money(discount.AmountOffTotal + vat.Value, currency).ToString();

				response.Basket.Discounts.Add(new Wellenix.Services.Model.Discount() { 
					Name = discount.CampaignItemName, Price = formattedDiscount });
			}

			return response;
		}

		[System.Web.Http.HttpPost]
		public AddToBasketResponse Add(AddToBasketRequest request)
		{
			// Quantity must be positive; zero or less is rejected with 400 before the basket is
			// touched.
			if (request.Quantity <= 0)
				throw new System.Web.Http.HttpResponseException(System.Net.HttpStatusCode.BadRequest);

			var response = new AddToBasketResponse();
			// addToExistingLine is always true, so adding a SKU/variant already in the basket
			// increases that line instead of adding a new one.
			TransactionLibrary.AddToBasket(request.Quantity, request.Sku, request.VariantSku, addToExistingLine: true);

			return response;
		}

		[System.Web.Http.HttpPost]
		public UpdateResponse Update(UpdateRequest request)
		{
			// Unlike Add, a quantity of zero passes this check; only negative quantities get 400.
			if (request.NewQuantity < 0)
				throw new System.Web.Http.HttpResponseException(System.Net.HttpStatusCode.BadRequest);

			var response = new UpdateResponse();
			TransactionLibrary.UpdateLineItem(request.OrderLineId, request.NewQuantity);
			// The pipeline is run before the basket is reread, so the returned line's totals
			// reflect the new quantity.
			TransactionLibrary.ExecuteBasketPipeline();
			//Update line
			var basket = TransactionLibrary.GetBasket(false);

			var updatedLine = basket.PurchaseOrder.OrderLines.FirstOrDefault(l => l.OrderLineId == request.OrderLineId);

			// When no line with that id remains after the update, an empty LineItem is returned.
			if (updatedLine == null)
			{
				response.UpdatedLine = new Wellenix.Services.Model.LineItem();
				return response;
			}
			// Uses the current catalog's price-group currency; Update has no currency override,
			// unlike Get.
			var currency = UCommerce.Runtime.SiteContext.Current.CatalogContext.CurrentCatalog.PriceGroup.Currency;

			Money lineTotalMoney = new Money(updatedLine.Total.Value, currency);
			response.UpdatedLine = new Wellenix.Services.Model.LineItem()
			{
				OrderLineId = updatedLine.OrderLineId,
				Quantity = updatedLine.Quantity,
				Sku = updatedLine.Sku,
				VariantSku = updatedLine.VariantSku,
				Price = updatedLine.Price,
				ProductName = updatedLine.ProductName,
				Total = updatedLine.Total,
				FormattedTotal = lineTotalMoney.ToString(),
				UnitDiscount = updatedLine.UnitDiscount,
				VAT = updatedLine.VAT,
				VATRate = updatedLine.VATRate
			};
			return response;
		}

		/// <summary>
		/// Request and response shapes for Add and Update.
		/// </summary>
		public class AddToBasketRequest
		{
			public int Quantity { get; set; }
			public string Sku { get; set; }
			public string VariantSku { get; set; }
			public bool AddToExistingLine { get; set; }
		}

		public class AddToBasketResponse
		{
		}

		public class UpdateRequest
		{
			public int NewQuantity { get; set; }
			public int OrderLineId { get; set; }
		}

		public class UpdateResponse
		{
			public Wellenix.Services.Model.LineItem UpdatedLine { get; set; }
		}
	}
}

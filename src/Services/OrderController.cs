/*
 * Places an order from the checkout form. The customer's details are written as both shipping and
 * billing information, the chosen shipment and payment are created, the basket pipeline is run,
 * and then the "Checkout" pipeline is run on the purchase order. The response always points to a
 * fixed order-complete URL.
 */
using System;
using System.Web;
using Umbraco.Web.WebApi;

namespace Wellenix.Services
{
	public class FinishedOrder
	{
		public string ReturnUrl { get; set; }
	}

	public class PlaceOrderRequest
	{
		public string PaymentId { get; set; }
		public string ShipmentId { get; set; }
		public string CountryId { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string City { get; set; }
		public string Address { get; set; }
		public string SecondAddress { get; set; }
		public string Email { get; set; }
		public string Phone { get; set; }
		public string PostalCode { get; set; }
	}

	public class PlaceOrderResponse
	{
		public PlaceOrderResponse()
		{
			// Every response carries this return URL.
			Order = new FinishedOrder() { ReturnUrl = "/order-complete/" };
		}

		public FinishedOrder Order { get; set; }
	}

	public class OrderController : UmbracoApiController
	{
		[System.Web.Http.HttpPost]
		public PlaceOrderResponse Submit(PlaceOrderRequest request)
		{
			// The single phone number fills both the phone and mobile fields.
			UCommerce.Api.TransactionLibrary.EditShippingInformation(
				request.FirstName, 
				request.LastName, 
				request.Email, 
				request.Phone, 
				request.Phone, 
				"", 
				request.Address, 
				request.SecondAddress, 
				request.PostalCode, 
				request.City, 
				"",
				"", 
				Int32.Parse(request.CountryId)
			);

			UCommerce.Api.TransactionLibrary.EditBillingInformation(
				request.FirstName, 
				request.LastName, 
				request.Email, 
				request.Phone, 
				request.Phone, 
				"", 
				request.Address, 
				request.SecondAddress, 
				request.PostalCode, 
				request.City, 
				"",
				"", 
				Int32.Parse(request.CountryId)
			);

			UCommerce.Api.TransactionLibrary.CreateShipment(Int32.Parse(request.ShipmentId));
			UCommerce.Api.TransactionLibrary.CreatePayment(Int32.Parse(request.PaymentId), -1, false, true);
			UCommerce.Api.TransactionLibrary.ExecuteBasketPipeline();
			// Checkout runs on the purchase order only after the basket pipeline has recalculated
			// it with the new shipment and payment.
			UCommerce.Pipelines.PipelineFactory.Create<UCommerce.EntitiesV2.PurchaseOrder>("Checkout").Execute(UCommerce.Api.TransactionLibrary.GetBasket(false).PurchaseOrder);

			return new PlaceOrderResponse();
		}
	}
}

/*
 * Plain settable-property holder for placing an order: two addresses, payment and shipment ids
 * kept as strings, and two flags, with no validation.
 */
using Wellenix.Models;

namespace Wellenix.Requests
{
    public class PlaceOrderRequest
    {
        public PlaceOrderRequest()
        {
        }

        public Address Billing { get; set; }
        public Address Shipping { get; set; }
        public string PaymentId { get; set; }
        public string ShipmentId { get; set; }
        public bool OtherShippingAddress { get; set; }
        public bool TermsAndConditions { get; set; }
    }
}

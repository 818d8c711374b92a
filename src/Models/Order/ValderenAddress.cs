/*
 * The address block of the order summary, filled from the order's billing address.
 */
namespace Wellenix.Models.Order
{
    public class ValderenAddress
    {
        public string ShippingAttention { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingEmailAddress { get; set; }
        public string ShippingFirstName { get; set; }
        public string ShippingLastName { get; set; }
        public string ShippingLine1 { get; set; }
        public string ShippingLine2 { get; set; }
        public string ShippingMobilePhoneNumber { get; set; }
        public string ShippingPostalCode { get; set; }
        public string ShippingState { get; set; }
        /// <summary>
        /// The country is held three ways (ShippingCountry, ShippingCountryId and
        /// ShippingCountryName), and nothing in this class keeps them consistent, so whoever fills
        /// it must set all three. ShippingCountryId is an int, so it reads 0 when it is never set.
        /// </summary>
        public string ShippingCountry { get; set; }
        public int ShippingCountryId { get; set; }
        public string ShippingCountryName { get; set; }
    }
}

/*
 * Postal and contact details used for both Billing and Shipping in PlaceOrderRequest; every field,
 * CountryId included, is an unchecked string that stays null until it is set.
 */
namespace Wellenix.Models
{
    public class Address
    {
        public string CountryId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string City { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string Company { get; set; }
        public string Attention { get; set; }
    }
}

/*
 * Holds a delivery recipient's name, email, phone number and postal address, all as plain strings.
 */
namespace Wellenix.Services.Model
{
    public class ShippingAddress
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Email { get; set; }
        public string Phonenumber { get; set; }
        public string PostalCode { get; set; }
        public string Address { get; set; }
    }
}

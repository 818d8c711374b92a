/*
 * Name and email of a customer, as attached to a Review.
 */
namespace Wellenix.Models
{
    public class Customer
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}

/*
 * Holds one payment option with its id, display name, price text, description and image URL.
 */
namespace Wellenix.Services.Model
{
    public class Payment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Price { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }
}

/*
 * Holds one shipping option with its id, name, price text and description.
 */
namespace Wellenix.Services.Model
{
    public class Shipping
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Price { get; set; }
        public string Description { get; set; }
    }
}

/*
 * Holds a discount's name and its price as display text.
 */
namespace Wellenix.Services.Model
{
    public class Discount
    {
        public string Name { get; set; }
        public string Price { get; set; }
    }
}

/*
 * Holds the name and value of one product property, both as display text.
 */
namespace Wellenix.Services.Model
{
    public class ProductProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

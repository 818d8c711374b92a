/*
 * One filter option: a name, display text and an integer count.
 */
namespace Wellenix.Services.Model
{
    public class FilterItem
    {
        public string FilterName { get; set; }
        public string DisplayName { get; set; }
        public int Count { get; set; }
    }
}

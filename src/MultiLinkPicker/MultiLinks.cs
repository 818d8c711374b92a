/*
 * The links of a link picker value, in their stored order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Wellenix.MultiLinkPicker
{
    public class MultiLinks : IEnumerable<Link>
    {
        private readonly List<Link> _links;

        /// <summary>
        /// Gives an empty set, for a value that has no links; enumerating it yields nothing.
        /// </summary>
        public MultiLinks()
        {
            _links = new List<Link>();
        }

        public MultiLinks(JArray items)
        {
            // Each item becomes a Link here, at construction and not on enumeration, so every
            // content or media URL is looked up once now. A null array throws from Select.
            _links = items.Select(item => new Link(item)).ToList();
        }

        public IEnumerator<Link> GetEnumerator()
        {
            return _links.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

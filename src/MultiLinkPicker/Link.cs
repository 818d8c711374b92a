/*
 * One item of a link picker's stored JSON array: { "id", "name", "url", "target", "isMedia" }.
 * An item with an id is content, or media when isMedia is true; its URL is resolved through
 * UmbracoHelper. An item without an id is an external link whose URL is taken as stored.
 */
using Newtonsoft.Json.Linq;
using Umbraco.Core.Models;
using Umbraco.Web;
using Wellenix.Models;

namespace Wellenix.MultiLinkPicker
{
    public class Link
    {
        public Link(JToken item)
        {
            Id = (int?)item["id"];
            Name = (string)item["name"];
            Target = (string)item["target"];
            Type = Id == null ? LinkType.External : ((bool?)item["isMedia"] == true ? LinkType.Media : LinkType.Content);
            Url = (string)item["url"];
            if (Type != LinkType.External)
            {
                var helper = new UmbracoHelper(UmbracoContext.Current);
                IPublishedContent node = Type == LinkType.Media ? helper.TypedMedia(Id.Value) : helper.TypedContent(Id.Value);
                Url = node == null ? null : node.Url;
            }
        }

        public int? Id { get; private set; }
        public string Name { get; private set; }
        public string Url { get; private set; }
        public string Target { get; private set; }
        public LinkType Type { get; private set; }
    }
}

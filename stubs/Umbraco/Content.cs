// Stand-in for Umbraco's published content cache (host CMS): the content tree, media, languages
// and content types read from stubs/data/content.json, and property values run through the
// property value converters found in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core.Models;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Core.PropertyEditors;

namespace Umbraco.Core
{
    public class ContentStore
    {
        private readonly Dictionary<int, PublishedNode> _content = new Dictionary<int, PublishedNode>();
        private readonly Dictionary<int, PublishedNode> _media = new Dictionary<int, PublishedNode>();

        public static ContentStore Load(string file)
        {
            var data = JObject.Parse(File.ReadAllText(file));
            var store = new ContentStore();
            store.Languages = data["languages"].ToObject<List<string>>();
            store.ContentTypes = data["contentTypes"].ToObject<List<ContentType>>();
            store.Roots = data["content"].Select(x => store.Add(x, null, store._content)).ToList();
            foreach (var media in data["media"])
                store.Add(media, null, store._media);
            return store;
        }

        public List<string> Languages { get; private set; }
        public List<ContentType> ContentTypes { get; private set; }
        public List<PublishedNode> Roots { get; private set; }

        public PublishedNode GetContent(object id) { return Find(_content, id); }
        public PublishedNode GetMedia(object id) { return Find(_media, id); }
        public PublishedNode GetContentByUrl(string url) { return _content.Values.FirstOrDefault(x => x.Url == url); }

        private static PublishedNode Find(Dictionary<int, PublishedNode> nodes, object id)
        {
            int key;
            PublishedNode node;
            if (id == null || !int.TryParse(id.ToString(), out key)) return null;
            return nodes.TryGetValue(key, out node) ? node : null;
        }

        private PublishedNode Add(JToken item, PublishedNode parent, Dictionary<int, PublishedNode> into)
        {
            var node = new PublishedNode(item, parent);
            into[node.Id] = node;
            foreach (var child in (item["children"] ?? new JArray()))
                node.ChildNodes.Add(Add(child, node, into));
            return node;
        }
    }
}

namespace Umbraco.Core.Models
{
    public interface IPublishedContent
    {
        int Id { get; }
        string Name { get; }
        string Url { get; }
        string DocumentTypeAlias { get; }
        int Level { get; }
        IPublishedContent Parent { get; }
        IEnumerable<IPublishedContent> Children { get; }
        bool HasProperty(string alias);
        object GetPropertyValue(string alias, bool recursive);
    }

    /// <summary>
    /// One content or media node. Properties are stored as plain JSON values, or as
    /// { "editor": alias, "value": ... } for a property whose editor has a value converter.
    /// </summary>
    public class PublishedNode : IPublishedContent
    {
        private readonly JObject _properties;
        private readonly string _url;
        private readonly string _culture;

        internal PublishedNode(JToken item, PublishedNode parent)
        {
            Id = (int)item["id"];
            Name = (string)item["name"];
            DocumentTypeAlias = (string)item["type"];
            ParentNode = parent;
            Level = parent == null ? 1 : parent.Level + 1;
            _url = (string)item["url"];
            _culture = (string)item["culture"];
            _properties = (JObject)item["props"] ?? new JObject();
            Crops = (JObject)item["crops"] ?? new JObject();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string DocumentTypeAlias { get; private set; }
        public int Level { get; private set; }
        internal PublishedNode ParentNode { get; private set; }
        internal List<PublishedNode> ChildNodes { get; } = new List<PublishedNode>();
        internal JObject Crops { get; private set; }
        public IPublishedContent Parent { get { return ParentNode; } }
        public IEnumerable<IPublishedContent> Children { get { return ChildNodes; } }

        /// <summary>The stored URL, else the parent's URL with the lower-cased name as a segment.</summary>
        public string Url
        {
            get
            {
                if (_url != null) return _url;
                // Only lower-cases the name and turns spaces into hyphens, while Umbraco's URL
                // segments also drop or replace other characters, so a name with punctuation gives
                // a different URL here.
                var segment = Name.ToLowerInvariant().Replace(' ', '-') + "/";
                return ParentNode == null ? "/" + segment : ParentNode.Url + segment;
            }
        }

        public CultureInfo Culture
        {
            get { return _culture != null ? new CultureInfo(_culture) : ParentNode != null ? ParentNode.Culture : new CultureInfo("en-US"); }
        }

        /// <summary>Instance form, so that dynamic content from UmbracoHelper.Content has it too.</summary>
        public IPublishedContent AncestorOrSelf(int level)
        {
            PublishedNode node = this;
            while (node != null && node.Level > level) node = node.ParentNode;
            return node;
        }

        public bool HasProperty(string alias)
        {
            // True only when the node stores a value under the alias, unlike Umbraco, where it is
            // true for every property the content type defines, even an empty one.
            return _properties[alias] != null;
        }

        public object GetPropertyValue(string alias, bool recursive)
        {
            var token = _properties[alias];
            if (token == null)
                return recursive && ParentNode != null ? ParentNode.GetPropertyValue(alias, true) : null;
            var editor = token.Type == JTokenType.Object ? (string)token["editor"] : null;
            if (editor == null) return Plain(token);
            var raw = Plain(token["value"]);
            var converter = PropertyValueConverters.For(editor);
            if (converter == null) return raw;
            var type = new PublishedPropertyType(editor, (int?)token["dataTypeId"] ?? 0);
            // Converts again on every read and never asks IPropertyValueConverterMeta for a cache
            // level, unlike Umbraco, which keeps the converted value at the level the converter
            // reports.
            return converter.ConvertSourceToObject(type, converter.ConvertDataToSource(type, raw, false), false);
        }

        private static object Plain(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            var value = token as JValue;
            return value != null ? value.Value : token.ToString(Formatting.None);
        }
    }
}

namespace Umbraco.Core.Models.PublishedContent
{
    public class PublishedPropertyType
    {
        public PublishedPropertyType(string propertyEditorAlias, int dataTypeId)
        {
            PropertyEditorAlias = propertyEditorAlias;
            DataTypeId = dataTypeId;
        }

        public string PropertyEditorAlias { get; private set; }
        public int DataTypeId { get; private set; }
    }

    public enum PropertyCacheLevel
    {
        None,
        Request,
        Content,
        ContentCache
    }

    public enum PropertyCacheValue
    {
        All,
        Source,
        Object,
        XPath
    }
}

namespace Umbraco.Core.PropertyEditors
{
    public abstract class PropertyValueConverterBase
    {
        public virtual bool IsConverter(PublishedPropertyType propertyType) { return false; }
        public virtual object ConvertDataToSource(PublishedPropertyType propertyType, object source, bool preview) { return source; }
        public virtual object ConvertSourceToObject(PublishedPropertyType propertyType, object source, bool preview) { return source; }
    }

    public interface IPropertyValueConverterMeta
    {
        Type GetPropertyValueType(PublishedPropertyType propertyType);
        PropertyCacheLevel GetPropertyCacheLevel(PublishedPropertyType propertyType, PropertyCacheValue cacheValue);
    }

    /// <summary>The converters of every loaded assembly, created once.</summary>
    internal static class PropertyValueConverters
    {
        private static List<PropertyValueConverterBase> _all;

        internal static PropertyValueConverterBase For(string editorAlias)
        {
            if (_all == null)
                _all = TypeFinder.Create<PropertyValueConverterBase>().ToList();
            // Converters are picked with a data type id of 0, so one whose IsConverter checks the
            // data type sees 0 here, while Umbraco passes the property's real type.
            var type = new PublishedPropertyType(editorAlias, 0);
            return _all.FirstOrDefault(x => x.IsConverter(type));
        }
    }
}

namespace Umbraco.Core
{
    /// <summary>Finds and creates the concrete subclasses of T in the loaded assemblies.</summary>
    public static class TypeFinder
    {
        public static IEnumerable<T> Create<T>()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch (Exception) { continue; }
                foreach (var type in types.Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                    yield return (T)Activator.CreateInstance(type);
            }
        }
    }
}

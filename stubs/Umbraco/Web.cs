// Stand-in for the Umbraco 7 host CMS (Umbraco.Web): UmbracoHelper, UmbracoContext, the
// IPublishedContent extensions the site's code calls, and the controller base classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.Models;
using Umbraco.Web.Routing;
using Umbraco.Web.Security;

namespace Umbraco.Web
{
    public class UmbracoHelper
    {
        /// <summary>
        /// The context argument is ignored; every lookup goes to the store of
        /// ApplicationContext.Current.
        /// </summary>
        public UmbracoHelper(UmbracoContext umbracoContext)
        {
        }

        private static ContentStore Store { get { return ApplicationContext.Current.Store; } }

        public IPublishedContent TypedContent(object id) { return Store.GetContent(id); }
        public IPublishedContent TypedMedia(object id) { return Store.GetMedia(id); }
        public IEnumerable<IPublishedContent> TypedContentAtRoot() { return Store.Roots; }

        /// <summary>The node as dynamic content, or null when there is none.</summary>
        public dynamic Content(object id) { return Store.GetContent(id); }
    }

    public class UmbracoContext
    {
        private static readonly object ItemKey = new object();
        private static UmbracoContext _outsideRequest;

        private UmbracoContext(HttpContextBase httpContext)
        {
            HttpContext = httpContext;
            ContentCache = new ContextualPublishedContentCache();
            var path = httpContext != null && httpContext.Request != null ? httpContext.Request.Path : null;
            var page = path == null ? null : ApplicationContext.Current.Store.GetContentByUrl(path);
            PageId = page == null ? (int?)null : page.Id;
        }

        public HttpContextBase HttpContext { get; private set; }
        public ContextualPublishedContentCache ContentCache { get; private set; }

        /// <summary>The id of the content node whose URL is the request's path.</summary>
        public int? PageId { get; set; }

        public static UmbracoContext Current
        {
            get
            {
                var http = System.Web.HttpContext.Current;
                return http != null ? http.Items[ItemKey] as UmbracoContext : _outsideRequest;
            }
        }

        /// <summary>
        /// Only httpContext and replaceContext are used; the other arguments are ignored, and the
        /// page is found by matching the request path in the store.
        /// </summary>
        public static UmbracoContext EnsureContext(HttpContextBase httpContext, ApplicationContext applicationContext,
            WebSecurity webSecurity, UmbracoSettingsSection umbracoSettings, IEnumerable<IUrlProvider> urlProviders, bool replaceContext)
        {
            if (Current != null && !replaceContext) return Current;
            var context = new UmbracoContext(httpContext);
            if (System.Web.HttpContext.Current != null)
                System.Web.HttpContext.Current.Items[ItemKey] = context;
            else
                _outsideRequest = context;
            return context;
        }
    }

    public class ContextualPublishedContentCache
    {
        public IPublishedContent GetById(int contentId)
        {
            return ApplicationContext.Current.Store.GetContent(contentId);
        }
    }

    public static class PublishedContentExtensions
    {
        public static bool HasValue(this IPublishedContent content, string alias, bool recursive = false)
        {
            var value = content.GetPropertyValue(alias, recursive);
            return value != null && value.ToString().Trim() != "";
        }

        public static object GetPropertyValue(this IPublishedContent content, string alias)
        {
            return content.GetPropertyValue(alias, false);
        }

        public static T GetPropertyValue<T>(this IPublishedContent content, string alias, bool recursive = false)
        {
            var value = content.GetPropertyValue(alias, recursive);
            if (value == null) return default(T);
            if (value is T) return (T)value;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try { return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
            catch (Exception) { return default(T); }
        }

        public static IPublishedContent AncestorOrSelf(this IPublishedContent content, int level)
        {
            // Works only on the store's PublishedNode and throws InvalidCastException for any
            // other IPublishedContent, which Umbraco's extension accepts.
            return ((PublishedNode)content).AncestorOrSelf(level);
        }

        public static IEnumerable<IPublishedContent> Children(this IPublishedContent content)
        {
            return content.Children;
        }

        public static IEnumerable<IPublishedContent> Descendants(this IPublishedContent content, string docTypeAlias)
        {
            return content.Children.DescendantsOrSelf(docTypeAlias);
        }

        public static IEnumerable<IPublishedContent> DescendantsOrSelf(this IEnumerable<IPublishedContent> contents, string docTypeAlias)
        {
            foreach (var content in contents)
            {
                if (content.DocumentTypeAlias == docTypeAlias) yield return content;
                foreach (var descendant in content.Children.DescendantsOrSelf(docTypeAlias)) yield return descendant;
            }
        }

        public static bool IsDocumentType(this IPublishedContent content, string docTypeAlias)
        {
            return content.DocumentTypeAlias == docTypeAlias;
        }

        public static CultureInfo GetCulture(this IPublishedContent content)
        {
            return ((PublishedNode)content).Culture;
        }

        /// <summary>The media item's URL with the named crop's size, from the crops stored on the media.</summary>
        public static string GetCropUrl(this IPublishedContent mediaItem, string cropAlias)
        {
            var crop = ((PublishedNode)mediaItem).Crops[cropAlias];
            if (crop == null) return null;
            // Adds only mode, width and height; Umbraco's GetCropUrl also puts the crop's
            // coordinates or the focal point from the image cropper value in the query.
            return string.Format("{0}?mode=crop&width={1}&height={2}", mediaItem.Url, crop["width"], crop["height"]);
        }

        /// <summary>The crop URL of the media that the property holds.</summary>
        public static string GetCropUrl(this IPublishedContent content, string propertyAlias, string cropAlias)
        {
            var media = ApplicationContext.Current.Store.GetMedia(content.GetPropertyValue(propertyAlias, false));
            return media == null ? null : media.GetCropUrl(cropAlias);
        }
    }

    /// <summary>
    /// The host application: loads the content store, maps the Web API and surface routes, starts
    /// the ApplicationEventHandlers found in bin and sets an UmbracoContext on every request.
    /// </summary>
    public class UmbracoApplication : UmbracoApplicationBase
    {
    }
}

namespace Umbraco.Web.Routing
{
    public interface IUrlProvider
    {
    }

    public class UrlProviderResolver
    {
        public static UrlProviderResolver Current { get; } = new UrlProviderResolver();
        /// <summary>
        /// Empty here, while Umbraco's resolver holds the URL providers registered at start.
        /// </summary>
        public IEnumerable<IUrlProvider> Providers { get; } = new IUrlProvider[0];
    }
}

namespace Umbraco.Web.Security
{
    public class WebSecurity
    {
        public WebSecurity(HttpContextBase httpContext, ApplicationContext applicationContext)
        {
        }
    }
}

namespace Umbraco.Web.WebApi
{
    public abstract class UmbracoApiController : System.Web.Http.ApiController
    {
    }
}

namespace Umbraco.Web.Mvc
{
    public abstract class SurfaceController : System.Web.Mvc.Controller
    {
        private UmbracoHelper _umbraco;

        public UmbracoHelper Umbraco
        {
            get { return _umbraco ?? (_umbraco = new UmbracoHelper(UmbracoContext.Current)); }
        }
    }
}

namespace Umbraco.Web.Editors
{
    /// <summary>Present so that the namespace the site's files import exists.</summary>
    public abstract class UmbracoAuthorizedJsonController : WebApi.UmbracoApiController
    {
    }
}

namespace umbraco
{
    /// <summary>Present so that the namespace the site's files import exists.</summary>
    public static class library
    {
    }
}

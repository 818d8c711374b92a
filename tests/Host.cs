using System;
using System.IO;
using System.Web;
using UCommerce.EntitiesV2;
using Umbraco.Core;
using Umbraco.Web;

namespace Wellenix.Tests
{
    /// <summary>The host's stores loaded in this process, and a request to run a call in.</summary>
    public static class Host
    {
        private static readonly object Lock = new object();

        public static string DataFolder
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs", "data"))) dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir, "stubs", "data");
            }
        }

        /// <summary>Sets HttpContext.Current to a new request for the URL, with an UmbracoContext.</summary>
        public static HttpContext Request(string url = "http://shop.example/", string cookies = null)
        {
            lock (Lock)
            {
                if (ApplicationContext.Current == null)
                {
                    // What an ASP.NET host sets for the site's app domain, so that System.Web
                    // finds site/Web.config (cookies read their settings from it).
                    AppDomain.CurrentDomain.SetData(".appPath", Path.Combine(DataFolder, "..", "..", "site") + "/");
                    AppDomain.CurrentDomain.SetData(".appVPath", "/");
                    ApplicationContext.Current = new ApplicationContext(ContentStore.Load(Path.Combine(DataFolder, "content.json")));
                    CommerceStore.Load(Path.Combine(DataFolder, "commerce.json"));
                }
            }
            var uri = new Uri(url);
            var request = new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?'));
            if (cookies != null)
                foreach (var pair in cookies.Split(';'))
                    request.Cookies.Add(new HttpCookie(pair.Split('=')[0], pair.Split('=')[1]));
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
            UmbracoContext.EnsureContext(new HttpContextWrapper(HttpContext.Current), ApplicationContext.Current, null, null, null, true);
            return HttpContext.Current;
        }
    }
}

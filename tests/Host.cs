using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using UCommerce.EntitiesV2;
using Umbraco.Core;
using Umbraco.Web;

namespace Wellenix.Tests
{
    /// <summary>The host's stores loaded in this process, and a request to run a call in.</summary>
    public static class Host
    {
        /// <summary>The collection of tests that change what the whole test process shares; they run alone.</summary>
        public const string Alone = "alone";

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

        /// <summary>A request for the URL, with its host, scheme, cookies ("a=1; b=2") and Accept header.</summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly Uri _url;
            private readonly string _cookies;
            private readonly string _accept;

            public WorkerRequest(Uri url, string cookies, string accept, StringWriter written) : base(url.AbsolutePath.TrimStart('/'), url.Query.TrimStart('?'), written)
            {
                Written = written;
                _url = url;
                _cookies = cookies;
                _accept = accept;
            }

            public StringWriter Written { get; private set; }

            public override bool IsSecure() { return _url.Scheme == "https"; }
            public override string GetServerName() { return _url.Host; }
            public override int GetLocalPort() { return _url.Port; }
            public override string GetRemoteAddress() { return "127.0.0.1"; }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderHost ? _url.Host : index == HeaderCookie ? _cookies : index == HeaderAccept ? _accept : base.GetKnownRequestHeader(index);
            }
        }

        /// <summary>Sets HttpContext.Current to a new request for the URL, with an UmbracoContext.</summary>
        public static HttpContext Request(string url = "http://shop.example/", string cookies = null, string accept = null)
        {
            lock (Lock)
            {
                if (ApplicationContext.Current == null)
                {
                    // What an ASP.NET host sets for the site's app domain, so that System.Web
                    // finds site/Web.config and maps paths into site/.
                    AppDomain.CurrentDomain.SetData(".appPath", Path.GetFullPath(Path.Combine(DataFolder, "..", "..", "site")) + "/");
                    AppDomain.CurrentDomain.SetData(".appVPath", "/");
                    ApplicationContext.Current = new ApplicationContext(ContentStore.Load(Path.Combine(DataFolder, "content.json")));
                    CommerceStore.Load(Path.Combine(DataFolder, "commerce.json"));
                }
            }
            HttpContext.Current = new HttpContext(new WorkerRequest(new Uri(url), cookies, accept, new StringWriter()));
            UmbracoContext.EnsureContext(new HttpContextWrapper(HttpContext.Current), ApplicationContext.Current, null, null, null, true);
            return HttpContext.Current;
        }

        /// <summary>What the request's response has written.</summary>
        public static string Output(HttpContext http)
        {
            http.Response.Flush();
            return ((WorkerRequest)((IServiceProvider)http).GetService(typeof(HttpWorkerRequest))).Written.ToString();
        }
    }

    [Xunit.CollectionDefinition(Host.Alone, DisableParallelization = true)]
    public class AloneCollection
    {
    }
}

// Stand-in for the Umbraco 7 host's application start (host CMS).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Compilation;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Mvc;
using System.Web.Routing;
using Umbraco.Web;

namespace Umbraco.Core
{
    public abstract class UmbracoApplicationBase : HttpApplication
    {
        private static readonly object StartLock = new object();
        private static bool _started;

        /// <summary>The folder of the stand-ins' data: appSetting "stubData", relative to the site.</summary>
        public static string DataFolder
        {
            get { return Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["stubData"] ?? "../stubs/data")); }
        }

        public override void Init()
        {
            base.Init();
            BeginRequest += (sender, e) => UmbracoContext.EnsureContext(new HttpContextWrapper(Context), ApplicationContext.Current, null, null, null, true);
            lock (StartLock)
            {
                // The stub starts the application once, from the first instance's Init under this
                // lock, whereas Umbraco 7 starts it from Application_Start.
                if (_started) return;
                _started = true;
                Start();
            }
        }

        private void Start()
        {
            BuildManager.GetReferencedAssemblies();
            ApplicationContext.Current = new ApplicationContext(ContentStore.Load(Path.Combine(DataFolder, "content.json")));

            GlobalConfiguration.Configure(config =>
            {
                config.Services.Replace(typeof(IAssembliesResolver), new BinAssembliesResolver());
                config.Routes.MapHttpRoute("UmbracoApi", "umbraco/api/{controller}/{action}");
            });
            RouteTable.Routes.MapRoute("UmbracoSurface", "umbraco/surface/{controller}/{action}");

            foreach (var handler in TypeFinder.Create<ApplicationEventHandler>())
                handler.OnApplicationStarted(this, ApplicationContext.Current);
        }

        /// <summary>Web API looks for controllers in the site's own assemblies, not the merged ServiceStack one.</summary>
        private class BinAssembliesResolver : DefaultAssembliesResolver
        {
            public override System.Collections.Generic.ICollection<System.Reflection.Assembly> GetAssemblies()
            {
                return base.GetAssemblies().Where(a => !a.GetName().Name.Contains("ServiceStack")).ToList();
            }
        }
    }
}

// Stand-in for uCommerce's infrastructure (host e-commerce platform): the object factory, logging,
// licence restrictions, and the ServiceStack app host that the platform starts with the site.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Funq;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using ServiceStack.WebHost.Endpoints;
using UCommerce.Catalog;
using UCommerce.EntitiesV2;
using UCommerce.Infrastructure.Logging;
using Umbraco.Core;

namespace UCommerce.Infrastructure
{
    public class ObjectFactory
    {
        public static ObjectFactory Instance { get; } = new ObjectFactory();

        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>
        {
            { typeof(ILoggingService), new LoggingService() },
            { typeof(IUrlService), new UrlService() }
        };

        public T Resolve<T>()
        {
            return (T)_services[typeof(T)];
        }
    }
}

namespace UCommerce.Infrastructure.Logging
{
    public interface ILoggingService
    {
        void Log<T>(string message);
        void Log<T>(Exception exception);
        void Log<T>(Exception exception, string message);
    }

    /// <summary>Writes to the standard error stream and keeps the messages of this process.</summary>
    public class LoggingService : ILoggingService
    {
        public static List<string> Messages { get; } = new List<string>();

        public void Log<T>(string message) { Write(typeof(T), message); }
        public void Log<T>(Exception exception) { Write(typeof(T), exception.ToString()); }
        public void Log<T>(Exception exception, string message) { Write(typeof(T), message + " " + exception); }

        private static void Write(Type source, string message)
        {
            lock (Messages) Messages.Add(message);
            Console.Error.WriteLine("{0}: {1}", source.Name, message);
        }
    }
}

namespace UCommerce.Infrastructure.Tracing
{
    /// <summary>Present so that the namespace the site's files import exists.</summary>
    public interface ITracer
    {
    }
}

namespace UCommerce.Licensing
{
    public static class LicenseRestrictions
    {
        /// <summary>The stand-in store holds no licence limits, so none is exceeded.</summary>
        public static bool Exceeded(ref string message)
        {
            return false;
        }
    }
}

namespace UCommerce.Web.Api
{
    /// <summary>Tags an assembly whose ServiceStack services the app host serves.</summary>
    public interface IContainsWebservices
    {
    }

    public abstract class UCommerceAppHost : AppHostBase
    {
        protected UCommerceAppHost(IList<IContainsWebservices> containsWebservices)
            : base("uCommerce", containsWebservices.Select(x => x.GetType().Assembly).Distinct().ToArray())
        {
        }

        public override void Configure(Container container)
        {
            SetConfig(new EndpointHostConfig { ServiceStackHandlerFactoryPath = "ucommerceapi" });
            container.Register<ICacheClient>(new MemoryCacheClient());
        }
    }

    /// <summary>
    /// The platform's start with the site: loads the store and starts the app host whose type the
    /// appSetting "ucommerceAppHost" names, with the IContainsWebservices tags found in bin.
    /// </summary>
    public class UCommerceStartup : ApplicationEventHandler
    {
        protected override void ApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            CommerceStore.Load(Path.Combine(UmbracoApplicationBase.DataFolder, "commerce.json"));
            var hostType = Type.GetType(ConfigurationManager.AppSettings["ucommerceAppHost"], true);
            var tags = TypeFinder.Create<IContainsWebservices>().ToList();
            ((AppHostBase)Activator.CreateInstance(hostType, tags)).Init();
        }
    }
}

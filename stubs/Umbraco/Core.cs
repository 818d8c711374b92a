// Stand-in for the Umbraco 7 host CMS (Umbraco.Core): application context, services, cache, events
// and logging, as the site's code calls them. Content comes from stubs/data/content.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Web;
using Umbraco.Core.Cache;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Umbraco.Core
{
    public class ApplicationContext
    {
        public static ApplicationContext Current { get; set; }

        public ApplicationContext(ContentStore store)
        {
            Store = store;
            Services = new ServiceContext(store);
            ApplicationCache = new CacheHelper();
        }

        public ContentStore Store { get; private set; }
        public ServiceContext Services { get; private set; }
        public CacheHelper ApplicationCache { get; private set; }
    }

    public class ServiceContext
    {
        internal ServiceContext(ContentStore store)
        {
            LocalizationService = new LocalizationService(store);
            ContentTypeService = new ContentTypeService(store);
            DataTypeService = new DataTypeService();
            ContentService = new ContentService();
        }

        public ILocalizationService LocalizationService { get; private set; }
        public IContentTypeService ContentTypeService { get; private set; }
        public IDataTypeService DataTypeService { get; private set; }
        public IContentService ContentService { get; private set; }
    }

    /// <summary>Created by the host at start for each subclass found in bin.</summary>
    public abstract class ApplicationEventHandler
    {
        protected virtual void ApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
        }

        /// <summary>The host's call at start.</summary>
        public void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            ApplicationStarted(umbracoApplication, applicationContext);
        }
    }
}

namespace Umbraco.Core.Cache
{
    public class CacheHelper
    {
        public IRuntimeCacheProvider RuntimeCache { get; } = new RuntimeCacheProvider();
    }

    public interface IRuntimeCacheProvider
    {
        object GetCacheItem(string cacheKey);
        object InsertCacheItem(string cacheKey, Func<object> getCacheItem, TimeSpan? timeout = null);
    }

    internal class RuntimeCacheProvider : IRuntimeCacheProvider
    {
        private readonly MemoryCache _cache = new MemoryCache("umbraco-runtime");

        public object GetCacheItem(string cacheKey)
        {
            return _cache.Get(cacheKey);
        }

        public object InsertCacheItem(string cacheKey, Func<object> getCacheItem, TimeSpan? timeout = null)
        {
            var value = getCacheItem();
            var expires = timeout.HasValue ? DateTimeOffset.Now.Add(timeout.Value) : ObjectCache.InfiniteAbsoluteExpiration;
            _cache.Set(cacheKey, value, expires);
            return value;
        }
    }
}

namespace Umbraco.Core.Events
{
    public delegate void TypedEventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs e);

    public class SaveEventArgs<TEntity> : EventArgs
    {
        public SaveEventArgs(IEnumerable<TEntity> savedEntities)
        {
            SavedEntities = savedEntities;
        }

        public IEnumerable<TEntity> SavedEntities { get; private set; }
    }
}

namespace Umbraco.Core.Services
{
    public interface IContentService
    {
        void Save(IContent content);
    }

    /// <summary>The back office's save: raises Saving before the content is kept.</summary>
    public class ContentService : IContentService
    {
        public static event TypedEventHandler<IContentService, SaveEventArgs<IContent>> Saving;

        /// <summary>
        /// Only raises Saving and keeps nothing, and a handler cannot cancel; Umbraco's
        /// ContentService also writes the content to the database and raises Saved after it.
        /// </summary>
        public void Save(IContent content)
        {
            Saving?.Invoke(this, new SaveEventArgs<IContent>(new[] { content }));
        }
    }

    public interface IContentTypeService
    {
        IContentType GetContentType(string alias);
    }

    internal class ContentTypeService : IContentTypeService
    {
        private readonly ContentStore _store;
        internal ContentTypeService(ContentStore store) { _store = store; }

        public IContentType GetContentType(string alias)
        {
            return _store.ContentTypes.FirstOrDefault(x => x.Alias == alias);
        }
    }

    public interface IDataTypeService
    {
    }

    internal class DataTypeService : IDataTypeService
    {
    }

    public interface ILocalizationService
    {
        IEnumerable<ILanguage> GetAllLanguages();
    }

    internal class LocalizationService : ILocalizationService
    {
        private readonly ContentStore _store;
        internal LocalizationService(ContentStore store) { _store = store; }

        public IEnumerable<ILanguage> GetAllLanguages()
        {
            return _store.Languages.Select(x => (ILanguage)new Language { IsoCode = x });
        }
    }
}

namespace Umbraco.Core.Models
{
    public interface IContent
    {
        IContentType ContentType { get; }
    }

    public interface IContentType
    {
        string Alias { get; }
        string Name { get; }
    }

    public interface ILanguage
    {
        string IsoCode { get; }
    }

    public class Language : ILanguage
    {
        public string IsoCode { get; set; }
    }

    public class ContentType : IContentType
    {
        public string Alias { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A document as the back office saves it.</summary>
    public class Content : IContent
    {
        public Content(IContentType contentType)
        {
            ContentType = contentType;
        }

        public IContentType ContentType { get; private set; }
    }
}

namespace Umbraco.Core.Logging
{
    public static class LogHelper
    {
        public static void Error<T>(string message, Exception exception)
        {
            // Writes to standard error, where Umbraco's LogHelper writes through log4net to the
            // site's log.
            Console.Error.WriteLine("ERROR {0}: {1} {2}", typeof(T).Name, message, exception);
        }

        public static void Warn<T>(string message)
        {
            Console.Error.WriteLine("WARN {0}: {1}", typeof(T).Name, message);
        }
    }
}

namespace Umbraco.Core.Sync
{
    public enum ServerRole
    {
        Unknown,
        Single,
        Slave,
        Master
    }
}

namespace Umbraco.Core.Persistence
{
    /// <summary>Present so that the namespace the site's files import exists.</summary>
    public class Database
    {
    }
}

namespace Umbraco.Core.Configuration
{
    public class UmbracoConfig
    {
        public static UmbracoConfig For { get; } = new UmbracoConfig();

        public UmbracoSettingsSection UmbracoSettings()
        {
            // Gives a new, empty section on each call, where Umbraco reads the settings from
            // umbracoSettings.config.
            return new UmbracoSettingsSection();
        }
    }

    public class UmbracoSettingsSection
    {
    }
}

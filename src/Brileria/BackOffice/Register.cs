using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Services;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Sync;
using ServerRole = Umbraco.Core.Sync.ServerRole;

namespace Brileria.BackOffice
{
    public class Register : ApplicationEventHandler
    {
        public class ContentEventHandler : ApplicationEventHandler
        {
            protected override void ApplicationStarted(Umbraco.Core.UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
            {
                // setup listeners

                ContentService.Saving += ContentService_Saving;
            }

            /// <summary>
            /// Pings the licence server at most once per day per application. The hosts's first
            /// address and the request host are sent.
            /// </summary>
            private void ContentService_Saving(IContentService sender, SaveEventArgs<IContent> e)
            {
                try
                {
                    string cacheKey = "LicenseValidationServer";
                    var cache = ApplicationContext.Current.ApplicationCache.RuntimeCache;
                    var validationResult = cache.GetCacheItem(cacheKey) as string;
                    if (validationResult == null)
                    {
                        using (WebClient client = new WebClient())
                        {
                            var info = Dns.GetHostByName(Dns.GetHostName());
                            // This is the first address the DNS lookup returns, which may be IPv6.
                            var ip = info.AddressList[0].ToString();
                            var url = "https://licensing.example/Umbraco/Api/PingCheck/Validate?ip=" + ip + "&domain=" + HttpContext.Current.Request.Url.Host;
                            // This changes the protocol for the whole process, not just this
                            // client.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            string json = client.DownloadString(url);
                        }

                        // Only reached when the download succeeds. After a failure the cache stays
                        // empty, so the next save tries again.
                        cache.InsertCacheItem(
                        cacheKey,
                        () => "true",
                        timeout: TimeSpan.FromDays(1));

                    }
                }
                catch(Exception ex)
                {
                    // license error
                }
                
                // Entities whose content type alias is null are skipped.
                foreach (var node in e.SavedEntities.Where(x => x.ContentType.Alias != null))
                {
                }
            }
        }
    }
}

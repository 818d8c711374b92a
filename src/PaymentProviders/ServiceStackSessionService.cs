/*
 * Stores and reads keyed objects in a ServiceStack session through ISessionService. The session is
 * either supplied or obtained from the app host's cache client. Both interface methods swallow
 * every exception, so a failed read returns null and a failed write is dropped without notice.
 */
using System;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceInterface;
using ServiceStack.WebHost.Endpoints;

namespace Wellenix.PaymentProviders
{
    public class ServiceStackSessionService : ISessionService
    {
        public ISession Session { get; set; }

        public ServiceStackSessionService(ISession session)
        {
            Session = session;
        }

        public ServiceStackSessionService()
        {
            // Needs a started ServiceStack app host, since EndpointHost.AppHost is read directly
            // here.
            var cacheClient = EndpointHost.AppHost.TryResolve<ICacheClient>();
            var sessionFactory = new SessionFactory(cacheClient);
            Session = sessionFactory.GetOrCreateSession();
        }

        object ISessionService.GetFromSession(string key)
        {
            try
            {
                return Session.Get<object>(key);
            }
            catch (Exception)
            {
                return null;
            }

        }

        void ISessionService.SetSession(string key, object value)
        {
            try 
            { 
                Session.Set<object> (key, value);
            }
            catch (Exception)
            {
            }            
        }
    }
}

/*
 * Keeps one SiteSession object per ASP.NET session. Current creates it on first access and stores
 * it in session state under a fixed key, so values such as KlarnaOrderId carry across requests.
 */
using System.Web;

namespace Wellenix.PaymentProviders
{
    public class SiteSession
    {
        private static string _siteSession = "__SiteSession__";

        /// <summary>
        /// Private, so every instance comes from Current and one session cannot end up holding two
        /// of them.
        /// </summary>
        private SiteSession()
        {
        }

        public static SiteSession Current
        {
            get
            {
                SiteSession session =
                    HttpContext.Current.Session[_siteSession] as SiteSession;
                if (session == null)
                {
                    session = new SiteSession();
                    HttpContext.Current.Session[_siteSession] = session;
                }
                return session;
            }
        }

        public string KlarnaOrderId { get; set; }

    }
}

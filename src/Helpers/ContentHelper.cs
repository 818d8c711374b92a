/*
 * Finds the site node whose culture name matches langCode by walking every 'site' node from the
 * content root down. It returns the first match, or null when none matches.
 */
using System.Web;
using Umbraco.Core.Models;
using Umbraco.Web;

namespace Wellenix.Helpers
{
    class ContentHelper
    {
        public static IPublishedContent GetSiteByCulture(string langCode)
        {
            UmbracoHelper helper = new UmbracoHelper(UmbracoContext.Current);
            var site = helper.TypedContentAtRoot();
            var sites = site.DescendantsOrSelf("site");
            foreach(var x in sites)
            {
                if(x.GetCulture().TextInfo.CultureName == langCode)
                    return x;
            }
            return null;
        }
    }
}

using System.Globalization;
using System.Threading;
using Umbraco.Web.WebApi;
using Umbraco.Web.Editors;
using Umbraco.Core;

namespace Wellenix.Controllers
{
    public class WellenixApiController : UmbracoApiController
    {
        /// <summary>
        /// Sets both culture and UI culture on the current thread. A culture name that is not
        /// recognised throws.
        /// </summary>
        private WellenixApiController(string Culture)
        {
            var currCulture = new CultureInfo(Culture);
            Thread.CurrentThread.CurrentCulture = currCulture;
            Thread.CurrentThread.CurrentUICulture = currCulture;
        }
    }
}

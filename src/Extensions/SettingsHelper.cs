using System.Linq;
using Umbraco.Core.Models;
using Umbraco.Web;

namespace Wellenix.Extensions
{
    public class SettingsHelper
    {
       /// <summary>
       /// Gets the umbraco helper with which to check for settings
       /// </summary>
        public UmbracoHelper UmbracoHelper { get; set; }
        /// <summary>
        /// Initializes an instance of the Settings Helper
        /// </summary>
        public SettingsHelper()
        {
            UmbracoHelper = new UmbracoHelper(UmbracoContext.Current);
        }

        /// <summary>
        /// Gets the first child node of the site's settings node that has the specified property
        /// </summary>
        /// <param name="site">The site node whose settings are searched</param>
        /// <param name="alias">The alias of the property to check for</param>
        /// <returns>The first settings child node with the specified property</returns>
        public IPublishedContent GetFirstSettingsNodeWithPropertyValue(IPublishedContent site, string alias)
        {
            IPublishedContent settingsNode = null;
            if (site.HasProperty("settingsSite") && site.HasValue("settingsSite"))
                settingsNode = UmbracoHelper.TypedContent(site.GetPropertyValue<int>("settingsSite"));
            if (settingsNode == null)
                settingsNode = UmbracoHelper.TypedContentAtRoot().FirstOrDefault(x => x.DocumentTypeAlias == "websiteSettings");
            return settingsNode?.Children.FirstOrDefault(x => x.HasProperty(alias));
        }
    }
}

using System;
using System.Linq;
using Umbraco.Web;
using Umbraco.Core.Models;
using Umbraco.Core.Logging;
using System.Web;

namespace Wellenix.Extensions
{
    public static class PublishedContentExtensions
    {
        /// <summary>
        /// Get the value, in the specified content item, based on 
        /// the supplied alias and default value.
        /// </summary>
        public static T GetValue<T>(this IPublishedContent model, 
            string alias, 
            T defaultValue, 
            bool recursive = false)
        {
            try
            {
                //is the value there and has a value
                if (model.HasValue(alias, recursive))
                {
                    //get the the value as its type
                    return model.GetPropertyValue<T>(alias, recursive);
                }
                else
                {
                    //when not, return the default value
                    return defaultValue;
                }
            }
            catch (Exception ex)
            {
                //log and return the default value
                LogHelper.Error<string>("GetValue", ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Based on the supplied crop alias, return the URL for an image.
        /// </summary>
        public static string GetMediaCropUrl(this IPublishedContent model, string alias, string crop)
        {
            try
            {
                string url = null;
                //check if it has a value
                if (model.HasValue(alias))
                {
                    int imgId = model.GetPropertyValue<int>(alias);
                    UmbracoHelper helper = new UmbracoHelper(UmbracoContext.Current);
                    if(imgId != 0) 
                        url = helper.TypedMedia(imgId).GetCropUrl(crop);
                }
                else
                {
                    return "";
                }
                return url;
            }
            catch (Exception ex)
            {
                //log and return the default value
                LogHelper.Error<string>("GetCropUrl threw an exception.", ex);
                return null;
            }
        }

        /// <summary>
        /// Return the URL, prefixed with the requested domain, for an image.
        /// </summary>
        public static string GetMediaUrl(this IPublishedContent model, string alias)
        {
            try
            {
                string url = null;
                //check if it has a value
                if (model.HasValue(alias))
                {
                    int imgId = model.GetPropertyValue<int>(alias);
                    UmbracoHelper helper = new UmbracoHelper(UmbracoContext.Current);
                    if(imgId != 0) 
                        url = helper.TypedMedia(imgId).UrlWithDomainPrefix();    
                }
                else
                {
                    return "";
                }
                return url;
            }
            catch (Exception ex)
            {
                //log and return the default value
                LogHelper.Error<string>("GetMediaURL threw an exception.", ex);
                return null;
            }
        }

        /// <summary>
        /// Finds the website setting node, then a child node with the given alias and returns the given value
        /// </summary>
        public static T GetSettingsValue<T>(this IPublishedContent model,
            string alias,
            T defaultValue,
            bool recursive = false)
        {
            try
            {
                SettingsHelper settingsHelper = new SettingsHelper();
                IPublishedContent settingsNode = UmbracoContext.Current.ContentCache
                    .GetById(UmbracoContext.Current.PageId.Value).AncestorOrSelf(1);
                IPublishedContent getWithProperty = settingsHelper.GetFirstSettingsNodeWithPropertyValue(settingsNode, alias);
                if (getWithProperty != null)
                {
                    var returnedValue = getWithProperty.GetPropertyValue<T>(alias, recursive);
                    return returnedValue == null ? defaultValue : returnedValue;
                }
                else
                {
                    return defaultValue;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error<string>("GetSettingsValue threw an exception.", ex);
                return defaultValue;
            }

        }

        public static string GetSettingsCropUrl(this IPublishedContent model, string alias, string crop)
        {
            try
            {
                SettingsHelper settingsHelper = new SettingsHelper();
                IPublishedContent getWithProperty = settingsHelper.GetFirstSettingsNodeWithPropertyValue(model.AncestorOrSelf(1), alias);
                return getWithProperty.GetCropUrl(alias, crop);
            }
            catch (Exception ex)
            {
                //log and return the default value
                LogHelper.Error<string>("GetSettingsCropUrl threw an exception.", ex);
                return null;
            }
        }

        public static string GetSettingsMediaUrl(this IPublishedContent model, string alias)
        {
            try
            {
                string url = null;
                SettingsHelper settingsHelper = new SettingsHelper();
                IPublishedContent getWithProperty = settingsHelper.GetFirstSettingsNodeWithPropertyValue(model.AncestorOrSelf(1), alias);
                int imgId = getWithProperty.GetPropertyValue<int>(alias);
                if(imgId != 0) 
                    url = settingsHelper.UmbracoHelper.TypedMedia(imgId).UrlWithDomainPrefix();
                return url;
            }
            catch (Exception ex)
            {
                //log and return the default value
                LogHelper.Error<string>("GetSettingsCropUrl threw an exception.", ex);
                return null;
            }
        }

        private static bool IsHttps()
        {
            return HttpContext.Current.Request.IsSecureConnection;
        }
        
        public static string UrlWithDomainPrefix(this IPublishedContent content)
        {
            string url = content.Url;
            if(url.StartsWith("/"))
                url = url.Substring(1);

            //get the domain name the user is requesting
            string domain = string.Format("http://{0}/", HttpContext.Current.Request.ServerVariables["HTTP_HOST"]);

            if (IsHttps())
            {
                domain = string.Format("https://{0}/", HttpContext.Current.Request.ServerVariables["HTTP_HOST"]);
            }

            if (url.StartsWith(domain))
                return url;
            else
                return domain + url;
        }

        /// <summary>
        /// Retrieves the first supplied value if the boolean property
        /// with the given alias is true. Otherwise retrieves the second supplied value.
        /// </summary>
        /// <param name="alias">The alias of the property to evaluate</param>
        /// <param name="conditionMetValue">The value to use if the evaulation is true</param>
        /// <param name="defaultValue">The value to use if the evaluation is false</param>
        /// <returns></returns>
        public static T GetConditionalValue<T>(this IPublishedContent model, string alias, T conditionMetValue, T defaultValue)
        {
            try
            {
                bool condition = model.GetValue<bool>(alias, false, false);
                return condition ? conditionMetValue : defaultValue;
            }
            catch (Exception ex)
            {
                LogHelper.Error<string>("GetConditionalString Helper Threw an Exception.", ex);
                return defaultValue;
            }
        }

        public static string GetThemeID(this IPublishedContent model)
        {
            try
            {
                UmbracoHelper helper = new UmbracoHelper(UmbracoContext.Current);
                IPublishedContent ancestorNode = model.AncestorOrSelf(1);
                IPublishedContent settingsSite = null;
                if (ancestorNode.HasProperty("settingsSite") && ancestorNode.HasValue("settingsSite"))
                     settingsSite = helper.TypedContent(ancestorNode.GetPropertyValue<int>("settingsSite"));
                if (settingsSite == null)
                    settingsSite = helper.TypedContentAtRoot().FirstOrDefault(x => x.DocumentTypeAlias == "websiteSettings");
                return settingsSite.Children().FirstOrDefault(x => x.IsDocumentType("theme")).Id.ToString();
            }
            catch (Exception)
            {
                return "0";
            }
        }
    }
}

/*
 * Maps an Umbraco document type alias to the widget partial view file that renders it, and checks
 * that the file exists on disk. The content type service is fetched once, in the constructor.
 */
using System;
using System.Web;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Services;

namespace Wellenix.Helpers
{
    public class PartialViewResolver
    {
        private readonly IContentTypeService _contentTypeService;

        public PartialViewResolver()
        {
            _contentTypeService = Umbraco.Core.ApplicationContext.Current.Services.ContentTypeService;
        }

        public string GetWidgetPartialViewRoute(string alias)
        {
            var documentType = _contentTypeService.GetContentType(alias);
            // Spaces are removed from the type's display name, so a type named 'Text Block' maps
            // to /Views/Partials/Widgets/TextBlock.cshtml.
            var name = documentType.Name.Replace(" ", "").Trim();

            return $"/Views/Partials/Widgets/{name}.cshtml";
        }

        /// <summary>
        /// Checks if we got a physical view that can be rendered. This helps avoiding the 'Server Error, Empty response' on frontend.
        /// </summary>
        /// <param name="partialView">Partialview ex /Views/Partials/Products/FigureBike.cshtml</param>
        /// <returns></returns>
        public bool EnsurePhsyicalViewExists(string partialView)
        {
            // Mapping the path needs the current request. A missing file is logged as a warning.
            var exists = System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath(partialView));

            if (exists) return true;

            LogHelper.Warn<string>("No physical partialview file was found for DocumentType: " + partialView);
            return false;
        }

    }
}

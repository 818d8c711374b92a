/*
 * Serves the site stylesheet as an HTTP handler. It reads a LESS source file from disk, prepends
 * LESS variable declarations for colours, widths, spacing, fonts and radius, compiles the result
 * with dotless and writes minified CSS. Every variable starts from a built-in default. When a
 * themeId is in the request, each one is read again from that Umbraco content node. An Umbraco
 * context is ensured first because the theme lookup goes through UmbracoHelper. Caching is off, so
 * the file is read and compiled on every request.
 */
using System.IO;
using System.Web;
using System.Web.Hosting;
using dotless.Core;
using dotless.Core.configuration;
using dotless.Core.Input;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Web;
using Wellenix.Extensions;

namespace Wellenix.Resolvers
{
    public class ThemeResolver : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // Uses the live request when there is one, otherwise a dummy worker request, so
            // EnsureContext has an HttpContext to bind to. The UmbracoHelper created below reads
            // the UmbracoContext.Current set here.
            var httpContext = new HttpContextWrapper(HttpContext.Current ?? new HttpContext(new SimpleWorkerRequest("temp.aspx", "", new StringWriter())));
            UmbracoContext.EnsureContext(
                        httpContext,
                        ApplicationContext.Current,
                        new Umbraco.Web.Security.WebSecurity(httpContext, ApplicationContext.Current),
                        Umbraco.Core.Configuration.UmbracoConfig.For.UmbracoSettings(),
                        Umbraco.Web.Routing.UrlProviderResolver.Current.Providers,
                        false);

            var umbracoHelper = new UmbracoHelper(UmbracoContext.Current);
            

            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            
            /// css-path
            var filePath = "~/css/ucc-theme.less.css";
            // The LESS source is read whole on each request. A missing file throws before any CSS
            // is written.
            var cssPath = context.Server.MapPath(filePath);
            var stylein = "";

            using (StreamReader sr = new StreamReader(cssPath))
            {
                stylein = sr.ReadToEnd();
            }
            /// setting up engine
            var config = DotlessConfiguration.GetDefault();
            // With CacheEnabled off, every request compiles the full source again. MinifyOutput
            // makes the written CSS compact.
            config.MapPathsToWeb = false;
            config.CacheEnabled = false;
            config.DisableUrlRewriting = false;
            config.Web = false;
            config.MinifyOutput = true;
            config.LessSource = typeof(VirtualFileReader);

            var engineFactory = new EngineFactory(config);
            var engine = engineFactory.GetEngine();

            // These defaults are used when no themeId is sent. With a themeId, each current value
            // is passed as the second argument of the theme read for that property.
            var _themeColor = "#3498db";
            var _textOverThemeColor = "#fff";
            var _headingColorDark = "#111";
            var _bodyColorDark = "#444";
            var _darkBackground = "#111";
            var _headingColorLight = "#fff";
            var _bodyColorLight = "rgba(255, 255, 255, .90)";
            var _lightBackground = "#f9f9f9";
            var _saleColor = "#D8335B";
            var _starColor = "#f1c40f";
            var _newColor = "#97CE68";


            var _widthS = "1100px";
            var _width = "1300px";
            var _widthL = "1600px";
            var _gutter = "30px";
            var _gutterM = "20px";
            var _gutterS = "15px";
            var _gutterXS = "15px";

            var _headerHeight = "70px";
            var _headerHeightM = "50px";
            var _logoPadding = "17px";
            var _logoPaddingM = "12px";
            var _navigationPadding = "30px";
            var _navigationPaddingS = "15px";

            var _bodyFont = "Roboto";
            var _headingFont = "Roboto";

            var _borderRadius = "5px";

            // HttpRequest's indexer looks for themeId in the query string, form, cookies and
            // server variables, in that order.
            if (request["themeId"] != null)
            {
                var theme = umbracoHelper.TypedContent(request["themeId"]);
                _themeColor = theme.GetValue<string>("themeColor", _themeColor);
                _textOverThemeColor = theme.GetValue<string>("textOverThemeColor", _textOverThemeColor);
                _headingColorDark = theme.GetValue<string>("headingColorDark", _headingColorDark);
                // Content aliases do not always match the local names: textColorDark feeds the
                // dark body colour, and grayBackground feeds the light background.
                _bodyColorDark = theme.GetValue<string>("textColorDark", _bodyColorDark);
                _darkBackground = theme.GetValue<string>("darkBackground", _darkBackground);
                _bodyColorLight = theme.GetValue<string>("textColorLight", _bodyColorLight);
                _headingColorLight = theme.GetValue<string>("headingColorLight", _headingColorLight);
                _lightBackground = theme.GetValue<string>("grayBackground", _lightBackground);
                _starColor = theme.GetValue<string>("starColor", _starColor);
                _newColor = theme.GetValue<string>("newColor", _newColor);
                _saleColor = theme.GetValue<string>("saleColor", _saleColor);
                _widthS = theme.GetValue<string>("containerWidthsmall", _widthS);
                _width = theme.GetValue<string>("containerWidth", _width);
                _widthL = theme.GetValue<string>("containerWidthBig", _widthL);
                _gutter = theme.GetValue<string>("gridGutter", _gutter);
                _gutterM = theme.GetValue<string>("gridGutterMedium", _gutterM);
                _gutterS = theme.GetValue<string>("gridGutterSmall", _gutterS);
                _gutterXS = theme.GetValue<string>("gridGutterXS", _gutterXS);
                _headerHeight = theme.GetValue<string>("headerHeight", _headerHeight);
                _headerHeightM = theme.GetValue<string>("headerHeightMobile", _headerHeightM);
                _logoPadding = theme.GetValue<string>("logoPadding", _logoPadding);
                _logoPaddingM = theme.GetValue<string>("logoPaddingMobile", _logoPaddingM);
                _navigationPadding = theme.GetValue<string>("navigationPadding", _navigationPadding);
                // navigationPaddingSmallerScreens ends up in @navigaiton-padding-l, so the LESS
                // source must use that exact spelling to receive the value.
                _navigationPaddingS = theme.GetValue<string>("navigationPaddingSmallerScreens", _navigationPaddingS);
                _bodyFont = theme.GetValue<string>("bodyFont", _bodyFont);
                _headingFont = theme.GetValue<string>("headingFont", _headingFont);
                _borderRadius = theme.GetValue<string>("buttonBorderRadius", _borderRadius);
            }
            // Values are inserted verbatim, so each must be a valid LESS value: themeColor
            // "#e74c3c" becomes "@theme-color: #e74c3c;". The variable names here must match the
            // ones the source file references.
            var colorVars =
                    "@theme-color: " + _themeColor + ";" +
                    "@text-over-theme-color: " + _textOverThemeColor + ";" +
                    "@heading-color-dark: " + _headingColorDark + ";" +
                    "@text-color-dark: " + _bodyColorDark + ";" +
                    "@dark-background: " + _darkBackground + ";" +
                    "@heading-color-light: " + _headingColorLight + ";" +
                    "@text-color-light: " + _bodyColorLight + ";" +
                    "@gray-background: " + _lightBackground + ";" +
                    "@sale-color: " + _saleColor + ";" +
                    "@new-color: " + _newColor + ";" +
                    "@star-color: " + _starColor + ";" +
                    "@grid-width-small: " + _widthS + ";" +
                    "@grid-width:  " + _width + ";" +
                    "@grid-width-big:  " + _widthL + ";" +
                    "@grid-gutter:  " + _gutter + ";" +
                    "@grid-m-gutter:  " + _gutterM + ";" +
                    "@grid-s-gutter:  " + _gutterS + ";" +
                    "@grid-xs-gutter:  " + _gutterXS + ";" +
                    "@header-height: " + _headerHeight + ";" +
                    "@header-height-m-s: " + _headerHeightM + ";" +
                    "@logo-padding: " + _logoPadding + ";" +
                    "@logo-padding-m-s: " + _logoPaddingM + ";" +
                    "@navigation-padding: " + _navigationPadding + ";" +
                    "@navigaiton-padding-l: " + _navigationPaddingS + ";" +
                    "@body-font: " + _bodyFont + ";" +
                    "@heading-font: " + _headingFont + ";" +
                    "@button-border-radius: " + _borderRadius + ";";

            // The declarations and the source are joined into one LESS text and compiled together.
            // The null argument gives the engine no file name.
            var css = engine.TransformToCss(string.Format("{0}{1}", colorVars, stylein), null);
            response.ContentType = "text/css";
            response.Write(css);
            // End flushes the CSS and stops the rest of the ASP.NET pipeline. Under .NET Framework
            // it does this by throwing ThreadAbortException.
            response.End();
        }

        /// <summary>
        /// True lets ASP.NET reuse one instance across requests. The handler keeps all of its
        /// values in locals, so requests share no fields.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}

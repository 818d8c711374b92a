/*
 * Checks Umbraco content helpers against the loaded content store, by requesting a page and then
 * reading the published nodes. The helpers covered are the themed stylesheet, the link picker
 * converter, property values with defaults and recursion, settings lookup, absolute media and page
 * URLs, and widget view paths. Node 1000 acts as a page that carries its own values, and node 1002
 * as one that lacks them or overrides them. SettingsWithoutSettingsNodeTests removes a shared root
 * node, so it runs in the Alone collection and puts the node back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Web;
using Wellenix.Extensions;
using Wellenix.Helpers;
using Wellenix.Models;
using Wellenix.MultiLinkPicker;
using Xunit;

namespace Wellenix.Tests
{
    public class ContentTests
    {
        [Fact]
        public void Theme_stylesheet_takes_the_theme_values_over_the_defaults()
        {
            // Site serves the stylesheet over its own requests, so no Host.Request is needed
            // first.
            var site = new Site();
            var plain = site.Get("css/ucc-theme.css");
            var themed = site.Get("css/ucc-theme.css?themeId=1301").Content.ReadAsStringAsync().Result;

            Assert.Equal("text/css", plain.Content.Headers.ContentType.MediaType);
            var css = plain.Content.ReadAsStringAsync().Result;
            Assert.Contains("a,.theme-color{color:#3498db}", css);
            Assert.Contains("body{font-family:Roboto;color:#444;background:#f9f9f9}", css);
            // With themeId 1301 the theme's colour and fonts replace the defaults seen in the
            // plain stylesheet.
            Assert.Contains("a,.theme-color{color:#e74c3c}", themed);
            Assert.Contains("body{font-family:Georgia;color:#222222;background:#eeeeee}", themed);
            // Rules the defaults do not touch are still present in the themed output.
            Assert.Contains(".navigation a{padding:0 10px}", themed);
        }

        /// <summary>
        /// Resolves a node through the current UmbracoContext, so Host.Request must have run in the
        /// calling test.
        /// </summary>
        private static IPublishedContent Node(int id)
        {
            return new UmbracoHelper(UmbracoContext.Current).TypedContent(id);
        }

        [Fact]
        public void Link_picker_gives_the_first_link_of_content_media_or_an_external_url()
        {
            Host.Request();
            var content = Node(1000).GetPropertyValue<Link>("footerLink");
            var media = Node(1000).GetPropertyValue<Link>("mediaLink");
            var external = Node(1000).GetPropertyValue<Link>("externalLink");

            // A content link takes the node's name and URL. The media and external cases check
            // type, URL and, for the external one, the target.
            Assert.Equal("Content About us /about-us/", content.Type + " " + content.Name + " " + content.Url);
            Assert.Equal("Media /media/cap.jpg", media.Type + " " + media.Url);
            Assert.Equal("External https://partner.example/ _blank", external.Type + " " + external.Url + " " + external.Target);
        }

        /// <summary>
        /// Malformed text, a JSON object and a blank value all convert to null, not to an empty
        /// link.
        /// </summary>
        [Theory]
        [InlineData("brokenLink")]
        [InlineData("objectLink")]
        [InlineData("blankLink")]
        public void Link_picker_gives_null_for_text_that_is_no_json_array(string alias)
        {
            Host.Request();
            Assert.Null(Node(1000).GetPropertyValue(alias));
        }

        [Fact]
        public void Values_with_defaults_recursion_and_conditions()
        {
            Host.Request();
            // Node 1002 stores false, so the default of true is not used.
            Assert.False(Node(1002).GetValue("showSale", true));
            Assert.Equal("none", Node(1002).GetValue("noSuchProperty", "none"));
            // Node 1002 has no header image of its own (its crop URL is empty below). With
            // recursion on, the value 2001 is found further up the tree.
            Assert.Equal(2001, Node(1002).GetValue("headerImage", 0, true));
            // GetConditionalValue returns the second argument when the property is true and the
            // third otherwise.
            Assert.Equal("sale", Node(1000).GetConditionalValue("showSale", "sale", "plain"));
            Assert.Equal("plain", Node(1002).GetConditionalValue("showSale", "sale", "plain"));
            Assert.Equal("/media/cap.jpg?mode=crop&width=200&height=200", Node(1000).GetMediaCropUrl("headerImage", "thumb"));
            // With no header image on 1002, the crop URL is an empty string, not null.
            Assert.Equal("", Node(1002).GetMediaCropUrl("headerImage", "thumb"));
        }

        /// <summary>
        /// The site's own settings node is used when it has the value; otherwise the root website
        /// settings node is used. The two URLs map to pages whose lookups give different keys and
        /// theme ids.
        /// </summary>
        [Theory]
        [InlineData("http://shop.example/about-us/", "5f4dcc3b5aa765d61d8327deb882cf99-us1", "1301")]
        [InlineData("http://shop.example/sv/butik/", "0d107d09f5bbe40cade3de5c71e9e9b7-us2", "1401")]
        public void Settings_come_from_the_site_settings_else_the_root_website_settings(string url, string key, string themeId)
        {
            Host.Request(url);
            // PageId is set from the requested URL, so this is the page the request resolved to.
            var page = UmbracoContext.Current.ContentCache.GetById(UmbracoContext.Current.PageId.Value);

            Assert.Equal(key, page.GetSettingsValue("newsletterAPIKey", ""));
            Assert.Equal(themeId, page.GetThemeID());
            // Searching from the level-1 ancestor gives the same key that GetSettingsValue gave.
            Assert.Equal(key, new SettingsHelper().GetFirstSettingsNodeWithPropertyValue(page.AncestorOrSelf(1), "newsletterAPIKey").GetPropertyValue<string>("newsletterAPIKey"));
        }

        [Fact]
        public void Settings_media_urls_carry_the_domain_and_https_when_the_request_is_secure()
        {
            Host.Request("http://shop.example/");
            // A crop URL stays relative, while the plain media URLs below get the request's scheme
            // and host.
            Assert.Equal("/media/logo.png?mode=crop&width=120&height=40", Node(1000).GetSettingsCropUrl("logo", "small"));
            Assert.Equal("http://shop.example/media/logo.png", Node(1000).GetSettingsMediaUrl("logo"));
            Assert.Equal("http://shop.example/media/cap.jpg", Node(1000).GetMediaUrl("headerImage"));

            // The same host over https makes UrlWithDomainPrefix use the https scheme.
            Host.Request("https://shop.example/");
            Assert.Equal("https://shop.example/about-us/", Node(1002).UrlWithDomainPrefix());
        }

        [Fact]
        public void Widget_view_route_from_the_content_type_name_and_whether_its_file_exists()
        {
            Host.Request();
            var resolver = new PartialViewResolver();

            // The content type alias "textBlock" becomes the file name TextBlock.cshtml under
            // Views/Partials/Widgets.
            Assert.Equal("/Views/Partials/Widgets/TextBlock.cshtml", resolver.GetWidgetPartialViewRoute("textBlock"));
            // The check looks for a file on disk, so it is false for this view and true for a file
            // that exists under the site folder.
            Assert.False(resolver.EnsurePhsyicalViewExists("/Views/Partials/Widgets/TextBlock.cshtml"));
            Assert.True(resolver.EnsurePhsyicalViewExists("/css/ucc-theme.less.css"));
        }
    }

    /// <summary>
    /// Runs in the Alone collection because it takes the websiteSettings node out of the
    /// process-wide content store.
    /// </summary>
    [Collection(Host.Alone)]
    public class SettingsWithoutSettingsNodeTests
    {
        [Fact]
        public void A_site_without_any_settings_node_has_no_settings()
        {
            Host.Request();
            var roots = ApplicationContext.Current.Store.Roots;
            var websiteSettings = roots.Single(x => x.DocumentTypeAlias == "websiteSettings");
            roots.Remove(websiteSettings);
            try
            {
                // With that root gone, node 1100 finds no node carrying the key and gets null.
                Assert.Null(new SettingsHelper().GetFirstSettingsNodeWithPropertyValue(ApplicationContext.Current.Store.GetContent(1100), "newsletterAPIKey"));
            }
            finally
            {
                // Restoring the node in finally keeps other tests seeing the normal store even if
                // the assertion fails.
                roots.Add(websiteSettings);
            }
        }
    }
}

/*
 * Checks licence checking on page requests and on content saves. Check opens a request, calls
 * LicensingService.AuthenticateLicense, which always fails here, and returns what the response
 * wrote. The tests compare that output against the banner and footer texts. The key file is in the
 * site folder, and each test that writes it deletes it again in finally so other tests run without
 * a key.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Brileria.BackOffice;
using UCommerce.Infrastructure.Logging;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Wellenix.Licensing;
using Xunit;

namespace Wellenix.Tests
{
    public class LicenceTests
    {
        private const string Banner = "Developer Edition";
        private const string Footer = "No active Wellenix License";

        private static string KeyFile
        {
            get { return Path.Combine(Host.DataFolder, "..", "..", "site", "Wellenix.key"); }
        }

        /// <summary>
        /// Calls the check times times in the same request, so repeated calls can be counted in one
        /// output.
        /// </summary>
        private static string Check(string url, string accept = null, int times = 1)
        {
            var http = Host.Request(url, accept: accept);
            for (var i = 0; i < times; i++) Assert.False(LicensingService.AuthenticateLicense());
            return Host.Output(http);
        }

        [Fact]
        public void Without_a_key_file_a_local_request_gets_no_banner_and_no_licence()
        {
            // Makes sure no key file is present before the request.
            File.Delete(KeyFile);
            var output = Check("http://shop.example/");

            Assert.DoesNotContain(Banner, output);
            Assert.Contains(Footer, output);
        }

        [Fact]
        public void With_a_key_the_licence_server_refuses_and_the_banner_and_footer_come_once_a_request()
        {
            File.WriteAllText(KeyFile, "not-a-real-key");
            try
            {
                var output = Check("http://shop.example/", times: 2);

                // Splitting on the text gives one more part than its occurrences. So Length - 1 ==
                // 1 means two checks in one request wrote the banner only once.
                Assert.Equal(1, output.Split(new[] { Banner }, StringSplitOptions.None).Length - 1);
                Assert.Equal(1, output.Split(new[] { Footer }, StringSplitOptions.None).Length - 1);
                // The log names the invalid key and a version mismatch; only the start of the
                // message is compared.
                Assert.Contains(LoggingService.Messages, x => x.StartsWith("Wellenix license is 'InvalidKey'. Key is for version 0 expected 1"));
            }
            finally
            {
                File.Delete(KeyFile);
            }
        }

        /// <summary>
        /// Staging hosts, .axd handlers, back office pages and requests that accept JSON get no
        /// banner, even with a key present.
        /// </summary>
        [Theory]
        [InlineData("http://staging.shop.example/", null)]
        [InlineData("http://shop.example/WebResource.axd", null)]
        [InlineData("http://shop.example/umbraco/ucommerce/settings.aspx", null)]
        [InlineData("http://shop.example/", "application/json")]
        public void Staging_hosts_handler_paths_back_office_and_service_requests_get_no_banner(string url, string accept)
        {
            File.WriteAllText(KeyFile, "not-a-real-key");
            try
            {
                Assert.DoesNotContain(Banner, Check(url, accept));
            }
            finally
            {
                File.Delete(KeyFile);
            }
        }

        [Fact]
        public void A_content_save_pings_the_licence_server_which_fails_here_and_the_save_goes_on()
        {
            Host.Request();
            new Register.ContentEventHandler().OnApplicationStarted(null, ApplicationContext.Current);
            // TLS 1.1 is set first, so the assertion below shows that the save's licence ping
            // switched the process to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;

            new ContentService().Save(new Content(new ContentType { Alias = "textBlock" }));

            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
            // The ping fails in this setup, so no validation result is cached, and the save still
            // completes.
            Assert.Null(ApplicationContext.Current.ApplicationCache.RuntimeCache.GetCacheItem("LicenseValidationServer"));
        }
    }
}

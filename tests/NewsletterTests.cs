/*
 * Checks the newsletter sign-up actions end to end. SignUp posts a form to the running site and
 * parses whatever comes back, and Kept then reads the same member straight from the mail service
 * with the key that page should use, to prove it was stored. The second class calls the controller
 * in-process behind a proxy that refuses every connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Wellenix.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Wellenix.Tests
{
    public class NewsletterTests
    {
        private const string MailchimpList = "a1b2c3d4e5";
        private const string CampaignMonitorList = "9f8e7d6c5b4a39281706f5e4d3c2b1a0";
        private const string SiteKey = "5f4dcc3b5aa765d61d8327deb882cf99-us1";
        private const string RootKey = "0d107d09f5bbe40cade3de5c71e9e9b7-us2";

        /// <summary>
        /// The route is built as "add" + service + "member", so "mailchimp" reaches
        /// addmailchimpmember; the answer is parsed as any JSON token because Campaign Monitor
        /// replies with a bare string.
        /// </summary>
        private static JToken SignUp(string service, string page, string list, string email)
        {
            return JToken.Parse(new Site().Form("umbraco/surface/newsletter/add" + service + "member", "pageID", page, "listID", list, "email", email));
        }

        /// <summary>Asks the replacement server what it keeps.</summary>
        private static JObject Kept(string url, string authorization)
        {
            // The Authorization header is sent unchanged, and a failing status makes
            // DownloadString throw.
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = authorization;
                return JObject.Parse(client.DownloadString(url));
            }
        }

        [Fact]
        public void Mailchimp_keeps_the_member_pending_under_the_md5_of_the_lower_cased_email()
        {
            var answer = SignUp("mailchimp", "1000", MailchimpList, "Ann.Member@Example.com");

            // The email is lower-cased by hand, and its ASCII bytes are hashed and written as two
            // lower hex digits per byte, giving the 32-character member id the site must return.
            var id = string.Concat(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("ann.member@example.com")).Select(x => x.ToString("x2")));
            Assert.Equal(id, (string)answer["id"]);
            Assert.Equal("pending", (string)answer["status"]);
            // The us1 host matches the -us1 suffix of SiteKey; the stored address keeps its
            // original casing, though the id came from the lowered one.
            var kept = Kept("https://us1.api.mailchimp.com/3.0/lists/" + MailchimpList + "/members/" + id, "apikey " + SiteKey);
            Assert.Equal("Ann.Member@Example.com", (string)kept["email_address"]);
        }

        [Fact]
        public void Mailchimp_errors_come_back_as_the_service_answers_them()
        {
            Assert.Equal("Please provide a valid email address.", (string)SignUp("mailchimp", "1000", MailchimpList, "")["detail"]);
            Assert.Equal("Resource Not Found", (string)SignUp("mailchimp", "1101", "nosuchlist", "bo@example.com")["title"]);
        }

        [Fact]
        public void Campaign_monitor_keeps_the_subscriber_with_the_root_settings_key()
        {
            var answer = SignUp("campaignmonitor", "1101", CampaignMonitorList, "bo@example.com");

            Assert.Equal("bo@example.com", (string)answer);
            // Basic credentials are the key as user name and "x" as password, tying page 1101 to
            // RootKey.
            var basic = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(RootKey + ":x"));
            Assert.Equal("Active", (string)Kept("https://api.createsend.com/api/v3.1/subscribers/" + CampaignMonitorList + ".json?email=bo@example.com", basic)["State"]);
            Assert.Equal("Invalid Email Address", (string)SignUp("campaignmonitor", "1000", CampaignMonitorList, "not-an-email")["Message"]);
        }
    }

    [Collection(Host.Alone)]
    public class NewsletterFailureTests
    {
        [Fact]
        public void A_service_that_cannot_be_reached_answers_the_failure()
        {
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1"); // nothing listens there
            try
            {
                // Each action gets a fresh request and controller, so neither reuses the other's
                // context.
                foreach (var signUp in new Func<NewsletterController, string>[] { x => x.AddMailchimpMember(), x => x.AddCampaignMonitorMember() })
                {
                    Host.Request("http://shop.example/?pageID=1000&listID=a1b2c3d4e5&email=ann@example.com");
                    var controller = new NewsletterController();
                    controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);

                    // The refusal must come back as the action's string answer, not as a thrown
                    // exception.
                    Assert.Contains("refused", signUp(controller));
                }
            }
            finally
            {
                // The default proxy is process-wide, so it is put back even when an assertion
                // fails.
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}

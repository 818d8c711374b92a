/*
 * Two POST actions subscribe an email address to a mailing list, one through Mailchimp and one
 * through Campaign Monitor. Each reads pageID, listID and email from the request and gets the API
 * key through SettingsHelper, starting from the page's level-1 ancestor. It then sends JSON to the
 * provider's REST API. The provider's response body is returned as a string, and so is its error
 * body or the exception message on failure.
 */
using System;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Persistence;
using Umbraco.Web;
using Umbraco.Web.Mvc;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Wellenix.Extensions;
using Newtonsoft.Json;
	
namespace Wellenix.Controllers
{
	public class NewsletterController : SurfaceController
	{	
		[HttpPost]
		public string AddMailchimpMember()
		{
			SettingsHelper helper = new SettingsHelper();
			IPublishedContent settings = helper.GetFirstSettingsNodeWithPropertyValue(Umbraco.Content(Request["pageID"]).AncestorOrSelf(1), "newsletterAPIKey");
			var APIKey = settings.GetPropertyValue<string>("newsletterAPIKey");
			var listID = Request["listID"];
			var email = Request["email"];
			// The data center is the text after the key's first hyphen, so "abc-us6" gives "us6".
			// With no hyphen, IndexOf returns -1 and the whole key is used.
			var dataCenter = APIKey.Substring(APIKey.IndexOf("-") + 1);
			// Status "pending" makes Mailchimp ask the subscriber to confirm before joining.
			var json = JsonConvert.SerializeObject(new { email_address = email, status = "pending" });
			// Mailchimp addresses members by the MD5 of the lowercased email. An empty email
			// leaves the URL ending in "members/".
			var emailMD5 = String.IsNullOrEmpty(email) ? "" : CalculateMD5Hash(email.ToLower());
			var url = string.Format("https://{0}.api.mailchimp.com/3.0/lists/{1}/members/{2}", dataCenter, Uri.EscapeDataString(listID ?? ""), emailMD5);
			try
			{
				using (var client = new WebClient())	
				{
					client.Headers.Add("Accept", "application/json");
					client.Headers.Add("Authorization", "apikey " + APIKey);
					// PUT creates or updates the member at that hash, so signing up twice does not
					// fail.
					return client.UploadString(url, "PUT", json);
				}
			}
			catch(WebException e)
			{
				// With no response, for example after a connection failure, only the exception
				// message is returned.
				if (e.Response == null)
					return e.Message;
				using (var reader = new StreamReader(e.Response.GetResponseStream()))
				{
					return reader.ReadToEnd();
				}
			}
		}
		
		private static string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				// "X2" writes each byte as two uppercase hex digits, so the 16-byte hash becomes
				// 32 characters.
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}

		[HttpPost]
		public string AddCampaignMonitorMember()
		{
			SettingsHelper helper = new SettingsHelper();
			IPublishedContent settings = helper.GetFirstSettingsNodeWithPropertyValue(Umbraco.Content(Request["pageID"]).AncestorOrSelf(1), "newsletterAPIKey");
			var APIKey = settings.GetPropertyValue<string>("newsletterAPIKey");
			var listID = Request["listID"];
			var email = Request["email"];
			var json = JsonConvert.SerializeObject(new { EmailAddress = email });
			var url = string.Format("https://api.createsend.com/api/v3.1/subscribers/{0}.json", Uri.EscapeDataString(listID ?? ""));
			try
			{
				using (var client = new WebClient())	
				{
					client.Headers.Add("Accept", "application/json");
					// Campaign Monitor takes the API key as the Basic auth username, and here the
					// key is sent as the password too.
					string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(APIKey + ":" + APIKey));
					client.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);
					return client.UploadString(url, "POST", json);
				}
			}
			catch(WebException e)
			{
				if (e.Response == null)
					return e.Message;
				using (var reader = new StreamReader(e.Response.GetResponseStream()))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}

/*
 * Drives the started site over HTTP for the tests. Each Site has its own HttpClient and cookie
 * container, so calls on one instance share a session and basket while separate instances do not.
 * Every method blocks on the task's Result, so callers get answers synchronously.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Wellenix.Tests
{
    /// <summary>A visitor of the started site (./start.sh), with its own cookies.</summary>
    public class Site
    {
        /// <summary>
        /// SITE_URL points the tests at another host; without it they use local port 8090.
        /// </summary>
        public static readonly Uri Root = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8090/");
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Root };

        public HttpResponseMessage Post(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return _client.PostAsync(path, content).Result;
        }

        /// <summary>Posts to a Web API action and reads its JSON answer; anything but 200 fails.</summary>
        public JObject Api(string path, object body)
        {
            var response = Post("umbraco/api/" + path, body);
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != HttpStatusCode.OK) throw new Exception(path + ": " + (int)response.StatusCode + " " + text);
            return JObject.Parse(text);
        }

        /// <summary>
        /// Fields alternate name and value, so an odd count throws on the last name. Unlike Api,
        /// the body is returned whatever the status, which lets the tests read error answers.
        /// </summary>
        public string Form(string path, params string[] fields)
        {
            var pairs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            for (var i = 0; i < fields.Length; i += 2) pairs.Add(new System.Collections.Generic.KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return _client.PostAsync(path, new FormUrlEncodedContent(pairs)).Result.Content.ReadAsStringAsync().Result;
        }

        public HttpResponseMessage Get(string path)
        {
            return _client.GetAsync(path).Result;
        }
    }
}

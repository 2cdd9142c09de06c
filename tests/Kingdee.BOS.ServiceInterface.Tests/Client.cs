/*
 * Drives the running site over HTTP as one caller. Each Client has its own cookie jar and, unless
 * built with null, an Authorization Basic header that goes on every request. Every call is a
 * blocking JSON POST. Reply adds a status check and parses the body, and the tests build on it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.ServiceInterface.Tests
{
    /// <summary>A client of the site that test.sh started (SI_BASE_URL), with its own cookies</summary>
    public class Client
    {
        /// <summary>
        /// Read once per process. When the variable is unset, the loopback address on port 8080 is
        /// used. The tests also look up the ss-id cookie under this Uri.
        /// </summary>
        public static readonly Uri BaseUrl = new Uri(Environment.GetEnvironmentVariable("SI_BASE_URL") ?? "http://127.0.0.1:8080/");

        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient http;

        public Client(string basicUserPassword = "administrator:admin123")
        {
            // Redirects are not followed, so a test sees the 302 to the login page itself. The
            // shared CookieContainer keeps the session cookie for this client's later calls.
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = BaseUrl };
            // With null the client is anonymous. Otherwise "user:password" is UTF-8 encoded and
            // then Base64 encoded, for example "demo:demo123".
            if (basicUserPassword != null)
                http.DefaultRequestHeaders.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basicUserPassword)));
        }

        public HttpResponseMessage Send(string path, object body, string accept = "application/json")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            request.Headers.Add("Accept", accept);
            // .Result blocks until the response arrives. The body is always serialized as JSON, so
            // new { } sends "{}".
            return http.SendAsync(request).Result;
        }

        /// <summary>POST /json/reply/{name}: the status and the JSON that came back</summary>
        public JObject Reply(string name, object body, HttpStatusCode expected = HttpStatusCode.OK)
        {
            HttpResponseMessage response = Send("json/reply/" + name, body);
            // An unexpected status throws with the status and the raw body, so a failing test
            // shows the server's own message.
            if (response.StatusCode != expected)
                throw new Exception(response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
            return Read(response);
        }

        public static JObject Read(HttpResponseMessage response)
        {
            // This throws if the body is not a JSON object, for example an HTML page.
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}

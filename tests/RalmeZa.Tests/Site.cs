// The site that the README's test command serves, used as a browser would, and its database.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RalmeZa.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Npgsql;
    using Xunit;

    public class Site
    {
        public static readonly string Address = Environment.GetEnvironmentVariable("RALMEZA_URL") ?? "http://127.0.0.1:8080/";
        public static readonly string Database = Environment.GetEnvironmentVariable("RALMEZA_DB") ??
            "Host=127.0.0.1;Port=5432;Database=ralmeza;Username=ralmeza;Password=ralmeza";
        private readonly HttpClient _http;

        public Site()
        {
            // No redirects are followed, so a register answer stays a 302 Found for SignedIn to
            // check. Each Site has its own cookie jar, so two instances act as two separate
            // signed-in users.
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            _http = new HttpClient(handler) { BaseAddress = new Uri(Address) };
        }

        public string UserName { get; private set; }
        public int UserId { get; private set; }

        // a new user, registered and signed in
        public static Site SignedIn()
        {
            var site = new Site();
            // A fresh name on every run keeps reruns against the same database from colliding. It
            // uses the first 12 hex digits of a GUID.
            site.UserName = "user" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var response = site.Form("Account/Register", "userName", site.UserName, "password", "secret");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // The register answer is only a redirect, so the new user's id is read from the
            // database instead.
            site.UserId = Convert.ToInt32(Sql("SELECT id FROM aspnetusers WHERE username = @p0", site.UserName));
            return site;
        }

        public HttpResponseMessage Send(HttpMethod method, string path, HttpContent content = null)
        {
            // This blocks on the task because the tests are synchronous.
            return _http.SendAsync(new HttpRequestMessage(method, path) { Content = content }).Result;
        }

        public HttpResponseMessage Get(string path)
        {
            return Send(HttpMethod.Get, path);
        }

        public HttpResponseMessage Form(string path, params string[] namesAndValues)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // Arguments alternate name, value, name, value. An odd count throws on the last
            // missing value.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                fields.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            }
            return Send(HttpMethod.Post, path, new FormUrlEncodedContent(fields));
        }

        // sends the body as JSON and reads the answer, unwrapping the JSON strings that hold JSON
        public JToken Json(HttpMethod method, string path, object body = null)
        {
            var content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Read(Send(method, path, content));
        }

        public HttpResponseMessage Upload(string path, string content, string tags, params byte[][] images)
        {
            var form = new MultipartFormDataContent { { new StringContent(content), "Content" }, { new StringContent(tags), "Tags" } };
            foreach (byte[] image in images)
            {
                form.Add(new ByteArrayContent(image), "files", "image.png");
            }
            return Send(HttpMethod.Post, path, form);
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public static JToken Read(HttpResponseMessage response)
        {
            string text = Text(response);
            Assert.True(response.IsSuccessStatusCode, text);
            JToken token = JToken.Parse(text);
            try
            {
                // JSON held inside a JSON string is parsed again until the token is no longer a
                // string. A string that does not parse ends the loop and is returned as it is.
                while (token.Type == JTokenType.String)
                {
                    token = JToken.Parse((string)token);
                }
            }
            catch (JsonReaderException)
            {
                // a plain string, or posts joined with '#'
            }
            return token;
        }

        // the PostId of each post in an answer, in order
        public static List<int> PostIds(HttpResponseMessage response)
        {
            // Posts nested in strings keep escaped quotes, as in {\"PostId\":5}. Unescaping them
            // lets the pattern match those posts too.
            return Regex.Matches(Read(response).ToString(Formatting.None).Replace("\\\"", "\""), "\"PostId\":(\\d+)")
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        public static object Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Database))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named p0, p1, … in argument order to match @p0, @p1 in the
                    // SQL.
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                // This returns the first column of the first row, or null when no row comes back.
                return command.ExecuteScalar();
            }
        }

        public static void Like(int userId, int postId)
        {
            // The like is written straight to the database rather than sent through the site.
            Sql("INSERT INTO appreciationmodels (userid, publicationid) VALUES (@p0, @p1)", userId, postId);
        }
    }
}

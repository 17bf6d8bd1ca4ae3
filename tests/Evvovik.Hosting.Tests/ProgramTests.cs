/*
 * Runs end to end against the program started by the shared BackEnd fixture, through its
 * HttpClient. IClassFixture gives every test in the class the same BackEnd instance, so the
 * registered services, the migration lock, the log file and StandInOutput are shared state. The
 * [Collection("program")] attribute puts this class in the same xUnit collection as RuleTests, so
 * their tests never run in parallel. The migration tests call Send to build requests and Read to
 * check success and take the body. The retriever test builds EvvovikHttpDocumentRetriever directly
 * over a fixed list of server URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Evvovik.Configuration.Web.Services;
using Evvovik.Net.Http;
using Evvovik.Registration;
using Xunit;

namespace Evvovik.Hosting.Tests
{
    /// <summary>
    /// The endpoints and the document retriever of the back end, through the started program.
    /// </summary>
    [Collection("program")]
    public class ProgramTests : IClassFixture<BackEnd>
    {
        /// <summary>
        /// The shared fixture: client, folder, token issuer and StandIn server.
        /// </summary>
        private readonly BackEnd _backEnd;

        public ProgramTests(BackEnd backEnd)
        {
            _backEnd = backEnd;
        }

        [Fact]
        public void IsServiceAnswersForRegisteredNameAndFingerprint()
        {
            // Blocks on .Result, so any request failure surfaces as an AggregateException in the
            // test.
            string IsService(string name, string fingerprint) =>
                _backEnd.Client.GetStringAsync($"api/v2/Server/IsService?serviceName={name}&fingerprint={fingerprint}").Result;

            // Only "ConfigurationService" with fingerprint "fp-1" is expected to be registered.
            // The other fingerprint and the lower-case name both return "false", so the name match
            // is case-sensitive.
            Assert.Equal("true", IsService("ConfigurationService", "fp-1"));
            Assert.Equal("false", IsService("ConfigurationService", "fp-2"));
            Assert.Equal("false", IsService("configurationservice", "fp-1"));
            // The first query is expected to have created the SQLite discovery database in the
            // fixture's folder.
            Assert.True(File.Exists(Path.Combine(_backEnd.Folder, "discovery.db")));

            var response = _backEnd.Client.GetAsync("api/v2/Server/IsService?serviceName=a&fingerprint=b").Result;
            // Even for a name that is not registered, the response carries the
            // FromEvvovikServiceActionHeader header with the value "true".
            Assert.Equal("true", response.Headers.GetValues(ServiceClientBase.FromEvvovikServiceActionHeader).Single());
        }

        [Fact]
        public void MigrationLockNeedsTokenWithScopeAndIsLogged()
        {
            // Sending no token, or a malformed one, gives 401. A valid token without the
            // "sironaconfiguration" scope gives 403.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "IsLocked", null, null).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "IsLocked", "not-a-token", null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, "IsLocked", _backEnd.Token("bob", "openid"), null).StatusCode);

            // Only a token that includes the "sironaconfiguration" scope reaches the lock
            // endpoints.
            var token = _backEnd.Token("alice", "openid sironaconfiguration");
            Assert.Equal("false", Read(Send(HttpMethod.Get, "IsLocked", token, null)));
            // The body "false" asks for a lock without force. The response body is the lock id,
            // which is kept for ReleaseLock.
            var first = Read(Send(HttpMethod.Post, "AcquireLock", token, "false"));
            Assert.Equal("true", Read(Send(HttpMethod.Get, "IsLocked", token, null)));
            // A second acquire without force is refused with 409 while the lock is held.
            Assert.Equal(HttpStatusCode.Conflict, Send(HttpMethod.Post, "AcquireLock", token, "false").StatusCode);
            // The body "true" forces the take and returns a new id.
            var second = Read(Send(HttpMethod.Post, "AcquireLock", token, "true"));
            // The forced take voids the first id, so releasing with it gives 409. Only the second
            // id frees the lock.
            Assert.Equal(HttpStatusCode.Conflict, Send(HttpMethod.Post, "ReleaseLock", token, first).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "ReleaseLock", token, second).StatusCode);
            Assert.Equal("false", Read(Send(HttpMethod.Get, "IsLocked", token, null)));

            // The acquire is logged to the file and forwarded to the stand-in, with the user's name.
            for (var attempt = 0; attempt < 50 && !_backEnd.StandInOutput.Contains("User took migration lock by force"); attempt++)
            {
                // Forwarding happens after the response, so the test polls StandInOutput for up to
                // 50 × 100 ms = 5 s before asserting.
                Thread.Sleep(100);
            }
            Assert.Contains("User took migration lock by force", _backEnd.StandInOutput);
            Assert.Contains("alice", _backEnd.StandInOutput);
            // Exactly one file matching backend2*.txt is expected in the logs folder; Single
            // throws otherwise.
            var logFile = Directory.GetFiles(Path.Combine(_backEnd.Folder, "logs"), "backend2*.txt").Single();
            // FileShare.ReadWrite lets the file open while the running program may still hold it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The file entry reads "User took migration lock." while the forwarded entry reads
                // "...by force", so each sink is checked against its own text.
                Assert.Contains("User took migration lock.", reader.ReadToEnd());
            }
        }

        [Fact]
        public void DocumentationDescribesTheApi()
        {
            // The documentation UI page is served under docs/index.html.
            Assert.Contains("swagger-ui", _backEnd.Client.GetStringAsync("docs/index.html").Result);

            // The generated OpenAPI document must carry the title, the summary of IsLocked, both
            // API paths and the bearer security scheme.
            var document = JObject.Parse(_backEnd.Client.GetStringAsync("swagger/v1/swagger.json").Result);
            Assert.Equal("Back end", (string)document["info"]["title"]);
            Assert.Equal("Query whether there is an auto migration running at the moment.", (string)document["paths"]["/api/v2/Migration/IsLocked"]["get"]["summary"]);
            Assert.NotNull(document["paths"]["/api/v2/Server/IsService"]);
            Assert.NotNull(document["security"][0]["bearer"]);
            // The bearer scheme uses a password flow whose token URL ends in connect/token.
            Assert.EndsWith("connect/token", (string)document["components"]["securitySchemes"]["bearer"]["flows"]["password"]["tokenUrl"]);

            // Automatic redirects are turned off, so the raw redirect response and its Location
            // header can be checked. The using block disposes this extra client.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = _backEnd.Client.BaseAddress })
            {
                // Both the root path and api/v2/ redirect to /docs.
                Assert.Equal("/docs", client.GetAsync("").Result.Headers.Location.ToString());
                Assert.Equal("/docs", client.GetAsync("api/v2/").Result.Headers.Location.ToString());
            }
        }

        [Fact]
        public void RetrieverTakesTheFirstServerThatAnswers()
        {
            // Builds a URL on a port from BackEnd.FreePort with no server bound to it, so requests
            // to it fail.
            var down = new Uri($"http://127.0.0.1:{BackEnd.FreePort()}/");
            // Builds a fresh retriever over the given URLs and asks for the MetadataUriPlaceholder
            // document, blocking on the result.
            string Metadata(params Uri[] urls) => new EvvovikHttpDocumentRetriever(NullLogger.Instance, new Servers { Urls = urls }, new DefaultHttpClientFactory())
                .GetDocumentAsync(EvvovikHttpDocumentRetriever.MetadataUriPlaceholder, CancellationToken.None).Result;

            // The unreachable URL comes first; the retriever moves on to StandIn and returns its
            // metadata, which contains jwks_uri.
            Assert.Contains("jwks_uri", Metadata(down, _backEnd.StandIn.BaseAddress));
            // When no server answers, the result is the empty JSON object "{}" and no exception is
            // raised.
            Assert.Equal("{}", Metadata(down));
        }

        /// <summary>
        /// Builds a request to api/v2/Migration/{action}. It adds the bearer header only when a
        /// token is given and a UTF-8 JSON body only when a body is given, so tests can leave out
        /// either one.
        /// </summary>
        private HttpResponseMessage Send(HttpMethod method, string action, string token, string body)
        {
            var request = new HttpRequestMessage(method, "api/v2/Migration/" + action);
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            return _backEnd.Client.SendAsync(request).Result;
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws on any non-2xx status, so a refused lock call fails the
        /// test here and not on a content comparison.
        /// </summary>
        private static string Read(HttpResponseMessage response) => response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Returns exactly the URLs set on it, in order, so the retriever test controls which
        /// servers are tried.
        /// </summary>
        private class Servers : IAuthenticationServerDiscovery
        {
            public Uri[] Urls { get; set; }

            public Task<IEnumerable<Uri>> GetUrls(CancellationToken cancellationToken) => Task.FromResult<IEnumerable<Uri>>(Urls);
        }
    }
}

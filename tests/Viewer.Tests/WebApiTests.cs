/*
 * Tests the Rex web API client against a local HTTP listener, and also checks the file cache, the
 * token's licence items and credential encryption. LoopbackApi answers every request on a free
 * local port and records each raw URL, so tests can compare the exact query strings the client
 * builds. Tokens are HS256 JWTs signed with a fixed test secret. Engine.Reset, Engine.Frame and
 * Engine.RunUntil step frames so the client's asynchronous requests finish while a test waits.
 * Each test instance gets its own temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Assets.USecurity;
using JWT.Algorithms;
using JWT.Builder;
using Newtonsoft.Json;
using PelteRel.Rex.Web;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    [Collection("Engine")]
    public class WebApiTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance. xUnit creates a new instance for each test, so caches never
        /// share a folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "webapi-" + Guid.NewGuid());

        public void Dispose()
        {
            // Deletes recursively, and does nothing for tests that never created the folder.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // The package's HS256 (the app's vendored copy has the same name).
        private static readonly IJwtAlgorithm Hs256 = (IJwtAlgorithm)Activator.CreateInstance(
            typeof(JwtBuilder).Assembly.GetType("JWT.Algorithms.HMACSHA256Algorithm"));

        /// <summary>
        /// license_items is an empty array when positionProjectFile is null, and otherwise holds
        /// one item whose valueBoolean is the flag. The authorities array is passed as given.
        /// </summary>
        private static string Token(bool? positionProjectFile, params string[] authorities) =>
            new JwtBuilder().WithAlgorithm(Hs256).WithSecret("test")
                .AddClaim("user_id", "u1").AddClaim("authorities", authorities)
                .AddClaim("complex_authorities", new { license_items = positionProjectFile == null
                    ? new object[0] : new object[] { new { key = "positionProjectFile", valueBoolean = positionProjectFile } } })
                .Encode();

        /// <summary>Answers the token request with a token and every other request with a user; keeps the URLs asked for.</summary>
        private sealed class LoopbackApi : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Filled by the listener task and read by the test thread, so both sides lock it.
            /// </summary>
            public readonly List<string> Urls = new List<string>();
            /// <summary>
            /// FreePort picks the port. The listener prefix is this URL plus a trailing slash,
            /// which HttpListener requires.
            /// </summary>
            public readonly string BaseUrl = "http://127.0.0.1:" + Player.FreePort();

            public LoopbackApi(string accessToken)
            {
                listener.Prefixes.Add(BaseUrl + "/");
                listener.Start();
                Task.Run(async () =>
                {
                    // Serves one request at a time until Dispose closes the listener.
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        // RawUrl keeps the query string as sent, so any percent-encoding would
                        // show up in the list.
                        lock (Urls) Urls.Add(context.Request.RawUrl);
                        // Only the token path gets token JSON, with a one-hour expiry. Every other
                        // path gets the same user JSON.
                        var body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/oauth/token"
                            ? JsonConvert.SerializeObject(new { access_token = accessToken, expires_in = 3600, user_id = "u1" })
                            : "{\"firstName\":\"Ada\",\"userId\":\"u1\"}");
                        context.Response.ContentType = "application/json";
                        try
                        {
                            context.Response.OutputStream.Write(body);
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            // The client went away (a cancelled request).
                        }
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        [Fact]
        public void SignInThenListSearchesFillEveryUrlPlaceholder()
        {
            Engine.Reset();
            // The token carries authority ROLE_USER and no licence items.
            using var server = new LoopbackApi(Token(null, "ROLE_USER"));
            var api = new RexWebApiV2(server.BaseUrl);
            // Waits up to 10 seconds for the client's connection checker to reach the listener.
            Assert.True(Engine.RunUntil(() => api.ConnectionChecker.IsConnected, 10f));

            RexUserDetailsV2 user = null;
            var code = RexApiResponseCode.NotFinishedYet;
            api.UserLogin("ada", "secret", (request, details) => { code = request.ResponseCode; user = details; });
            Assert.True(Engine.RunUntil(() => code != RexApiResponseCode.NotFinishedYet, 10f));
            Assert.Equal(RexApiResponseCode.OK, code);
            Assert.Equal("Ada", user.FirstName);

            int answered = 0;
            // Owned | WriteShared must map to isOwnedBy=true, isReadSharedTo=false and
            // isWriteSharedTo=true, and Created with Descending to sort=dateCreated,desc, as the
            // first expected URL shows.
            api.GetProjectList(RexSearchFilter.Owned | RexSearchFilter.WriteShared, RexSearchSortField.Created,
                RexSearchSortMode.Descending, (request, list) => answered++);
            api.GetModelList(RexSearchFilter.ReadShared, RexSearchSortField.LastUpdated, RexSearchSortMode.Ascending,
                (request, list) => answered++);
            // The overload without a filter is expected to send all three flags as true and
            // sort=name,asc.
            api.GetProjectList((request, list) => answered++);
            Assert.True(Engine.RunUntil(() => answered == 3, 10f));
            lock (server.Urls)
            {
                Assert.Contains("/rex-gateway/api/v2/projects/search/findAllFiltered?user=u1&size=20&isOwnedBy=true&isReadSharedTo=false&isWriteSharedTo=true&sort=dateCreated,desc", server.Urls);
                Assert.Contains("/rex-gateway/api/v2/models/search/findAllFiltered?user=u1&size=20&isOwnedBy=false&isReadSharedTo=true&isWriteSharedTo=false&sort=lastUpdated,asc", server.Urls);
                Assert.Contains("/rex-gateway/api/v2/projects/search/findAllFiltered?user=u1&size=20&isOwnedBy=true&isReadSharedTo=true&isWriteSharedTo=true&sort=name,asc", server.Urls);
                // The comma in the sort value and all other values must be sent without
                // percent-encoding.
                Assert.DoesNotContain(server.Urls, url => url.Contains("%"));
            }
        }

        [Fact]
        public void CancelledRequestsReportOnceAndAFailedRefreshSignsOut()
        {
            Engine.Reset();
            var exceptions = new List<string>();
            // Collects only exception log entries. The handler is removed in finally so later
            // tests are not affected.
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
            Application.logMessageReceived += onLog;
            try
            {
                using var server = new LoopbackApi(Token(null, "ROLE_USER"));
                var api = new RexWebApiV2(server.BaseUrl);
                Assert.True(Engine.RunUntil(() => api.ConnectionChecker.IsConnected, 10f));

                // A sign-in cancelled while it is sent, then a request cancelled while it is polled.
                int results = 0;
                var login = api.UserLogin("ada", "secret", (request, details) => results++);
                // One frame lets the sign-in start before it is cancelled.
                Engine.Frame();
                login.Cancel();
                Engine.RunFor(0.5f);
                // The cancelled call reports exactly once, and running another half second adds no
                // second callback.
                Assert.Equal(1, results);
                api.UserLogin("ada", "secret", (request, details) => results++);
                // An uncancelled sign-in still works afterwards and reports once more.
                Assert.True(Engine.RunUntil(() => results == 2, 10f));
                var get = api.GetUserDetails((request, details) => results++);
                Engine.Frame();
                get.Cancel();
                Engine.RunFor(0.5f);
                // A user-details request cancelled after one frame behaves the same way: the count
                // rises by exactly one.
                Assert.Equal(3, results);

                // A request timeout as long as the token's life makes each token due for a refresh
                // at once; the API going away makes the refresh fail.
                api.RequestTimeout = 3600;
                api.UserLogin("ada", "secret", (request, details) => { });
                // More than three token requests shows that refreshes keep happening after the
                // sign-in.
                Assert.True(Engine.RunUntil(() => { lock (server.Urls) return server.Urls.FindAll(url => url == "/oauth/token").Count > 3; }, 10f));
                // With the listener closed, the next refresh cannot reach the API.
                server.Dispose();
                Assert.True(Engine.RunUntil(() => !api.IsLoggedIn, 10f));
                // Neither the cancellations nor the failed refresh may log an exception.
                Assert.Empty(exceptions);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }

        [Fact]
        public void ResourcesNeedSignInAndComeFromTheJsonCacheOffline()
        {
            Engine.Reset();
            // Nothing listens on this free port, so the client ends up offline.
            var api = new RexWebApiV2("http://127.0.0.1:" + Player.FreePort());
            string url = api.RexBaseUrl + "/rex-gateway/api/v2/projects/7";
            var code = RexApiResponseCode.NotFinishedYet;
            api.GetRexResource<RexProjectV2>(url, (request, project) => code = request.ResponseCode);
            // Checked right after the call: without sign-in, the callback runs at once with
            // NotLoggedIn.
            Assert.Equal(RexApiResponseCode.NotLoggedIn, code);

            Assert.True(Engine.RunUntil(() => api.ConnectionChecker.CurrentStatus == RexConnectionChecker.Status.Offline, 10f));
            api.SetupJsonFileCaching(dir, true);
            // Stored under the plain resource URL.
            api.JsonFileCache.StoreFileText(url, "{\"name\":\"Cached\"}");
            RexProjectV2 cached = null;
            // The {?projection} template suffix is expected not to affect the cache lookup, so the
            // stored entry is found while offline.
            api.GetRexResource<RexProjectV2>(url + "{?projection}", (request, project) => { code = request.ResponseCode; cached = project; });
            Assert.Equal(RexApiResponseCode.OK, code);
            Assert.Equal("Cached", cached.Name);
            // projects/78 has no cached entry, so offline the request fails with NoConnection.
            api.GetRexResource<RexProjectV2>(url + "8", (request, project) => code = request.ResponseCode);
            Assert.Equal(RexApiResponseCode.NoConnection, code);
        }

        [Fact]
        public void FileCacheStoresLoadsDropsOldestOverTheLimitAndClears()
        {
            // The limit is in MB, and the size check below counts 1024 × 1024 bytes per MB, so
            // 1/1024 MB is 1024 bytes. The JSON cache sits in a subfolder with a limit of 0.
            var cache = new FileCache(1f / 1024f, dir);
            var json = new FileCache(0, Path.Combine(dir, "json"));
            json.StoreFileText("j", "{}");
            cache.StoreFileBytes("http://a", new byte[600]);
            // Short pauses give each entry a later store time, so their age order is clear.
            Thread.Sleep(20);
            cache.StoreFileText("http://b", new string('b', 300));
            Assert.True(cache.IsFileCached("http://a"));
            Assert.Equal(600, cache.LoadFileBytes("http://a").Length);
            Thread.Sleep(20);
            cache.StoreFileText("http://c", "c");
            // 600 + 300 + 1 = 901 bytes, still under the 1024-byte limit.
            Assert.Equal(901f / 1024f / 1024f, cache.TotalCachedFileSizeMB, 6);
            // 500 more makes 1401 bytes, over the limit, so the oldest entry, a (600 bytes), is
            // dropped, leaving 801. a was read after b was stored, so reading does not make an
            // entry newer.
            cache.StoreFileBytes("http://d", new byte[500]);
            Assert.False(cache.IsFileCached("http://a"));
            Assert.Equal(new string('b', 300), cache.LoadFileText("http://b"));
            Assert.True(cache.IsFileCached("http://d"));

            // Clearing empties this cache but leaves the JSON cache in its subfolder, whose entry
            // survived despite a limit of 0.
            cache.ClearCache();
            Assert.False(cache.IsFileCached("http://b"));
            Assert.Equal(0f, cache.TotalCachedFileSizeMB);
            Assert.Equal("{}", json.LoadFileText("j"));
        }

        [Fact]
        public void LicenceItemsOfTheTokenDecideSavingTheFileTransform()
        {
            // Saving is allowed only with a positionProjectFile item set to true or with the
            // ROLE_ADMIN authority. No item, or an item set to false, denies it.
            Assert.False(new RexAccessTokenV2 { AccessToken = Token(null, "ROLE_USER") }.CanSaveFileTransform);
            Assert.False(new RexAccessTokenV2 { AccessToken = Token(false, "ROLE_USER") }.CanSaveFileTransform);
            Assert.True(new RexAccessTokenV2 { AccessToken = Token(true, "ROLE_USER") }.CanSaveFileTransform);
            Assert.True(new RexAccessTokenV2 { AccessToken = Token(null, "ROLE_ADMIN") }.CanSaveFileTransform);
        }

        [Fact]
        public void SavedCredentialsRoundTripOnlyWithTheirPassword()
        {
            // The key passed to AES is the MD5 hex string of the password, checked against a fixed
            // value.
            string password = Md5.ComputeHash("secret");
            Assert.Equal("5eb65d433a752f20d1da4eb86c784c8a", password);
            string saved = AES.Encrypt("ada@example.com", password);
            // The saved text must not reveal the plain value and must decrypt only with the same
            // key. A different key throws a CryptographicException or a subclass of it.
            Assert.DoesNotContain("ada", saved);
            Assert.Equal("ada@example.com", AES.Decrypt(saved, password));
            Assert.ThrowsAny<CryptographicException>(() => AES.Decrypt(saved, Md5.ComputeHash("other")));
        }
    }
}

/*
 * Tests that HttpPatchLoader limits parallel downloads, retries failures, and reports each URL
 * once. It also tests that a null context is rejected.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace Cytera.Manimal.Steamboat.Tests
{
    public class PatchLoaderTests
    {
        [Fact]
        public void PatchesLoadAtMostTwoAtOnceAndFailuresReportTries()
        {
            // Each answer is delayed 300 ms so requests overlap, and "/missing" gets a 404.
            using (var server = new TestServer(path => path == "/missing" ? (404, "") : (200, "content of " + path), 300))
            using (var loader = new HttpPatchLoader(new SynchronizationContext(), 2, TimeSpan.FromSeconds(10), 1))
            {
                var results = new ConcurrentDictionary<string, string>();
                var done = new CountdownEvent(5);
                loader.PatchLoaded += (url, content) => { results[url] = content; done.Signal(); };
                loader.PatchFailed += (url, error, tries) => { results[url] = error + " / " + tries; done.Signal(); };
                foreach (var path in new[] { "p1", "p2", "missing", "p3", "p4" })
                {
                    loader.Load(server.Url + path);
                }
                // Five URLs are queued, so five signals are needed.
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                foreach (var path in new[] { "p1", "p2", "p3", "p4" })
                {
                    Assert.Equal("content of /" + path, results[server.Url + path]);
                }
                Assert.Equal("HTTP status 404 / 2", results[server.Url + "missing"]);
                // Four patches succeed on the first try and "missing" is tried twice, giving 4 + 2
                // = 6 requests. Two is the highest number open at once, matching the limit.
                Assert.Equal(6, server.Requests);
                Assert.Equal(2, server.MaxOpen);
            }
        }

        [Fact]
        public void LoaderNeedsContext()
        {
            Assert.Throws<ArgumentNullException>(() => new HttpPatchLoader(null, 1, TimeSpan.FromSeconds(1), 0));
        }
    }
}

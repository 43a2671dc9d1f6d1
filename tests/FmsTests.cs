/*
 * Tests the FMS end to end against a local TestServer. They cover passthrough names, manifest
 * parsing, retry counts, the order of build errors, and timeouts. LoadResult turns either callback
 * into a string, so each test compares one value.
 */
using System;
using System.Threading;
using Xunit;

namespace Cytera.Manimal.Steamboat.Tests
{
    public class FmsTests
    {
        private static Fms Build(string url, int retryLimit, int timeoutSeconds = 30)
        {
            var config = new FmsConfig { Mode = FmsMode.VersionedFile, ManifestUrl = url, RetryLimit = retryLimit, TimeoutSeconds = timeoutSeconds };
            return HttpFmsBuilder.From(config).SynchronizationContext(new SynchronizationContext()).Build();
        }

        /// <summary>
        /// The result is "loaded" or "error / tries", and the test fails if neither callback
        /// arrives within 10 seconds.
        /// </summary>
        private static string LoadResult(Fms fms)
        {
            var result = new System.Threading.Tasks.TaskCompletionSource<string>();
            fms.Load(() => result.SetResult("loaded"), (error, tries) => result.SetResult(error + " / " + tries));
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)));
            return result.Task.Result;
        }

        [Fact]
        public void PassthroughFmsThroughBaseBuilderKeepsNames()
        {
            // The builder has no manifest URL here, and the test expects every name to come back
            // unchanged.
            FmsBuilder builder = HttpFmsBuilder.NewBuilder();
            var fms = builder.SynchronizationContext(new SynchronizationContext()).Build();
            Assert.Equal("loaded", LoadResult(fms));
            Assert.Equal("a.txt", fms.GetFileName("a.txt"));
        }

        [Fact]
        public void VersionedFmsMapsListedNamesOnly()
        {
            // The manifest mixes CRLF and LF line ends, and one line has no '='. That line is
            // skipped, so its text maps to itself.
            using (var server = new TestServer(path => (200, "a.txt=a.1.txt\r\nno separator\nb.txt=b.2.txt\n")))
            {
                var fms = Build(server.Url + "manifest.txt", 0);
                Assert.Equal("loaded", LoadResult(fms));
                Assert.Equal("a.1.txt", fms.GetFileName("a.txt"));
                Assert.Equal("b.2.txt", fms.GetFileName("b.txt"));
                Assert.Equal("no separator", fms.GetFileName("no separator"));
            }
        }

        [Fact]
        public void FailingManifestIsRetriedThenReported()
        {
            using (var server = new TestServer(path => (500, "down")))
            {
                // RetryLimit 2 means one try plus two retries, so both the report and the server
                // count show 3.
                Assert.Equal("HTTP status 500 / 3", LoadResult(Build(server.Url, 2)));
                Assert.Equal(3, server.Requests);
            }
        }

        [Fact]
        public void BuildReportsConfigurationBeforeMissingContext()
        {
            // Both builds are missing the context, yet the missing ManifestUrl is the error
            // reported first.
            var noUrl = HttpFmsBuilder.From(new FmsConfig { Mode = FmsMode.VersionedFile });
            Assert.Contains("ManifestUrl", Assert.Throws<InvalidOperationException>(() => noUrl.Build()).Message);
            Assert.Contains("SynchronizationContext", Assert.Throws<InvalidOperationException>(() => HttpFmsBuilder.NewBuilder().Build()).Message);
        }

        [Fact]
        public void TimeoutIsReportedAndDisposeSilencesRunningRequests()
        {
            // A delay of Timeout.Infinite means the server never answers.
            using (var server = new TestServer(path => (200, ""), Timeout.Infinite))
            {
                var callbacks = 0;
                var fms = Build(server.Url, 0, 1);
                fms.Load(() => callbacks++, (error, tries) => callbacks++);
                var patches = new HttpPatchLoader(new SynchronizationContext(), 1, TimeSpan.FromSeconds(1), 0);
                patches.PatchLoaded += (url, content) => callbacks++;
                patches.PatchFailed += (url, error, tries) => callbacks++;
                patches.Load(server.Url);
                // Both are disposed while their requests still hang, and the test expects none of
                // the four callbacks to fire.
                fms.Dispose();
                patches.Dispose();

                Assert.Equal("Timed out after 1000 ms. / 1", LoadResult(Build(server.Url, 0, 1)));
                // Sleeping past the one-second timeout gives any late callback time to increment
                // the counter before it is checked.
                Thread.Sleep(TimeSpan.FromSeconds(2));
                Assert.Equal(0, callbacks);
            }
        }
    }
}

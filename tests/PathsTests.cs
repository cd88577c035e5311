/*
 * Each test runs a module through ModuleRunner under one edge condition and checks what the run
 * reports: failing attempts, an unreachable host, an empty address, a throwing handler, zero
 * attempts, Stop during a run, two worker threads and proxies. Bing builds the module most proxy
 * tests share, handing its attempts count and proxy addresses to a ProxyProvider.
 */
using System;
using System.Linq;
using System.Threading;
using Checker.Models;
using Checker.SE.Bing;
using Checker.SE.Bing.Models;
using Checker.Service.Serpstat;
using Checker.Services.Ahrefs;
using Checker.Services.Ahrefs.Models;
using Checker.Site.HtmlAnalysis.Models;
using Checker.Site.Server.Models;
using Checker.Site.Whois;
using Xunit;

namespace Checker.Tests
{
    /// <summary>
    /// The paths the jobs rest on: failed attempts, empty addresses, stopping, threads and proxies.
    /// </summary>
    public class PathsTests
    {
        private static BingService Bing(int attempts, params string[] proxies)
        {
            var bing = new BingService("bing", new[] { "e7d5352a" });
            bing.Initialize(1, 0, attempts, new ProxyProvider(proxies));
            return bing;
        }

        private static string[] Addresses(int count)
        {
            return Enumerable.Range(1, count).Select(i => "http://8.8.8." + i + "/").ToArray();
        }

        [Fact]
        public void NotFoundIsInvalidAfterTheSetNumberOfAttempts()
        {
            using (var proxy = new CountingProxy())
            {
                var result = ModuleRunner.Single<BingData>(Bing(3, proxy.Address), new[] { "e7d5352a" }, "http://example.com/");

                Assert.False(result.ISVALID);
                // Every request reaches the CountingProxy and gets 404, so three attempts make
                // exactly three requests and the result ends invalid.
                Assert.Equal(3, proxy.Requests);
            }
        }

        [Fact]
        public void UnreachableHostIsInvalid()
        {
            var html = new Checker.Site.HtmlAnalysis.HtmlAnalysis("html", null, false, "*");
            html.Initialize(1, 0, 5000, 2);

            // .invalid is a top-level domain reserved never to resolve, so every attempt fails;
            // the result still arrives, keyed by the module's name.
            var result = ModuleRunner.Single<HtmlAnalysisData>(html, new[] { "1bfc70f1" }, "http://unreachable.invalid/");

            Assert.False(result.ISVALID);
            Assert.Equal("html", result.KEY);
        }

        [Fact]
        public void EmptyAddressStillGetsItsResult()
        {
            var whois = new WhoIs("whois");
            whois.Initialize(1, 0, 1);

            // An empty address still yields one result, invalid, carrying the ID 0 of its
            // position.
            var result = ModuleRunner.Single<WhoIsData>(whois, new string[0], "");

            Assert.False(result.ISVALID);
            Assert.Equal(0, result.ID);
        }

        [Fact]
        public void FinishedIsRaisedWhenAWorkerThrows()
        {
            // A result handler that throws ends the worker on the first address
            var serpstat = new SerpstatService("serpstat", new[] { "49b75f0a" }, "demo", "g_us");
            serpstat.Initialize(1, 0, 1);
            // This handler is added before ModuleRunner's, and a multicast delegate stops at the
            // first exception, so no result reaches the runner's list, yet Finished must still be
            // raised.
            serpstat.NewResult += result => { throw new InvalidOperationException(); };

            Assert.Empty(ModuleRunner.Run(serpstat, new[] { "49b75f0a" }, "http://example.com/", "http://example.org/"));
        }

        [Fact]
        public void NoAttemptsGiveEachAddressAnEmptyResult()
        {
            var serpstat = new SerpstatService("serpstat", new[] { "49b75f0a" }, "demo", "g_us");
            // With zero attempts each address still gets a result, IDs 0 and 1, none of them
            // valid.
            serpstat.Initialize(1, 0, 0);

            var results = ModuleRunner.Run(serpstat, new[] { "49b75f0a" }, "http://example.com/", "http://example.org/");

            Assert.Equal(new[] { 0, 1 }, results.Select(r => r.ID));
            Assert.All(results, r => Assert.False(r.ISVALID));
        }

        [Fact]
        public void StopEndsTheRunBeforeTheQueueIsDone()
        {
            var server = new Checker.Site.Server.Server("server");
            server.Initialize(1, 50, 1);
            // The first StartWorking calls Stop, so only the address already started yields a
            // result out of ten.
            server.StartWorking += (url, key) => server.Stop();

            var results = ModuleRunner.Run(server, new string[0], Addresses(10));

            Assert.Single(results);
        }

        [Fact]
        public void TwoThreadsShareTheQueueWithoutLosingOrRepeatingAnAddress()
        {
            var server = new Checker.Site.Server.Server("server");
            server.Initialize(2, 10, 1);
            var threads = new System.Collections.Concurrent.ConcurrentDictionary<int, bool>();
            server.StartWorking += (url, key) => threads[Thread.CurrentThread.ManagedThreadId] = true;

            var results = ModuleRunner.Run(server, new string[0], Addresses(20)).Cast<ServerData>().ToList();

            Assert.Equal(Enumerable.Range(0, 20), results.Select(r => r.ID));
            Assert.Equal(Addresses(20).Select(a => a.Substring(7).TrimEnd('/')), results.Select(r => r.IP));
            Assert.Equal(2, threads.Count);
        }

        [Fact]
        public void RequestsGoThroughTheProxyHandedOut()
        {
            Assert.True(ModuleRunner.Single<BingData>(Bing(1, "127.0.0.1:80"), new[] { "e7d5352a" }, "http://example.com/").ISVALID);
            Assert.False(ModuleRunner.Single<BingData>(Bing(1, "127.0.0.1:9"), new[] { "e7d5352a" }, "http://example.com/").ISVALID);
        }

        [Fact]
        public void AhrefsRequestsGoThroughTheProxyHandedOut()
        {
            var ahrefs = new AhrefsService("ahrefs", new[] { "aba8a25e" }, "demo", MODE.DOMAIN);
            ahrefs.Initialize(1, 0, 1, new ProxyProvider(new[] { "127.0.0.1:9" }));

            // A proxy at port 9 makes the result invalid here too, so Ahrefs requests also go
            // through the ProxyProvider.
            Assert.False(ModuleRunner.Single<AhrefsData>(ahrefs, new[] { "aba8a25e" }, "http://example.com/").ISVALID);
        }
    }
}

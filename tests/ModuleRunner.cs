/*
 * Run subscribes to a module's NewResult and Finished events, starts it with one UrlAnalysis per
 * address, blocks until Finished and returns the collected results; Single wraps it for one
 * address. CountingProxy is a loopback HTTP proxy that answers 404 and counts requests, for tests
 * that need every attempt to fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Xunit;

namespace Checker.Tests
{
    /// <summary>
    /// Runs a module as Program does: NewResult and Finished subscribed, Start, wait for Finished.
    /// </summary>
    internal static class ModuleRunner
    {
        public static List<IResult> Run(IAnalysis module, string[] parameters, params string[] urls)
        {
            var results = new List<IResult>();
            var finished = new ManualResetEvent(false);
            // Results can arrive from several worker threads at once, so each add is locked.
            module.NewResult += result => { lock (results) results.Add(result); };
            module.Finished += () => finished.Set();

            module.Start(urls.Select((url, index) => new UrlAnalysis { ID = index, Url = url, Parameters = parameters }).ToArray());

            // A module that never raises Finished fails the test after 60 seconds instead of
            // hanging it.
            Assert.True(finished.WaitOne(TimeSpan.FromSeconds(60)), "Finished was not raised");
            // Workers may report out of order; sorting by ID lines the results up with the urls
            // passed.
            return results.OrderBy(r => r.ID).ToList();
        }

        public static T Single<T>(IAnalysis module, string[] parameters, string url) where T : IResult
        {
            var results = Run(module, parameters, url);
            Assert.Single(results);
            return Assert.IsType<T>(results[0]);
        }
    }

    /// <summary>
    /// A local HTTP proxy that answers every request with 404 and counts them.
    /// </summary>
    internal sealed class CountingProxy : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Address reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private int _requests;

        public CountingProxy()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = _listener.AcceptTcpClient())
                        {
                            var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                            // Reads header lines up to the empty line that ends the head, then
                            // counts the request.
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            Interlocked.Increment(ref _requests);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            client.GetStream().Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public string Address => "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;

        public int Requests => _requests;

        /// <summary>
        /// Stopping the listener makes AcceptTcpClient throw, and the empty catch turns that into
        /// the end of the thread.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }
}

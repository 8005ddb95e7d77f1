/*
 * Drives the static ApiCallRecordBusiness through its public calls against call-count servers on
 * one local prefix, then reads each server's Received list to see what arrived. A test starts
 * servers with StartServer, feeds records, calls Shutdown and filters Received by customer name
 * under its lock. Every test ends in Shutdown inside finally, so the static worker is stopped even
 * when an assert fails, and Dispose stops the servers the test started so the port is free for the
 * next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using CallCountServer;
using Newtonsoft.Json.Linq;
using Torvoza.ApiBusiness;
using Xunit;

namespace Torvoza.Tests
{
    /// <summary>
    /// Runs each job through ApiCallRecordBusiness against the call-count server's stand-in on
    /// App.config's ServerUrl; the library's state is static, so all tests stay in this class.
    /// </summary>
    public class ApiCallRecordBusinessTests : IDisposable
    {
        private const string Prefix = "http://127.0.0.1:8086/";
        private const string DesKey = "t3stKey8";

        /// <summary>
        /// Keeps customer names apart from records saved by an earlier run.
        /// </summary>
        private static readonly string Run = DateTime.Now.Ticks.ToString();

        /// <summary>
        /// Servers started by this test instance; xUnit makes one instance per test, so Dispose
        /// only stops that test's servers.
        /// </summary>
        private readonly List<Server> servers = new List<Server>();

        public void Dispose()
        {
            servers.ForEach(s => s.Stop());
        }

        [Fact]
        public void AddRecoredMergesSameCallsIntoOneRecord()
        {
            Server server = StartServer(DesKey);
            try
            {
                Record("merge", "api1");
                // Read after the first record; the later Assert.Same expects further records to
                // reuse this thread, not start another.
                Thread worker = Worker();
                Record("merge", "api1");
                Record("merge", "api2");
                Assert.True(worker.IsBackground);
                Assert.Same(worker, Worker());
                Shutdown();
                // The worker is expected to end within five seconds of DisposedBefore.
                Assert.True(worker.Join(5000));

                List<JObject> taken = Taken(server, "merge");
                Assert.Equal(2, taken.Count);
                // Two api1 calls from one customer are expected as a single record with
                // callapicount 2, and api2 as its own record with 1.
                Assert.Equal(2, (int)taken.Single(r => (string)r["apiname"] == "api1")["callapicount"]);
                Assert.Equal(1, (int)taken.Single(r => (string)r["apiname"] == "api2")["callapicount"]);
            }
            finally
            {
                Shutdown();
            }
        }

        [Fact]
        public void AddRecoredAsyncReachesServer()
        {
            Server server = StartServer(DesKey);
            try
            {
                ApiCallRecordBusiness.AddRecoredAsync(Fields("async", "api1"));
                Shutdown();

                Assert.Single(Taken(server, "async"));
            }
            finally
            {
                Shutdown();
            }
        }

        [Fact]
        public void WorkerSendsPendingRecordsEveryInterval()
        {
            Server server = StartServer(DesKey);
            try
            {
                Record("interval", "api1");

                // The server hands out an interval of one minute, so 75 seconds leaves room for
                // one send after it.
                Assert.True(WaitFor(() => Taken(server, "interval").Count == 1, 75));
            }
            finally
            {
                Shutdown();
            }
        }

        [Fact]
        public void UnreachableServerSavesRecordsAndNextStartResendsThem()
        {
            try
            {
                // No server is listening here, so this record cannot be sent at Shutdown and must
                // be kept for a later start.
                Record("saved", "api1");
                Shutdown();

                Server server = StartServer(DesKey);
                Record("restart", "api1");

                // The ten-second wait is far under the one-minute interval, so "saved" arriving
                // shows it was sent at start, while "restart" is still pending.
                Assert.True(WaitFor(() => Taken(server, "saved").Count == 1, 10));
                Assert.Empty(Taken(server, "restart"));
            }
            finally
            {
                Shutdown();
            }
        }

        [Fact]
        public void SavedRecordsTakenBackWhileServerIsDownAreSentOnce()
        {
            try
            {
                Record("once", "api1");
                Shutdown();
                // Takes the saved "once" record back while the server is down; the test expects it
                // to reach the server one time only, not be sent twice later.
                Record("down", "api1");
                Thread.Sleep(2000);
                Server server = StartServer(DesKey);
                Shutdown();
                Record("next", "api1");
                Shutdown();

                Assert.Single(Taken(server, "once"));
            }
            finally
            {
                Shutdown();
            }
        }

        [Fact]
        public void ShortListIsIgnoredAndNothingOfItIsSent()
        {
            Server server = StartServer(DesKey);
            try
            {
                // Only four of the five fields are passed.
                ApiCallRecordBusiness.AddRecored(Fields("short", "api1").Take(4).ToList());
                Record("full", "api1");
                Shutdown();

                Assert.Single(Taken(server, "full"));
                Assert.Empty(Taken(server, "short"));
            }
            finally
            {
                Shutdown();
            }
        }

        [Fact]
        public void RejectedRecordsAreSavedAndResent()
        {
            try
            {
                // A server with another key cannot decrypt the body and answers code 1, which the
                // library must treat as a failed send.
                Server rejecting = StartServer("otherKey");
                Record("rejected", "api1");
                Shutdown();
                rejecting.Stop();

                Server server = StartServer(DesKey);
                Record("accepted", "api1");

                Assert.True(WaitFor(() => Taken(server, "rejected").Count == 1, 10));
            }
            finally
            {
                Shutdown();
            }
        }

        private Server StartServer(string desKey)
        {
            // The 1 is the interval in minutes that TestTheConnection returns.
            Server server = new Server(Prefix, desKey, 1);
            server.Start();
            servers.Add(server);
            return server;
        }

        private static List<string> Fields(string customer, string api)
        {
            return new List<string> { customer + Run, "seller", "platform", api, "Linux" };
        }

        private static void Record(string customer, string api)
        {
            ApiCallRecordBusiness.AddRecored(Fields(customer, api));
        }

        private static Thread Worker()
        {
            // Reads the private static field by name; renaming it in the library makes this return
            // null and breaks Worker.
            return (Thread)typeof(ApiCallRecordBusiness).GetField("recordThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static List<JObject> Taken(Server server, string customer)
        {
            lock (server.Received)
            {
                // Matches the Run suffix that Fields added, so records from earlier runs are left
                // out.
                return server.Received.Where(r => (string)r["customername"] == customer + Run).ToList();
            }
        }

        /// <summary>
        /// DisposedBefore aborts the worker; aborted inside an HTTP call, it keeps one of the
        /// two connections to the server, so its calls are given time to end, as in a host
        /// that runs a while.
        /// </summary>
        private static void Shutdown()
        {
            Thread.Sleep(2000);
            ApiCallRecordBusiness.DisposedBefore();
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before the timeout, so it counts as met if true on the last
            // poll; polls come every 250 ms.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(250);
            }
            return true;
        }
    }
}

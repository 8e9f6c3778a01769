/*
 * Runs SwitchioCloudEcrApi against FakeCloudEcr, a local HTTP listener that answers each step from
 * a route table and logs every request. Each test sets the answers its job needs, runs one job and
 * then checks the returned result, the exact order of steps in the log and selected request bodies
 * or headers. The log is read after the job ends through Paths and Body, which copy it under a
 * lock because the fake serves on a background task. The tests cover sale, refund, Z and X
 * reports, terminal status, a refused payment, an HTTP error, cancellation and a status wait that
 * runs out of time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.Services.DALVARIO.SwitchIo;
using Xunit;

namespace Pos_dk.Tests
{
    // The cloud card terminal: each job authenticates, allocates the terminal, runs its steps and
    // releases the terminal, all as JSON POSTs to the cloud ECR API (here a fake on 127.0.0.1).
    public class SwitchioCloudEcrApiTests
    {
        /// <summary>
        /// Sent as currencyCode inside the payment's amount object.
        /// </summary>
        private const int Dkk = 208;

        /// <summary>
        /// The 30-second limit makes a test fail rather than hang if the client keeps polling
        /// forever.
        /// </summary>
        [Fact(Timeout = 30000)]
        public async Task RunSaleAsync_PaysPollsTheTerminalsTransactionUntilFinishedConfirmsAndReleases()
        {
            // The first status call sees ++polls = 1 and answers WaitForCard, and the second sees
            // 2 and answers Finished, so the client has to poll exactly twice.
            int polls = 0;
            using (var ecr = new FakeCloudEcr
            {
                ["payment"] = b => new { apiRc = 0, isStarted = true, transactionId = "ecr-777" },
                ["status"] = b => new { transactionId = (string)b["transactionId"], status = ++polls < 2 ? "WaitForCard" : "Finished" },
                ["result"] = b => new { apiRc = 0, transactionId = (string)b["transactionId"], responseCode = "OK", amount = 125.50m, isConfirmNeeded = true },
                ["confirm"] = b => new { transactionId = (string)b["transactionId"], isConfirmed = true },
            })
            {
                var statuses = new List<string>();
                // The amount 12550 is sent as given, while the fake's result reports 125.50;
                // statuses.Add receives each polled status in turn.
                SwitchioCloudEcrResult result = await ecr.Api.RunSaleAsync(12550, Dkk, "sale-42", statuses.Add);

                Assert.Equal("OK", result.ResponseCode);
                Assert.Equal(new[] { "WaitForCard", "Finished" }, statuses);
                // Confirm appears only because the result said isConfirmNeeded, and release comes
                // last, after every other step.
                Assert.Equal(new[] { "authenticate", "allocate", "payment", "status", "status", "result", "confirm", "release" }, ecr.Paths);
                JObject payment = ecr.Body("payment");
                Assert.Equal("sec-1", (string)payment["secureString"]);
                // The nested amount object carries the caller's sale id, not the terminal's
                // transaction id.
                Assert.Equal(new JObject { ["transactionId"] = "sale-42", ["amount"] = 12550, ["currencyCode"] = Dkk }, payment["amount"]);
                // The result step uses the terminal's id taken from the payment answer.
                Assert.Equal("ecr-777", (string)ecr.Body("result")["transactionId"]);
                Assert.True((bool)ecr.Body("confirm")["confirm"]);
                // Only the authenticate call uses Basic username:password; every later call
                // carries the token the authenticate answer returned.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("pos:pw")), ecr.Requests[0].Authorization);
                Assert.All(ecr.Requests.Skip(1), r => Assert.Equal("Bearer tok-1", r.Authorization));
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunRefundAsync_StartsARefundAndConfirmsNothingTheTerminalDidNotAskFor()
        {
            // The refund answer echoes the caller's id back, and the result sets isConfirmNeeded
            // to false, so no confirm step may follow.
            using (var ecr = new FakeCloudEcr
            {
                ["refund"] = b => new { apiRc = 0, isStarted = true, transactionId = (string)b["amount"]["transactionId"] },
                ["status"] = b => new { status = "Finished" },
                ["result"] = b => new { transactionId = (string)b["transactionId"], transactionType = "Refund", responseCode = "OK", isConfirmNeeded = false },
            })
            {
                SwitchioCloudEcrResult result = await ecr.Api.RunRefundAsync(5000, Dkk, "refund-7");

                Assert.Equal("Refund", result.TransactionType);
                Assert.Equal(new[] { "authenticate", "allocate", "refund", "status", "result", "release" }, ecr.Paths);
                // The refund body nests the amount the same way a payment does.
                Assert.Equal(5000, (int)ecr.Body("refund")["amount"]["amount"]);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunZReportAsync_ClosesTheBatchAndReturnsItsTotals()
        {
            // The closing answer echoes the id sent under "closing", and the result step must
            // reuse it, here "z-1".
            using (var ecr = new FakeCloudEcr
            {
                ["closing"] = b => new { isStarted = true, transactionId = (string)b["closing"]["transactionId"] },
                ["status"] = b => new { status = "Finished" },
                ["result"] = b => new { batchTotals = new { batchNumber = 12, debitsCount = 3, debitsAmount = 45000, creditsCount = 1, creditsAmount = 5000 } },
            })
            {
                SwitchioCloudEcrResult result = await ecr.Api.RunZReportAsync("z-1");

                Assert.Equal(new[] { 12, 3, 1 }, new[] { result.BatchTotals.BatchNumber, result.BatchTotals.DebitsCount, result.BatchTotals.CreditsCount });
                Assert.Equal(45000, result.BatchTotals.DebitsAmount);
                Assert.Equal(new[] { "authenticate", "allocate", "closing", "status", "result", "release" }, ecr.Paths);
                Assert.Equal("z-1", (string)ecr.Body("result")["transactionId"]);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunXReportAsync_SumsTheStoredTransactionsBySaleRefundAndAdjustment()
        {
            // The X report reads the stored transactions only, with no status or result step.
            // Sales match "Sale" and "SALE" alike, giving 2 for 12550; the "Closing" entry counts
            // only toward the total of 5. The net is 12550 − 3000 + 100 = 9650, so adjustments are
            // added.
            using (var ecr = new FakeCloudEcr
            {
                ["transactions"] = b => new object[]
                {
                    new { transactionType = "Sale", amount = 10000 },
                    new { transactionType = "SALE", amount = 2550 },
                    new { transactionType = "Refund", amount = 3000 },
                    new { transactionType = "Adjustment", amount = 100 },
                    new { transactionType = "Closing", amount = 0 },
                },
            })
            {
                SwitchioCloudEcrXReportTotals totals = await ecr.Api.RunXReportAsync();

                Assert.Equal(new[] { 5, 2, 1, 1 }, new[] { totals.TotalCount, totals.SalesCount, totals.RefundCount, totals.AdjustCount });
                Assert.Equal(new long[] { 12550, 3000, 100, 9650 }, new[] { totals.SalesAmount, totals.RefundAmount, totals.AdjustAmount, totals.NetAmount });
                Assert.Equal(new[] { "authenticate", "allocate", "transactions", "release" }, ecr.Paths);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunTerminalStatusAsync_AsksTheTerminalIfItIsOnline()
        {
            // The route reflects the checkOnline flag from the request, so IsOnline = 1 proves
            // that true was sent.
            using (var ecr = new FakeCloudEcr
            {
                ["terminal"] = b => new { terminalId = "T1", isOnline = (bool)b["checkOnline"] ? 1 : 0, onlineStatus = "ONLINE" },
            })
            {
                SwitchioCloudEcrTerminalStatus status = await ecr.Api.RunTerminalStatusAsync(true);

                Assert.Equal(1, status.IsOnline);
                Assert.Equal(new[] { "authenticate", "allocate", "terminal", "release" }, ecr.Paths);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunSaleAsync_PaymentTheTerminalDidNotStartThrowsAndStillReleasesTheTerminal()
        {
            // A non-zero apiRc with isStarted false must stop the job at payment, with no status
            // polling.
            using (var ecr = new FakeCloudEcr
            {
                ["payment"] = b => new { apiRc = 12, apiMessage = "Terminal busy", isStarted = false },
            })
            {
                var ex = await Assert.ThrowsAsync<SwitchioCloudEcrException>(() => ecr.Api.RunSaleAsync(100, Dkk));

                Assert.Equal("payment", ex.Step);
                Assert.Contains("Terminal busy", ex.Message);
                // Release is still sent after the payment step failed.
                Assert.Equal(new[] { "authenticate", "allocate", "payment", "release" }, ecr.Paths);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunSaleAsync_HttpErrorBecomesAnExceptionNamingTheStepStatusTraceAndBody()
        {
            // This answer is sent as HTTP 401 with an X-Trace-ID header and raw body text.
            using (var ecr = new FakeCloudEcr
            {
                ["authenticate"] = b => new FakeCloudEcr.Error(401, "trace-9", "{\"apiRc\":401,\"apiMessage\":\"Bad credentials\"}"),
            })
            {
                var ex = await Assert.ThrowsAsync<SwitchioCloudEcrException>(() => ecr.Api.RunSaleAsync(100, Dkk));

                Assert.Equal("authenticate", ex.Step);
                Assert.Equal(401, ex.StatusCode);
                Assert.Contains("X-Trace-ID=trace-9", ex.Message);
                Assert.Contains("Bad credentials", ex.Message);
                // Nothing follows the failed authenticate: no allocate and no release.
                Assert.Equal(new[] { "authenticate" }, ecr.Paths);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task RunSaleAsync_CancelWhileWaitingForTheCardCancelsTheTransactionAndReleases()
        {
            // The status callback cancels the token on the first poll, while the terminal still
            // says WaitForCard.
            using (var cts = new CancellationTokenSource())
            using (var ecr = new FakeCloudEcr
            {
                ["payment"] = b => new { isStarted = true, transactionId = "ecr-5" },
                ["status"] = b => new { status = "WaitForCard" },
                ["cancel"] = b => new { apiRc = 0 },
            })
            {
                // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(
                    () => ecr.Api.RunSaleAsync(100, Dkk, null, status => cts.Cancel(), cts.Token));

                // After cancellation the client sends cancel and then release before the exception
                // reaches the caller.
                Assert.Equal(new[] { "authenticate", "allocate", "payment", "status", "cancel", "release" }, ecr.Paths);
                // Cancel names the terminal's transaction id from the payment answer.
                Assert.Equal("ecr-5", (string)ecr.Body("cancel")["transactionId"]);
            }
        }

        [Fact(Timeout = 30000)]
        public async Task WaitForFinishedAsync_TransactionNotFinishedInTimeCancelsItAndThrows()
        {
            using (var ecr = new FakeCloudEcr
            {
                ["status"] = b => new { status = "WaitForCard" },
                ["cancel"] = b => new { apiRc = 0 },
            })
            {
                // The wait is called directly with the token, secure string and terminal id that a
                // job would hold. Because status never leaves WaitForCard, the call can only end
                // through its time limit.
                await Assert.ThrowsAsync<TimeoutException>(() => ecr.Api.WaitForFinishedAsync(
                    "tok-1", "sec-1", "ecr-6", TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(100)));

                // Cancel is the final request, sent after the last status poll.
                Assert.Equal("cancel", ecr.Paths.Last());
                Assert.Equal("ecr-6", (string)ecr.Body("cancel")["transactionId"]);
            }
        }

        /// <summary>
        /// The cloud ECR API as the client uses it: POST {base}/{step} with a JSON body; authenticate
        /// gives a token, allocate a secure string, release frees the terminal. Other steps are
        /// answered by the routes the test sets; an <see cref="Error"/> answer is sent as an HTTP
        /// error. <see cref="Api"/> is the client pointed at it.
        /// </summary>
        private sealed class FakeCloudEcr : IDisposable
        {
            /// <summary>
            /// An answer of this type is sent as an HTTP error: its status code, an optional
            /// X-Trace-ID header, and its body text as is instead of serialized JSON.
            /// </summary>
            public sealed class Error
            {
                public Error(int status, string traceId, string body) { Status = status; TraceId = traceId; Body = body; }
                public int Status { get; }
                public string TraceId { get; }
                public string Body { get; }
            }

            private readonly HttpListener _listener;
            /// <summary>
            /// These defaults hold for every test; the indexer runs after this initializer, so a
            /// test can override any of them.
            /// </summary>
            private readonly Dictionary<string, Func<JObject, object>> _routes = new Dictionary<string, Func<JObject, object>>
            {
                ["authenticate"] = b => new { apiRc = 0, token = "tok-1" },
                ["allocate"] = b => new { apiRc = 0, secureString = "sec-1" },
                ["release"] = b => new { apiRc = 0 },
            };
            /// <summary>
            /// Each entry holds the path's last segment, the Authorization header and the parsed
            /// body; the serve loop writes it and the test reads it, both under a lock on the list.
            /// </summary>
            private readonly List<(string Path, string Authorization, JObject Body)> _requests = new List<(string, string, JObject)>();

            public FakeCloudEcr()
            {
                string baseUrl;
                // Up to five tries; on the fifth failure the filter is false and the
                // HttpListenerException leaves the constructor.
                for (int attempt = 1; ; attempt++)
                {
                    // A free loopback port; another process may take it before the listener does.
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    // Binding port 0 lets the OS choose a free port, which is read and released at
                    // once.
                    probe.Start();
                    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    baseUrl = $"http://127.0.0.1:{port}/ecr/";
                    _listener = new HttpListener();
                    _listener.Prefixes.Add(baseUrl);
                    // Break leaves with a started listener; a failed one is closed before the next
                    // try makes a new instance.
                    try { _listener.Start(); break; }
                    catch (HttpListenerException) when (attempt < 5) { _listener.Close(); }
                }
                // The serve loop is not awaited and runs until Dispose closes the listener.
                Task.Run(ServeAsync);

                byte[] pfx;
                // The client certificate is read from an embedded resource and handed to the
                // client as bytes.
                using (var stream = typeof(FakeCloudEcr).Assembly.GetManifestResourceStream("cloud-ecr-client.pfx"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    pfx = memory.ToArray();
                }
                Api = new SwitchioCloudEcrApi(new SwitchioCloudEcrSettings
                {
                    BaseUrl = baseUrl,
                    Username = "pos",
                    Password = "pw",
                    Network = "net-1",
                    TerminalId = "T1",
                    Secret = "s3cret",
                    CashRegisterId = "1",
                    ClientCertificatePfxBytes = pfx,
                    ClientCertificatePfxPassword = "test"
                });
            }

            public SwitchioCloudEcrApi Api { get; }

            /// <summary>The answer to a step, set before the test's first call.</summary>
            public Func<JObject, object> this[string path]
            {
                set { _routes[path] = value; }
            }

            /// <summary>
            /// Returns a copy, so callers can enumerate it while the serve loop keeps adding.
            /// </summary>
            public List<(string Path, string Authorization, JObject Body)> Requests
            {
                get { lock (_requests) return _requests.ToList(); }
            }

            /// <summary>
            /// Paths are in arrival order, which the tests compare step by step.
            /// </summary>
            public string[] Paths => Requests.Select(r => r.Path).ToArray();

            /// <summary>
            /// Returns the body of the last request to that path; Last throws if there was none.
            /// </summary>
            public JObject Body(string path) => Requests.Last(r => r.Path == path).Body;

            /// <summary>
            /// Handles one request at a time, so the log order matches the order the client made
            /// its calls.
            /// </summary>
            private async Task ServeAsync()
            {
                while (true)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener this wait throws, and returning ends the
                    // loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }

                    // For example "/ecr/payment" gives "payment".
                    string path = context.Request.Url.AbsolutePath.Substring(context.Request.Url.AbsolutePath.LastIndexOf('/') + 1);
                    string text;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        text = await reader.ReadToEndAsync();
                    // Every request must carry a JSON object body.
                    JObject body = JObject.Parse(text);
                    // Logging before answering means a step that gets an error still shows in
                    // Paths, as the 401 test expects.
                    lock (_requests) _requests.Add((path, context.Request.Headers["Authorization"], body));

                    // A step with no route gets 404 and "{}".
                    object answer = _routes.TryGetValue(path, out var route) ? route(body) : new Error(404, null, "{}");
                    var error = answer as Error;
                    context.Response.StatusCode = error?.Status ?? 200;
                    if (error?.TraceId != null) context.Response.Headers["X-Trace-ID"] = error.TraceId;
                    context.Response.ContentType = "application/json";
                    // An Error sends its raw text; any other answer, an object or an array, is
                    // serialized with Json.NET.
                    byte[] bytes = Encoding.UTF8.GetBytes(error?.Body ?? JsonConvert.SerializeObject(answer));
                    context.Response.ContentLength64 = bytes.Length;
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                    // Closing ends the response so the client's call can complete.
                    context.Response.Close();
                }
            }

            /// <summary>
            /// The client is disposed before the listener closes, and closing the listener also
            /// ends the serve loop.
            /// </summary>
            public void Dispose()
            {
                Api.Dispose();
                _listener.Close();
            }
        }
    }
}

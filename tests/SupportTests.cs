using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    // Job 8: digests, protobuf, PEM, polling, the HTTP listener and the queued logger.
    public class SupportTests
    {
        [Fact]
        public void DigestsMatchKnownValues()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", CPLLCSHA1.computeHex("abc"));

            // Every padding case (one or two final blocks, whole blocks), and keys past the block size.
            for (int n = 0; n <= 130; n++)
            {
                var data = Enumerable.Range(0, n).Select(i => (byte)(i * 7 + n)).ToArray();
                Assert.Equal(MD5.HashData(data), CPLLCMD5.compute(data));
                Assert.Equal(SHA1.HashData(data), CPLLCSHA1.compute(data));
                Assert.Equal(HMACSHA1.HashData(data, data.Reverse().ToArray()), CPLLCSHA1.hmac(data, data.Reverse().ToArray()));
            }
            var part = Encoding.ASCII.GetBytes("0123456789");
            Assert.Equal(MD5.HashData(part.AsSpan(3, 5)), CPLLCMD5.compute(part, 3, 5));
            Assert.Equal(SHA1.HashData(part.AsSpan(3, 5)), CPLLCSHA1.compute(part, 3, 5));
            Assert.Throws<ArgumentException>(() => CPLLCMD5.compute(part, 8, 3));
            Assert.Throws<ArgumentException>(() => CPLLCSHA1.compute(part, -1, 3));
        }

        [Fact]
        public void ProtobufWrittenIsReadBack()
        {
            var inner = new SOLNOTECProtoWriter().text(1, "in").integer(2, -5);
            var bytes = new SOLNOTECProtoWriter()
                .number(1, 300).integer(2, -1).flag(3, true).single(4, 1.5f).text(5, "héllo")
                .message(6, inner).message(6, new SOLNOTECProtoWriter().text(1, "two"))
                .bytes(7, new byte[] { 0xAC, 0x02, 0x05 }).number(8, 1).number(8, 2)
                .toArray();
            var p = new SOLNOTECProto(bytes);
            Assert.Equal(300UL, p.number(1));
            Assert.Equal(-1, p.integer(2));
            Assert.True(p.flag(3));
            Assert.Equal(1.5f, p.single(4));
            Assert.Equal("héllo", p.text(5));
            Assert.Equal(2, p.count(6));
            Assert.Equal("two", p.message(6).text(1));
            Assert.Equal(new[] { "in", "two" }, p.messages(6).Select(m => m.text(1)));
            Assert.Equal(-5, p.messages(6)[0].integer(2));
            Assert.Equal(new ulong[] { 300, 5 }, p.numbers(7));
            Assert.Equal(new ulong[] { 1, 2 }, p.numbers(8));
            Assert.False(p.has(9));
            Assert.Equal("", p.text(9));
            Assert.Empty(p.message(9).fields);

            // Truncated or invalid input is refused.
            Assert.Null(SOLNOTECProto.tryParse(bytes.Take(bytes.Length - 1).ToArray()));
            Assert.Null(SOLNOTECProto.tryParse(new byte[] { 0x00, 0x01 }));
            Assert.Null(SOLNOTECProto.tryParse(new byte[] { 0x0B }));
        }

        [Fact]
        public void PemCertificateAndKeyBecomeX509()
        {
            using (var rsa = RSA.Create(2048))
            {
                var req = new CertificateRequest("CN=SOLNOTEC test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (var self = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
                {
                    var certPem = self.ExportCertificatePem();
                    var data = Encoding.ASCII.GetBytes("sign me");
                    foreach (var keyPem in new[] { rsa.ExportRSAPrivateKeyPem(), rsa.ExportPkcs8PrivateKeyPem() })
                    {
                        using (var x = SOLNOTECPem.certificate(certPem, keyPem))
                        using (var key = x.GetRSAPrivateKey())
                        {
                            Assert.True(x.HasPrivateKey);
                            Assert.Equal(self.Thumbprint, x.Thumbprint);
                            Assert.True(rsa.VerifyData(data, key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                        }

                        // Where the host's native helper is missing, this runtime takes combine().
                        var combine = typeof(SOLNOTECPem).GetMethod("combine", BindingFlags.NonPublic | BindingFlags.Static);
                        using (var x = (X509Certificate2)combine.Invoke(null, new object[] { SOLNOTECPem.der(certPem, "CERTIFICATE"), SOLNOTECPem.rsaKey(keyPem), null }))
                        {
                            Assert.True(x.HasPrivateKey);
                        }
                    }

                    // A missing or malformed block gives null after onException.
                    var seen = new List<Exception>();
                    Assert.Null(SOLNOTECPem.certificate(certPem, "no key here", null, (m, e) => seen.Add(e)));
                    Assert.Null(SOLNOTECPem.certificate(certPem, "-----BEGIN PRIVATE KEY-----\nAgEA\n-----END PRIVATE KEY-----", null, (m, e) => seen.Add(e)));
                    Assert.All(seen, e => Assert.IsType<FormatException>(e));
                    Assert.Equal(2, seen.Count);
                }
            }
        }

        [Fact]
        public void PollingBacksOffAfterFailures()
        {
            var intervals = new List<int>();
            using (var poll = new SOLNOTECPolling())
            {
                poll.onConsole = s => { if (s.StartsWith("reschedule(")) intervals.Add(int.Parse(s.Substring(11).TrimEnd(')'))); };
                poll.Start(10);                     // raised to minimum 30
                for (int i = 0; i < 6; i++) poll.Failed();
                poll.Succeeded();
                Assert.Equal(new[] { 30, 60, 120, 240, 300, 30 }, intervals);

                // Stopping the base interval while failures are pending keeps retrying.
                intervals.Clear();
                poll.Failed(); poll.Failed();
                poll.Start(0);
                Assert.Equal(new[] { 60, 60 }, intervals);
                poll.Succeeded();
                Assert.Equal(0, intervals.Last());

                // An interval above backoffMaximum never grows.
                intervals.Clear();
                poll.Start(600); poll.Failed(); poll.Failed(); poll.Failed();
                Assert.Equal(new[] { 600 }, intervals);
            }
        }

        [Fact]
        public void PollingRunsOnTimedout()
        {
            int queued = 0, direct = 0;
            using (var now = new SOLNOTECPolling { onTimedout = () => Interlocked.Increment(ref queued) })
            using (var tick = new SOLNOTECPolling { lowPriority = false, minimum = 1, onTimedout = () => Interlocked.Increment(ref direct) })
            {
                now.PollNow();                      // not started: nothing
                now.Start(300);
                now.PollNow();
                tick.Start(1);
                TestDriver.waitFor(() => Volatile.Read(ref queued) == 1 && Volatile.Read(ref direct) >= 2, "a queued and two direct polls");
                tick.Stop();
                var after = Volatile.Read(ref direct);
                Thread.Sleep(1500);
                Assert.InRange(Volatile.Read(ref direct), after, after + 1);
            }
        }

        [Fact]
        public void HttpListenerHandsOnUrlAndBody()
        {
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            var prefix = "http://127.0.0.1:" + port + "/";
            var bodies = new BlockingCollection<string>();
            var urls = new BlockingCollection<string>();
            using (var cws = new SOLNOTECHttpCws { RemoveCRLF = true, onReceived = bodies.Add, onUrl = urls.Add })
            using (var http = new HttpClient())
            {
                Assert.True(cws.Link(prefix));
                Assert.True(cws.IsListening);
                var reply = http.PostAsync(prefix + "cmd?x=1", new StringContent("a\r\nb")).Result;
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                Assert.True(urls.TryTake(out var url, 5000));
                Assert.Equal("cmd?x=1", url);
                Assert.True(bodies.TryTake(out var body, 5000));
                Assert.Equal("a  b", body);

                // A second listener on the same prefix is refused. (With the hidden message texts
                // empty, every listener error counts as such a conflict.)
                bool duplicate = false;
                using (var other = new SOLNOTECHttpCws { onDuplicate = () => duplicate = true })
                    Assert.False(other.Link(prefix));
                Assert.True(duplicate);

                cws.UnLink();
                Assert.False(cws.IsListening);
                Assert.ThrowsAny<Exception>(() => http.GetAsync(prefix).Result);
            }
        }

        [Fact]
        public void LoggerQueuesMessagesToDisplay()
        {
            var lines = new BlockingCollection<string>();
            var log = new SOLNOTECLogger { displayMessage = lines.Add };
            log.Log("before start");
            log.Start();
            log.Start();
            for (int i = 0; i < 50; i++) log.Log("line " + i);
            for (int i = 0; i < 50; i++)
            {
                Assert.True(lines.TryTake(out var line, 5000));
                Assert.Equal("line " + i, line);
            }
            log.Stop();
            log.Log("after stop");
            Assert.Empty(lines);
        }
    }
}

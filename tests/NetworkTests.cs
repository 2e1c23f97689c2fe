/*
 * Checks the network part of a scan: whether the forum answers, using a local HTTP listener, the
 * Wi-Fi values read from the sample PC, and the point rules for the network score. ForumUpThenDown
 * runs two full scans in order, the first while the listener answers and the second after it is
 * disposed, so the same Score helper can compare them. Score picks the network entry out of the
 * score list by its name.
 */
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Norvotra.PcCheck.Tests
{
    // 论坛地址取自测试的 App.config（http://localhost:8080/），测试自己起停本地服务
    public class NetworkTests
    {
        [Fact]
        public void ForumUpThenDown()
        {
            ScanResult up;
            using (HttpListener forum = new HttpListener())
            {
                forum.Prefixes.Add("http://localhost:8080/");
                forum.Start();
                // Answers each request with 200 on a pool thread; once the using block disposes
                // the listener, GetContext throws and the empty catch ends the loop.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try { while (true) { HttpListenerContext c = forum.GetContext(); c.Response.StatusCode = 200; c.Response.Close(); } }
                    catch { }
                });
                // quick is false, so the network probes actually run against the listener.
                up = Sample.Scan(false, false);
            }
            Assert.Equal(200, up.Network.HttpStatus);
            Assert.True(up.Network.HttpTtfb >= 0 && up.Network.DnsMs >= 0 && up.Network.LatencyForum >= 0 && up.Network.LatencyDns >= 0);
            Assert.Equal(0, up.Network.Loss);
            Assert.DoesNotContain(up.Findings, f => f.Title.StartsWith("论坛"));

            // The listener is gone here, so the forum request fails: status 0, a non-empty error,
            // and the unreachable finding sorted first.
            ScanResult down = Sample.Scan(false, false);
            Assert.Equal(0, down.Network.HttpStatus);
            Assert.NotEqual("", down.Network.HttpError);
            Assert.Equal("论坛无法访问", down.Findings[0].Title);
            Assert.True(Score(down) < Score(up));
        }

        [Fact]
        public void NetworkPageReadsWifiFromNetsh()
        {
            ScanResult r = Sample.Scan();
            Assert.Equal(new[] { "连接概况", "论坛连通性", "网络延迟", "Wi-Fi / 代理" }, r.Page("network").Sections.Select(s => s.Title));
            Assert.Equal("QingSong-5G", r.Network.Ssid);
            Assert.Equal(86, r.Network.WifiSignal);
            Assert.Equal(new[] { "处理器", "内存", "硬盘", "显卡", "系统", "网络", "安全" }, r.Scores.Select(s => s.Name));
            // 快速体检跳过的探测不算失败
            Assert.Equal(10, Score(r));
        }

        [Fact]
        public void NetworkPointRules()
        {
            // With Online false the result is 0 even with perfect values. The same values online
            // give the full 10, a 503 with 120 ms latency and 25 loss drops to 4, and a connection
            // error alone still earns 2.
            Assert.Equal(0, Scanner.NetworkPoints(new NetworkSummary { HttpStatus = 200, LatencyForum = 5, Loss = 0, DnsMs = 3 }));
            Assert.Equal(10, Scanner.NetworkPoints(new NetworkSummary { Online = true, HttpStatus = 200, LatencyForum = 5, Loss = 0, DnsMs = 3 }));
            Assert.Equal(4, Scanner.NetworkPoints(new NetworkSummary { Online = true, HttpStatus = 503, LatencyForum = 120, Loss = 25, DnsMs = 30 }));
            Assert.Equal(2, Scanner.NetworkPoints(new NetworkSummary { Online = true, HttpError = "无法连接到远程服务器" }));
        }

        static int Score(ScanResult r)
        {
            return r.Scores.First(s => s.Name == "网络").Score;
        }
    }
}

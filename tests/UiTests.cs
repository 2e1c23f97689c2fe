/*
 * Drives the real MainForm and Report to check navigation, page layout, report text and JSON, the
 * share card image, and the sensitive-data rescan. Private state is read by field name with Field
 * and private methods are run with Call, so renaming those members breaks these tests. The
 * sensitive test toggles the report page's checkbox and pumps the message loop with WaitForScan
 * until _scanning is false.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

namespace Norvotra.PcCheck.Tests
{
    // 界面与报告：走程序自己的 MainForm / Report
    public class UiTests
    {
        [Fact]
        public void StartPageFallsBackToOverviewAndSidebarNavigates()
        {
            // An unknown start page name falls back to overview.
            using (MainForm f = new MainForm("nope", false, false))
            {
                Assert.Equal("overview", Field<string>(f, "_current"));
                NavButton nav = Field<Dictionary<string, NavButton>>(f, "_navs")["security"];
                // OnClick is protected, so it is invoked by reflection to simulate a sidebar click
                // without a visible window.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(nav, new object[] { System.EventArgs.Empty });
                Assert.Equal("security", Field<string>(f, "_current"));
                Assert.True(nav.Selected);
            }
        }

        [Fact]
        public void HardwarePageShowsCardsInOrder()
        {
            ScanResult r = Sample.Scan();
            using (MainForm f = new MainForm("hardware", false, false))
            {
                // Fills the data pages with a given scan instead of waiting for the form's own
                // scan.
                Call(f, "RebuildDataPages", r);
                PageView pv = Field<Dictionary<string, PageView>>(f, "_dataPages")["hardware"];
                Assert.Equal("硬件配置", pv.TitleLabel.Text);
                Assert.Equal(new[] { "处理器", "内存", "显卡", "硬盘", "显示器", "电池", "主板 / BIOS", "声卡 / 网卡", "说明" }, CardTitles(pv));
            }
        }

        [Fact]
        public void ReportTextAndJsonHoldTheScan()
        {
            ScanResult r = Sample.Scan();
            Assert.Contains("【总评】" + r.TotalScore + " / 100　评级 " + r.Grade, r.ReportText);
            Assert.Contains("▌显卡", r.ReportText);
            Assert.Contains("NVIDIA GeForce RTX 3060", r.ReportText);
            Dictionary<string, object> json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(r.ReportJson);
            // JavaScriptSerializer returns whole numbers as int, so the boxed value equals
            // TotalScore directly.
            Assert.Equal(r.TotalScore, json["TotalScore"]);
            Assert.Equal(r.CpuName, json["CpuName"]);
            Assert.Equal(r.Scores.Count, ((object[])json["Scores"]).Length);
            // The report text itself is kept out of the JSON.
            Assert.False(json.ContainsKey("ReportText"));
        }

        [Fact]
        public void ShareCardIsAPng()
        {
            string path = Path.Combine(Path.GetTempPath(), "pccheck-card-test.png");
            Report.SaveShareCard(Sample.Scan(), path);
            using (Bitmap b = new Bitmap(path))
            {
                Assert.Equal(640, b.Width);
                // A pixel near the top center must be strongly red, which marks the header band.
                Color header = b.GetPixel(320, 10);
                Assert.True(header.R > 100 && header.G < 40);
            }
            File.Delete(path);
        }

        [Fact]
        public void SensitiveCheckRescansShowingThenMaskingSerialsMacAndIp()
        {
            System.Environment.SetEnvironmentVariable("WMI_DATA", Path.Combine(Sample.Dir, "wmi.ini"));
            using (MainForm f = new MainForm("report", false, false))
            {
                CheckBox box = Field<ReportPage>(f, "_reportPage").Controls.OfType<CheckBox>().First();
                // Checking the box starts a rescan with sensitive values shown; unchecking it
                // starts a masked rescan.
                box.Checked = true;
                ScanResult shown = WaitForScan(f);
                box.Checked = false;
                ScanResult masked = WaitForScan(f);
                Assert.True(shown.Sensitive && !masked.Sensitive);
                foreach (string secret in new[] { "S64DNL0T512345A", "04:42:1A:5C:3E:7B", shown.Network.LocalIp })
                {
                    Assert.Contains(secret, shown.ReportText);
                    Assert.DoesNotContain(secret, masked.ReportText);
                    Assert.DoesNotContain(secret, masked.ReportJson);
                }
                // The masked text holds the masked IP in place of the raw one.
                Assert.Contains(Scanner.Mask(shown.Network.LocalIp, false), masked.ReportText);
            }
        }

        static ScanResult WaitForScan(MainForm f)
        {
            System.DateTime end = System.DateTime.Now.AddSeconds(60);
            // DoEvents runs queued UI work; the loop gives up after 60 seconds and returns
            // whatever result is stored.
            do Application.DoEvents(); while (Field<bool>(f, "_scanning") && System.DateTime.Now < end);
            return Field<ScanResult>(f, "_result");
        }

        static string[] CardTitles(Control page)
        {
            // Cards are ordered by vertical position, and each title is taken from the card's
            // first Label.
            return page.Controls.OfType<CardView>().OrderBy(c => c.Top)
                .Select(c => c.Controls.OfType<Label>().First().Text).ToArray();
        }

        static void Call(object o, string method, params object[] args)
        {
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }
    }
}

/*
 * Checks the system and security pages built from the sample PC, then changes single inputs to
 * reach the other branches. Registry inputs are changed with Sample.WithRegistry, nested so that
 * several values are overridden at once and each one is restored on the way out. WMI inputs are
 * changed by text replacement on the sample ini before ScanWith. Two tests end by confirming that
 * the untouched sample no longer shows the induced finding, and the point rule test feeds
 * hand-built ScanResult objects to SystemPoints and SecurityPoints.
 */
using System;
using System.Linq;
using Xunit;

namespace Norvotra.PcCheck.Tests
{
    public class SystemSecurityTests
    {
        /// <summary>
        /// The trailing backslash lets a profile key name be appended directly.
        /// </summary>
        const string Firewall = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\";

        [Fact]
        public void SystemPageComesFromTheSamplePc()
        {
            ScanResult r = Sample.Scan();
            Assert.Equal(new[] { "操作系统", "运行库 / 游戏组件", "固件与虚拟化", "系统状态" }, r.Page("system").Sections.Select(s => s.Title));
            Assert.Equal("Microsoft Windows 11 专业版", r.OsName);
            Assert.Equal("23H2 (22631.2861)", r.OsBuild);
            Assert.Equal("2023-01-15", r.InstallDate);
            Assert.True(r.Activated && r.Net48 && r.VcRuntime && r.Dx12 && r.PendingReboot && r.TpmPresent);
            Assert.Equal("TPM 2.0 已启用", r.TpmText);
            Assert.Equal("平衡", r.PowerPlan);
            // The expected value is the whole number of days from the sample's last update to now,
            // truncated by the int cast.
            Assert.Equal((int)(DateTime.Now - new DateTime(2026, 11, 20)).TotalDays, r.LastUpdateDays);
            // The system entry is out of 10 and must equal SystemPoints applied to the same
            // result.
            Assert.Contains(r.Scores, s => s.Name == "系统" && s.Max == 10 && s.Score == Scanner.SystemPoints(r));
            Assert.Contains("运行库 / 游戏组件", r.ReportText);
            Assert.Contains("\"Net48\":true", r.ReportJson);
        }

        [Fact]
        public void SecurityPageComesFromTheSamplePc()
        {
            ScanResult r = Sample.Scan();
            Assert.Equal(new[] { "杀毒 / 防火墙", "系统防护" }, r.Page("security").Sections.Select(s => s.Title));
            Assert.True(r.DefenderOn && r.DefenderUpdated && !r.ThirdPartyAv && r.FirewallOn && !r.FirewallPartial);
            Assert.True(r.UacOn && r.SecureBootOn && r.BitLockerKnown && !r.BitLockerOn);
            Assert.Equal("Windows Defender", r.AntivirusText);
            Assert.Equal("安全", r.Scores.Last().Name);
            // The unmodified sample scores 5 for security.
            Assert.Equal(5, r.Scores.Last().Score);
        }

        [Fact]
        public void FirewallAllOnPartialOrOff()
        {
            // Turning off only the public profile makes the firewall partial rather than off.
            Sample.WithRegistry(Firewall + "PublicProfile", "EnableFirewall", 0, () =>
            {
                ScanResult partial = Sample.Scan();
                Assert.True(partial.FirewallPartial && !partial.FirewallOn);
                Assert.Contains(partial.Findings, f => f.Title == "防火墙部分关闭" && f.Severity == ItemStatus.Warning);
                // With all three profiles off, the finding becomes Bad and the security score
                // drops from 5 to 4.
                Sample.WithRegistry(Firewall + "DomainProfile", "EnableFirewall", 0, () =>
                    Sample.WithRegistry(Firewall + "StandardProfile", "EnableFirewall", 0, () =>
                    {
                        ScanResult off = Sample.Scan();
                        Assert.False(off.FirewallPartial || off.FirewallOn);
                        Assert.Contains(off.Findings, f => f.Title == "防火墙已关闭" && f.Severity == ItemStatus.Bad);
                        Assert.Equal(4, off.Scores.Last().Score);
                    }));
            });
            // Runs after every override has been restored, so the firewall findings are gone
            // again.
            Assert.DoesNotContain(Sample.Scan().Findings, f => f.Title.StartsWith("防火墙"));
        }

        [Fact]
        public void DefenderThirdPartyOrNoAntivirus()
        {
            // Real-time protection is off in both cases below.
            string defenderOff = Sample.Ini.Replace("RealTimeProtectionEnabled=True", "RealTimeProtectionEnabled=False");
            // Changes the built-in entry's product state and adds a second antivirus entry, so
            // that product's name becomes the antivirus text and no missing-antivirus finding
            // appears.
            ScanResult third = Sample.ScanWith(defenderOff.Replace("displayName=Windows Defender\nproductState=397568",
                "displayName=Windows Defender\nproductState=393472\n\n[AntiVirusProduct]\ndisplayName=火绒安全软件\nproductState=266240"));
            Assert.True(third.ThirdPartyAv && !third.DefenderOn);
            Assert.Equal("火绒安全软件", third.AntivirusText);
            Assert.DoesNotContain(third.Findings, f => f.Title == "没有开启杀毒软件");

            // Only the product state changes, leaving no active antivirus: that finding comes
            // first and security falls to 3.
            ScanResult none = Sample.ScanWith(defenderOff.Replace("productState=397568", "productState=393472"));
            Assert.False(none.ThirdPartyAv || none.DefenderOn);
            Assert.Equal("没有开启杀毒软件", none.Findings[0].Title);
            Assert.Equal(3, none.Scores.Last().Score);
        }

        [Fact]
        public void RuntimesPresentOrMissing()
        {
            // These two values make both Net48 and VcRuntime false, and a single finding names
            // both.
            Sample.WithRegistry(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 461808, () =>
                Sample.WithRegistry(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Installed", 0, () =>
                {
                    ScanResult r = Sample.Scan();
                    Assert.False(r.Net48 || r.VcRuntime);
                    Assert.Contains(r.Findings, f => f.Title == "缺少常用运行库" && f.Detail.Contains(".NET") && f.Detail.Contains("VC++"));
                }));
            Assert.DoesNotContain(Sample.Scan().Findings, f => f.Title == "缺少常用运行库");
        }

        [Fact]
        public void SystemAndSecurityPointRules()
        {
            // Meeting every system condition gives the full 10.
            ScanResult r = new ScanResult { Activated = true, ActivationKnown = true, LastUpdateDays = 10, Net48 = true, VcRuntime = true, Dx12 = true };
            Assert.Equal(10, Scanner.SystemPoints(r));
            // 120 days since the last update, no activation and a pending reboot give 4; an
            // unknown update age of -1 gives 6, which is 2 more than 120 days.
            r.LastUpdateDays = 120; r.Activated = false; r.PendingReboot = true;
            Assert.Equal(4, Scanner.SystemPoints(r));
            r.LastUpdateDays = -1;
            Assert.Equal(6, Scanner.SystemPoints(r));
            Assert.Equal(0, Scanner.SecurityPoints(new ScanResult()));
            // An empty result scores 0; a third-party antivirus plus BitLocker on scores 3.
            Assert.Equal(3, Scanner.SecurityPoints(new ScanResult { ThirdPartyAv = true, BitLockerOn = true }));
        }
    }
}

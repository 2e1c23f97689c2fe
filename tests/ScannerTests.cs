/*
 * Covers the whole scan pipeline on the sample PC and the pure scoring helpers. Full scans check
 * parsed hardware fields, progress order, cancellation, handling of unknowns, the order of
 * findings and the software page. The helper tests feed fixed inputs to the point, grade and mask
 * functions and pin each band. SyncProgress delivers progress reports inline, so the callbacks run
 * during ScanAll itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Norvotra.PcCheck.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void ScanAllReadsTheSamplePcAndScoresIt()
        {
            List<int> percents = new List<int>();
            // Points WMI_DATA straight at the sample file rather than a temp copy, since no text
            // is changed.
            Environment.SetEnvironmentVariable("WMI_DATA", System.IO.Path.Combine(Sample.Dir, "wmi.ini"));
            ScanResult r = Scanner.ScanAll(new SyncProgress(p => percents.Add(p.Percent)), CancellationToken.None, true, false);

            Assert.Equal(0, percents.First());
            Assert.Equal(100, percents.Last());
            // Progress must not go backwards: the list equals its own sorted copy.
            Assert.True(percents.SequenceEqual(percents.OrderBy(x => x)));
            Assert.Equal("Intel Core i5-12400F", r.CpuShort);
            Assert.Equal(12, r.CpuThreads);
            // 16L << 30 is 16 GiB in bytes; the L keeps the shift in long range.
            Assert.Equal(16L << 30, r.RamBytes);
            Assert.Equal("DDR4", r.RamType);
            Assert.Equal(12L << 30, r.GpuVram); // 注册表里的真实显存，不是 WMI 的 4 GB 上限
            Assert.True(r.GpuDiscrete && r.DiskIsNvme && r.DiskIsSsd);
            Assert.Equal(12, r.DiskFreePercent);
            Assert.Equal(-1, r.BatteryHealth);
            Assert.Equal("ASUSTeK COMPUTER INC. TUF GAMING B660M-PLUS WIFI D4", r.BoardText);
            Assert.Equal(new[] { "处理器", "内存", "硬盘", "显卡" }, r.Scores.Take(4).Select(s => s.Name));
            Assert.Equal(new[] { 20, 20, 20, 15 }, r.Scores.Take(4).Select(s => s.Max));
            // The total is the plain sum of the category scores, and the grade is recomputed from
            // it.
            Assert.Equal(r.Scores.Sum(s => s.Score), r.TotalScore);
            Assert.Equal(Scanner.GradeOf(r.TotalScore), r.Grade);
            Assert.Equal("系统盘空间不足", r.Findings[0].Title);
            Assert.NotEqual("", r.Conclusion);
            Assert.NotEqual("", r.ElapsedText);
        }

        [Fact]
        public void StopDuringScanCancels()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            // Cancel fires from inside the progress callback once 15 percent is reached; ThrowsAny
            // also accepts derived exception types.
            Assert.ThrowsAny<OperationCanceledException>(() =>
                Scanner.ScanAll(new SyncProgress(p => { if (p.Percent >= 15) cts.Cancel(); }), cts.Token, true, false));
        }

        [Fact]
        public void MissingWmiClassesAndValuesGiveUnknownsNotAFailure()
        {
            // Holds only one processor with an empty core count and one disk with just an index;
            // every other class is absent.
            ScanResult r = Sample.ScanWith("[Win32_Processor]\nName=Some CPU\nNumberOfCores=\n[Win32_DiskDrive]\nIndex=0\n");
            Assert.Equal(0, r.CpuThreads);
            Assert.Equal("未知", r.RamText);
            Assert.Equal("未知", r.GpuName);
            Assert.Equal(0, r.Scores[0].Score);
            Assert.Contains(r.Page("hardware").Sections.SelectMany(s => s.Items), i => i.Value == "未能读取");
        }

        [Fact]
        public void FindingsComeWorstFirstWithAdvice()
        {
            // Shrinks free space and turns the system disk into a hard disk by swapping media
            // type, bus type and model, so both a Bad and a Warning finding appear.
            string ini = Sample.Ini.Replace("FreeSpace=61203283968", "FreeSpace=19973835570")
                .Replace("MediaType=4\nBusType=17", "MediaType=3\nBusType=11").Replace("Model=Samsung SSD 980 500GB", "Model=ST1000DM010");
            ScanResult r = Sample.ScanWith(ini);
            Assert.Equal("系统盘空间不足", r.Findings[0].Title);
            Assert.Equal(ItemStatus.Bad, r.Findings[0].Severity);
            Assert.Contains(r.Findings, f => f.Title == "系统装在机械硬盘上" && f.Severity == ItemStatus.Warning);
            Assert.True(r.Findings.All(f => f.Advice.Length > 0));
        }

        [Fact]
        public void ScoreRulesFollowTheirBands()
        {
            // Thread bands with a second argument of 3000: 16 threads give 20, 12 give 18, and so
            // on down to 0 threads giving 0; 8 threads at 1800 give 13 instead of 15.
            Assert.Equal(new[] { 20, 18, 15, 12, 8, 4, 0 }, new[] { 16, 12, 8, 6, 4, 2, 0 }.Select(t => Scanner.CpuPoints(t, 3000)));
            Assert.Equal(13, Scanner.CpuPoints(8, 1800));
            // g << 30 turns gigabytes into bytes; with a second argument of 1, 16 GB drops from 17
            // to 15.
            Assert.Equal(new[] { 20, 17, 10, 5, 2, 0 }, new[] { 32L, 16, 8, 4, 2, 0 }.Select(g => Scanner.RamPoints(g << 30, 2)));
            Assert.Equal(15, Scanner.RamPoints(16L << 30, 1));
            Assert.Equal(20, Scanner.DiskPoints(true, true, 30, false));
            Assert.Equal(15, Scanner.DiskPoints(true, false, 20, false));
            Assert.Equal(6, Scanner.DiskPoints(false, false, 10, false));
            // Setting the last flag cuts an otherwise full 20 down to 5.
            Assert.Equal(5, Scanner.DiskPoints(true, true, 30, true));
            // Discrete cards are banded by memory: 12 GB gives 15 and 2 GB gives 8, while a
            // non-discrete 1 GB card gives 5.
            Assert.Equal(new[] { 15, 13, 11, 8 }, new[] { 12L, 6, 4, 2 }.Select(g => Scanner.GpuPoints(true, g << 30)));
            Assert.Equal(5, Scanner.GpuPoints(false, 1L << 30));
        }

        [Fact]
        public void GradeBandsAndTheirNamesAgree()
        {
            // Each line checks GradeOf and GradeText at opposite edges of one band, so the letter
            // and the name must share the same bounds of 90, 80, 70 and 60.
            Assert.Equal("S 优秀", Scanner.GradeOf(90) + " " + Theme.GradeText(90));
            Assert.Equal("A 良好", Scanner.GradeOf(89) + " " + Theme.GradeText(80));
            Assert.Equal("B 中等", Scanner.GradeOf(79) + " " + Theme.GradeText(70));
            Assert.Equal("C 及格", Scanner.GradeOf(60) + " " + Theme.GradeText(69));
            Assert.Equal("D 较差", Scanner.GradeOf(59) + " " + Theme.GradeText(0));
        }

        [Fact]
        public void MaskKeepsFourCharactersAndSeparators()
        {
            Assert.Equal("S64D***********", Scanner.Mask("S64DNL0T512345A", false));
            Assert.Equal("04:4*:**:**:**:**", Scanner.Mask("04:42:1A:5C:3E:7B", false));
            Assert.Equal("192.***.*.**", Scanner.Mask("192.168.1.23", false));
            Assert.Equal("S64DNL0T512345A", Scanner.Mask("S64DNL0T512345A", true));
        }

        [Fact]
        public void SoftwarePageComesFromBothRegistryHives()
        {
            ScanResult r = Sample.Scan();
            PageData p = r.Page("software");
            Assert.Equal(new[] { "已安装程序", "浏览器", "开机启动项", "系统偏好" }, p.Sections.Select(s => s.Title));
            Assert.Equal(10, r.InstalledAppCount); // 含 WOW6432Node 与 HKCU，不含系统组件和无名项
            Assert.Contains(p.Sections[0].Items, i => i.Value.StartsWith("Microsoft OneDrive"));
            Assert.DoesNotContain(p.Sections[0].Items, i => i.Value.Contains("Minimum Runtime"));
            // The first browser item contains the name with extra text, while the second is
            // exactly the name.
            Assert.Contains("Google Chrome", p.Sections[1].Items[0].Value);
            Assert.Equal("Google Chrome", p.Sections[1].Items[1].Value);
            Assert.Equal(6, r.StartupCount);
            // Preference values in order: dark theme, hidden extensions, 125% scaling and the
            // balanced power plan.
            Assert.Equal(new[] { "深色", "隐藏", "125%", "平衡" }, p.Sections[3].Items.Select(i => i.Value));
            Assert.Contains(r.Findings, f => f.Title == "文件扩展名被隐藏");
        }

        /// <summary>
        /// Calls the action synchronously on the reporting thread, unlike Progress&lt;T&gt;, which
        /// posts to a captured context. This lets the list fill and the cancel happen before
        /// ScanAll returns.
        /// </summary>
        class SyncProgress : IProgress<ScanProgress>
        {
            private Action<ScanProgress> _on;
            public SyncProgress(Action<ScanProgress> on) { _on = on; }
            public void Report(ScanProgress value) { _on(value); }
        }
    }
}

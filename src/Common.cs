using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Configuration;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Norvotra.PcCheck
{
    internal class NetworkSummary
    {
        public bool Online;
        public int HttpStatus;
        public bool Proxied;
        public string Adapter = "";
        public string LocalIp = "";
        public string Gateway = "";
        public string Dns = "";
        public string Ssid = "";
        public int WifiSignal = -1;
        public long LatencyForum = -1;
        public long LatencyDns = -1;
        public int Loss = 100;
        public long HttpTtfb = -1;
        public long DnsMs = -1;
        public string HttpError = "";
        public string ProxyServer = "";
    }

    internal class ScanResult
    {
        // 元数据
        public string Version = "1.0.0";
        public DateTime ScannedAt = DateTime.Now;
        public string MachineName = "";
        public string MachineModel = "";
        public string OsName = "";
        public string OsBuild = "";
        public string CpuName = "";
        public string CpuShort = "";
        public string GpuName = "";
        public string GpuShort = "";
        public string RamText = "";
        public string DiskText = "";
        public string BoardText = "";
        public string InstallDate = "";
        public string Grade = "—";
        public string Conclusion = "";
        public string ElapsedText = "";

        // 硬件详情
        public string TpmText = "";
        public string RamType = "";
        public string DiskTypeText = "";
        public int BatteryHealth = -1;

        // 数值项（原始数值，给分数计分与诊断用）
        public bool IsAdmin;
        public bool Sensitive;
        public int TotalScore;
        public long RamBytes;
        public long DiskTotal;
        public long DiskFree;
        public bool DiskIsSsd;
        public bool DiskIsNvme;
        public bool GpuDiscrete;
        public long GpuVram;
        public bool DefenderOn;
        public bool DefenderUpdated;
        public int LastUpdateDays = -1;
        public bool ThirdPartyAv;
        public string AntivirusText = "";
        public bool FirewallOn;
        public bool FirewallPartial;
        public bool UacOn;
        public bool BitLockerOn;
        public bool BitLockerKnown;
        public bool SecureBootOn;
        public bool TpmPresent;
        public bool PendingReboot;
        public bool Activated;
        public bool ActivationKnown;
        public bool Net48;
        public bool VcRuntime;
        public bool Dx12;
        public string PowerPlan = "";
        public int CpuCores;
        public int CpuThreads;
        public long CpuMaxClock;
        public long RamSpeed;
        public int MemoryUsedPercent;
        public int DiskFreePercent;
        public int InstalledAppCount;
        public int StartupCount;

        // 分组结果
        public List<ScoreItem> Scores = new List<ScoreItem>();
        public List<PageData> Pages = new List<PageData>();
        public List<Finding> Findings = new List<Finding>();
        public List<string> Notes = new List<string>();
        public NetworkSummary Network = new NetworkSummary();

        // 报告
        public string ReportText = "";
        public string ReportJson = "";

        public PageData Page(string key)
        {
            for (int i = 0; i < Pages.Count; i++) if (Pages[i].Key == key) return Pages[i];
            return null;
        }
    }

    internal class FindingRow : Panel
    {
        private Label _title;
        private Label _detail;
        private Chip _chip;
        private Finding _finding;

        public FindingRow(Finding f)
        {
            _finding = f;
            Height = 46;
            BackColor = Color.Transparent;

            _chip = new Chip(f.Severity);
            _chip.Solid = true;
            _chip.Location = new Point(0, 12);
            Controls.Add(_chip);

            _title = new Label();
            _title.Text = f.Title;
            _title.Font = Theme.FB(9.5f);
            _title.ForeColor = Theme.Text;
            _title.AutoSize = false;
            _title.AutoEllipsis = true;
            _title.Location = new Point(58, 5);
            _title.Height = 20;
            _title.BackColor = Color.Transparent;
            Controls.Add(_title);

            _detail = new Label();
            _detail.Text = f.Detail;
            _detail.Font = Theme.F(8.5f);
            _detail.ForeColor = Theme.Muted;
            _detail.AutoSize = false;
            _detail.AutoEllipsis = true;
            _detail.Location = new Point(58, 24);
            _detail.Height = 18;
            _detail.BackColor = Color.Transparent;
            Controls.Add(_detail);

            ToolTip tip = new ToolTip();
            tip.SetToolTip(_title, f.Title + "\r\n" + f.Detail + (f.Advice.Length > 0 ? "\r\n建议：" + f.Advice : ""));
            tip.SetToolTip(_detail, f.Detail + (f.Advice.Length > 0 ? "\r\n建议：" + f.Advice : ""));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_title != null)
            {
                _title.Width = Math.Max(40, Width - 62);
                _detail.Width = Math.Max(40, Width - 62);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush b = new SolidBrush(Theme.StatusFore(_finding.Severity)))
            {
                e.Graphics.FillRectangle(b, 0, 10, 3, Height - 20);
            }
        }
    }

    internal static class Util
    {
        public static bool IsAdmin
        {
            get
            {
                try
                {
                    return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch { return false; }
            }
        }
    }

    // 体检扫描：只读采集（WMI / 注册表 / 网络），再按七项计分
    internal static class Scanner
    {
        public static ScanResult ScanAll(IProgress<ScanProgress> progress, CancellationToken token, bool quick, bool sensitive)
        {
            Stopwatch sw = Stopwatch.StartNew();
            ScanResult r = new ScanResult();
            r.IsAdmin = Util.IsAdmin;
            r.Sensitive = sensitive;
            PageData hw = new PageData("hardware", "硬件配置", "");
            r.Pages.Add(hw);

            Step(progress, token, 0, "准备开始体检…");
            Step(progress, token, 5, "正在读取处理器与内存…");
            ScanCpu(r, hw);
            int sticks = ScanMemory(r, hw);
            Step(progress, token, 15, "正在读取显卡与显示器…");
            ScanGpu(r, hw);
            Step(progress, token, 25, "正在读取硬盘…");
            bool diskFailing = ScanDisks(r, hw);
            Step(progress, token, 35, "正在读取主板、电池与外设…");
            ScanBoard(r, hw);
            hw.Subtitle = r.CpuShort + " · " + r.RamText + " · " + r.GpuShort + " · " + r.DiskText;

            Step(progress, token, 45, "正在读取系统环境…");
            PageData sys = new PageData("system", "系统环境", "");
            r.Pages.Add(sys);
            ScanSystem(r, sys);
            Step(progress, token, 55, quick ? "正在读取网络连接…" : "正在检测网络与论坛连通性…");
            PageData net = new PageData("network", "网络连接", "");
            r.Pages.Add(net);
            ScanNetwork(r, net, quick, token);
            Step(progress, token, 80, "正在检查安全状态…");
            PageData sec = new PageData("security", "安全状态", "");
            r.Pages.Add(sec);
            ScanSecurity(r, sec);
            Step(progress, token, 88, "正在读取软件环境…");
            PageData soft = new PageData("software", "软件环境", "");
            r.Pages.Add(soft);
            ScanSoftware(r, soft);

            Step(progress, token, 95, "正在计算评分…");
            Score(r, sticks, diskFailing);
            r.ElapsedText = sw.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " 秒";
            Report.Build(r);
            Step(progress, token, 100, "体检完成");
            return r;
        }

        static void Step(IProgress<ScanProgress> progress, CancellationToken token, int percent, string text)
        {
            token.ThrowIfCancellationRequested();
            if (progress != null) progress.Report(new ScanProgress(percent, text));
        }

        // ---------- 硬件 ----------

        static void ScanCpu(ScanResult r, PageData page)
        {
            Section s = new Section("处理器");
            List<ManagementBaseObject> cpus = Wmi("SELECT * FROM Win32_Processor");
            if (cpus.Count == 0)
            {
                r.CpuName = r.CpuShort = "未知";
                s.Add("型号", "未能读取", ItemStatus.Warning);
                page.Sections.Add(s);
                return;
            }
            ManagementBaseObject c = cpus[0];
            r.CpuName = Str(c, "Name");
            r.CpuShort = Shorten(r.CpuName);
            r.CpuCores = (int)Num(c, "NumberOfCores");
            r.CpuThreads = (int)Num(c, "NumberOfLogicalProcessors");
            r.CpuMaxClock = Num(c, "MaxClockSpeed");
            s.Add("型号", r.CpuName, ItemStatus.Info);
            s.Add("核心 / 线程", r.CpuCores + " 核 " + r.CpuThreads + " 线程", r.CpuThreads >= 8 ? ItemStatus.Good : (r.CpuThreads >= 4 ? ItemStatus.Info : ItemStatus.Warning));
            if (r.CpuMaxClock > 0) s.Add("最大频率", (r.CpuMaxClock / 1000.0).ToString("0.00", CultureInfo.InvariantCulture) + " GHz", ItemStatus.Info);
            long l3 = Num(c, "L3CacheSize");
            if (l3 > 0) s.Add("三级缓存", Theme.FormatBytes(l3 * 1024), ItemStatus.Info);
            if (Str(c, "LoadPercentage").Length > 0) s.Add("当前占用", Num(c, "LoadPercentage") + "%", ItemStatus.Info);
            page.Sections.Add(s);
        }

        // 返回内存条数
        static int ScanMemory(ScanResult r, PageData page)
        {
            Section s = new Section("内存");
            List<ManagementBaseObject> sticks = Wmi("SELECT * FROM Win32_PhysicalMemory");
            foreach (ManagementBaseObject m in sticks)
            {
                r.RamBytes += Num(m, "Capacity");
                long speed = Num(m, "ConfiguredClockSpeed");
                if (speed == 0) speed = Num(m, "Speed");
                if (speed > r.RamSpeed) r.RamSpeed = speed;
                if (r.RamType.Length == 0) r.RamType = MemoryType(Num(m, "SMBIOSMemoryType"));
            }
            if (r.RamBytes == 0)
            {
                List<ManagementBaseObject> cs = Wmi("SELECT * FROM Win32_ComputerSystem");
                if (cs.Count > 0) r.RamBytes = Num(cs[0], "TotalPhysicalMemory");
            }
            List<ManagementBaseObject> os = Wmi("SELECT * FROM Win32_OperatingSystem");
            if (os.Count > 0)
            {
                long total = Num(os[0], "TotalVisibleMemorySize"), free = Num(os[0], "FreePhysicalMemory");
                if (total > 0) r.MemoryUsedPercent = (int)(100 - free * 100 / total);
            }
            r.RamText = r.RamBytes > 0 ? Math.Round(r.RamBytes / 1073741824.0) + " GB" : "未知";
            if (r.RamBytes == 0)
            {
                s.Add("总容量", "未能读取", ItemStatus.Warning);
                page.Sections.Add(s);
                return 0;
            }
            s.Add("总容量", r.RamText + (r.RamType.Length > 0 ? " " + r.RamType : "") + (r.RamSpeed > 0 ? " · " + r.RamSpeed + " MT/s" : ""),
                r.RamBytes >= 15L << 30 ? ItemStatus.Good : (r.RamBytes >= 7L << 30 ? ItemStatus.Info : ItemStatus.Warning));
            if (sticks.Count > 0)
                s.Add("插槽", sticks.Count + " 条 · " + (sticks.Count >= 2 ? "双通道" : "单通道"), sticks.Count >= 2 ? ItemStatus.Good : ItemStatus.Warning,
                    sticks.Count >= 2 ? "多条内存可组成双通道" : "单条内存只能单通道，带宽减半");
            foreach (ManagementBaseObject m in sticks)
                s.Add(Str(m, "DeviceLocator").Length > 0 ? Str(m, "DeviceLocator") : "内存条",
                    Join(" · ", Theme.FormatBytes(Num(m, "Capacity")), Str(m, "Manufacturer"), Str(m, "PartNumber")), ItemStatus.Info);
            if (r.MemoryUsedPercent > 0)
                s.Add("当前占用", r.MemoryUsedPercent + "%", r.MemoryUsedPercent > 85 ? ItemStatus.Warning : ItemStatus.Good);
            page.Sections.Add(s);
            return sticks.Count;
        }

        static void ScanGpu(ScanResult r, PageData page)
        {
            Section s = new Section("显卡");
            Section mon = new Section("显示器");
            List<ManagementBaseObject> gpus = Wmi("SELECT * FROM Win32_VideoController");
            ManagementBaseObject main = null;
            foreach (ManagementBaseObject g in gpus)
                if (main == null || (IsDiscrete(Str(g, "Name")) && !IsDiscrete(Str(main, "Name")))) main = g;
            if (main == null)
            {
                r.GpuName = r.GpuShort = "未知";
                s.Add("型号", "未能读取", ItemStatus.Warning);
            }
            else
            {
                r.GpuName = Str(main, "Name");
                r.GpuShort = Shorten(r.GpuName);
                r.GpuDiscrete = IsDiscrete(r.GpuName);
                r.GpuVram = VideoMemory(r.GpuName, Num(main, "AdapterRAM"));
                // 驱动主版本 20 以上即 WDDM 2.x，支持 DirectX 12（系统版本在系统页再判断）
                int driverMajor;
                r.Dx12 = int.TryParse(Str(main, "DriverVersion").Split('.')[0], out driverMajor) && driverMajor >= 20;
                s.Add("型号", r.GpuName, r.GpuDiscrete ? ItemStatus.Good : ItemStatus.Info);
                s.Add("类型", r.GpuDiscrete ? "独立显卡" : "集成显卡", ItemStatus.Info);
                if (r.GpuVram > 0) s.Add("显存", Theme.FormatBytes(r.GpuVram), ItemStatus.Info);
                DateTime d = CimDate(Str(main, "DriverDate"));
                s.Add("驱动版本", Join(" · ", Str(main, "DriverVersion"), d == DateTime.MinValue ? "" : d.ToString("yyyy-MM-dd")), ItemStatus.Info);
                foreach (ManagementBaseObject g in gpus)
                    if (g != main) s.Add("其他显卡", Str(g, "Name"), ItemStatus.Info);
                long w = Num(main, "CurrentHorizontalResolution"), h = Num(main, "CurrentVerticalResolution");
                if (w > 0) mon.Add("当前分辨率", w + " × " + h + (Num(main, "CurrentRefreshRate") > 0 ? " · " + Num(main, "CurrentRefreshRate") + " Hz" : ""), ItemStatus.Info);
            }
            foreach (ManagementBaseObject m in Wmi("SELECT * FROM Win32_DesktopMonitor"))
                mon.Add("显示器", Str(m, "Name"), ItemStatus.Info);
            if (mon.Items.Count == 0) mon.Add("显示器", "未能读取", ItemStatus.Info);
            page.Sections.Add(s);
            page.Sections.Add(mon);
        }

        // WMI 的 AdapterRAM 最多 4 GB，显卡驱动在注册表里记有真实显存
        static long VideoMemory(string name, long adapterRam)
        {
            try
            {
                using (RegistryKey cls = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}", false))
                {
                    if (cls == null) return adapterRam;
                    foreach (string sub in cls.GetSubKeyNames())
                    {
                        using (RegistryKey k = cls.OpenSubKey(sub, false))
                        {
                            if (k == null || !string.Equals(Convert.ToString(k.GetValue("DriverDesc")), name, StringComparison.OrdinalIgnoreCase)) continue;
                            object v = k.GetValue("HardwareInformation.qwMemorySize");
                            if (v != null) return Convert.ToInt64(v);
                        }
                    }
                }
            }
            catch { }
            return adapterRam;
        }

        // 返回硬盘是否 SMART 预警
        static bool ScanDisks(ScanResult r, PageData page)
        {
            Section s = new Section("硬盘");
            Dictionary<string, ManagementBaseObject> phys = new Dictionary<string, ManagementBaseObject>();
            foreach (ManagementBaseObject p in Wmi(@"root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_PhysicalDisk"))
                phys[Str(p, "DeviceId")] = p;
            List<ManagementBaseObject> disks = Wmi("SELECT * FROM Win32_DiskDrive").OrderBy(d => Num(d, "Index")).ToList();
            foreach (ManagementBaseObject d in disks)
            {
                string model = Str(d, "Model");
                ManagementBaseObject p;
                phys.TryGetValue(Str(d, "Index"), out p);
                long media = p == null ? 0 : Num(p, "MediaType");
                bool nvme = (p != null && Num(p, "BusType") == 17) || model.IndexOf("NVMe", StringComparison.OrdinalIgnoreCase) >= 0;
                bool ssd = nvme || media == 4 || (media == 0 && model.IndexOf("SSD", StringComparison.OrdinalIgnoreCase) >= 0);
                string type = nvme ? "NVMe 固态" : (ssd ? "SATA 固态" : (media == 3 ? "机械硬盘" : "未知类型"));
                if (d == disks[0])
                {
                    r.DiskIsNvme = nvme;
                    r.DiskIsSsd = ssd;
                    r.DiskTypeText = type;
                    r.DiskText = Theme.FormatBytes(Num(d, "Size")) + " " + type;
                }
                s.Add("硬盘 " + Str(d, "Index"), Join(" · ", model, Theme.FormatBytes(Num(d, "Size")), type), ssd ? ItemStatus.Good : ItemStatus.Info);
                if (Str(d, "SerialNumber").Length > 0) s.Add("序列号", Mask(Str(d, "SerialNumber"), r.Sensitive), ItemStatus.Info);
            }
            if (disks.Count == 0)
            {
                r.DiskText = r.DiskTypeText = "未知";
                s.Add("硬盘", "未能读取", ItemStatus.Warning);
            }

            string drive = Environment.GetEnvironmentVariable("SystemDrive");
            if (string.IsNullOrEmpty(drive)) drive = "C:";
            List<ManagementBaseObject> ld = Wmi("SELECT * FROM Win32_LogicalDisk WHERE DeviceID = '" + drive + "'");
            if (ld.Count > 0)
            {
                r.DiskTotal = Num(ld[0], "Size");
                r.DiskFree = Num(ld[0], "FreeSpace");
                if (r.DiskTotal > 0) r.DiskFreePercent = (int)(r.DiskFree * 100 / r.DiskTotal);
                s.Add("系统盘 " + drive, "剩余 " + Theme.FormatBytes(r.DiskFree) + " / 共 " + Theme.FormatBytes(r.DiskTotal) + "（" + r.DiskFreePercent + "%）",
                    r.DiskFreePercent < 8 ? ItemStatus.Bad : (r.DiskFreePercent < 15 ? ItemStatus.Warning : ItemStatus.Good));
            }

            bool failing = false;
            if (!r.IsAdmin)
            {
                s.Add("健康状态", "需要管理员权限", ItemStatus.Info);
                r.Notes.Add("未以管理员身份运行：硬盘健康、BitLocker、TPM 未读取。");
            }
            else
            {
                List<ManagementBaseObject> smart = Wmi(@"root\WMI", "SELECT * FROM MSStorageDriver_FailurePredictStatus");
                failing = smart.Any(m => Flag(m, "PredictFailure"));
                if (smart.Count == 0) s.Add("健康状态", "未能读取（硬盘未提供 SMART）", ItemStatus.Info);
                else s.Add("健康状态", failing ? "SMART 预警：硬盘可能即将损坏" : "良好（SMART 无预警）", failing ? ItemStatus.Bad : ItemStatus.Good);
            }
            page.Sections.Add(s);
            return failing;
        }

        static void ScanBoard(ScanResult r, PageData page)
        {
            Section bat = new Section("电池");
            List<ManagementBaseObject> bats = Wmi("SELECT * FROM Win32_Battery");
            if (bats.Count == 0) bat.Add("电池", "未检测到电池（台式机）", ItemStatus.Info);
            else
            {
                bat.Add("电池", Str(bats[0], "Name"), ItemStatus.Info);
                bat.Add("当前电量", Num(bats[0], "EstimatedChargeRemaining") + "%", ItemStatus.Info);
                List<ManagementBaseObject> full = Wmi(@"root\WMI", "SELECT * FROM BatteryFullChargedCapacity");
                List<ManagementBaseObject> design = Wmi(@"root\WMI", "SELECT * FROM BatteryStaticData");
                long f = full.Count > 0 ? Num(full[0], "FullChargedCapacity") : 0, dc = design.Count > 0 ? Num(design[0], "DesignedCapacity") : 0;
                if (f > 0 && dc > 0) r.BatteryHealth = (int)Math.Min(100, f * 100 / dc);
                bat.Add("健康度", r.BatteryHealth < 0 ? "未能读取" : r.BatteryHealth + "%（满充 " + f + " / 设计 " + dc + " mWh）",
                    r.BatteryHealth < 0 ? ItemStatus.Info : (r.BatteryHealth >= 80 ? ItemStatus.Good : (r.BatteryHealth >= 60 ? ItemStatus.Info : ItemStatus.Warning)));
            }

            Section board = new Section("主板 / BIOS");
            List<ManagementBaseObject> cs = Wmi("SELECT * FROM Win32_ComputerSystem");
            if (cs.Count > 0)
            {
                r.MachineName = Str(cs[0], "Name");
                r.MachineModel = Join(" ", Str(cs[0], "Manufacturer"), Str(cs[0], "Model"));
            }
            if (r.MachineName.Length == 0) r.MachineName = Environment.MachineName;
            List<ManagementBaseObject> bb = Wmi("SELECT * FROM Win32_BaseBoard");
            if (bb.Count > 0)
            {
                r.BoardText = Join(" ", Str(bb[0], "Manufacturer"), Str(bb[0], "Product"));
                board.Add("主板", r.BoardText, ItemStatus.Info);
                board.Add("主板序列号", Mask(Str(bb[0], "SerialNumber"), r.Sensitive), ItemStatus.Info);
            }
            else board.Add("主板", "未能读取", ItemStatus.Info);
            List<ManagementBaseObject> bios = Wmi("SELECT * FROM Win32_BIOS");
            if (bios.Count > 0)
            {
                DateTime d = CimDate(Str(bios[0], "ReleaseDate"));
                board.Add("BIOS", Join(" · ", Str(bios[0], "Manufacturer"), Str(bios[0], "SMBIOSBIOSVersion"), d == DateTime.MinValue ? "" : d.ToString("yyyy-MM-dd")), ItemStatus.Info);
                board.Add("整机序列号", Mask(Str(bios[0], "SerialNumber"), r.Sensitive), ItemStatus.Info);
            }
            board.Add("整机型号", r.MachineModel, ItemStatus.Info);

            Section dev = new Section("声卡 / 网卡");
            foreach (ManagementBaseObject m in Wmi("SELECT * FROM Win32_SoundDevice"))
                dev.Add("声卡", Str(m, "Name"), ItemStatus.Info);
            foreach (ManagementBaseObject m in Wmi("SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter = True"))
                dev.Add("网卡", Join(" · ", Str(m, "Name"), Str(m, "MACAddress").Length > 0 ? "MAC " + Mask(Str(m, "MACAddress"), r.Sensitive) : ""), ItemStatus.Info);
            if (dev.Items.Count == 0) dev.Add("设备", "未能读取", ItemStatus.Info);

            page.Sections.Add(bat);
            page.Sections.Add(board);
            page.Sections.Add(dev);
        }

        // ---------- 系统 ----------

        const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        static void ScanSystem(ScanResult r, PageData page)
        {
            Section os = new Section("操作系统");
            List<ManagementBaseObject> oss = Wmi("SELECT * FROM Win32_OperatingSystem");
            ManagementBaseObject o = oss.Count > 0 ? oss[0] : null;
            r.OsName = o != null && Str(o, "Caption").Length > 0 ? Str(o, "Caption") : Convert.ToString(Reg(CurrentVersion, "ProductName"));
            string build = Convert.ToString(Reg(CurrentVersion, "CurrentBuild"));
            if (build.Length == 0 && o != null) build = Str(o, "BuildNumber");
            object ubr = Reg(CurrentVersion, "UBR");
            r.OsBuild = Join(" ", Convert.ToString(Reg(CurrentVersion, "DisplayVersion")), build.Length > 0 ? "(" + build + (ubr != null ? "." + ubr : "") + ")" : "");
            int buildNo;
            int.TryParse(build, out buildNo);
            if (r.OsName.Length == 0) r.OsName = "未知";
            os.Add("系统", Join(" · ", r.OsName, o == null ? "" : Str(o, "OSArchitecture")), buildNo >= 10240 ? ItemStatus.Good : ItemStatus.Warning,
                buildNo >= 10240 ? r.OsName : "Windows 7 / 8 已停止支持");
            os.Add("版本", r.OsBuild, ItemStatus.Info);
            DateTime installed = o == null ? DateTime.MinValue : CimDate(Str(o, "InstallDate"));
            r.InstallDate = installed == DateTime.MinValue ? "" : installed.ToString("yyyy-MM-dd");
            os.Add("安装日期", r.InstallDate, ItemStatus.Info);
            List<ManagementBaseObject> lic = Wmi("SELECT * FROM SoftwareLicensingProduct WHERE ApplicationID = '55c92734-d682-4d71-983e-d6ec3f16059f'");
            r.Activated = lic.Any(l => Num(l, "LicenseStatus") == 1);
            r.ActivationKnown = lic.Count > 0;
            os.Add("激活状态", lic.Count == 0 ? "未能读取" : (r.Activated ? "已激活" : "未激活"), r.Activated ? ItemStatus.Good : ItemStatus.Warning);
            os.Add("计算机名", r.MachineName, ItemStatus.Info);
            os.Add("整机型号", r.MachineModel, ItemStatus.Info);

            Section rt = new Section("运行库 / 游戏组件");
            long release = RegNum(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
            r.Net48 = release >= 528040;
            rt.Add(".NET Framework", release < 0 ? "未安装 4.x" : Convert.ToString(Reg(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version")),
                r.Net48 ? ItemStatus.Good : ItemStatus.Warning, r.Net48 ? "4.8 或更新" : "低于 4.8");
            string vc = null;
            foreach (string p in new[] { @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", @"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64" })
                if (vc == null && RegNum(p, "Installed") == 1) vc = Convert.ToString(Reg(p, "Version"));
            r.VcRuntime = vc != null;
            rt.Add("VC++ 2015–2022 x64", r.VcRuntime ? vc : "未安装", r.VcRuntime ? ItemStatus.Good : ItemStatus.Warning);
            r.Dx12 = r.Dx12 && buildNo >= 10240;
            rt.Add("DirectX 12", r.Dx12 ? "支持" : "不支持或未知", r.Dx12 ? ItemStatus.Good : ItemStatus.Warning, "需要 Windows 10 及以上和 WDDM 2.0 以上的显卡驱动");

            Section fw = new Section("固件与虚拟化");
            long firmware = RegNum(@"SYSTEM\CurrentControlSet\Control", "PEFirmwareType");
            fw.Add("启动方式", firmware == 2 ? "UEFI" : (firmware == 1 ? "传统 BIOS (Legacy)" : "未知"), firmware == 2 ? ItemStatus.Good : ItemStatus.Info);
            r.SecureBootOn = RegNum(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled") == 1;
            fw.Add("安全启动", r.SecureBootOn ? "已开启" : "未开启", r.SecureBootOn ? ItemStatus.Good : ItemStatus.Info);
            if (r.IsAdmin)
            {
                List<ManagementBaseObject> tpm = Wmi(@"root\CIMV2\Security\MicrosoftTpm", "SELECT * FROM Win32_Tpm");
                r.TpmPresent = tpm.Count > 0;
                r.TpmText = r.TpmPresent ? "TPM " + Str(tpm[0], "SpecVersion").Split(',')[0] + (Flag(tpm[0], "IsEnabled_InitialValue") ? " 已启用" : " 未启用") : "未检测到 TPM";
            }
            else r.TpmText = "需要管理员权限";
            fw.Add("TPM", r.TpmText, r.TpmPresent ? ItemStatus.Good : ItemStatus.Info);
            List<ManagementBaseObject> cpu = Wmi("SELECT * FROM Win32_Processor");
            bool virt = cpu.Count > 0 && Flag(cpu[0], "VirtualizationFirmwareEnabled");
            fw.Add("CPU 虚拟化", virt ? "已开启" : "未开启（可在 BIOS 中打开）", virt ? ItemStatus.Good : ItemStatus.Info);

            Section st = new Section("系统状态");
            r.PendingReboot = Key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending")
                || Key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
            st.Add("待重启", r.PendingReboot ? "有更新等待重启" : "无", r.PendingReboot ? ItemStatus.Warning : ItemStatus.Good);
            DateTime last = DateTime.MinValue;
            foreach (ManagementBaseObject q in Wmi("SELECT * FROM Win32_QuickFixEngineering"))
            {
                DateTime d;
                if (DateTime.TryParseExact(Str(q, "InstalledOn"), new[] { "M/d/yyyy", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && d > last) last = d;
            }
            r.LastUpdateDays = last == DateTime.MinValue ? -1 : (int)(DateTime.Now - last).TotalDays;
            st.Add("最近更新", last == DateTime.MinValue ? "未能读取" : last.ToString("yyyy-MM-dd") + "（" + r.LastUpdateDays + " 天前）",
                r.LastUpdateDays < 0 ? ItemStatus.Info : (r.LastUpdateDays > 90 ? ItemStatus.Warning : ItemStatus.Good));
            List<ManagementBaseObject> plan = Wmi(@"root\CIMV2\power", "SELECT * FROM Win32_PowerPlan WHERE IsActive = True");
            r.PowerPlan = plan.Count > 0 ? Str(plan[0], "ElementName") : "";
            st.Add("电源计划", r.PowerPlan, ItemStatus.Info);
            st.Add("内存占用", r.MemoryUsedPercent + "%", r.MemoryUsedPercent > 85 ? ItemStatus.Warning : ItemStatus.Good);
            DateTime boot = o == null ? DateTime.MinValue : CimDate(Str(o, "LastBootUpTime"));
            if (boot != DateTime.MinValue)
            {
                TimeSpan up = DateTime.Now - boot;
                st.Add("已运行", (int)up.TotalDays + " 天 " + up.Hours + " 小时", up.TotalDays > 14 ? ItemStatus.Warning : ItemStatus.Info, "长时间不重启，更新与内存泄漏会积累");
            }

            page.Sections.Add(os);
            page.Sections.Add(rt);
            page.Sections.Add(fw);
            page.Sections.Add(st);
            page.Subtitle = Join(" · ", r.OsName, r.OsBuild, !r.ActivationKnown ? "" : r.Activated ? "已激活" : "未激活");
        }

        // ---------- 网络 ----------

        // 只向设置里的论坛地址和 DNS 服务器发包
        static void ScanNetwork(ScanResult r, PageData page, bool quick, CancellationToken token)
        {
            NetworkSummary n = r.Network;
            Section conn = new Section("连接概况");
            NetworkInterface nic = null;
            try
            {
                foreach (NetworkInterface i in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (i.OperationalStatus != OperationalStatus.Up || i.NetworkInterfaceType == NetworkInterfaceType.Loopback || i.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;
                    if (nic == null || (nic.GetIPProperties().GatewayAddresses.Count == 0 && i.GetIPProperties().GatewayAddresses.Count > 0)) nic = i;
                }
            }
            catch { }
            n.Online = nic != null;
            conn.Add("网络状态", n.Online ? "已连接" : "未连接", n.Online ? ItemStatus.Good : ItemStatus.Bad);
            if (nic != null)
            {
                IPInterfaceProperties ip = nic.GetIPProperties();
                n.Adapter = Join(" · ", nic.Name, nic.Description == nic.Name ? "" : nic.Description);
                n.LocalIp = Mask(string.Join(", ", ip.UnicastAddresses.Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(a => a.Address.ToString())), r.Sensitive);
                n.Gateway = Mask(string.Join(", ", ip.GatewayAddresses.Select(g => g.Address.ToString())), r.Sensitive);
                n.Dns = string.Join(", ", ip.DnsAddresses.Select(d => d.ToString()));
                conn.Add("网卡", n.Adapter + (nic.Speed > 0 ? " · " + nic.Speed / 1000000 + " Mbps" : ""), ItemStatus.Info);
                conn.Add("本机 IP", n.LocalIp, ItemStatus.Info);
                conn.Add("网关", n.Gateway, ItemStatus.Info);
                conn.Add("DNS", n.Dns, ItemStatus.Info);
                conn.Add("MAC", Mask(string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))), r.Sensitive), ItemStatus.Info);
            }

            Section forum = new Section("论坛连通性");
            Section lat = new Section("网络延迟");
            string url = ConfigurationManager.AppSettings["ForumUrl"] ?? "";
            string dnsServer = ConfigurationManager.AppSettings["DnsServer"] ?? "";
            forum.Add("论坛地址", url, ItemStatus.Info);
            if (quick)
            {
                forum.Add("连通性", "快速体检已跳过", ItemStatus.Info);
                lat.Add("延迟", "快速体检已跳过", ItemStatus.Info);
            }
            else
            {
                ProbeForum(n, url, token);
                token.ThrowIfCancellationRequested();
                bool ok = n.HttpStatus >= 200 && n.HttpStatus < 400;
                forum.Add("HTTP 状态", n.HttpStatus > 0 ? n.HttpStatus.ToString() : "无法连接", ok ? ItemStatus.Good : ItemStatus.Bad, n.HttpError.Length > 0 ? n.HttpError : "论坛正常响应");
                if (n.HttpTtfb >= 0) forum.Add("首字节时间", n.HttpTtfb + " ms", n.HttpTtfb <= 800 ? ItemStatus.Good : ItemStatus.Warning);
                forum.Add("DNS 解析", n.DnsMs >= 0 ? n.DnsMs + " ms" : "失败", n.DnsMs >= 0 && n.DnsMs <= 100 ? ItemStatus.Good : ItemStatus.Warning);

                string host = "";
                try { host = new Uri(url).Host; } catch { }
                long[] forumPings = Pings(host, 4);
                n.LatencyForum = forumPings.Length > 0 ? (long)forumPings.Average() : -1;
                n.Loss = (4 - forumPings.Length) * 100 / 4;
                token.ThrowIfCancellationRequested();
                long[] dnsPings = Pings(dnsServer, 2);
                n.LatencyDns = dnsPings.Length > 0 ? (long)dnsPings.Average() : -1;
                lat.Add("论坛延迟", n.LatencyForum >= 0 ? n.LatencyForum + " ms" : "无响应", n.LatencyForum < 0 ? ItemStatus.Info : (n.LatencyForum <= 150 ? ItemStatus.Good : ItemStatus.Warning));
                lat.Add("丢包率", n.Loss + "%", n.Loss == 0 ? ItemStatus.Good : (n.Loss < 100 ? ItemStatus.Warning : ItemStatus.Info));
                lat.Add("DNS 服务器延迟", dnsServer + " · " + (n.LatencyDns >= 0 ? n.LatencyDns + " ms" : "无响应"), n.LatencyDns >= 0 ? ItemStatus.Good : ItemStatus.Info);
            }

            Section wifi = new Section("Wi-Fi / 代理");
            foreach (string line in Netsh("wlan show interfaces").Split('\n'))
            {
                int c = line.IndexOf(':');
                if (c < 0) continue;
                string key = line.Substring(0, c).Trim(), val = line.Substring(c + 1).Trim();
                int sig;
                if (key == "SSID") n.Ssid = val;
                else if ((key == "Signal" || key == "信号") && int.TryParse(val.TrimEnd('%'), out sig)) n.WifiSignal = sig;
            }
            wifi.Add("Wi-Fi", n.Ssid.Length > 0 ? n.Ssid + (n.WifiSignal >= 0 ? " · 信号 " + n.WifiSignal + "%" : "") : "未连接 Wi-Fi",
                n.Ssid.Length == 0 ? ItemStatus.Info : (n.WifiSignal >= 50 ? ItemStatus.Good : ItemStatus.Warning));
            n.Proxied = Convert.ToString(Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyEnable")) == "1";
            n.ProxyServer = n.Proxied ? Convert.ToString(Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer")) : "";
            wifi.Add("代理", n.Proxied ? "已开启 · " + n.ProxyServer : "未使用", n.Proxied ? ItemStatus.Warning : ItemStatus.Good);

            page.Sections.Add(conn);
            page.Sections.Add(forum);
            page.Sections.Add(lat);
            page.Sections.Add(wifi);
            page.Subtitle = Join(" · ", n.Online ? "已联网" : "未联网", n.HttpStatus > 0 ? "论坛 HTTP " + n.HttpStatus : "", n.LatencyForum >= 0 ? "延迟 " + n.LatencyForum + " ms" : "");
        }

        static void ProbeForum(NetworkSummary n, string url, CancellationToken token)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                n.DnsMs = -1;
                Dns.GetHostAddresses(new Uri(url).Host);
                n.DnsMs = sw.ElapsedMilliseconds;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 8000;
                req.UserAgent = "PcCheck/1.0";
                sw.Restart();
                using (token.Register(req.Abort))
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    n.HttpTtfb = sw.ElapsedMilliseconds;
                    n.HttpStatus = (int)resp.StatusCode;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp != null) { n.HttpStatus = (int)resp.StatusCode; n.HttpTtfb = sw.ElapsedMilliseconds; resp.Close(); }
                n.HttpError = ex.Message;
            }
            catch (Exception ex) { n.HttpError = ex.Message; }
        }

        // 成功的往返时间（ms）
        static long[] Pings(string host, int count)
        {
            List<long> ok = new List<long>();
            if (host.Length == 0) return ok.ToArray();
            try
            {
                using (Ping p = new Ping())
                {
                    for (int i = 0; i < count; i++)
                    {
                        PingReply reply = p.Send(host, 1000);
                        if (reply.Status == IPStatus.Success) ok.Add(reply.RoundtripTime);
                    }
                }
            }
            catch { }
            return ok.ToArray();
        }

        static string Netsh(string args)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("netsh", args);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(3000);
                    return output;
                }
            }
            catch { return ""; }
        }

        // ---------- 安全 ----------

        static void ScanSecurity(ScanResult r, PageData page)
        {
            Section av = new Section("杀毒 / 防火墙");
            List<string> names = new List<string>();
            foreach (ManagementBaseObject p in Wmi(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct"))
            {
                string name = Str(p, "displayName");
                bool on = (Num(p, "productState") & 0x1000) != 0;
                if (on && name.IndexOf("Defender", StringComparison.OrdinalIgnoreCase) < 0) r.ThirdPartyAv = true;
                if (on) names.Add(name);
            }
            List<ManagementBaseObject> mp = Wmi(@"root\Microsoft\Windows\Defender", "SELECT * FROM MSFT_MpComputerStatus");
            if (mp.Count > 0)
            {
                r.DefenderOn = Flag(mp[0], "AntivirusEnabled") && Flag(mp[0], "RealTimeProtectionEnabled");
                r.DefenderUpdated = Num(mp[0], "AntivirusSignatureAge") <= 7;
            }
            r.AntivirusText = names.Count > 0 ? string.Join("、", names) : "未检测到";
            av.Add("杀毒软件", r.AntivirusText, r.DefenderOn || r.ThirdPartyAv ? ItemStatus.Good : ItemStatus.Bad);
            av.Add("Defender 实时保护", r.DefenderOn ? "已开启" : (r.ThirdPartyAv ? "已由第三方杀毒接管" : "未开启"),
                r.DefenderOn || r.ThirdPartyAv ? ItemStatus.Good : ItemStatus.Bad);
            if (r.DefenderOn) av.Add("病毒库", r.DefenderUpdated ? "最新" : "超过 7 天未更新", r.DefenderUpdated ? ItemStatus.Good : ItemStatus.Warning);
            int enabled = 0, known = 0;
            foreach (string prof in new[] { "DomainProfile", "StandardProfile", "PublicProfile" })
            {
                long v = RegNum(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\" + prof, "EnableFirewall");
                if (v < 0) continue;
                known++;
                if (v == 1) enabled++;
            }
            r.FirewallOn = known > 0 && enabled == known;
            r.FirewallPartial = enabled > 0 && enabled < known;
            av.Add("防火墙", known == 0 ? "未能读取" : (r.FirewallOn ? "全部开启" : (r.FirewallPartial ? "部分网络已关闭（" + enabled + " / " + known + " 开启）" : "已关闭")),
                known == 0 ? ItemStatus.Info : (r.FirewallOn ? ItemStatus.Good : (r.FirewallPartial ? ItemStatus.Warning : ItemStatus.Bad)));

            Section sys = new Section("系统防护");
            r.UacOn = RegNum(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA") == 1;
            sys.Add("用户账户控制 (UAC)", r.UacOn ? "已开启" : "已关闭", r.UacOn ? ItemStatus.Good : ItemStatus.Warning);
            if (r.IsAdmin)
            {
                List<ManagementBaseObject> vol = Wmi(@"root\CIMV2\Security\MicrosoftVolumeEncryption", "SELECT * FROM Win32_EncryptableVolume WHERE DriveLetter = 'C:'");
                r.BitLockerKnown = vol.Count > 0;
                r.BitLockerOn = vol.Count > 0 && Num(vol[0], "ProtectionStatus") == 1;
            }
            sys.Add("BitLocker（系统盘）", !r.IsAdmin ? "需要管理员权限" : (!r.BitLockerKnown ? "未能读取" : (r.BitLockerOn ? "已加密" : "未加密")),
                r.BitLockerOn ? ItemStatus.Good : ItemStatus.Info);
            sys.Add("安全启动", r.SecureBootOn ? "已开启" : "未开启", r.SecureBootOn ? ItemStatus.Good : ItemStatus.Info);
            sys.Add("TPM", r.TpmText, r.TpmPresent ? ItemStatus.Good : ItemStatus.Info);

            page.Sections.Add(av);
            page.Sections.Add(sys);
            page.Subtitle = "杀毒：" + r.AntivirusText + " · 防火墙" + (r.FirewallOn ? "开启" : "未全开") + " · UAC " + (r.UacOn ? "开启" : "关闭");
        }

        // ---------- 软件 ----------

        static void ScanSoftware(ScanResult r, PageData page)
        {
            Section apps = new Section("已安装程序");
            SortedDictionary<string, string> names = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
                foreach (string path in new[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
                    foreach (RegistryKey k in SubKeys(root, path))
                        using (k)
                        {
                            string name = Convert.ToString(k.GetValue("DisplayName"));
                            if (name.Length > 0 && Convert.ToString(k.GetValue("SystemComponent")) != "1")
                                names[name] = Join(" · ", Convert.ToString(k.GetValue("DisplayVersion")), Convert.ToString(k.GetValue("Publisher")));
                        }
            r.InstalledAppCount = names.Count;
            apps.Add("程序数量", names.Count + " 个", ItemStatus.Info);
            foreach (KeyValuePair<string, string> a in names.Take(8))
                apps.Add("程序", a.Key + (a.Value.Length > 0 ? " · " + a.Value : ""), ItemStatus.Info);
            if (names.Count > 8) apps.Note = "其余 " + (names.Count - 8) + " 个见 “设置 → 应用”。";

            Section web = new Section("浏览器");
            List<string> browsers = new List<string>();
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
                foreach (RegistryKey k in SubKeys(root, @"SOFTWARE\Clients\StartMenuInternet"))
                    using (k)
                    {
                        string name = Convert.ToString(k.GetValue(""));
                        if (name.Length > 0 && !browsers.Contains(name)) browsers.Add(name);
                    }
            web.Add("已安装", browsers.Count > 0 ? string.Join("、", browsers) : "未能读取", ItemStatus.Info);
            string progId = Convert.ToString(Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", "ProgId"));
            string def = progId.StartsWith("ChromeHTML") ? "Google Chrome" : progId.StartsWith("MSEdge") ? "Microsoft Edge" : progId.StartsWith("FirefoxURL") ? "Mozilla Firefox" : progId;
            web.Add("默认浏览器", def.Length > 0 ? def : "未设置", ItemStatus.Info);

            Section run = new Section("开机启动项");
            List<InfoItem> items = new List<InfoItem>();
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey k = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false))
                        if (k != null)
                            foreach (string v in k.GetValueNames())
                                if (v.Length > 0) items.Add(new InfoItem(root == Registry.LocalMachine ? "所有用户" : "当前用户", v, ItemStatus.Info, Convert.ToString(k.GetValue(v))));
                }
                catch { }
            }
            r.StartupCount = items.Count;
            run.Add("启动项数量", items.Count + " 个", items.Count > 10 ? ItemStatus.Warning : ItemStatus.Good, "超过 10 个会拖慢开机");
            run.Items.AddRange(items);

            Section pref = new Section("系统偏好");
            object light = Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme");
            pref.Add("应用主题", light == null ? "默认（浅色）" : (Convert.ToString(light) == "0" ? "深色" : "浅色"), ItemStatus.Info);
            bool extShown = Convert.ToString(Reg(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "HideFileExt")) == "0";
            pref.Add("文件扩展名", extShown ? "显示" : "隐藏", extShown ? ItemStatus.Good : ItemStatus.Warning, "隐藏扩展名时，病毒容易把 .exe 伪装成文档");
            long dpi = RegNum(Registry.CurrentUser, @"Control Panel\Desktop", "LogPixels");
            pref.Add("显示缩放", dpi <= 0 ? "100%（默认）" : dpi * 100 / 96 + "%", ItemStatus.Info);
            pref.Add("电源计划", r.PowerPlan, ItemStatus.Info);

            page.Sections.Add(apps);
            page.Sections.Add(web);
            page.Sections.Add(run);
            page.Sections.Add(pref);
            page.Subtitle = r.InstalledAppCount + " 个程序 · " + browsers.Count + " 个浏览器 · " + r.StartupCount + " 个启动项";
            if (!extShown)
                r.Findings.Add(new Finding(ItemStatus.Info, "文件扩展名被隐藏", "看不到 .exe、.docx 这类后缀", "在资源管理器“查看”里勾选“文件扩展名”，防止伪装成文档的病毒"));
        }

        static List<RegistryKey> SubKeys(RegistryKey root, string path)
        {
            List<RegistryKey> list = new List<RegistryKey>();
            try
            {
                using (RegistryKey k = root.OpenSubKey(path, false))
                    if (k != null)
                        foreach (string s in k.GetSubKeyNames())
                        {
                            RegistryKey sub = k.OpenSubKey(s, false);
                            if (sub != null) list.Add(sub);
                        }
            }
            catch { }
            return list;
        }

        // ---------- 计分 ----------

        static void Score(ScanResult r, int sticks, bool diskFailing)
        {
            List<Finding> f = new List<Finding>(r.Findings);

            int cpu = CpuPoints(r.CpuThreads, r.CpuMaxClock);
            r.Scores.Add(new ScoreItem("cpu", "处理器", cpu, 20, r.CpuThreads == 0 ? "未能读取处理器" : r.CpuThreads + " 线程" + (cpu >= 15 ? "，多任务与游戏都够用" : "，多开程序时可能吃力")));
            if (r.CpuThreads > 0 && r.CpuThreads <= 4)
                f.Add(new Finding(ItemStatus.Warning, "处理器线程较少", r.CpuShort + " 只有 " + r.CpuThreads + " 线程", "多开浏览器和游戏时容易卡顿，可考虑升级处理器"));

            int ram = RamPoints(r.RamBytes, sticks);
            r.Scores.Add(new ScoreItem("ram", "内存", ram, 20, r.RamText + (sticks == 1 ? "，单通道" : "")));
            if (r.RamBytes > 0 && r.RamBytes < 7L << 30)
                f.Add(new Finding(ItemStatus.Bad, "内存容量偏小", "只有 " + r.RamText + " 内存", "建议加到 16 GB，日常和游戏都会明显流畅"));
            else if (sticks == 1)
                f.Add(new Finding(ItemStatus.Warning, "内存是单通道", "只插了 1 条内存，带宽只有双通道的一半", "再加一条同规格内存组成双通道"));
            if (r.MemoryUsedPercent > 85)
                f.Add(new Finding(ItemStatus.Warning, "内存占用很高", "当前已用 " + r.MemoryUsedPercent + "%", "关闭不用的程序，或考虑加内存"));

            int disk = DiskPoints(r.DiskIsSsd, r.DiskIsNvme, r.DiskFreePercent, diskFailing);
            r.Scores.Add(new ScoreItem("disk", "硬盘", disk, 20, r.DiskTypeText + "，系统盘剩余 " + r.DiskFreePercent + "%"));
            if (diskFailing)
                f.Add(new Finding(ItemStatus.Bad, "硬盘 SMART 预警", "硬盘自检报告可能即将损坏", "立即备份重要资料，并尽快更换硬盘"));
            if (r.DiskTotal > 0 && r.DiskFreePercent < 15)
                f.Add(new Finding(r.DiskFreePercent < 8 ? ItemStatus.Bad : ItemStatus.Warning, "系统盘空间不足", "系统盘只剩 " + Theme.FormatBytes(r.DiskFree) + "（" + r.DiskFreePercent + "%）", "清理下载、临时文件和回收站，把大文件移到其他盘"));
            if (r.DiskTypeText == "机械硬盘")
                f.Add(new Finding(ItemStatus.Warning, "系统装在机械硬盘上", "开机和打开程序会比较慢", "换一块固态硬盘装系统，提升最明显"));

            int gpu = GpuPoints(r.GpuDiscrete, r.GpuVram);
            r.Scores.Add(new ScoreItem("gpu", "显卡", gpu, 15, r.GpuDiscrete ? "独显 " + Theme.FormatBytes(r.GpuVram) + " 显存" : "集成显卡"));
            if (!r.GpuDiscrete && r.GpuName != "未知")
                f.Add(new Finding(ItemStatus.Info, "使用集成显卡", r.GpuShort, "大型 3D 游戏需要降低画质，或加装独立显卡"));

            if (r.BatteryHealth >= 0 && r.BatteryHealth < 60)
                f.Add(new Finding(ItemStatus.Warning, "电池损耗较大", "电池健康度只有 " + r.BatteryHealth + "%", "续航明显变短时可更换电池"));

            int sys = SystemPoints(r);
            r.Scores.Add(new ScoreItem("system", "系统", sys, 10, r.OsName + (r.Activated || !r.ActivationKnown ? "" : "，未激活")));
            if (r.ActivationKnown && !r.Activated)
                f.Add(new Finding(ItemStatus.Warning, "系统未激活", r.OsName + " 没有激活", "使用正版密钥激活，避免功能受限"));
            if (r.LastUpdateDays > 90)
                f.Add(new Finding(ItemStatus.Warning, "系统很久没有更新", "最近一次更新在 " + r.LastUpdateDays + " 天前", "打开 Windows 更新安装最新补丁"));
            if (r.PendingReboot)
                f.Add(new Finding(ItemStatus.Info, "有更新等待重启", "部分更新要重启后才生效", "空闲时重启一次电脑"));
            if (!r.Net48 || !r.VcRuntime)
                f.Add(new Finding(ItemStatus.Warning, "缺少常用运行库", (!r.Net48 ? ".NET Framework 4.8 " : "") + (!r.VcRuntime ? "VC++ 2015–2022 x64" : ""), "安装缺少的运行库，很多游戏和论坛工具离不开它们"));

            NetworkSummary n = r.Network;
            int netp = NetworkPoints(n);
            r.Scores.Add(new ScoreItem("network", "网络", netp, 10, !n.Online ? "未联网" : (n.HttpStatus > 0 ? "论坛 HTTP " + n.HttpStatus + (n.LatencyForum >= 0 ? "，延迟 " + n.LatencyForum + " ms" : "") : (n.HttpError.Length > 0 ? "论坛未连通" : "快速体检未测论坛"))));
            if (n.HttpStatus == 0 && n.HttpError.Length > 0)
                f.Add(new Finding(ItemStatus.Bad, "论坛无法访问", n.HttpError, "检查网络连接、代理设置，或稍后再试"));
            else if (n.HttpStatus >= 400)
                f.Add(new Finding(ItemStatus.Warning, "论坛返回错误", "HTTP " + n.HttpStatus, "稍后再试；持续出现请到论坛反馈"));
            if (n.LatencyForum > 150)
                f.Add(new Finding(ItemStatus.Warning, "论坛延迟较高", "平均 " + n.LatencyForum + " ms", "换用有线网络，或关闭占用带宽的下载"));
            if (n.Loss > 0 && n.Loss < 100)
                f.Add(new Finding(ItemStatus.Warning, "网络有丢包", "丢包率 " + n.Loss + "%", "检查网线或 Wi-Fi 信号，重启路由器"));
            if (n.Proxied)
                f.Add(new Finding(ItemStatus.Info, "正在使用代理", n.ProxyServer, "访问论坛异常时可先关闭代理再试"));

            if (r.StartupCount > 10)
                f.Add(new Finding(ItemStatus.Warning, "开机启动项较多", r.StartupCount + " 个程序随开机启动", "在任务管理器“启动”页关掉不需要的项目"));

            int sec = SecurityPoints(r);
            r.Scores.Add(new ScoreItem("security", "安全", sec, 5, r.AntivirusText + (r.FirewallOn ? "，防火墙开启" : "，防火墙未全开")));
            if (!r.DefenderOn && !r.ThirdPartyAv)
                f.Add(new Finding(ItemStatus.Bad, "没有开启杀毒软件", "Defender 实时保护关闭，也没有检测到其他杀毒软件", "打开 Windows 安全中心开启实时保护，或安装一款杀毒软件"));
            else if (r.DefenderOn && !r.DefenderUpdated && !r.ThirdPartyAv)
                f.Add(new Finding(ItemStatus.Warning, "病毒库过旧", "Defender 病毒库超过 7 天没有更新", "在 Windows 安全中心检查更新"));
            if (!r.FirewallOn)
                f.Add(new Finding(r.FirewallPartial ? ItemStatus.Warning : ItemStatus.Bad, r.FirewallPartial ? "防火墙部分关闭" : "防火墙已关闭",
                    r.FirewallPartial ? "有的网络类型没有开防火墙" : "所有网络类型的防火墙都关着", "在 Windows 安全中心把防火墙全部打开"));
            if (!r.UacOn)
                f.Add(new Finding(ItemStatus.Warning, "用户账户控制已关闭", "程序可以不经确认获得管理员权限", "在控制面板把 UAC 调回默认级别"));

            r.TotalScore = r.Scores.Sum(x => x.Score);
            r.Grade = GradeOf(r.TotalScore);
            r.Findings = f.OrderByDescending(x => x.Severity).ToList();
            int problems = r.Findings.Count(x => x.Severity == ItemStatus.Warning || x.Severity == ItemStatus.Bad);
            if (r.Findings.Count == 0)
                r.Findings.Add(new Finding(ItemStatus.Good, "没有发现明显问题", "各项检测都在正常范围内", ""));
            r.Conclusion = "这台电脑综合得分 " + r.TotalScore + " 分，评级 " + r.Grade + "（" + Theme.GradeText(r.TotalScore) + "）。"
                + (problems == 0 ? "没有发现需要处理的问题。" : "发现 " + problems + " 项需要注意的问题，建议按下方提示处理。");
        }

        internal static int CpuPoints(int threads, long mhz)
        {
            int p = threads >= 16 ? 20 : threads >= 12 ? 18 : threads >= 8 ? 15 : threads >= 6 ? 12 : threads >= 4 ? 8 : threads > 0 ? 4 : 0;
            if (p > 0 && mhz > 0 && mhz < 2000) p -= 2;
            return p;
        }

        internal static int RamPoints(long bytes, int sticks)
        {
            double gb = bytes / 1073741824.0;
            int p = gb >= 31 ? 20 : gb >= 15 ? 17 : gb >= 7 ? 10 : gb >= 3.5 ? 5 : gb > 0 ? 2 : 0;
            if (sticks == 1 && p > 2) p -= 2;
            return p;
        }

        internal static int DiskPoints(bool ssd, bool nvme, int freePercent, bool healthBad)
        {
            int p = nvme ? 12 : ssd ? 10 : 4;
            p += freePercent >= 25 ? 8 : freePercent >= 15 ? 5 : freePercent >= 8 ? 2 : 0;
            return healthBad ? Math.Min(p, 5) : p;
        }

        internal static int GpuPoints(bool discrete, long vram)
        {
            if (!discrete) return vram > 0 ? 5 : 0;
            long gb = vram >> 30;
            return gb >= 8 ? 15 : gb >= 6 ? 13 : gb >= 4 ? 11 : 8;
        }

        internal static int SystemPoints(ScanResult r)
        {
            int p = 10;
            if (r.ActivationKnown && !r.Activated) p -= 2;
            if (r.LastUpdateDays > 90) p -= 3;
            else if (r.LastUpdateDays > 30 || r.LastUpdateDays < 0) p -= 1;
            if (r.PendingReboot) p -= 1;
            if (!r.Net48) p -= 1;
            if (!r.VcRuntime) p -= 1;
            if (!r.Dx12) p -= 1;
            return Math.Max(0, p);
        }

        internal static int NetworkPoints(NetworkSummary n)
        {
            if (!n.Online) return 0;
            // 快速体检没有探测论坛（无状态码也无错误），不按失败扣分
            if (n.HttpStatus == 0 && n.HttpError.Length == 0) return 10;
            return 2 + (n.HttpStatus >= 200 && n.HttpStatus < 400 ? 4 : 0)
                + (n.LatencyForum < 0 ? 0 : n.LatencyForum <= 50 ? 2 : n.LatencyForum <= 150 ? 1 : 0)
                + (n.Loss == 0 ? 1 : 0) + (n.DnsMs >= 0 && n.DnsMs <= 100 ? 1 : 0);
        }

        internal static int SecurityPoints(ScanResult r)
        {
            return (r.DefenderOn || r.ThirdPartyAv ? 2 : 0) + (r.FirewallOn ? 1 : 0) + (r.UacOn ? 1 : 0) + (r.SecureBootOn || r.BitLockerOn ? 1 : 0);
        }

        internal static string GradeOf(int total)
        {
            return total >= 90 ? "S" : total >= 80 ? "A" : total >= 70 ? "B" : total >= 60 ? "C" : "D";
        }

        // ---------- 工具 ----------

        // 序列号、MAC、IP 的统一打码：保留前 4 个字符，其余字母数字换成 *
        internal static string Mask(string value, bool sensitive)
        {
            if (sensitive || value.Length <= 4) return value;
            char[] c = value.ToCharArray();
            for (int i = 4; i < c.Length; i++)
                if (char.IsLetterOrDigit(c[i])) c[i] = '*';
            return new string(c);
        }

        static string Shorten(string name)
        {
            string s = name.Replace("(R)", "").Replace("(TM)", "").Replace("(tm)", "").Replace("NVIDIA ", "");
            s = System.Text.RegularExpressions.Regex.Replace(s, @"\d+th Gen\s|\s(CPU|Processor)\b|@.*$|\d+-Core|with Radeon Graphics", " ");
            return System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();
        }

        static bool IsDiscrete(string name)
        {
            return name.IndexOf("GeForce", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Quadro", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Radeon RX", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Radeon Pro", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Intel(R) Arc", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("RTX", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static string MemoryType(long smbios)
        {
            switch (smbios)
            {
                case 20: return "DDR";
                case 21: return "DDR2";
                case 24: return "DDR3";
                case 26: return "DDR4";
                case 34: return "DDR5";
                case 29: return "LPDDR3";
                case 30: return "LPDDR4";
                case 35: return "LPDDR5";
                default: return "";
            }
        }

        static string Join(string sep, params string[] parts)
        {
            return string.Join(sep, parts.Where(x => !string.IsNullOrEmpty(x)));
        }

        // CIM 日期 “yyyyMMddHHmmss.ffffff+zzz”
        static DateTime CimDate(string s)
        {
            DateTime d;
            if (s.Length >= 14 && DateTime.TryParseExact(s.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return DateTime.MinValue;
        }

        // 注册表只读：键或值不存在都得到 null
        static object Reg(string path, string name)
        {
            return Reg(Registry.LocalMachine, path, name);
        }

        static object Reg(RegistryKey root, string path, string name)
        {
            try
            {
                using (RegistryKey k = root.OpenSubKey(path, false))
                    return k == null ? null : k.GetValue(name);
            }
            catch { return null; }
        }

        static long RegNum(string path, string name)
        {
            return RegNum(Registry.LocalMachine, path, name);
        }

        static long RegNum(RegistryKey root, string path, string name)
        {
            try { return Convert.ToInt64(Reg(root, path, name) ?? -1L, CultureInfo.InvariantCulture); }
            catch { return -1; }
        }

        static bool Key(string path)
        {
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(path, false))
                    return k != null;
            }
            catch { return false; }
        }

        static List<ManagementBaseObject> Wmi(string query)
        {
            return Wmi(@"root\CIMV2", query);
        }

        // 每次读取都失败即空：缺类、缺权限都只得到“未知”
        static List<ManagementBaseObject> Wmi(string scope, string query)
        {
            List<ManagementBaseObject> list = new List<ManagementBaseObject>();
            try
            {
                using (ManagementObjectSearcher s = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementBaseObject mo in s.Get()) list.Add(mo);
                }
            }
            catch { }
            return list;
        }

        static string Str(ManagementBaseObject mo, string name)
        {
            try
            {
                object v = mo[name];
                return v == null ? "" : v.ToString().Trim();
            }
            catch { return ""; }
        }

        static long Num(ManagementBaseObject mo, string name)
        {
            try { return Convert.ToInt64(mo[name], CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        static bool Flag(ManagementBaseObject mo, string name)
        {
            try { return Convert.ToBoolean(mo[name], CultureInfo.InvariantCulture); }
            catch { return false; }
        }
    }
}

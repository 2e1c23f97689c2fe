using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Management;
using System.Net;
using System.Security.Principal;
using System.Windows.Forms;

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
}

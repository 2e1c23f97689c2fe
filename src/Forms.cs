using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Norvotra.PcCheck
{
    // ============================================================
    // 体检总览页
    // ============================================================
    internal class OverviewPage : Panel
    {
        public event EventHandler ScanRequested;
        public event EventHandler ReportRequested;

        private Label _title;
        private Label _sub;
        private RoundPanel _scoreCard;
        private ScoreRing _ring;
        private Label _grade;
        private Label _scoreLine;
        private Label _hint;
        private ActionButton _scanBtn;
        private ActionButton _reportBtn;

        private StatTile[] _tiles;

        private RoundPanel _breakCard;
        private Label _breakTitle;
        private ScoreBar[] _bars;

        private RoundPanel _findCard;
        private Label _findTitle;
        private Label _conclusion;
        private Panel _findHost;
        private LinkLabel _more;
        private Label _empty;

        private Timer _anim;
        private int _display;
        private int _target;
        private bool _hasResult;

        public OverviewPage()
        {
            AutoScroll = true;
            BackColor = Theme.Bg;

            _title = new Label();
            _title.Text = "全机体检";
            _title.Font = Theme.FB(20f);
            _title.ForeColor = Theme.Text;
            _title.AutoSize = true;
            _title.Location = new Point(24, 18);
            _title.BackColor = Color.Transparent;
            Controls.Add(_title);

            _sub = new Label();
            _sub.Text = "硬件、系统、网络、安全一次看清 · 只读检测，不上传任何数据";
            _sub.Font = Theme.F(9f);
            _sub.ForeColor = Theme.Muted;
            _sub.AutoSize = true;
            _sub.Location = new Point(26, 56);
            _sub.BackColor = Color.Transparent;
            Controls.Add(_sub);

            // 评分卡
            _scoreCard = new RoundPanel();
            _scoreCard.Location = new Point(24, 92);
            _scoreCard.Size = new Size(320, 260);
            Controls.Add(_scoreCard);

            _ring = new ScoreRing();
            _ring.Location = new Point(12, 12);
            _ring.Size = new Size(180, 180);
            _scoreCard.Controls.Add(_ring);

            _grade = new Label();
            _grade.Text = "待体检";
            _grade.Font = Theme.FB(14f);
            _grade.ForeColor = Theme.Faint;
            _grade.AutoSize = false;
            _grade.Location = new Point(200, 28);
            _grade.Size = new Size(110, 30);
            _grade.BackColor = Color.Transparent;
            _scoreCard.Controls.Add(_grade);

            _scoreLine = new Label();
            _scoreLine.Text = "尚未体检";
            _scoreLine.Font = Theme.F(9f);
            _scoreLine.ForeColor = Theme.Muted;
            _scoreLine.AutoSize = false;
            _scoreLine.Location = new Point(201, 60);
            _scoreLine.Size = new Size(110, 22);
            _scoreLine.BackColor = Color.Transparent;
            _scoreCard.Controls.Add(_scoreLine);

            _hint = new Label();
            _hint.Text = "";
            _hint.Font = Theme.F(8.5f);
            _hint.ForeColor = Theme.Faint;
            _hint.AutoSize = false;
            _hint.Location = new Point(201, 84);
            _hint.Size = new Size(110, 26);
            _hint.BackColor = Color.Transparent;
            _scoreCard.Controls.Add(_hint);

            _scanBtn = new ActionButton("开始体检", true);
            _scanBtn.Location = new Point(196, 116);
            _scanBtn.Size = new Size(106, 34);
            _scanBtn.Click += delegate { if (ScanRequested != null) ScanRequested(this, EventArgs.Empty); };
            _scoreCard.Controls.Add(_scanBtn);

            _reportBtn = new ActionButton("完整报告", false);
            _reportBtn.Location = new Point(196, 158);
            _reportBtn.Size = new Size(106, 34);
            _reportBtn.Enabled = false;
            _reportBtn.Click += delegate { if (ReportRequested != null) ReportRequested(this, EventArgs.Empty); };
            _scoreCard.Controls.Add(_reportBtn);

            // 摘要卡片
            _tiles = new StatTile[4];
            string[] captions = { "处理器", "显卡", "内存", "硬盘" };
            for (int i = 0; i < 4; i++)
            {
                _tiles[i] = new StatTile(captions[i], "");
                _tiles[i].SetValue("—", "等待体检");
                Controls.Add(_tiles[i]);
            }

            // 分数构成
            _breakCard = new RoundPanel();
            Controls.Add(_breakCard);

            _breakTitle = new Label();
            _breakTitle.Text = "分数构成";
            _breakTitle.Font = Theme.FB(11f);
            _breakTitle.ForeColor = Theme.Text;
            _breakTitle.AutoSize = true;
            _breakTitle.Location = new Point(30, 13);
            _breakTitle.BackColor = Color.Transparent;
            _breakCard.Controls.Add(_breakTitle);

            string[] names = { "处理器", "内存", "硬盘", "显卡", "系统", "网络", "安全" };
            int[] maxes = { 20, 20, 20, 15, 10, 10, 5 };
            _bars = new ScoreBar[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                _bars[i] = new ScoreBar();
                _bars[i].SetValue(names[i], 0, maxes[i]);
                _breakCard.Controls.Add(_bars[i]);
            }

            // 体检发现
            _findCard = new RoundPanel();
            Controls.Add(_findCard);

            _findTitle = new Label();
            _findTitle.Text = "体检发现";
            _findTitle.Font = Theme.FB(11f);
            _findTitle.ForeColor = Theme.Text;
            _findTitle.AutoSize = true;
            _findTitle.Location = new Point(30, 13);
            _findTitle.BackColor = Color.Transparent;
            _findCard.Controls.Add(_findTitle);

            _conclusion = new Label();
            _conclusion.Font = Theme.F(9.5f);
            _conclusion.ForeColor = Theme.Text;
            _conclusion.AutoSize = false;
            _conclusion.Location = new Point(18, 44);
            _conclusion.Size = new Size(600, 40);
            _conclusion.BackColor = Color.Transparent;
            _findCard.Controls.Add(_conclusion);

            _findHost = new Panel();
            _findHost.Location = new Point(18, 86);
            _findHost.Size = new Size(600, 126);
            _findHost.BackColor = Color.Transparent;
            _findCard.Controls.Add(_findHost);

            _empty = new Label();
            _empty.Text = "点击“开始体检”，大约 10 秒就能看到完整结果。";
            _empty.Font = Theme.F(9f);
            _empty.ForeColor = Theme.Faint;
            _empty.AutoSize = false;
            _empty.Location = new Point(20, 96);
            _empty.Size = new Size(500, 24);
            _findCard.Controls.Add(_empty);

            _more = new LinkLabel();
            _more.Text = "查看完整报告 →";
            _more.Font = Theme.F(9f);
            _more.LinkColor = Theme.Red;
            _more.ActiveLinkColor = Theme.RedBright;
            _more.AutoSize = false;
            _more.Size = new Size(140, 22);
            _more.TextAlign = ContentAlignment.MiddleRight;
            _more.BackColor = Color.Transparent;
            _more.Visible = false;
            _more.LinkClicked += delegate { if (ReportRequested != null) ReportRequested(this, EventArgs.Empty); };
            _findCard.Controls.Add(_more);

            _anim = new Timer();
            _anim.Interval = 18;
            _anim.Tick += AnimTick;

            Resize += delegate { Relayout(); };
            Relayout();
        }

        void AnimTick(object sender, EventArgs e)
        {
            if (_display >= _target) { _display = _target; _ring.SetDisplay(_display); _anim.Stop(); return; }
            int step = Math.Max(1, (_target - _display) / 7);
            _display += step;
            if (_display > _target) _display = _target;
            _ring.SetDisplay(_display);
        }

        void Relayout()
        {
            int pad = 24;
            int width = ClientSize.Width - pad * 2;
            if (width < 100) return;

            int scoreW = width < 860 ? 290 : 320;
            _scoreCard.Width = scoreW;
            _scoreCard.Height = 260;
            _scoreCard.Location = new Point(pad, 92);

            int restX = pad + scoreW + 16;
            int restW = width - (scoreW + 16);
            int tileW = (restW - 14) / 2;
            if (tileW < 150) tileW = 150;
            int tileH = 123;
            _tiles[0].Location = new Point(restX, 92);
            _tiles[1].Location = new Point(restX + tileW + 14, 92);
            _tiles[2].Location = new Point(restX, 92 + tileH + 14);
            _tiles[3].Location = new Point(restX + tileW + 14, 92 + tileH + 14);
            for (int i = 0; i < 4; i++) { _tiles[i].Size = new Size(tileW, tileH); _tiles[i].Visible = tileW >= 120; }

            _breakCard.Location = new Point(pad, 92 + 254 + 20);
            _breakCard.Size = new Size(width, 246);
            int barW = (width - 54) / 2;
            for (int i = 0; i < _bars.Length; i++)
            {
                int col = i / 4;
                int row = i % 4;
                _bars[i].Location = new Point(18 + col * (barW + 18), 46 + row * 46);
                _bars[i].Size = new Size(barW, 44);
            }

            _findCard.Location = new Point(pad, 92 + 254 + 20 + 246 + 14);
            _findCard.Size = new Size(width, 270);
            _conclusion.Width = width - 36;
            _findHost.Width = width - 36;
            for (int i = 0; i < _findHost.Controls.Count; i++) _findHost.Controls[i].Width = _findHost.Width;
            _more.Location = new Point(width - 24 - 140, 242);

            AutoScrollMinSize = new Size(0, _findCard.Bottom + 20);
        }

        public void Bind(ScanResult r)
        {
            _hasResult = true;
            _reportBtn.Enabled = true;
            _scanBtn.Text = "重新体检";

            _ring.SetScore(r.TotalScore);
            _display = 0;
            _target = r.TotalScore;
            _ring.SetDisplay(0);
            _anim.Start();

            _grade.Text = r.Grade + " · " + Theme.GradeText(r.TotalScore);
            _grade.ForeColor = Theme.ScoreColor(r.TotalScore);
            _scoreLine.Text = "总分 " + r.TotalScore + " / 100";
            _hint.Text = r.ScannedAt.ToString("MM-dd HH:mm") + " 体检";

            _tiles[0].SetValue(r.CpuShort, r.CpuCores + " 核 " + r.CpuThreads + " 线程");
            _tiles[1].SetValue(r.GpuShort,
                r.GpuDiscrete ? (Theme.FormatBytes(r.GpuVram) + " 显存 · 独显") : "集成显卡");
            _tiles[2].SetValue(r.RamText, (r.RamType.Length > 0 ? r.RamType : "内存") + (r.RamSpeed > 0 ? " · " + r.RamSpeed + " MT/s" : ""));
            _tiles[3].SetValue(r.DiskText, "系统盘剩 " + r.DiskFreePercent + "%");

            for (int i = 0; i < _bars.Length; i++)
            {
                if (i < r.Scores.Count)
                {
                    ScoreItem s = r.Scores[i];
                    _bars[i].SetValue(s.Name, s.Score, s.Max);
                }
                else _bars[i].SetValue("—", 0, 1);
            }

            _conclusion.Text = r.Conclusion;

            _findHost.Visible = true;
            _empty.Visible = false;
            _more.Visible = true;
            while (_findHost.Controls.Count > 0)
            {
                Control c2 = _findHost.Controls[0];
                _findHost.Controls.Remove(c2);
                c2.Dispose();
            }
            int shown = Math.Min(3, r.Findings.Count);
            for (int i = 0; i < shown; i++)
            {
                FindingRow fr = new FindingRow(r.Findings[i]);
                fr.Location = new Point(0, i * 42);
                fr.Size = new Size(_findHost.Width, 42);
                _findHost.Controls.Add(fr);
            }

            Relayout();
        }

        public void SetScanning(bool scanning)
        {
            _scanBtn.Enabled = !scanning;
            _scanBtn.Text = scanning ? "体检中…" : (_hasResult ? "重新体检" : "开始体检");
            if (scanning)
            {
                _hint.Text = "正在体检…";
                if (!_hasResult)
                {
                    _grade.Text = "检测中";
                    _grade.ForeColor = Theme.Muted;
                    _empty.Text = "正在读取硬件、系统、网络和安全信息…";
                    _empty.Visible = true;
                }
            }
            else if (!_hasResult)
            {
                _grade.Text = "待体检";
                _grade.ForeColor = Theme.Faint;
                _empty.Text = "点击“开始体检”，大约 10 秒就能看到完整结果。";
                _empty.Visible = true;
            }
            _reportBtn.Enabled = _hasResult && !scanning;
        }

        public void SetEmpty()
        {
            _hasResult = false;
            _ring.SetScore(0);
            _grade.Text = "待体检";
            _grade.ForeColor = Theme.Faint;
            _scoreLine.Text = "尚未体检";
            _hint.Text = "";
            _conclusion.Text = "";
            while (_findHost.Controls.Count > 0) _findHost.Controls[0].Dispose();
            _findHost.Visible = false;
            _empty.Visible = true;
            _more.Visible = false;
            _reportBtn.Enabled = false;
            string[] names = { "处理器", "内存", "硬盘", "显卡", "系统", "网络", "安全" };
            int[] maxes = { 20, 20, 20, 15, 10, 10, 5 };
            for (int i = 0; i < _bars.Length; i++) _bars[i].SetValue(names[i], 0, maxes[i]);
        }
    }

    // ============================================================
    // 分段页面容器
    // ============================================================
    internal class PageView : Panel
    {
        public Label TitleLabel;
        public Label SubtitleLabel;
        private List<Control> _items = new List<Control>();

        public PageView(string title, string subtitle)
        {
            AutoScroll = true;
            BackColor = Theme.Bg;
            TitleLabel = new Label();
            TitleLabel.Text = title;
            TitleLabel.Font = Theme.FB(20f);
            TitleLabel.ForeColor = Theme.Text;
            TitleLabel.AutoSize = true;
            TitleLabel.Location = new Point(24, 18);
            TitleLabel.BackColor = Color.Transparent;
            Controls.Add(TitleLabel);

            SubtitleLabel = new Label();
            SubtitleLabel.Text = subtitle;
            SubtitleLabel.Font = Theme.F(9f);
            SubtitleLabel.ForeColor = Theme.Muted;
            SubtitleLabel.AutoSize = true;
            SubtitleLabel.Location = new Point(26, 56);
            SubtitleLabel.BackColor = Color.Transparent;
            Controls.Add(SubtitleLabel);
        }

        public void AddItem(Control c)
        {
            _items.Add(c);
            Controls.Add(c);
            Relayout();
        }

        public void ClearItems()
        {
            Control[] arr = _items.ToArray();
            _items.Clear();
            for (int i = 0; i < arr.Length; i++)
            {
                Controls.Remove(arr[i]);
                arr[i].Dispose();
            }
            Relayout();
        }

        public void SetHeader(string title, string subtitle)
        {
            TitleLabel.Text = title;
            SubtitleLabel.Text = subtitle;
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); Relayout(); }

        public void Relayout()
        {
            int pad = 24;
            int width = ClientSize.Width - pad * 2;
            if (width < 100) return;
            int y = 92;
            for (int i = 0; i < _items.Count; i++)
            {
                Control c = _items[i];
                c.Location = new Point(pad, y);
                c.Width = width;
                y += c.Height + 14;
            }
            AutoScrollMinSize = new Size(0, y + 8);
        }
    }
}

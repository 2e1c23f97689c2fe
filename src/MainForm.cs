/*
 * Builds a desktop window with a header, a navigation sidebar, a page host and a status bar, then
 * runs a cancellable background scan and fills its pages from the result. The constructor must
 * call BuildChrome before BuildPages, because the pages are placed into the host panel that
 * BuildChrome creates. StartScan runs Scanner.ScanAll on a pool thread and sends progress back to
 * the UI thread through Progress<ScanProgress>. When the scan finishes, it binds the overview and
 * report pages and rebuilds the five data pages from ScanResult.Page. The _scanning flag blocks a
 * second scan, and _cts lets both the stop button and form closing cancel the running one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Norvotra.PcCheck
{
    /// <summary>
    /// One progress report from the scan. Percent goes straight into the progress bar value and
    /// into the percentage label with a "%" suffix, and Text replaces the status line.
    /// </summary>
    internal class ScanProgress
    {
        public int Percent;
        public string Text;
        public ScanProgress(int percent, string text) { Percent = percent; Text = text; }
    }

    /// <summary>
    /// One labelled row of a section. The three-argument constructor copies the value into Tip, so
    /// the tooltip shows the value unless the four-argument constructor supplies other text.
    /// </summary>
    internal class InfoItem
    {
        public string Label = "";
        public string Value = "";
        public ItemStatus Status = ItemStatus.Info;
        public string Tip = "";

        public InfoItem(string label, string value, ItemStatus status)
        {
            Label = label; Value = value; Status = status; Tip = value;
        }

        public InfoItem(string label, string value, ItemStatus status, string tip)
        {
            Label = label; Value = value; Status = status; Tip = tip;
        }
    }

    /// <summary>
    /// A titled group of rows that RebuildDataPages draws as one card. Note defaults to an empty
    /// string, which means no note line. A null Note would throw when its Length is read.
    /// </summary>
    internal class Section
    {
        public string Title = "";
        public List<InfoItem> Items = new List<InfoItem>();
        public string Note = "";

        public Section(string title) { Title = title; }

        public void Add(string label, string value, ItemStatus status) { Items.Add(new InfoItem(label, value, status)); }
        public void Add(string label, string value, ItemStatus status, string tip) { Items.Add(new InfoItem(label, value, status, tip)); }
    }

    /// <summary>
    /// One page's scan data. Key picks the section order in OrderSections, and Title and Subtitle
    /// replace the page header after a scan.
    /// </summary>
    internal class PageData
    {
        public string Key = "";
        public string Title = "";
        public string Subtitle = "";
        public List<Section> Sections = new List<Section>();
        public PageData(string key, string title, string subtitle)
        {
            Key = key; Title = title; Subtitle = subtitle;
        }
    }

    /// <summary>
    /// Holder for one scored entry: a score against its maximum, with a key, display name and
    /// comment.
    /// </summary>
    internal class ScoreItem
    {
        public int Score;
        public int Max;
        public string Key = "";
        public string Name = "";
        public string Comment = "";
        public ScoreItem(string key, string name, int score, int max, string comment)
        {
            Key = key; Name = name; Score = score; Max = max; Comment = comment;
        }
    }

    /// <summary>
    /// Holder for one reported issue, with its severity, title, detail text and advice.
    /// </summary>
    internal class Finding
    {
        public ItemStatus Severity = ItemStatus.Info;
        public string Title = "";
        public string Detail = "";
        public string Advice = "";
        public Finding(ItemStatus severity, string title, string detail, string advice)
        {
            Severity = severity; Title = title; Detail = detail; Advice = advice;
        }
    }

    internal class MainForm : Form
    {
        private Panel _header, _side, _host, _statusBar;
        private Label _statusText;
        private FlatProgress _progress;
        private Label _progressPct;
        private ActionButton _cancelBtn;

        private OverviewPage _overview;
        private ReportPage _reportPage;
        /// <summary>
        /// _dataPages holds only the five PageView pages that RebuildDataPages refills, while
        /// _pages also holds the overview and report pages. Both use the same keys as the sidebar
        /// buttons in _navs.
        /// </summary>
        private Dictionary<string, PageView> _dataPages = new Dictionary<string, PageView>();
        private Dictionary<string, Control> _pages = new Dictionary<string, Control>();
        private Dictionary<string, NavButton> _navs = new Dictionary<string, NavButton>();
        /// <summary>
        /// Key of the page ShowPage last made visible. StartScan uses it to find the page to scroll
        /// when _scrollBottom is set.
        /// </summary>
        private string _current = "overview";

        private ScanResult _result;
        private CancellationTokenSource _cts;
        private bool _scanning;
        /// <summary>
        /// Last value of the report page's sensitive toggle, copied into each scan when it starts.
        /// </summary>
        private bool _sensitive;

        private string _startPage;
        private bool _autoScan;
        private bool _scrollBottom;
        /// <summary>
        /// Header image, loaded lazily on first paint.
        /// </summary>
        private System.Drawing.Image _dog;

        public MainForm(string startPage, bool autoScan, bool scrollBottom)
        {
            _startPage = startPage;
            _autoScan = autoScan;
            _scrollBottom = scrollBottom;

            Text = "明远电脑体检 v1.0.0";
            StartPosition = FormStartPosition.Manual;
            // Fits the window inside the working area with a 40 px margin and centres it. For
            // example, a 1366x728 area gives w=1200 and h=688, a minimum size of 1024x680, and a
            // location of (83, 20) from the area's corner.
            var work = Screen.PrimaryScreen.WorkingArea;
            int w = Math.Min(1200, work.Width - 40);
            int h = Math.Min(820, work.Height - 40);
            MinimumSize = new Size(Math.Min(1024, w), Math.Min(680, h));
            Size = new Size(w, h);
            Location = new Point(work.Left + (work.Width - w) / 2, work.Top + (work.Height - h) / 2);
            BackColor = Theme.Bg;
            Font = Theme.F(9.5f);
            // With no auto-scaling, the fixed pixel positions used in BuildSidebar, HeaderPaint
            // and LayoutStatus stay exactly as written.
            AutoScaleMode = AutoScaleMode.None;
            DoubleBuffered = true;
            // If the icon can't be extracted, the form keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            BuildChrome();
            BuildPages();
            // An unknown start key falls back to the overview page. ShowPage needs _pages and
            // _navs already filled, so this call must come after both builders.
            ShowPage(_pages.ContainsKey(_startPage) ? _startPage : "overview");

            // Closing only requests cancellation. The scan's finally block later checks IsDisposed
            // before it touches any control.
            FormClosing += delegate(object s, FormClosingEventArgs e)
            {
                if (_cts != null)
                {
                    try { _cts.Cancel(); } catch { }
                }
            };

            // The auto-scan waits for a one-shot 320 ms UI timer after Shown. The timer stops and
            // disposes itself on its first tick, so StartScan is called once.
            Shown += delegate
            {
                if (_autoScan)
                {
                    var t = new System.Windows.Forms.Timer();
                    t.Interval = 320;
                    t.Tick += delegate { t.Stop(); t.Dispose(); StartScan(); };
                    t.Start();
                }
            };
        }

        private void BuildChrome()
        {
            // Three rows: a 96 px header, a middle area that takes the remaining height, and a 36
            // px status bar.
            var root = new TableLayoutPanel();
            root.Dock = DockStyle.Fill;
            root.ColumnCount = 1;
            root.RowCount = 3;
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 96f));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            Controls.Add(root);

            _header = new Panel();
            _header.Dock = DockStyle.Fill;
            _header.Paint += HeaderPaint;
            root.Controls.Add(_header, 0, 0);

            var middle = new Panel();
            middle.Dock = DockStyle.Fill;
            middle.BackColor = Theme.Bg;
            root.Controls.Add(middle, 0, 1);

            _host = new Panel();
            _host.Dock = DockStyle.Fill;
            _host.BackColor = Theme.Bg;
            // The fill panel is added before the left-docked sidebar. WinForms docks later-added
            // controls first, so the sidebar takes its 200 px and _host fills the rest.
            middle.Controls.Add(_host);

            _side = new Panel();
            _side.Dock = DockStyle.Left;
            _side.Width = 200;
            _side.BackColor = Color.White;
            _side.Padding = new Padding(0, 14, 0, 0);
            middle.Controls.Add(_side);

            _statusBar = new Panel();
            _statusBar.Dock = DockStyle.Fill;
            _statusBar.BackColor = Color.White;
            // Draws a 1 px border line along the top edge of the status bar.
            _statusBar.Paint += delegate(object s, PaintEventArgs e)
            {
                using (var pen = new Pen(Theme.Border, 1f))
                {
                    e.Graphics.DrawLine(pen, 0, 0, _statusBar.Width, 0);
                }
            };
            root.Controls.Add(_statusBar, 0, 2);

            _statusText = new Label();
            _statusText.Text = "准备就绪";
            _statusText.Font = Theme.F(8.8f);
            _statusText.ForeColor = Theme.Muted;
            _statusText.AutoSize = false;
            _statusText.AutoEllipsis = true;
            _statusText.TextAlign = ContentAlignment.MiddleLeft;
            _statusText.Location = new Point(24, 8);
            _statusText.Height = 20;
            _statusBar.Controls.Add(_statusText);

            _progress = new FlatProgress();
            _progress.Height = 8;
            _progress.Width = 200;
            _progress.Visible = false;
            _statusBar.Controls.Add(_progress);

            _progressPct = new Label();
            _progressPct.Font = Theme.FB(8.5f);
            _progressPct.ForeColor = Theme.Red;
            _progressPct.AutoSize = false;
            _progressPct.TextAlign = ContentAlignment.MiddleRight;
            _progressPct.Width = 38;
            _progressPct.Height = 20;
            _progressPct.Visible = false;
            _statusBar.Controls.Add(_progressPct);

            _cancelBtn = new ActionButton("停止", false);
            _cancelBtn.Size = new Size(70, 26);
            _cancelBtn.Visible = false;
            // Cancelling only signals the token. The button is disabled so it can't be pressed
            // twice, and the progress widgets are hidden by StartScan's finally once the scan task
            // ends.
            _cancelBtn.Click += delegate
            {
                if (_cts != null)
                {
                    try { _cts.Cancel(); } catch { }
                    _cancelBtn.Enabled = false;
                    _statusText.Text = "正在停止…";
                }
            };
            _statusBar.Controls.Add(_cancelBtn);

            // Repositions the right-anchored widgets on every resize, and once now for the initial
            // size.
            _statusBar.Resize += delegate { LayoutStatus(); };
            LayoutStatus();

            BuildSidebar();
            UpdateIdleStatus();
        }

        private void BuildSidebar()
        {
            var bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 136;
            bottom.BackColor = Color.White;
            _side.Controls.Add(bottom);

            var ver = new Label();
            ver.Text = "v1.0.0 · 绿色版";
            ver.Font = Theme.F(8.5f);
            ver.ForeColor = Theme.Faint;
            ver.AutoSize = true;
            ver.Location = new Point(20, 14);
            bottom.Controls.Add(ver);

            var ro = new Label();
            ro.Text = "只读检测 · 数据不出本机";
            ro.Font = Theme.F(8.5f);
            ro.ForeColor = Theme.Faint;
            ro.AutoSize = true;
            ro.Location = new Point(20, 38);
            bottom.Controls.Add(ro);

            // Admin sessions show a plain label. Other sessions get a link that relaunches the
            // program elevated.
            if (Util.IsAdmin)
            {
                var adm = new Label();
                adm.Text = "管理员权限";
                adm.Font = Theme.F(8.5f);
                adm.ForeColor = Theme.Green;
                adm.AutoSize = true;
                adm.Location = new Point(20, 66);
                bottom.Controls.Add(adm);
            }
            else
            {
                var admBtn = new LinkLabel();
                admBtn.Text = "以管理员身份重启";
                admBtn.Font = Theme.F(8.5f);
                admBtn.LinkColor = Theme.Red;
                admBtn.ActiveLinkColor = Theme.RedBright;
                admBtn.AutoSize = true;
                admBtn.Location = new Point(20, 64);
                admBtn.LinkClicked += delegate { RestartElevated(); };
                bottom.Controls.Add(admBtn);
            }

            var tip = new Label();
            tip.Text = "管理员可读取硬盘健康、\r\nBitLocker、TPM 等深度信息。";
            tip.Font = Theme.F(8f);
            tip.ForeColor = Theme.Faint;
            tip.AutoSize = true;
            tip.Location = new Point(20, 86);
            bottom.Controls.Add(tip);

            string[] keys = new[] { "overview", "hardware", "system", "network", "security", "software", "report" };
            string[] labels = new[] { "概览", "硬件配置", "系统环境", "网络连接", "安全状态", "软件环境", "体检报告" };
            // Keys and labels are parallel arrays matched by index, and the loop walks them
            // backwards.
            for (int i = keys.Length - 1; i >= 0; i--)
            {
                var b = new NavButton(labels[i]);
                // Copies the key into a local for each iteration. Capturing the shared loop
                // variable i would leave every handler reading its final value of -1.
                string key = keys[i];
                b.Click += delegate { ShowPage(key); };
                _navs[key] = b;
                _side.Controls.Add(b);
            }
            _navs["overview"].Selected = true;
        }

        /// <summary>
        /// Every page is added to _host hidden, and ShowPage later makes exactly one visible. Each
        /// data page starts with a placeholder card that RebuildDataPages clears after the first
        /// scan.
        /// </summary>
        private void BuildPages()
        {
            _overview = new OverviewPage();
            _overview.Dock = DockStyle.Fill;
            _overview.ScanRequested += delegate { StartScan(); };
            _overview.ReportRequested += delegate { ShowPage("report"); };
            _host.Controls.Add(_overview);
            _overview.Visible = false;
            _pages["overview"] = _overview;

            string[][] pageDefs = new string[][]
            {
                new string[] { "hardware", "硬件配置", "处理器、内存、显卡、硬盘、主板与电池" },
                new string[] { "system", "系统环境", "Windows、运行库、固件与系统状态" },
                new string[] { "network", "网络连接", "适配器、论坛连通性、延迟与 DNS" },
                new string[] { "security", "安全状态", "杀毒、防火墙、UAC、加密与安全启动" },
                new string[] { "software", "软件环境", "已安装程序、浏览器、启动项与系统偏好" }
            };
            foreach (var def in pageDefs)
            {
                var pv = new PageView(def[1], def[2]);
                pv.Dock = DockStyle.Fill;
                pv.Visible = false;
                AddPlaceholder(pv);
                _host.Controls.Add(pv);
                _dataPages[def[0]] = pv;
                _pages[def[0]] = pv;
            }

            _reportPage = new ReportPage();
            _reportPage.Dock = DockStyle.Fill;
            _reportPage.Visible = false;
            // Rescans only when idle and when the toggle value really changed. A change made
            // during a scan is ignored and _sensitive keeps its old value, so a later toggle is
            // compared against that old value.
            _reportPage.SensitiveChanged += delegate
            {
                if (_scanning) return;
                if (_sensitive == _reportPage.Sensitive) return;
                _sensitive = _reportPage.Sensitive;
                StartScan();
            };
            _host.Controls.Add(_reportPage);
            _pages["report"] = _reportPage;
        }

        private void AddPlaceholder(PageView p)
        {
            var c = new CardView("等待体检");
            c.AddNote("点击“概览”里的“开始体检”，大约 10 秒后这里会显示详细数据。");
            p.AddItem(c);
        }

        private void HeaderPaint(object sender, PaintEventArgs e)
        {
            var p = _header;
            using (var bg = new LinearGradientBrush(new Point(0, 0), new Point(p.Width, p.Height),
                Color.FromArgb(104, 0, 0), Color.FromArgb(176, 24, 24)))
            {
                e.Graphics.FillRectangle(bg, p.ClientRectangle);
            }

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var glow = new SolidBrush(Color.FromArgb(22, 255, 255, 255)))
            {
                // Translucent circles near the top-right corner, partly outside the panel
                // (y=-140), so only their lower parts are drawn.
                e.Graphics.FillEllipse(glow, p.Width - 280, -140, 400, 400);
                e.Graphics.FillEllipse(glow, p.Width - 100, 50, 150, 150);
            }

            var box = new Rectangle(24, 20, 56, 56);
            using (var path = Theme.Round(box, 16))
            using (var b = new SolidBrush(Color.White))
            {
                e.Graphics.FillPath(b, path);
            }
            // 图标只读一次，之后每次重绘都用它
            var dog = _dog ?? (_dog = LoadDog());
            // If LoadDog returned null, _dog stays null, so the resource is looked up again on
            // every repaint. Meanwhile a one-character text mark is centred in the white box.
            if (dog != null)
                e.Graphics.DrawImage(dog, new Rectangle(30, 26, 44, 44));
            else
            using (var ft = Theme.FB(16f))
            {
                TextRenderer.DrawText(e.Graphics, "检", ft, box, Theme.Red, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }

            using (var t = Theme.FB(19f))
            {
                TextRenderer.DrawText(e.Graphics, "明远电脑体检", t, new Point(96, 24), Color.White, TextFormatFlags.NoPadding);
            }
            using (var f = Theme.F(9f))
            {
                TextRenderer.DrawText(e.Graphics, "青松论坛 · 全机环境检测 · 绿色版 v1.0.0", f, new Point(98, 55), Color.FromArgb(255, 214, 214), TextFormatFlags.NoPadding);
            }

            using (var f = Theme.F(8.8f))
            {
                string right = "只读检测  ·  不上传  ·  不写注册表";
                Size sz = TextRenderer.MeasureText(right, f);
                // Right-aligns the text 28 px from the panel's right edge, using its measured
                // width.
                int x = p.Width - sz.Width - 28;
                TextRenderer.DrawText(e.Graphics, right, f, new Point(x, 34), Color.FromArgb(255, 226, 226), TextFormatFlags.NoPadding);
                // 右下角显示权限标识（管理员/普通）
                string mode = Util.IsAdmin ? "管理员权限" : "普通权限";
                Color mc = Util.IsAdmin ? Color.FromArgb(200, 255, 200) : Color.FromArgb(255, 226, 226);
                // Ends the privilege text at the same right edge as the line above: the start is x
                // plus the first text's width minus this text's width.
                TextRenderer.DrawText(e.Graphics, mode, f, new Point(x + sz.Width - TextRenderer.MeasureText(mode, f).Width, 56), mc, TextFormatFlags.NoPadding);
            }
        }
        private System.Drawing.Image LoadDog()
        {
            try
            {
                // A missing resource gives a null stream, and any decoding error is caught, so
                // both lead to the text fallback. The stream is left open because Image.FromStream
                // needs it for the image's lifetime.
                var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("DogPng");
                return s == null ? null : System.Drawing.Image.FromStream(s);
            }
            catch { return null; }
        }

        /// <summary>
        /// Places everything relative to the right edge. At w=1200 the status text is 830 wide, the
        /// bar sits at x=870 (ending at 1070), the percentage label at 1078 and the stop button at
        /// 1126. The text never gets narrower than 120 px.
        /// </summary>
        private void LayoutStatus()
        {
            int w = _statusBar.ClientSize.Width;
            _statusText.Width = Math.Max(120, w - 370);
            _progress.Location = new Point(w - 330, 14);
            _progressPct.Location = new Point(w - 122, 8);
            _cancelBtn.Location = new Point(w - 74, 5);
        }

        /// <summary>
        /// Hides every page whose key differs from the one requested. An unknown key hides all
        /// pages, clears every nav highlight and leaves _current unchanged.
        /// </summary>
        private void ShowPage(string key)
        {
            foreach (var kv in _pages)
                kv.Value.Visible = kv.Key == key;
            Control c;
            if (_pages.TryGetValue(key, out c))
            {
                c.BringToFront();
                _current = key;
            }
            foreach (var kv in _navs)
                kv.Value.Selected = kv.Key == key;
        }

        /// <summary>
        /// Runs on the UI thread up to the await, so the _scanning check and set can't race with
        /// another click.
        /// </summary>
        private async void StartScan()
        {
            if (_scanning) return;
            _scanning = true;
            _cts = new CancellationTokenSource();
            _overview.SetScanning(true);
            _reportPage.SetScanning(true);
            _progress.Visible = true;
            _progressPct.Visible = true;
            _cancelBtn.Visible = true;
            _cancelBtn.Enabled = true;
            _progress.Value = 0;
            _progressPct.Text = "0%";
            _statusText.Text = "准备开始体检…";

            // Created on the UI thread, the Progress instance posts each report back to that
            // thread, so the callback can update controls directly.
            var progress = new Progress<ScanProgress>(delegate(ScanProgress p)
            {
                _progress.Value = p.Percent;
                _progressPct.Text = p.Percent + "%";
                _statusText.Text = p.Text;
            });

            try
            {
                var token = _cts.Token;
                // The token and the flag are copied to locals so the background lambda uses the
                // values captured at start, not the fields, which the finally block changes later.
                bool sensitive = _sensitive;
                var result = await Task.Run(() => Scanner.ScanAll(progress, token, false, sensitive));
                // If the form was closed during the scan, nothing is bound. The finally block
                // still runs and skips the control updates.
                if (IsDisposed) return;
                _result = result;
                _overview.Bind(result);
                _reportPage.Bind(result);
                RebuildDataPages(result);
                _statusText.Text = "体检完成 · 用时 " + result.ElapsedText + " · 总分 " + result.TotalScore + "（" + result.Grade + "）";
                // Scrolls the visible page to a large y so it lands at the bottom. This only
                // applies when that page is a ScrollableControl.
                if (_scrollBottom)
                {
                    Control cur;
                    _pages.TryGetValue(_current, out cur);
                    var scr = cur as ScrollableControl;
                    if (scr != null) scr.AutoScrollPosition = new Point(0, 10000);
                }
            }
            catch (OperationCanceledException)
            {
                _statusText.Text = "已停止体检";
            }
            catch (Exception ex)
            {
                _statusText.Text = "体检失败";
                MessageBox.Show(this, "体检过程中出现错误：\r\n" + ex.Message, "明远电脑体检", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Also runs after the early return and after errors. Nulling _cts after Dispose
                // makes the stop button and the FormClosing handler skip a disposed source.
                _scanning = false;
                if (!IsDisposed)
                {
                    _overview.SetScanning(false);
                    _reportPage.SetScanning(false);
                    _progress.Visible = false;
                    _progressPct.Visible = false;
                    _cancelBtn.Visible = false;
                }
                if (_cts != null) { _cts.Dispose(); _cts = null; }
            }
        }

        /// <summary>
        /// For each of the five data keys, fetches that page's data and skips any key with no data.
        /// Otherwise it replaces all cards with one card per section in OrderSections order,
        /// followed by a fixed footer card.
        /// </summary>
        private void RebuildDataPages(ScanResult r)
        {
            string[] keys = new string[] { "hardware", "system", "network", "security", "software" };
            for (int k = 0; k < keys.Length; k++)
            {
                var data = r.Page(keys[k]);
                PageView pv;
                if (data == null || !_dataPages.TryGetValue(keys[k], out pv)) continue;

                pv.SetHeader(data.Title, data.Subtitle);
                pv.ClearItems();

                var ordered = OrderSections(data);
                foreach (var section in ordered)
                {
                    var card = new CardView(section.Title);
                    foreach (var it in section.Items)
                        card.AddRow(it.Label, it.Value, it.Status, it.Tip);
                    // The note line is added only when the note is non-empty.
                    if (section.Note.Length > 0) card.AddNote(section.Note);
                    pv.AddItem(card);
                }

                var foot = new CardView("说明");
                foot.AddNote("以上数据均为本机只读采集；序列号、MAC、IP 等敏感字段默认隐藏。");
                pv.AddItem(foot);
            }
        }

        /// <summary>
        /// Puts known section titles first, in the fixed order for the page key, then appends all
        /// other sections in their original order. Any key not listed uses the last order array.
        /// For example, sections [B, X, A] with order [A, B] become [A, B, X].
        /// </summary>
        private List<Section> OrderSections(PageData data)
        {
            string[] order;
            if (data.Key == "hardware")
                order = new string[] { "处理器", "内存", "显卡", "硬盘", "显示器", "电池", "主板 / BIOS", "声卡 / 网卡" };
            else if (data.Key == "system")
                order = new string[] { "操作系统", "运行库 / 游戏组件", "固件与虚拟化", "系统状态" };
            else if (data.Key == "network")
                order = new string[] { "连接概况", "论坛连通性", "网络延迟", "Wi-Fi / 代理" };
            else if (data.Key == "security")
                order = new string[] { "杀毒 / 防火墙", "系统防护" };
            else
                order = new string[] { "已安装程序", "浏览器", "开机启动项", "系统偏好" };

            var result = new List<Section>();
            for (int i = 0; i < order.Length; i++)
            {
                for (int j = 0; j < data.Sections.Count; j++)
                {
                    // Only the first section with a given title is placed in order. A second
                    // section with the same title is a different object, so Contains doesn't find
                    // it and it is appended later with the unlisted ones.
                    if (data.Sections[j].Title == order[i]) { result.Add(data.Sections[j]); break; }
                }
            }
            // 其余未排序的
            for (int j = 0; j < data.Sections.Count; j++)
                if (!result.Contains(data.Sections[j])) result.Add(data.Sections[j]);
            return result;
        }

        /// <summary>
        /// Shows a prompt before any scan. Once _result exists, it shows that result's scan time as
        /// MM-dd HH:mm, along with its duration, total score and grade.
        /// </summary>
        private void UpdateIdleStatus()
        {
            if (_result == null)
                _statusText.Text = "准备就绪 · 点击“开始体检”";
            else
                _statusText.Text = "上次体检 " + _result.ScannedAt.ToString("MM-dd HH:mm") + " · 用时 " + _result.ElapsedText + " · 总分 " + _result.TotalScore + "（" + _result.Grade + "）";
        }

        private void RestartElevated()
        {
            try
            {
                // Shell execute with the runas verb raises the elevation prompt. No arguments are
                // passed, so the start page and the scan options don't carry over to the new
                // process.
                var psi = new System.Diagnostics.ProcessStartInfo(Application.ExecutablePath);
                psi.UseShellExecute = true;
                psi.Verb = "runas";
                System.Diagnostics.Process.Start(psi);
                // The window closes only if Process.Start returned. If the elevation prompt is
                // declined, the exception is caught and this window stays open.
                Close();
            }
            catch { }
        }
    }
}

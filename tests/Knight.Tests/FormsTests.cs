/*
 * Shows the security management and site editor forms under a real message loop and drives them by
 * clicking their controls. The forms' SOAP clients call a KnightServer WebServer started
 * in-process on a free port through ServiceBase's protected OnStart. A WinForms timer checks for
 * open message boxes every 100 ms, records their text and answers them, so modal prompts never
 * block a test. Dispose reloads the settings, stops the server and restores KnightServer.cfg and
 * the command-state folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using Cysafen.Knight.Core.Common.Utility.IPsec;
using Cysafen.Knight.Entity;
using Cysafen.Knight.KnightServer;
using Cysafen.Knight.Main4.KnightUserControls.SecurityStrategy;
using Cysafen.Knight.Main4.KnightUserControls.SiteManager;
using Cysafen.Knight.Main4.Properties;
using Cysafen.Knight.WebServicesHelp;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// 窗体库的对话框（需要显示，在 xvfb-run 下运行）：窗体的操作经 SOAP 客户端到测试中启动的 KnightServer。
    /// </summary>
    public class FormsTests : IDisposable
    {
        /// <summary>
        /// The private nested form type that MessageBox uses. The timer finds open boxes by this
        /// type and reads its private text and buttons fields.
        /// </summary>
        private static readonly Type BoxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
        private readonly List<string> _shown = new List<string>();
        /// <summary>
        /// A folder returned by TestEnv.UseWindowsCommands, which Dispose deletes.
        /// </summary>
        private readonly string _state = TestEnv.UseWindowsCommands();
        private readonly string _cfg = Path.Combine(Path.GetDirectoryName(typeof(WebServer).Assembly.Location), "KnightServer.cfg");
        private readonly string _saved;
        private readonly WebServer _server = new WebServer();
        private readonly System.Windows.Forms.Timer _answer = new System.Windows.Forms.Timer { Interval = 100 };

        /// <summary>在空闲端口上启动 KnightServer，窗体的 SOAP 客户端指向它；消息框由计时器作答。</summary>
        public FormsTests()
        {
            _saved = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Gives the server its port and the InnerService root folder. The file must exist
            // before OnStart reads it.
            File.WriteAllText(_cfg, "PortNumber=" + port + "\nRootPath=" + Path.Combine(TestEnv.Root, "Cysafen.Knight.InnerService") + "\n");
            Service(_server, "OnStart", (object)new string[0]);
            // Changes Settings.Default in memory only. Dispose calls Reload to drop these URLs.
            Settings.Default["InServiceUrl"] = "http://127.0.0.1:" + port + "/InService.asmx";
            Settings.Default["SecServiceUrl"] = "http://127.0.0.1:" + port + "/SecService.asmx";
            _answer.Tick += Answer;
        }

        public void Dispose()
        {
            _answer.Dispose();
            Settings.Default.Reload();
            Service(_server, "OnStop");
            if (_saved == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _saved);
            Directory.Delete(_state, true);
        }

        /// <summary>记下每个消息框的文字并答“确定/是”。</summary>
        private void Answer(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == BoxType).ToArray())
            {
                _shown.Add((string)BoxType.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                MessageBoxButtons buttons = (MessageBoxButtons)BoxType.GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                // YesNo boxes get Yes, so save prompts are accepted, and all other boxes get OK.
                // Setting DialogResult closes the modal box and returns control to the click
                // handler.
                box.DialogResult = buttons == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
            }
        }

        private string Click(Form form, string name)
        {
            // Counts the boxes before the click. PerformClick runs the handler synchronously and
            // the timer answers boxes inside its modal loop, so a new entry at index n belongs to
            // this click.
            int n = _shown.Count;
            ((Button)form.Controls.Find(name, true)[0]).PerformClick();
            return _shown.Count > n ? _shown[n] : null;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls recursively. The [0] index throws if no control has that
            // name.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static void Service(WebServer server, string name, params object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, args);
        }

        [Fact]
        public void SecurityDialogAddsListsEnablesStopsAndDeletesFilters()
        {
            List<string> logs = new List<string>();
            // The form invokes the callback after each change, and each call adds what new
            // SS().GetLogs() returns. The two successful adds therefore give two entries.
            FrmSecurityManagement form = new FrmSecurityManagement(delegate { logs.Add(new SS().GetLogs()); });
            form.Show();
            _answer.Start();

            // 空IP是无害的错误：只有提示，不调用服务
            Assert.Equal("IP不能为空", Click(form, "btnWhiteAdd"));
            Find<TextBox>(form, "txtWhiteIp").Text = "10.0.0.1";
            Find<CheckBox>(form, "chkWhitePort").Checked = true;
            Assert.Equal("添加成功", Click(form, "btnWhiteAdd"));
            Find<TextBox>(form, "txtBlackIp").Text = "10.0.0.2";
            Find<NumericUpDown>(form, "txtBlackPort").Value = 8080;
            Assert.Equal("添加成功", Click(form, "btnBlackAdd"));
            Assert.Equal(2, logs.Count);
            Assert.Contains("添加IP黑名单", logs[1]);

            Click(form, "btnRefreshWhiteList");
            Click(form, "btnRefreshBlackList");
            DataGridView black = Find<DataGridView>(form, "dataGridView1");
            Assert.Equal(new[] { "10.0.0.2", "me", "8080" }, new[] { 0, 2, 3 }.Select(c => black.Rows[0].Cells[c].Value.ToString()));
            Assert.Equal("0", Find<DataGridView>(form, "dataGridView2").Rows[0].Cells[3].Value);
            CheckBox cbBlack = Find<CheckBox>(form, "cbBlack");
            Assert.Equal("黑名单-（未启用）", cbBlack.Text);

            cbBlack.Checked = true;
            Click(form, "btnSave");
            // Saving while the black-list box is checked activates the policy checked with true,
            // and stopping deactivates it again.
            Assert.True(IPS.PolicyIsActivated(true));
            Click(form, "btnStop");
            Assert.False(IPS.PolicyIsActivated(true));

            black.CurrentCell = black.Rows[0].Cells[0];
            ((ToolStripMenuItem)black.ContextMenuStrip.Items[0]).PerformClick();
            Assert.Equal("删除成功", _shown.Last());
            Assert.Empty(new IS().ReloadFilterList(true));

            // 关闭时提示保存，答“是”则启用选中的白名单
            Find<CheckBox>(form, "cbWhite").Checked = true;
            form.Close();
            // The save prompt is the second-to-last box because answering Yes raises one more box
            // after it.
            Assert.Equal("属性已更改，是否要保存", _shown[_shown.Count - 2]);
            Assert.True(IPS.PolicyIsActivated(false));
        }

        /// <summary>
        /// 站点编辑窗体：站点的 .NET 版本预选；没有选中项时下移不动列表；改名后修改服务拿到的是原名，连接数写回站点。
        /// </summary>
        [Fact]
        public void SiteEditorSelectsTheVersionAndSendsTheOldNameAndEdits()
        {
            // Points windir at a temp tree that holds the v4.0.30319 framework folder with an
            // empty aspnet_isapi.dll, so the editor offers that version. The real value is
            // restored in finally.
            string windir = Environment.GetEnvironmentVariable("windir");
            string dir = TestEnv.TempDir();
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Microsoft.NET", "Framework", "v4.0.30319")).FullName, "aspnet_isapi.dll"), "");
            Environment.SetEnvironmentVariable("windir", dir);
            EditorSite editor = new EditorSite();
            try
            {
                editor.siteManger = new WebSiteInfo { Name = "a", SiteDir = dir, SiteLogDir = dir, Domain = "a.com b.com", DefDoc = "index.html default.aspx", Port = 80, ConnLimit = 10, NetVer = "v4.0.30319" };
                editor.Show();
                Assert.Equal("v4.0.30319", Find<ComboBox>(editor, "DotnetEditionTextBox").SelectedItem);
                // PictureBox has no PerformClick, so the protected OnClick is called by
                // reflection. With no list item selected, the order must stay unchanged.
                foreach (string down in new[] { "btn_DefaultDown", "btn_DomainDown" })
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find<PictureBox>(editor, down), new object[] { EventArgs.Empty });
                Assert.Equal(new object[] { "index.html", "default.aspx" }, Find<ListBox>(editor, "DetailDefaultListBox").Items.Cast<object>());

                Find<TextBox>(editor, "DetailsNameTextBox").Text = "b";
                Find<TextBox>(editor, "maxTextBox").Text = "20";
                Click(editor, "UpdateBtn");
                // Pumps messages up to 100 times until the details group is enabled again, because
                // the update completes after the click handler returns.
                for (int i = 0; i < 100 && !Find<GroupBox>(editor, "SiteDetailsGroupBox").Enabled; i++) Application.DoEvents();
                // _OldName must still hold the name from before the edit, which is the name the
                // modify call is given.
                Assert.Equal("a", editor._OldName);
                Assert.Equal(20, editor.siteManger.ConnLimit);
            }
            finally
            {
                editor.Dispose();
                Environment.SetEnvironmentVariable("windir", windir);
                Directory.Delete(dir, true);
            }
        }
    }
}

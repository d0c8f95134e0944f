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
using Cysafen.Knight.KnightServer;
using Cysafen.Knight.Main4.KnightUserControls.SecurityStrategy;
using Cysafen.Knight.Main4.Properties;
using Cysafen.Knight.WebServicesHelp;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// 窗体库的对话框（需要显示，在 xvfb-run 下运行）：窗体的操作经 SOAP 客户端到测试中启动的 KnightServer。
    /// </summary>
    public class FormsTests
    {
        private static readonly Type BoxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
        private readonly List<string> _shown = new List<string>();

        /// <summary>记下每个消息框的文字并答“确定/是”。</summary>
        private void Answer(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == BoxType).ToArray())
            {
                _shown.Add((string)BoxType.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                MessageBoxButtons buttons = (MessageBoxButtons)BoxType.GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.DialogResult = buttons == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
            }
        }

        private string Click(Form form, string name)
        {
            int n = _shown.Count;
            ((Button)form.Controls.Find(name, true)[0]).PerformClick();
            return _shown.Count > n ? _shown[n] : null;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        private static void Service(WebServer server, string name, params object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, args);
        }

        [Fact]
        public void SecurityDialogAddsListsEnablesStopsAndDeletesFilters()
        {
            string state = TestEnv.UseWindowsCommands();
            string cfg = Path.Combine(Path.GetDirectoryName(typeof(WebServer).Assembly.Location), "KnightServer.cfg");
            string saved = File.Exists(cfg) ? File.ReadAllText(cfg) : null;
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            File.WriteAllText(cfg, "PortNumber=" + port + "\nRootPath=" + Path.Combine(TestEnv.Root, "003_CysafenKnightInnerService") + "\n");
            WebServer server = new WebServer();
            Service(server, "OnStart", (object)new string[0]);
            Settings.Default["InServiceUrl"] = "http://127.0.0.1:" + port + "/InService.asmx";
            Settings.Default["SecServiceUrl"] = "http://127.0.0.1:" + port + "/SecService.asmx";
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
            answer.Tick += Answer;
            try
            {
                List<string> logs = new List<string>();
                FrmSecurityManagement form = new FrmSecurityManagement(delegate { logs.Add(new SS().GetLogs()); });
                form.Show();
                answer.Start();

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
                Assert.Equal("属性已更改，是否要保存", _shown[_shown.Count - 2]);
                Assert.True(IPS.PolicyIsActivated(false));
            }
            finally
            {
                answer.Dispose();
                Settings.Default.Reload();
                Service(server, "OnStop");
                if (saved == null) File.Delete(cfg); else File.WriteAllText(cfg, saved);
                Directory.Delete(state, true);
            }
        }
    }
}

/*
 * Edits one web site's settings in a modal form. Before the form loads, the caller must set
 * siteManger and NodeFather ("IIS", "Apache" or "Nginx"). EditorSite_Load copies siteManger into
 * the controls and fills the .NET version list from rs.DotNetVer(). UpdateBtn_Click_1 checks the
 * name and port, writes the controls back into siteManger, and joins both list boxes into
 * space-separated strings. It then starts backgroundWorker1. On that worker, DoWork calls
 * rs.SiteEdt with the name captured at load time, then rs.SiteStatus. RunWorkerCompleted reads
 * _ModifySiteResult, set by the worker, to either close with DialogResult.OK or re-enable the form
 * for another try.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Cysafen.Knight.InnerService;
using Cysafen.Knight.WebServicesHelp;
using Cysafen.Knight.Core;
using Cysafen.Knight.Entity;
using System.IO;
using System.Text.RegularExpressions;
namespace Cysafen.Knight.Main4.KnightUserControls.SiteManager
{
    public partial class EditorSite : Form
    {
        public readonly OperControl _oper = new OperControl();
        private IS rs = new IS();
        //修改的网站类
        public string NodeFather;
        /// <summary>
        /// Must be assigned before the form is shown. Load reads its Name, SiteDir, SiteLogDir,
        /// Domain, DefDoc, Port, limits and NetVer, and Update overwrites those same members.
        /// Domain and DefDoc are split without a null check, so a null value throws during Load.
        /// </summary>
        public WebSiteInfo siteManger;
        //修改的网站原名称
        public string Domain = "";
        public string Defaul = "";
        /// <summary>
        /// The site name as it was when Load ran. DoWork passes it to SiteEdt together with
        /// siteManger, whose Name may have been edited since.
        /// </summary>
        public string _OldName=string.Empty;
        /// <summary>
        /// Copy of the status chosen at Update time, handed to SiteStatus on the worker thread.
        /// </summary>
        public bool SiteStatus;
        public string logpath = "";
        public string logPath = "";
        /// <summary>
        /// Written only by DoWork and read by RunWorkerCompleted. It keeps its last value across
        /// attempts, and stays false if NodeFather matches no case.
        /// </summary>
        public bool _ModifySiteResult = false;
        /// <summary>
        /// Load fills domain and detildefault by splitting siteManger.Domain and siteManger.DefDoc;
        /// the list boxes are then filled from these arrays.
        /// </summary>
        public string[] domain;

        public string[] detildefault;
        public EditorSite()
        {
            InitializeComponent();

        }


        /// <summary>
        /// Adds the text in textBox1 as a bound domain. It accepts "localhost" in any case, a host
        /// name with at least one dot, or a dotted IPv4 address whose octets are 0 to 255.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            string values = textBox1.Text.Trim();
            if (!string.IsNullOrEmpty(values))
            {
                Regex r1 = new Regex(@"^[\*a-zA-Z0-9][-a-zA-Z0-9]{0,62}(\.[a-zA-Z0-9][-a-zA-Z0-9]{0,62})+\.?$");//验证域名格式
                Regex r = new Regex(@"^(((25[0-5])|(2[0-4]\d)|(1\d\d)|([1-9]\d)|\d)(\.((25[0-5])|(2[0-4]\d)|(1\d\d)|([1-9]\d)|\d)){3})$");//验证IP格式
                if (values.ToLower() != "localhost" && (!r1.IsMatch(values)) && (!r.IsMatch(values)))
                {
                    MessageBox.Show("输入的域名不符合命名规则，请修改！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {

                    if (DetailsDomainListBox.Items.Count > 0)
                    {
                        if (DetailsDomainListBox.Items.Contains(values))
                        {
                            MessageBox.Show("此域名已存在！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }
                    DetailsDomainListBox.Items.Add(values);
                    // The input box is cleared only after a successful add, so a rejected entry
                    // stays in the box to be corrected.
                    textBox1.Text = string.Empty;
                }

            }
            else
            {
                MessageBox.Show("请输入要绑定的域名！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                textBox1.Focus();
            }
        }

        /// <summary>
        /// Removes the selected domain. The guard returns when nothing is selected, because
        /// RemoveAt(-1) would throw.
        /// </summary>
        private void pictureBox2_Click(object sender, EventArgs e)
        {
            if (DetailsDomainListBox.SelectedIndex < 0)
            {
                return;
            }
            // The comparison is case-sensitive, so only the exact text "localhost" is protected
            // from removal.
            if (!DetailsDomainListBox.SelectedItem.ToString().Equals("localhost"))
            {
                this.DetailsDomainListBox.Items.RemoveAt(this.DetailsDomainListBox.SelectedIndex);
            }
            else
            {
                MessageBox.Show("请不要删除localhost");
            }
        }

        /// <summary>
        /// Adds a default document using the same host-name and IPv4 patterns as the domain list.
        /// For example, "index.html" passes as two labels, while "index" (no dot) or "my_page.html"
        /// (underscore) is rejected.
        /// </summary>
        private void pictureBox6_Click(object sender, EventArgs e)
        {
            string values = AddSiteDocTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(values))
            {
                Regex r1 = new Regex(@"^[\*a-zA-Z0-9][-a-zA-Z0-9]{0,62}(\.[a-zA-Z0-9][-a-zA-Z0-9]{0,62})+\.?$");//验证域名格式
                Regex r = new Regex(@"^(((25[0-5])|(2[0-4]\d)|(1\d\d)|([1-9]\d)|\d)(\.((25[0-5])|(2[0-4]\d)|(1\d\d)|([1-9]\d)|\d)){3})$");//验证IP格式
                if (values.ToLower() != "localhost" && (!r1.IsMatch(values))&&(!r.IsMatch(values)))
                {
                    MessageBox.Show("输入的文档不符合命名规则，请修改！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    if (DetailDefaultListBox.Items.Count > 0)
                    {
                        if (DetailDefaultListBox.Items.Contains(values))
                        {
                            MessageBox.Show("此文档已存在！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }
                    DetailDefaultListBox.Items.Add(values);
                    AddSiteDocTextBox.Text = string.Empty;
                }

            }
            else
            {
                MessageBox.Show("请输入要绑定的文档！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                AddSiteDocTextBox.Focus();
            }
        }

        /// <summary>
        /// Removes the selected default document, or does nothing when none is selected.
        /// </summary>
        private void pictureBox5_Click(object sender, EventArgs e)
        {
            if (DetailDefaultListBox.SelectedIndex < 0)
            {
                return;
            }
            this.DetailDefaultListBox.Items.RemoveAt(this.DetailDefaultListBox.SelectedIndex);
        }

        private void pictureBox4_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog filebox = new FolderBrowserDialog();
            filebox.Description = "选择的路径！如果不是自定义的路径，请保持默认的信息，创建站点会自动创建该路径！";
            // The dialog starts in the current log directory only if that text names a directory
            // that exists; otherwise it opens at its default location.
            if (!string.IsNullOrEmpty(LogtextBox.Text.Trim()) && Directory.Exists(LogtextBox.Text.Trim()))
            {
                filebox.SelectedPath = LogtextBox.Text;
            }

            if (DialogResult.OK == filebox.ShowDialog())
            {
                LogtextBox.Text = filebox.SelectedPath;
            }

        }
        
        /// <summary>
        /// Checks the form, moves every control value into siteManger and starts the worker. Any
        /// exception up to RunWorkerAsync, such as non-numeric text in a number field, is reported
        /// by the catch block.
        /// </summary>
        private void UpdateBtn_Click_1(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(DetailsNameTextBox.Text))
                {
                    toolTip1.Show("请填写站点名字", DetailsNameTextBox);
                    return;
                }
                // Only ports 1 to 65535 pass this check. Non-numeric text throws and ends in the
                // catch below.
                if (!string.IsNullOrEmpty(PortTextBox.Text))
                {
                    if (int.Parse(PortTextBox.Text) <= 0 || int.Parse(PortTextBox.Text) > 65535)
                    {
                        toolTip1.Show("不在有效的端口范围内", PortTextBox);
                        return;
                    }
                }
                else
                {
                    toolTip1.Show("请填写端口", PortTextBox);
                    return;
                } 
                // The button sits inside SiteDetailsGroupBox, so disabling the group blocks a
                // second click while the worker runs. RunWorkerAsync would throw on a busy worker.
                // RunWorkerCompleted restores these controls only on failure.
                SiteDetailsGroupBox.Enabled = false;
                pictureBox7.Visible = true;
                label1.Visible = true;
                //网站名
                siteManger.Name = DetailsNameTextBox.Text;
                //网站端口
                siteManger.Port = int.Parse(PortTextBox.Text);
                siteManger.SiteDir = DetailsPathTextBox.Text;
                // Matches the text of the first dropdown item. Any other text, including empty,
                // sets the status to stopped.
                if (SiteStatusTextBox.Text == "开启")
                {
                    //网站状态
                    siteManger.SiteStatus = true;
                    SiteStatus = true;
                }
                else
                {
                    //网站状态
                    siteManger.SiteStatus = false;
                    SiteStatus = false;
                }
                // Same rule as the status dropdown: only the first item's text gives true.
                if (IsSingleAppPoolComboBox.Text == "开启")
                {
                    siteManger.IsSingleAppPool = true;
                }
                else
                {
                    siteManger.IsSingleAppPool = false;
                }
              // long.Parse and int.Parse throw on empty or non-numeric text. That ends in the
              // catch block before the worker is started.
              siteManger.BandLimit=long.Parse(BandTextBox.Text);
              siteManger.ConnLimit = int.Parse(maxTextBox.Text);
              // This is empty when Load found no version item containing siteManger.NetVer, since
              // the dropdown then has nothing selected.
              siteManger.NetVer = DotnetEditionTextBox.Text;
              siteManger.SiteLogDir = LogtextBox.Text;
              if (LogtextBox.Text == "")
              {
                  MessageBox.Show("日志目录为必填内容，不填默认为C：\\log文件夹");
                  siteManger.SiteLogDir = "C:\\log";
                  LogtextBox.Text = "C:\\log";
              }        
             
                // Each domain is followed by one space and the tail is trimmed. For example, items
                // "a.com" and "localhost" give "a.com localhost ", which is stored as "a.com
                // localhost". List order is kept, so the up and down buttons decide the stored
                // order.
                Domain = "";
                foreach (object o in DetailsDomainListBox.Items)
                {
                    Domain += string.Format("{0} ", o.ToString());
                }
                siteManger.Domain = Domain.Trim();
                // Each document is wrapped in spaces. Two items give " index.html  default.aspx ",
                // stored as "index.html  default.aspx" with a double space inside. Load splits
                // with RemoveEmptyEntries, so the empty piece is dropped and the two items come
                // back.
                Defaul = "";
                foreach (object o in DetailDefaultListBox.Items)
                {
                    Defaul += string.Format(" {0} ", o.ToString());
                }
                siteManger.DefDoc = Defaul.Trim();
                siteManger.SiteLogDir = LogtextBox.Text;
                backgroundWorker1.RunWorkerAsync(); 
          
            }
            catch (Exception ex)
            {
                MessageBox.Show("请按要求填写正确的站点信息\n错误信息为：\n"+ex);
                
            }
        }

        private void EXCBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Wired in the designer to both Load and the form's Click, so each run refills every
        /// control from siteManger. A null Name closes the form before any other member is read.
        /// </summary>
        private void EditorSite_Load(object sender, EventArgs e)
        {
            if (siteManger.Name == null)
            {
                this.Close();
                return;
            }
            string[]strs = null;
            DetailsNameTextBox.Text = siteManger.Name;
            _OldName = siteManger.Name;
            DetailsPathTextBox.Text = siteManger.SiteDir;
            LogtextBox.Text = siteManger.SiteLogDir;
             //网站域名
            this.domain = siteManger.Domain.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            this.DetailsDomainListBox.Items.Clear();
            this.DetailsDomainListBox.Items.AddRange(domain);
            //网站文档
            this.detildefault = siteManger.DefDoc.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            this.DetailDefaultListBox.Items.Clear();
            this.DetailDefaultListBox.Items.AddRange(detildefault);
            //网站端口
            this.PortTextBox.Text = siteManger.Port.ToString();
            //网站状态
            if (siteManger.SiteStatus)
            {
                SiteStatusTextBox.SelectedIndex = 0;
            }
            else
            {
                SiteStatusTextBox.SelectedIndex = 1;
            }
            if (siteManger.IsSingleAppPool)
            {
                IsSingleAppPoolComboBox.SelectedIndex = 0;
            }
            else
            {
                IsSingleAppPoolComboBox.SelectedIndex = 1;
            }
            maxTextBox.Text = siteManger.ConnLimit.ToString();
            BandTextBox.Text = siteManger.BandLimit.ToString();
            // The dropdown is rebuilt from the values returned by rs.DotNetVer(). Clearing it
            // first keeps repeated runs from adding the items twice.
            strs = rs.DotNetVer();
            DotnetEditionTextBox.Items.Clear();
            for (int i = 0; i < strs.Length; i++)
            {
                DotnetEditionTextBox.Items.Add(strs[i]);
            }
            string netVer = siteManger.NetVer;
            if (DotnetEditionTextBox.Items != null && DotnetEditionTextBox.Items.Count > 0)         //下拉框内容
            {
                for (int i = 0; i < DotnetEditionTextBox.Items.Count; i++)
                {
                    // Selects the first item whose text contains netVer as a substring. With no
                    // match, or an empty netVer, nothing is selected.
                    if (!string.IsNullOrEmpty(netVer) && DotnetEditionTextBox.Items[i].ToString().IndexOf(netVer) > -1)
                    {
                        DotnetEditionTextBox.SelectedIndex = i;
                        break;
                    }

                }

            }
            // For Apache and Nginx, the app-pool choice, the limits, the .NET version and the site
            // name are all locked. Only IIS leaves these editable.
            if (NodeFather == "Apache")
            {
                IsSingleAppPoolComboBox.Enabled = false;
                DisableNetVer();
                return;
            }
            if (NodeFather == "Nginx")
            {
                IsSingleAppPoolComboBox.Enabled = false;
                DisableNetVer();
                return;
            }
            
        }
        /// <summary>
        /// Also disables DetailsNameTextBox. A site under Apache or Nginx therefore keeps the name
        /// passed to SiteEdt as _OldName.
        /// </summary>
        public void DisableNetVer()
        {
            maxTextBox.Enabled = false;
            BandTextBox.Enabled = false;
            DotnetEditionTextBox.Enabled = false;
            DetailsNameTextBox.Enabled = false;
            IsSingleAppPoolComboBox.Enabled = false;
        }

        /// <summary>
        /// Same browse flow as the log directory button, applied to the site path.
        /// </summary>
        private void pictureBox3_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog filebox = new FolderBrowserDialog();
            filebox.Description = "选择的路径！如果不是自定义的路径，请保持默认的信息，创建站点会自动创建该路径！";
            if (!string.IsNullOrEmpty(DetailsPathTextBox.Text.Trim()) && Directory.Exists(DetailsPathTextBox.Text.Trim()))
            {
                filebox.SelectedPath = DetailsPathTextBox.Text;
            }

            if (DialogResult.OK == filebox.ShowDialog())
            {
                DetailsPathTextBox.Text = filebox.SelectedPath;
            }
        }
        /// <summary>
        /// Moves the selected document one place up by removing it and reinserting it at index - 1,
        /// then reselects it so repeated clicks keep moving it. Index 0, or no selection (-1), is
        /// ignored.
        /// </summary>
        private void btn_DefaultUp_Click(object sender, EventArgs e)
        {
            int index = this.DetailDefaultListBox.SelectedIndex;
            if (index > 0)
            {
                object item = this.DetailDefaultListBox.SelectedItem;

                this.DetailDefaultListBox.Items.RemoveAt(index);

                this.DetailDefaultListBox.Items.Insert(index - 1, item);

                this.DetailDefaultListBox.SelectedIndex = index - 1;

            }
        }

        /// <summary>
        /// Moves the selected document one place down. With three items, index 2 fails 2 &lt; 2 and
        /// stays last; -1 means nothing is selected.
        /// </summary>
        private void btn_DefaultDown_Click(object sender, EventArgs e)
        {
            int index = this.DetailDefaultListBox.SelectedIndex;
            if (index > -1 && index < this.DetailDefaultListBox.Items.Count - 1)
            {
                object item = this.DetailDefaultListBox.SelectedItem;

                this.DetailDefaultListBox.Items.RemoveAt(index);

                this.DetailDefaultListBox.Items.Insert(index + 1, item);

                this.DetailDefaultListBox.SelectedIndex = index + 1;

            }
        }

        /// <summary>
        /// Same move-up logic as for default documents, applied to the domain list.
        /// </summary>
        private void btn_DomainUp_Click(object sender, EventArgs e)
        {
            int index = this.DetailsDomainListBox.SelectedIndex;
            if (index > 0)
            {
                object item = this.DetailsDomainListBox.SelectedItem;

                this.DetailsDomainListBox.Items.RemoveAt(index);

                this.DetailsDomainListBox.Items.Insert(index - 1, item);

                this.DetailsDomainListBox.SelectedIndex = index - 1;

            }
        }

        /// <summary>
        /// Same move-down logic as for default documents, applied to the domain list.
        /// </summary>
        private void btn_DomainDown_Click(object sender, EventArgs e)
        {
            int index = this.DetailsDomainListBox.SelectedIndex;
            if (index > -1 && index < this.DetailsDomainListBox.Items.Count - 1)
            {
                object item = this.DetailsDomainListBox.SelectedItem;

                this.DetailsDomainListBox.Items.RemoveAt(index);

                this.DetailsDomainListBox.Items.Insert(index + 1, item);

                this.DetailsDomainListBox.SelectedIndex = index + 1;

            }
        }

        /// <summary>
        /// Runs on the worker thread. The text in NodeFather selects the server type. SiteEdt is
        /// called first with the old name; SiteStatus is then called with the new name, whatever
        /// SiteEdt returned. Message boxes are shown from this thread.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            bool statusResult;
              switch (NodeFather)
                    {
                        //修改IIS的网站
                        case "IIS":
                            _ModifySiteResult = rs.SiteEdt(WebSvrType.IIS, _OldName, siteManger);
                            statusResult = rs.SiteStatus(WebSvrType.IIS, siteManger.Name, SiteStatus);
                            // A success message needs both calls to succeed. RunWorkerCompleted
                            // checks _ModifySiteResult alone, so statusResult changes only which
                            // message is shown here.
                            if (_ModifySiteResult==true)
                            {
                                if (statusResult==true)
                                {
                                    MessageBox.Show("修改成功！");
                                }
                                else
                                {
                                    MessageBox.Show("修改失败！");
                                }
                            }
                            else
                            {
                                MessageBox.Show("修改失败！");
                            }
                            break;
                        //修改Apache的网站
                        case "Apache":
                            _ModifySiteResult = rs.SiteEdt(WebSvrType.Apache, _OldName, siteManger);
                            statusResult = rs.SiteStatus(WebSvrType.Apache, siteManger.Name, SiteStatus);
                            if (_ModifySiteResult == true)
                            {
                                if (statusResult == true)
                                {
                                    MessageBox.Show("修改成功！");
                                }
                                else
                                {
                                    MessageBox.Show("修改失败！");
                                }
                            }
                            else
                            {
                                MessageBox.Show("修改失败！");
                            }
                            break;
                        //修改Nginx的网站
                        case "Nginx":
                            _ModifySiteResult = rs.SiteEdt(WebSvrType.Nginx, _OldName, siteManger);
                            statusResult = rs.SiteStatus(WebSvrType.Nginx, siteManger.Name, SiteStatus);
                            if (_ModifySiteResult == true)
                            {
                                if (statusResult == true)
                                {
                                    MessageBox.Show("修改成功！");
                                }
                                else
                                {
                                    MessageBox.Show("修改失败！");
                                }
                            }
                            else
                            {
                                MessageBox.Show("修改失败！");
                            }
                            break;
                    }
        }

        /// <summary>
        /// Runs after DoWork finishes. On success it sets DialogResult.OK for the caller and
        /// closes. Otherwise it shows any exception thrown inside DoWork, then re-enables the form
        /// and hides the loading indicator so the user can edit and retry.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_ModifySiteResult)
            {
                DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                if (e.Error != null)
                {
                    MessageBox.Show("修改失败！\n错误信息为：\n" + e.Error.Message);
                }
                SiteDetailsGroupBox.Enabled = true;
                label1.Visible = false;
                pictureBox7.Visible = false;
            }
        }

        private void DetailsNameTextBox_TextChanged(object sender, EventArgs e)
        {
            CharacterRules.CheckName(DetailsNameTextBox.Text, DetailsNameTextBox, label13);
        }




    }
}

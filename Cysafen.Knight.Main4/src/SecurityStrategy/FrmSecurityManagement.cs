/*
 * Manages two IP filter lists in one dialog. A refresh button fills each grid from
 * InService.ReloadFilterList, passing true for the black list and false for the white. The row of
 * controls below each list builds a filter from the IP box and port controls, and each grid's
 * context menu deletes the selected row. The constructor loads nothing, so both grids stay empty
 * until a refresh. The two list checkboxes decide which policy the enable, stop and closing paths
 * act on, and their handlers share the ischanged flag. Every add and every confirmed delete calls
 * _Sec.AppendLog first and the constructor's GetLogs callback last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cysafen.Knight.WebServicesHelp;
using Cysafen.Knight.Core.Common.Utility.IPsec;
using Cysafen.Knight.InnerService;
namespace Cysafen.Knight.Main4.KnightUserControls.SecurityStrategy
{
    /// <summary>
    /// Dialog for the black and white filter lists. Checking one list's box unchecks the other, so
    /// at most one list is checked when a policy is applied or stopped.
    /// </summary>
    public class FrmSecurityManagement : Form
    {
        /// <summary>
        /// Set by either list checkbox's CheckedChanged. That includes the Checked assignments made
        /// by the refresh handlers whenever they change the state.
        /// </summary>
        bool ischanged = false;
        /// <summary>
        /// Backing field for InService. It stays null until the getter's first call or a setter
        /// assignment, and after that one instance serves every handler.
        /// </summary>
        IS inservice = null;
        /// <summary>
        /// The handler is stored in GetLogs and invoked after every add and every confirmed delete,
        /// whatever the result.
        /// </summary>
        public FrmSecurityManagement(SecurityStrategyUI.GetLogsHandler getLogs)
        {
            InitializeComponent();
            // Only the designer columns are shown. They bind by DataPropertyName to the filter
            // properties.
            dataGridView2.AutoGenerateColumns = false;
            dataGridView1.AutoGenerateColumns = false;
            GetLogs = getLogs;
        }

        /// <summary>
        /// 内部WebService对象
        /// </summary>
        public IS InService {
            // Created lazily on first use unless one was assigned through the setter.
            get {
                if (null == inservice)
                    inservice = new IS();
                return inservice;
            }
            set { inservice = value; }
        }
        /// <summary>
        /// Created with the form. Its only use here is AppendLog, called once per add or confirmed
        /// delete, before the InService call.
        /// </summary>
        SS _Sec = new SS();
        /// <summary>
        /// One instance is reused by both add handlers. Each handler sets all eight properties, so
        /// a property set in one must also be set in the other or a stale value carries over.
        /// </summary>
        IpsecFilter filter;
        /// <summary>
        /// 刷新黑名单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefreshBlackList_Click(object sender, EventArgs e) {
            // The grid is hidden while it loads, so the old rows are not shown next to the loading
            // text.
            dataGridView1.Visible = false;
            btnRefreshBlackList.Enabled = false;
            lblBlackList.Text = "正在加载黑名单列表，请稍后……";
            // Lets the label and hidden grid repaint before the blocking reload. The refresh
            // button is disabled first so the pumped messages cannot start a second reload.
            Application.DoEvents();
            // ReloadFilterList(true) returns the black list, and the white handler passes false.
            // The call runs on the UI thread, so the form does not respond until it returns.
            dataGridView1.DataSource = InService.ReloadFilterList(true);
            lblBlackList.Text = "加载完成！";
            dataGridView1.Visible = true;
            // This Checked assignment raises cbBlack_CheckedChanged when the state differs, which
            // marks the form changed.
            if (InService.PolicyIsActivated(true)) {
                cbBlack.Checked = true;
                cbBlack.Text = "黑名单-（已启用）";
            }
            else {
                cbBlack.Checked = false;
                cbBlack.Text = "黑名单-（未启用）";
            }
            btnRefreshBlackList.Enabled = true;
        }

        /// <summary>
        /// 刷新白名单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefreshWhiteList_Click(object sender, EventArgs e) {
            dataGridView2.Visible = false;
            btnRefreshWhiteList.Enabled = false;
            lblwhiteList.Text = "正在加载白名单列表，请稍后……";
            Application.DoEvents();
            dataGridView2.DataSource = InService.ReloadFilterList(false);
            lblwhiteList.Text = "加载完成！";
            // Unlike the black refresh, the box is set while the grid is still hidden. Because
            // checking one box clears the other, the last refresh decides the pair. If white is
            // refreshed while active and black is then refreshed while active, black ends checked
            // and white cleared.
            if (InService.PolicyIsActivated(false)) {
                cbWhite.Checked = true;
                cbWhite.Text = "白名单-（已启用）";
            }
            else {
                cbWhite.Checked = false;
                cbWhite.Text = "白名单-（未启用）";
            }
            dataGridView2.Visible = true;
            btnRefreshWhiteList.Enabled = true;
        }

        /// <summary>
        /// 启用该策略
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, EventArgs e) {
            // The mutual exclusion means at most one usedPolicy call runs. If neither box is
            // checked, ischanged stays true and closing will prompt again.
            if (ischanged) {
                // The button stays disabled until the result message box is closed, because
                // Enabled is restored only after Show returns.
                if (cbBlack.CheckState == CheckState.Checked) {
                    btnSave.Enabled = false;
                    MessageBox.Show(InService.usedPolicy("b"));
                    btnSave.Enabled = true;
                    ischanged = false;
                }
                if (cbWhite.CheckState == CheckState.Checked) {
                    btnSave.Enabled = false;
                    MessageBox.Show(InService.usedPolicy("w"));
                    btnSave.Enabled = true;
                    ischanged = false;
                }
            }
        }

        /// <summary>
        /// 启用黑名单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbBlack_CheckedChanged(object sender, EventArgs e) {
            // Any real state change, including unchecking, marks the form changed. Assigning the
            // value the box already has raises nothing.
            ischanged = true;
            // Unchecking the other box raises its own CheckedChanged. That handler sees an
            // unchecked state, so the pair does not loop.
            if (cbBlack.CheckState == CheckState.Checked) {
                cbWhite.Checked = false;
            }
        }

        /// <summary>
        /// 启用白名单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbWhite_CheckedChanged(object sender, EventArgs e) {
            ischanged = true;
            if (cbWhite.CheckState == CheckState.Checked) {
                cbBlack.Checked = false;
            }
        }
        /// <summary>
        /// 关闭的时候提示修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmSecurityManagement_FormClosing(object sender, FormClosingEventArgs e) {
            // Unlike btnSave_Click, this touches neither the button nor ischanged. With neither
            // box checked, Yes applies nothing and the form still closes.
            if (ischanged) {
                // The close is never cancelled. "Yes" applies the checked policy and "No" discards
                // the change.
                if (MessageBox.Show("属性已更改，是否要保存", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    if (cbBlack.CheckState == CheckState.Checked) {
                        MessageBox.Show(InService.usedPolicy("b"));
                    }
                    if (cbWhite.CheckState == CheckState.Checked) {
                        MessageBox.Show(InService.usedPolicy("w"));
                    }
                }
            }
        }

        /// <summary>
        /// The spin box is disabled while the all-ports box is checked. btnWhiteAdd_Click reads
        /// chkWhitePort, not the spin box's Enabled state, to pick the port.
        /// </summary>
        private void chkWhitePort_CheckedChanged(object sender, EventArgs e) {
            if (chkWhitePort.Checked) txtWhitePort.Enabled = false;
            else txtWhitePort.Enabled = true;
        }

        /// <summary>
        /// The same pairing for the black row; btnBlackAdd_Click reads chkBlackPort.
        /// </summary>
        private void chkBlackPort_CheckedChanged(object sender, EventArgs e) {
            if (chkBlackPort.Checked) txtBlackPort.Enabled = false;
            else txtBlackPort.Enabled = true;
        }

        /// <summary>
        /// Which policy is stopped follows the checkbox state, not the state reported by the
        /// service.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e) {
            // The policy names here are the ones passed to StopPolicy and must match the names the
            // service uses.
            if (cbBlack.CheckState == CheckState.Checked) {
                // With neither box checked nothing is stopped. Because of the mutual exclusion, at
                // most one StopPolicy call runs.
                InService.StopPolicy("myBlackPolicy");
            }
            if (cbWhite.CheckState == CheckState.Checked) {
                InService.StopPolicy("myWhitePolicy");
            }
        }

        private void btnWhiteAdd_Click(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(txtWhiteIp.Text)) {
                MessageBox.Show("IP不能为空");
                txtWhiteIp.Focus();
                return;
            }
            // Created on the first add of either kind and reused afterwards, so the same object is
            // passed to every AddFilter call.
            if (filter == null) filter = new IpsecFilter();
            filter.SrcAddr = txtWhiteIp.Text.Trim();
            filter.OwnerFilterList = "whiteFilterList";
            // "0" stands for every port. The spin box's range is 1–65535, so it never produces
            // "0". A box value of 80 is sent as "80".
            if (chkWhitePort.Checked) filter.Dstport = "0";
            else filter.Dstport = txtWhitePort.Value.ToString();

            // Both add handlers send this same destination address and protocol. Only the source
            // address, destination port, owner list and Mirrored differ between them.
            filter.DstAddr = "me";
            filter.Protocol = "TCP";

            filter.FilterDescription = filter.SrcAddr;
            // White entries are sent mirrored ("yes") and black entries not ("no").
            filter.Mirrored = "yes";
            // The source port is always "0" in both handlers; only the destination port varies.
            filter.Srcport = "0";
            // The log entry is written before AddFilter, so failed adds are logged too.
            _Sec.AppendLog("添加IP白名单");
            if (InService.AddFilter(filter)) {
                MessageBox.Show("添加成功");
            }
            else {
                MessageBox.Show("添加失败");
            }
            // Runs whether or not the add succeeded. The handler passed to the constructor must be
            // non-null.
            GetLogs();
        }

        private void btnBlackAdd_Click(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(txtBlackIp.Text)) {
                MessageBox.Show("IP不能为空");
                txtBlackIp.Focus();
                return;
            }
            if (filter == null) filter = new IpsecFilter();
            filter.SrcAddr = txtBlackIp.Text.Trim();
            filter.OwnerFilterList = "blackFilterList";

            // The port ends as "0" when chkBlackPort is checked, and otherwise as the spin value,
            // so 443 gives "443".
            filter.Dstport = "0";
            if (chkBlackPort.Checked) filter.Dstport = "0";
            else filter.Dstport = txtBlackPort.Value.ToString();

            filter.DstAddr = "me";
            filter.Protocol = "TCP";

            filter.FilterDescription = filter.SrcAddr;
            filter.Mirrored = "no";
            filter.Srcport = "0";
            _Sec.AppendLog("添加IP黑名单");
            if (InService.AddFilter(filter)) {
                MessageBox.Show("添加成功");
            }
            else {
                MessageBox.Show("添加失败");
            }
            GetLogs();
        }
        /// <summary>
        /// Set once by the constructor and called without a null check after adds and confirmed
        /// deletes.
        /// </summary>
        SecurityStrategyUI.GetLogsHandler GetLogs;
        /// <summary>
        /// Deletes the selected black-list row. The current row is read for the prompt and read
        /// again for DeleteFilter; the prompt is modal, so both reads see the same row. A cell
        /// whose Value is null throws at ToString.
        /// </summary>
        private void 删除ToolStripMenuItem_Click(object sender, EventArgs e) {
            // Cells are read by column Index, not DisplayIndex, so user column reordering does not
            // change them. 0 is SrcAddr, 2 is DstAddr and 3 is Dstport, matching the AddRange
            // order in InitializeComponent. Requires a current row; with no rows CurrentRow is
            // null.
            if (MessageBox.Show("是否要删除：" + dataGridView1.CurrentRow.Cells[0].Value.ToString() + "\n源端口:" + dataGridView1.CurrentRow.Cells[3].Value.ToString(), "白名单删除提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) {
                // Logged once the user confirms and before DeleteFilter, so failed deletes are
                // logged too. Cancel logs nothing.
                _Sec.AppendLog("删除IP安全策略");
                // Deletes by list name plus source address, destination port and destination
                // address. The grid is reloaded only when the delete succeeds.
                if (InService.DeleteFilter("blackFilterList", dataGridView1.CurrentRow.Cells[0].Value.ToString(), dataGridView1.CurrentRow.Cells[3].Value.ToString(), dataGridView1.CurrentRow.Cells[2].Value.ToString())) {
                    // Only the grid is reloaded. cbBlack and lblBlackList keep their state, so
                    // ischanged is not touched.
                    btnRefreshBlackList.Enabled = false;
                    dataGridView1.DataSource = InService.ReloadFilterList(true);
                    btnRefreshBlackList.Enabled = true;
                    MessageBox.Show("删除成功");
                }
                else {
                    MessageBox.Show("删除失败");
                }
                GetLogs();
            }
        }

        private void 删除DToolStripMenuItem_Click(object sender, EventArgs e) {
            // Mirrors the black-list delete for dataGridView2 and whiteFilterList; this prompt
            // also labels the first cell as the source IP.
            if (MessageBox.Show("是否要删除?\n源IP地址" + dataGridView2.CurrentRow.Cells[0].Value.ToString() + "\n源端口:" + dataGridView2.CurrentRow.Cells[3].Value.ToString(), "白名单删除提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) {
                _Sec.AppendLog("删除IP安全策略");

                // Same cell mapping as the black list: 0 SrcAddr, 3 Dstport, 2 DstAddr.
                if (InService.DeleteFilter("whiteFilterList", dataGridView2.CurrentRow.Cells[0].Value.ToString(), dataGridView2.CurrentRow.Cells[3].Value.ToString(), dataGridView2.CurrentRow.Cells[2].Value.ToString())) {
                    btnRefreshWhiteList.Enabled = false;
                    dataGridView2.DataSource = InService.ReloadFilterList(false);
                    btnRefreshWhiteList.Enabled = true;
                    MessageBox.Show("删除成功");
                }
                else {
                    MessageBox.Show("删除失败");
                }
                GetLogs();
            }
        }

        private IContainer components = null;

        /// <summary>
        /// components owns the two context menus and the tooltip, which InitializeComponent created
        /// with it, so disposing the form releases them as well.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and subscribes every handler above with +=, including FormClosing,
        /// so a renamed handler must be renamed here too. The columns' AddRange order fixes the
        /// Cells indexes that the delete handlers read, and the spin boxes' 1 to 65535 bounds are
        /// set here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            DataGridViewCellStyle blackAlternatingStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle whiteAlternatingStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmSecurityManagement));
            this.cbBlack = new CheckBox();
            this.dataGridView1 = new DataGridView();
            this.col = new DataGridViewTextBoxColumn();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.Column4 = new DataGridViewTextBoxColumn();
            this.Column6 = new DataGridViewTextBoxColumn();
            this.dataGridView2 = new DataGridView();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new DataGridViewTextBoxColumn();
            this.cbWhite = new CheckBox();
            this.btnBlackAdd = new Button();
            this.btnWhiteAdd = new Button();
            this.chkBlackPort = new CheckBox();
            this.chkWhitePort = new CheckBox();
            this.label13 = new Label();
            this.txtBlackPort = new NumericUpDown();
            this.label14 = new Label();
            this.txtBlackIp = new TextBox();
            this.label12 = new Label();
            this.label11 = new Label();
            this.txtWhitePort = new NumericUpDown();
            this.label10 = new Label();
            this.txtWhiteIp = new TextBox();
            this.label9 = new Label();
            this.label8 = new Label();
            this.btnStop = new Button();
            this.btnSave = new Button();
            this.btnRefreshWhiteList = new Button();
            this.btnRefreshBlackList = new Button();
            this.lblBlackList = new Label();
            this.lblwhiteList = new Label();
            this.contextMenuBlack = new ContextMenuStrip(this.components);
            this.删除ToolStripMenuItem = new ToolStripMenuItem();
            this.contextMenuWhite = new ContextMenuStrip(this.components);
            this.删除DToolStripMenuItem = new ToolStripMenuItem();
            this.toolTip1 = new ToolTip(this.components);
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((ISupportInitialize)(this.dataGridView2)).BeginInit();
            ((ISupportInitialize)(this.txtBlackPort)).BeginInit();
            ((ISupportInitialize)(this.txtWhitePort)).BeginInit();
            this.contextMenuBlack.SuspendLayout();
            this.contextMenuWhite.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbBlack
            // 
            this.cbBlack.AutoSize = true;
            this.cbBlack.Location = new Point(12, 12);
            this.cbBlack.Name = "cbBlack";
            this.cbBlack.Size = new Size(60, 16);
            this.cbBlack.TabIndex = 1;
            this.cbBlack.Text = "黑名单";
            this.cbBlack.UseVisualStyleBackColor = true;
            this.cbBlack.CheckedChanged += new EventHandler(this.cbBlack_CheckedChanged);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            blackAlternatingStyle.BackColor = Color.WhiteSmoke;
            this.dataGridView1.AlternatingRowsDefaultCellStyle = blackAlternatingStyle;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.ContextMenuStrip = this.contextMenuBlack;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.col,
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4,
            this.Column6});
            this.dataGridView1.Location = new Point(-2, 34);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new Size(533, 163);
            this.dataGridView1.TabIndex = 30;
            // 
            // col
            // 
            this.col.DataPropertyName = "SrcAddr";
            this.col.HeaderText = "源IP";
            this.col.Name = "col";
            this.col.ReadOnly = true;
            // 
            // Column1
            // 
            this.Column1.DataPropertyName = "Srcport";
            this.Column1.HeaderText = "源端口";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.DataPropertyName = "DstAddr";
            this.Column2.HeaderText = "目标ip";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // Column3
            // 
            this.Column3.DataPropertyName = "Dstport";
            this.Column3.HeaderText = "目标端口";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // Column4
            // 
            this.Column4.DataPropertyName = "Protocol";
            this.Column4.HeaderText = "协议";
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            // 
            // Column6
            // 
            this.Column6.DataPropertyName = "FilterDescription";
            this.Column6.HeaderText = "描述";
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            // 
            // dataGridView2
            // 
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.AllowUserToDeleteRows = false;
            this.dataGridView2.AllowUserToOrderColumns = true;
            whiteAlternatingStyle.BackColor = Color.WhiteSmoke;
            this.dataGridView2.AlternatingRowsDefaultCellStyle = whiteAlternatingStyle;
            this.dataGridView2.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView2.ContextMenuStrip = this.contextMenuWhite;
            this.dataGridView2.Columns.AddRange(new DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewTextBoxColumn4,
            this.dataGridViewTextBoxColumn5,
            this.dataGridViewTextBoxColumn6});
            this.dataGridView2.Location = new Point(-2, 225);
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.ReadOnly = true;
            this.dataGridView2.RowTemplate.Height = 23;
            this.dataGridView2.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView2.Size = new Size(533, 163);
            this.dataGridView2.TabIndex = 31;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "SrcAddr";
            this.dataGridViewTextBoxColumn1.HeaderText = "源IP";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "Srcport";
            this.dataGridViewTextBoxColumn2.HeaderText = "源端口";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.DataPropertyName = "DstAddr";
            this.dataGridViewTextBoxColumn3.HeaderText = "目标ip";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.DataPropertyName = "Dstport";
            this.dataGridViewTextBoxColumn4.HeaderText = "目标端口";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.DataPropertyName = "Protocol";
            this.dataGridViewTextBoxColumn5.HeaderText = "协议";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn6
            // 
            this.dataGridViewTextBoxColumn6.DataPropertyName = "FilterDescription";
            this.dataGridViewTextBoxColumn6.HeaderText = "描述";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.ReadOnly = true;
            // 
            // cbWhite
            // 
            this.cbWhite.AutoSize = true;
            this.cbWhite.Location = new Point(12, 203);
            this.cbWhite.Name = "cbWhite";
            this.cbWhite.Size = new Size(60, 16);
            this.cbWhite.TabIndex = 32;
            this.cbWhite.Text = "白名单";
            this.cbWhite.UseVisualStyleBackColor = true;
            this.cbWhite.CheckedChanged += new EventHandler(this.cbWhite_CheckedChanged);
            // 
            // btnBlackAdd
            // 
            this.btnBlackAdd.Location = new Point(465, 424);
            this.btnBlackAdd.Name = "btnBlackAdd";
            this.btnBlackAdd.Size = new Size(66, 23);
            this.btnBlackAdd.TabIndex = 56;
            this.btnBlackAdd.Text = "添加";
            this.btnBlackAdd.UseVisualStyleBackColor = true;
            this.btnBlackAdd.Click += new EventHandler(this.btnBlackAdd_Click);
            // 
            // btnWhiteAdd
            // 
            this.btnWhiteAdd.Location = new Point(465, 398);
            this.btnWhiteAdd.Name = "btnWhiteAdd";
            this.btnWhiteAdd.Size = new Size(66, 23);
            this.btnWhiteAdd.TabIndex = 57;
            this.btnWhiteAdd.Text = "添加";
            this.btnWhiteAdd.UseVisualStyleBackColor = true;
            this.btnWhiteAdd.Click += new EventHandler(this.btnWhiteAdd_Click);
            // 
            // chkBlackPort
            // 
            this.chkBlackPort.AutoSize = true;
            this.chkBlackPort.Location = new Point(391, 430);
            this.chkBlackPort.Name = "chkBlackPort";
            this.chkBlackPort.Size = new Size(48, 16);
            this.chkBlackPort.TabIndex = 55;
            this.chkBlackPort.Text = "所有";
            this.chkBlackPort.UseVisualStyleBackColor = true;
            this.chkBlackPort.CheckedChanged += new EventHandler(this.chkBlackPort_CheckedChanged);
            // 
            // chkWhitePort
            // 
            this.chkWhitePort.AutoSize = true;
            this.chkWhitePort.Location = new Point(391, 401);
            this.chkWhitePort.Name = "chkWhitePort";
            this.chkWhitePort.Size = new Size(48, 16);
            this.chkWhitePort.TabIndex = 54;
            this.chkWhitePort.Text = "所有";
            this.chkWhitePort.UseVisualStyleBackColor = true;
            this.chkWhitePort.CheckedChanged += new EventHandler(this.chkWhitePort_CheckedChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new Point(439, 432);
            this.label13.Name = "label13";
            this.label13.Size = new Size(29, 12);
            this.label13.TabIndex = 53;
            this.label13.Text = "端口";
            // 
            // txtBlackPort
            // 
            this.txtBlackPort.BorderStyle = BorderStyle.FixedSingle;
            this.txtBlackPort.Location = new Point(342, 427);
            this.txtBlackPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.txtBlackPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.txtBlackPort.Name = "txtBlackPort";
            this.txtBlackPort.Size = new Size(45, 21);
            this.txtBlackPort.TabIndex = 52;
            this.txtBlackPort.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new Point(259, 430);
            this.label14.Name = "label14";
            this.label14.Size = new Size(77, 12);
            this.label14.TabIndex = 51;
            this.label14.Text = "IP访问本机的";
            // 
            // txtBlackIp
            // 
            this.txtBlackIp.Location = new Point(153, 427);
            this.txtBlackIp.Name = "txtBlackIp";
            this.txtBlackIp.Size = new Size(100, 21);
            this.txtBlackIp.TabIndex = 50;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new Point(10, 427);
            this.label12.Name = "label12";
            this.label12.Size = new Size(137, 12);
            this.label12.TabIndex = 49;
            this.label12.Text = "黑名单:允许所有IP,禁止";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(439, 403);
            this.label11.Name = "label11";
            this.label11.Size = new Size(29, 12);
            this.label11.TabIndex = 48;
            this.label11.Text = "端口";
            // 
            // txtWhitePort
            // 
            this.txtWhitePort.BorderStyle = BorderStyle.FixedSingle;
            this.txtWhitePort.Location = new Point(342, 398);
            this.txtWhitePort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.txtWhitePort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.txtWhitePort.Name = "txtWhitePort";
            this.txtWhitePort.Size = new Size(45, 21);
            this.txtWhitePort.TabIndex = 47;
            this.txtWhitePort.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(259, 401);
            this.label10.Name = "label10";
            this.label10.Size = new Size(77, 12);
            this.label10.TabIndex = 46;
            this.label10.Text = "IP访问本机的";
            // 
            // txtWhiteIp
            // 
            this.txtWhiteIp.Location = new Point(153, 398);
            this.txtWhiteIp.Name = "txtWhiteIp";
            this.txtWhiteIp.Size = new Size(100, 21);
            this.txtWhiteIp.TabIndex = 45;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(10, 401);
            this.label9.Name = "label9";
            this.label9.Size = new Size(137, 12);
            this.label9.TabIndex = 44;
            this.label9.Text = "白名单:禁止所有IP,允许";
            // 
            // label8
            // 
            this.label8.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.label8.AutoSize = true;
            this.label8.Location = new Point(10, 467);
            this.label8.Name = "label8";
            this.label8.Size = new Size(497, 36);
            this.label8.TabIndex = 43;
            this.label8.Text = "说明：\r\n     黑名单和白名单同一时间只能启用一个,如果黑白名单列表中没过滤器请尝试刷新相应的\r\n列表描述不能有有空格";
            // 
            // btnStop
            // 
            this.btnStop.Location = new Point(206, 513);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.TabIndex = 61;
            this.btnStop.Text = "停止";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnSave.Location = new Point(449, 513);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 60;
            this.btnSave.Text = "启用";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnRefreshWhiteList
            // 
            this.btnRefreshWhiteList.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnRefreshWhiteList.FlatStyle = FlatStyle.Popup;
            this.btnRefreshWhiteList.Location = new Point(368, 513);
            this.btnRefreshWhiteList.Name = "btnRefreshWhiteList";
            this.btnRefreshWhiteList.Size = new Size(75, 23);
            this.btnRefreshWhiteList.TabIndex = 58;
            this.btnRefreshWhiteList.Text = "刷新白名单";
            this.btnRefreshWhiteList.UseVisualStyleBackColor = true;
            this.btnRefreshWhiteList.Click += new EventHandler(this.btnRefreshWhiteList_Click);
            // 
            // btnRefreshBlackList
            // 
            this.btnRefreshBlackList.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnRefreshBlackList.FlatStyle = FlatStyle.Popup;
            this.btnRefreshBlackList.Location = new Point(287, 513);
            this.btnRefreshBlackList.Name = "btnRefreshBlackList";
            this.btnRefreshBlackList.Size = new Size(75, 23);
            this.btnRefreshBlackList.TabIndex = 59;
            this.btnRefreshBlackList.Text = "刷新黑名单";
            this.btnRefreshBlackList.UseVisualStyleBackColor = true;
            this.btnRefreshBlackList.Click += new EventHandler(this.btnRefreshBlackList_Click);
            // 
            // lblBlackList
            // 
            this.lblBlackList.AutoSize = true;
            this.lblBlackList.Location = new Point(424, 12);
            this.lblBlackList.Name = "lblBlackList";
            this.lblBlackList.Size = new Size(0, 12);
            this.lblBlackList.TabIndex = 62;
            // 
            // lblwhiteList
            // 
            this.lblwhiteList.AutoSize = true;
            this.lblwhiteList.Location = new Point(424, 207);
            this.lblwhiteList.Name = "lblwhiteList";
            this.lblwhiteList.Size = new Size(0, 12);
            this.lblwhiteList.TabIndex = 63;
            // 
            // contextMenuBlack
            // 
            this.contextMenuBlack.Items.AddRange(new ToolStripItem[] {
            this.删除ToolStripMenuItem});
            this.contextMenuBlack.Name = "contextMenuBlack";
            this.contextMenuBlack.Size = new Size(126, 26);
            // 
            // 删除ToolStripMenuItem
            // 
            this.删除ToolStripMenuItem.Name = "删除ToolStripMenuItem";
            this.删除ToolStripMenuItem.Size = new Size(125, 22);
            this.删除ToolStripMenuItem.Text = "删除(D）";
            this.删除ToolStripMenuItem.Click += new EventHandler(this.删除ToolStripMenuItem_Click);
            // 
            // contextMenuWhite
            // 
            this.contextMenuWhite.Items.AddRange(new ToolStripItem[] {
            this.删除DToolStripMenuItem});
            this.contextMenuWhite.Name = "contextMenuWhite";
            this.contextMenuWhite.Size = new Size(118, 26);
            // 
            // 删除DToolStripMenuItem
            // 
            this.删除DToolStripMenuItem.Name = "删除DToolStripMenuItem";
            this.删除DToolStripMenuItem.Size = new Size(117, 22);
            this.删除DToolStripMenuItem.Text = "删除(D)";
            this.删除DToolStripMenuItem.Click += new EventHandler(this.删除DToolStripMenuItem_Click);
            // 
            // FrmSecurityManagement
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(533, 548);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblwhiteList);
            this.Controls.Add(this.lblBlackList);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnRefreshWhiteList);
            this.Controls.Add(this.btnRefreshBlackList);
            this.Controls.Add(this.btnBlackAdd);
            this.Controls.Add(this.btnWhiteAdd);
            this.Controls.Add(this.chkBlackPort);
            this.Controls.Add(this.chkWhitePort);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txtBlackPort);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtBlackIp);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txtWhitePort);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtWhiteIp);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.cbWhite);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.cbBlack);
            this.Controls.Add(this.dataGridView2);
            this.DoubleBuffered = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSecurityManagement";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "安全策略——IP端口管理";
            this.FormClosing += new FormClosingEventHandler(this.FrmSecurityManagement_FormClosing);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            ((ISupportInitialize)(this.dataGridView2)).EndInit();
            ((ISupportInitialize)(this.txtBlackPort)).EndInit();
            ((ISupportInitialize)(this.txtWhitePort)).EndInit();
            this.contextMenuBlack.ResumeLayout(false);
            this.contextMenuWhite.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private CheckBox cbBlack;
        private DataGridView dataGridView1;
        /// <summary>
        /// Black grid columns in index order: 0 SrcAddr, 1 Srcport, 2 DstAddr, 3 Dstport, 4
        /// Protocol, 5 FilterDescription.
        /// </summary>
        private DataGridViewTextBoxColumn col;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column6;
        private DataGridView dataGridView2;
        /// <summary>
        /// White grid columns, with the same bindings and index order as the black grid's.
        /// </summary>
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private CheckBox cbWhite;
        private Button btnBlackAdd;
        private Button btnWhiteAdd;
        private CheckBox chkBlackPort;
        private CheckBox chkWhitePort;
        private Label label13;
        private NumericUpDown txtBlackPort;
        private Label label14;
        private TextBox txtBlackIp;
        private Label label12;
        private Label label11;
        private NumericUpDown txtWhitePort;
        private Label label10;
        private TextBox txtWhiteIp;
        private Label label9;
        private Label label8;
        private Button btnStop;
        private Button btnSave;
        private Button btnRefreshWhiteList;
        private Button btnRefreshBlackList;
        private Label lblBlackList;
        private Label lblwhiteList;
        private ContextMenuStrip contextMenuBlack;
        /// <summary>
        /// Delete item of the black grid's context menu, handled by 删除ToolStripMenuItem_Click.
        /// </summary>
        private ToolStripMenuItem 删除ToolStripMenuItem;
        private ContextMenuStrip contextMenuWhite;
        private ToolTip toolTip1;
        /// <summary>
        /// Delete item of the white grid's context menu, handled by 删除DToolStripMenuItem_Click.
        /// </summary>
        private ToolStripMenuItem 删除DToolStripMenuItem;
    }
}

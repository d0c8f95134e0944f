namespace Cysafen.Knight.Main4.KnightUserControls.SiteManager
{
    partial class EditorSite
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditorSite));
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.label9 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.DetailsNameTextBox = new System.Windows.Forms.TextBox();
            this.DetailsPathTextBox = new System.Windows.Forms.TextBox();
            this.PortTextBox = new System.Windows.Forms.TextBox();
            this.DotnetEditionTextBox = new System.Windows.Forms.ComboBox();
            this.UpdateBtn = new System.Windows.Forms.Button();
            this.EXCBtn = new System.Windows.Forms.Button();
            this.AddSiteDocTextBox = new System.Windows.Forms.TextBox();
            this.DetailsDomainListBox = new System.Windows.Forms.ListBox();
            this.DetailDefaultListBox = new System.Windows.Forms.ListBox();
            this.maxTextBox = new System.Windows.Forms.TextBox();
            this.BandTextBox = new System.Windows.Forms.TextBox();
            this.LogtextBox = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SiteDetailsGroupBox = new System.Windows.Forms.GroupBox();
            this.btn_DomainUp = new System.Windows.Forms.PictureBox();
            this.btn_DefaultUp = new System.Windows.Forms.PictureBox();
            this.btn_DefaultDown = new System.Windows.Forms.PictureBox();
            this.btn_DomainDown = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.IsSingleAppPoolComboBox = new System.Windows.Forms.ComboBox();
            this.SiteStatusTextBox = new System.Windows.Forms.ComboBox();
            this.pictureBox7 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.SiteDetailsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DomainUp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DefaultUp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DefaultDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DomainDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
            this.SuspendLayout();
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(103, 374);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(65, 12);
            this.label9.TabIndex = 8;
            this.label9.Text = ".net版本：";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(113, 250);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 12);
            this.label4.TabIndex = 3;
            this.label4.Text = "端口号：";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(103, 353);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(65, 12);
            this.label14.TabIndex = 13;
            this.label14.Text = "最大带宽：";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(100, 165);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(65, 12);
            this.label11.TabIndex = 10;
            this.label11.Text = "默认文档：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(100, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 1;
            this.label2.Text = "站点名称：";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(351, 358);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(59, 12);
            this.label16.TabIndex = 15;
            this.label16.Text = "(字节/秒)";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(66, 327);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(101, 12);
            this.label7.TabIndex = 6;
            this.label7.Text = "最大并发连接数：";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(66, 301);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(101, 12);
            this.label15.TabIndex = 14;
            this.label15.Text = "是否启用线程池：";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(101, 275);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(65, 12);
            this.label6.TabIndex = 5;
            this.label6.Text = "站点状态：";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(100, 117);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(65, 12);
            this.label17.TabIndex = 36;
            this.label17.Text = "站点路径：";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(100, 43);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(65, 12);
            this.label18.TabIndex = 37;
            this.label18.Text = "站点域名：";
            // 
            // DetailsNameTextBox
            // 
            this.DetailsNameTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.DetailsNameTextBox.Location = new System.Drawing.Point(184, 9);
            this.DetailsNameTextBox.Name = "DetailsNameTextBox";
            this.DetailsNameTextBox.Size = new System.Drawing.Size(150, 21);
            this.DetailsNameTextBox.TabIndex = 1;
            // 
            // DetailsPathTextBox
            // 
            this.DetailsPathTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.DetailsPathTextBox.Location = new System.Drawing.Point(184, 115);
            this.DetailsPathTextBox.Name = "DetailsPathTextBox";
            this.DetailsPathTextBox.Size = new System.Drawing.Size(150, 21);
            this.DetailsPathTextBox.TabIndex = 5;
            // 
            // PortTextBox
            // 
            this.PortTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.PortTextBox.Location = new System.Drawing.Point(185, 247);
            this.PortTextBox.Name = "PortTextBox";
            this.PortTextBox.Size = new System.Drawing.Size(150, 21);
            this.PortTextBox.TabIndex = 12;
            // 
            // DotnetEditionTextBox
            // 
            this.DotnetEditionTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.DotnetEditionTextBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DotnetEditionTextBox.FormattingEnabled = true;
            this.DotnetEditionTextBox.Location = new System.Drawing.Point(186, 374);
            this.DotnetEditionTextBox.Name = "DotnetEditionTextBox";
            this.DotnetEditionTextBox.Size = new System.Drawing.Size(150, 20);
            this.DotnetEditionTextBox.TabIndex = 42;
            // 
            // UpdateBtn
            // 
            this.UpdateBtn.Location = new System.Drawing.Point(82, 425);
            this.UpdateBtn.Name = "UpdateBtn";
            this.UpdateBtn.Size = new System.Drawing.Size(99, 31);
            this.UpdateBtn.TabIndex = 25;
            this.UpdateBtn.Text = "修改";
            this.UpdateBtn.UseVisualStyleBackColor = true;
            this.UpdateBtn.Click += new System.EventHandler(this.UpdateBtn_Click_1);
            // 
            // EXCBtn
            // 
            this.EXCBtn.Location = new System.Drawing.Point(255, 425);
            this.EXCBtn.Name = "EXCBtn";
            this.EXCBtn.Size = new System.Drawing.Size(98, 33);
            this.EXCBtn.TabIndex = 27;
            this.EXCBtn.Text = "退出";
            this.EXCBtn.UseVisualStyleBackColor = true;
            this.EXCBtn.Click += new System.EventHandler(this.EXCBtn_Click);
            // 
            // AddSiteDocTextBox
            // 
            this.AddSiteDocTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.AddSiteDocTextBox.Location = new System.Drawing.Point(185, 194);
            this.AddSiteDocTextBox.Name = "AddSiteDocTextBox";
            this.AddSiteDocTextBox.Size = new System.Drawing.Size(149, 21);
            this.AddSiteDocTextBox.TabIndex = 7;
            // 
            // DetailsDomainListBox
            // 
            this.DetailsDomainListBox.BackColor = System.Drawing.SystemColors.Window;
            this.DetailsDomainListBox.FormattingEnabled = true;
            this.DetailsDomainListBox.ItemHeight = 12;
            this.DetailsDomainListBox.Location = new System.Drawing.Point(184, 33);
            this.DetailsDomainListBox.Name = "DetailsDomainListBox";
            this.DetailsDomainListBox.Size = new System.Drawing.Size(150, 52);
            this.DetailsDomainListBox.TabIndex = 37;
            // 
            // DetailDefaultListBox
            // 
            this.DetailDefaultListBox.BackColor = System.Drawing.SystemColors.Window;
            this.DetailDefaultListBox.FormattingEnabled = true;
            this.DetailDefaultListBox.ItemHeight = 12;
            this.DetailDefaultListBox.Location = new System.Drawing.Point(184, 139);
            this.DetailDefaultListBox.Name = "DetailDefaultListBox";
            this.DetailDefaultListBox.Size = new System.Drawing.Size(150, 52);
            this.DetailDefaultListBox.TabIndex = 48;
            // 
            // maxTextBox
            // 
            this.maxTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.maxTextBox.Location = new System.Drawing.Point(186, 323);
            this.maxTextBox.Name = "maxTextBox";
            this.maxTextBox.Size = new System.Drawing.Size(148, 21);
            this.maxTextBox.TabIndex = 51;
            // 
            // BandTextBox
            // 
            this.BandTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.BandTextBox.Location = new System.Drawing.Point(186, 349);
            this.BandTextBox.Name = "BandTextBox";
            this.BandTextBox.Size = new System.Drawing.Size(148, 21);
            this.BandTextBox.TabIndex = 52;
            // 
            // LogtextBox
            // 
            this.LogtextBox.BackColor = System.Drawing.SystemColors.Window;
            this.LogtextBox.Location = new System.Drawing.Point(185, 222);
            this.LogtextBox.Name = "LogtextBox";
            this.LogtextBox.Size = new System.Drawing.Size(150, 21);
            this.LogtextBox.TabIndex = 10;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(101, 222);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(65, 12);
            this.label13.TabIndex = 54;
            this.label13.Text = "日志目录：";
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Window;
            this.textBox1.Location = new System.Drawing.Point(184, 91);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(152, 21);
            this.textBox1.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(-5, 405);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(444, 3);
            this.groupBox1.TabIndex = 55;
            this.groupBox1.TabStop = false;
            // 
            // SiteDetailsGroupBox
            // 
            this.SiteDetailsGroupBox.BackColor = System.Drawing.SystemColors.Control;
            this.SiteDetailsGroupBox.Controls.Add(this.label3);
            this.SiteDetailsGroupBox.Controls.Add(this.btn_DomainUp);
            this.SiteDetailsGroupBox.Controls.Add(this.btn_DefaultUp);
            this.SiteDetailsGroupBox.Controls.Add(this.btn_DefaultDown);
            this.SiteDetailsGroupBox.Controls.Add(this.btn_DomainDown);
            this.SiteDetailsGroupBox.Controls.Add(this.pictureBox4);
            this.SiteDetailsGroupBox.Controls.Add(this.pictureBox5);
            this.SiteDetailsGroupBox.Controls.Add(this.pictureBox6);
            this.SiteDetailsGroupBox.Controls.Add(this.pictureBox3);
            this.SiteDetailsGroupBox.Controls.Add(this.pictureBox2);
            this.SiteDetailsGroupBox.Controls.Add(this.pictureBox1);
            this.SiteDetailsGroupBox.Controls.Add(this.IsSingleAppPoolComboBox);
            this.SiteDetailsGroupBox.Controls.Add(this.SiteStatusTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.groupBox1);
            this.SiteDetailsGroupBox.Controls.Add(this.textBox1);
            this.SiteDetailsGroupBox.Controls.Add(this.label13);
            this.SiteDetailsGroupBox.Controls.Add(this.LogtextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.BandTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.maxTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.DetailDefaultListBox);
            this.SiteDetailsGroupBox.Controls.Add(this.AddSiteDocTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.EXCBtn);
            this.SiteDetailsGroupBox.Controls.Add(this.UpdateBtn);
            this.SiteDetailsGroupBox.Controls.Add(this.DotnetEditionTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.PortTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.DetailsPathTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.DetailsNameTextBox);
            this.SiteDetailsGroupBox.Controls.Add(this.label18);
            this.SiteDetailsGroupBox.Controls.Add(this.label17);
            this.SiteDetailsGroupBox.Controls.Add(this.label6);
            this.SiteDetailsGroupBox.Controls.Add(this.label15);
            this.SiteDetailsGroupBox.Controls.Add(this.label7);
            this.SiteDetailsGroupBox.Controls.Add(this.label16);
            this.SiteDetailsGroupBox.Controls.Add(this.label2);
            this.SiteDetailsGroupBox.Controls.Add(this.label11);
            this.SiteDetailsGroupBox.Controls.Add(this.label14);
            this.SiteDetailsGroupBox.Controls.Add(this.label4);
            this.SiteDetailsGroupBox.Controls.Add(this.label9);
            this.SiteDetailsGroupBox.Controls.Add(this.DetailsDomainListBox);
            this.SiteDetailsGroupBox.Location = new System.Drawing.Point(13, 9);
            this.SiteDetailsGroupBox.Name = "SiteDetailsGroupBox";
            this.SiteDetailsGroupBox.Size = new System.Drawing.Size(436, 465);
            this.SiteDetailsGroupBox.TabIndex = 52;
            this.SiteDetailsGroupBox.TabStop = false;
            this.SiteDetailsGroupBox.Text = "站点详细信息";
            // 
            // btn_DomainUp
            // 
            this.btn_DomainUp.Image = global::Cysafen.Knight.Main4.Properties.Resources.Up;
            this.btn_DomainUp.Location = new System.Drawing.Point(340, 35);
            this.btn_DomainUp.Name = "btn_DomainUp";
            this.btn_DomainUp.Size = new System.Drawing.Size(21, 21);
            this.btn_DomainUp.TabIndex = 72;
            this.btn_DomainUp.TabStop = false;
            this.btn_DomainUp.Click += new System.EventHandler(this.btn_DomainUp_Click);
            // 
            // btn_DefaultUp
            // 
            this.btn_DefaultUp.Image = global::Cysafen.Knight.Main4.Properties.Resources.Up;
            this.btn_DefaultUp.Location = new System.Drawing.Point(340, 142);
            this.btn_DefaultUp.Name = "btn_DefaultUp";
            this.btn_DefaultUp.Size = new System.Drawing.Size(21, 21);
            this.btn_DefaultUp.TabIndex = 71;
            this.btn_DefaultUp.TabStop = false;
            this.btn_DefaultUp.Click += new System.EventHandler(this.btn_DefaultUp_Click);
            // 
            // btn_DefaultDown
            // 
            this.btn_DefaultDown.Image = global::Cysafen.Knight.Main4.Properties.Resources.Down;
            this.btn_DefaultDown.Location = new System.Drawing.Point(340, 170);
            this.btn_DefaultDown.Name = "btn_DefaultDown";
            this.btn_DefaultDown.Size = new System.Drawing.Size(21, 21);
            this.btn_DefaultDown.TabIndex = 70;
            this.btn_DefaultDown.TabStop = false;
            this.btn_DefaultDown.Click += new System.EventHandler(this.btn_DefaultDown_Click);
            // 
            // btn_DomainDown
            // 
            this.btn_DomainDown.Image = global::Cysafen.Knight.Main4.Properties.Resources.Down;
            this.btn_DomainDown.Location = new System.Drawing.Point(340, 64);
            this.btn_DomainDown.Name = "btn_DomainDown";
            this.btn_DomainDown.Size = new System.Drawing.Size(21, 21);
            this.btn_DomainDown.TabIndex = 69;
            this.btn_DomainDown.TabStop = false;
            this.btn_DomainDown.Click += new System.EventHandler(this.btn_DomainDown_Click);
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = global::Cysafen.Knight.Main4.Properties.Resources.文件夹1;
            this.pictureBox4.Location = new System.Drawing.Point(340, 222);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(21, 21);
            this.pictureBox4.TabIndex = 64;
            this.pictureBox4.TabStop = false;
            this.pictureBox4.Click += new System.EventHandler(this.pictureBox4_Click);
            // 
            // pictureBox5
            // 
            this.pictureBox5.Image = global::Cysafen.Knight.Main4.Properties.Resources.cha;
            this.pictureBox5.Location = new System.Drawing.Point(363, 194);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(21, 21);
            this.pictureBox5.TabIndex = 63;
            this.pictureBox5.TabStop = false;
            this.pictureBox5.Click += new System.EventHandler(this.pictureBox5_Click);
            // 
            // pictureBox6
            // 
            this.pictureBox6.Image = global::Cysafen.Knight.Main4.Properties.Resources.绿加1;
            this.pictureBox6.Location = new System.Drawing.Point(340, 194);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(21, 21);
            this.pictureBox6.TabIndex = 62;
            this.pictureBox6.TabStop = false;
            this.pictureBox6.Click += new System.EventHandler(this.pictureBox6_Click);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::Cysafen.Knight.Main4.Properties.Resources.文件夹1;
            this.pictureBox3.Location = new System.Drawing.Point(340, 115);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(21, 21);
            this.pictureBox3.TabIndex = 60;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::Cysafen.Knight.Main4.Properties.Resources.cha;
            this.pictureBox2.Location = new System.Drawing.Point(363, 91);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(21, 21);
            this.pictureBox2.TabIndex = 59;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Cysafen.Knight.Main4.Properties.Resources.绿加1;
            this.pictureBox1.Location = new System.Drawing.Point(340, 91);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(21, 21);
            this.pictureBox1.TabIndex = 58;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // IsSingleAppPoolComboBox
            // 
            this.IsSingleAppPoolComboBox.BackColor = System.Drawing.SystemColors.Window;
            this.IsSingleAppPoolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.IsSingleAppPoolComboBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.IsSingleAppPoolComboBox.FormattingEnabled = true;
            this.IsSingleAppPoolComboBox.Items.AddRange(new object[] {
            "开启",
            "关闭"});
            this.IsSingleAppPoolComboBox.Location = new System.Drawing.Point(186, 297);
            this.IsSingleAppPoolComboBox.Name = "IsSingleAppPoolComboBox";
            this.IsSingleAppPoolComboBox.Size = new System.Drawing.Size(149, 20);
            this.IsSingleAppPoolComboBox.TabIndex = 57;
            // 
            // SiteStatusTextBox
            // 
            this.SiteStatusTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.SiteStatusTextBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SiteStatusTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.SiteStatusTextBox.FormattingEnabled = true;
            this.SiteStatusTextBox.Items.AddRange(new object[] {
            "开启",
            "停止"});
            this.SiteStatusTextBox.Location = new System.Drawing.Point(185, 272);
            this.SiteStatusTextBox.Name = "SiteStatusTextBox";
            this.SiteStatusTextBox.Size = new System.Drawing.Size(149, 20);
            this.SiteStatusTextBox.TabIndex = 56;
            // 
            // pictureBox7
            // 
            this.pictureBox7.Image = global::Cysafen.Knight.Main4.Properties.Resources.loading;
            this.pictureBox7.Location = new System.Drawing.Point(26, 482);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new System.Drawing.Size(20, 20);
            this.pictureBox7.TabIndex = 74;
            this.pictureBox7.TabStop = false;
            this.pictureBox7.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(60, 486);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 12);
            this.label1.TabIndex = 75;
            this.label1.Text = "正在修改站点...";
            this.label1.Visible = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ShowAlways = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Red;
            this.label3.Location = new System.Drawing.Point(340, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(11, 12);
            this.label3.TabIndex = 73;
            this.label3.Text = " ";
            // 
            // EditorSite
            // 
            this.AcceptButton = this.UpdateBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(464, 504);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox7);
            this.Controls.Add(this.SiteDetailsGroupBox);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditorSite";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "编辑站点";
            this.Load += new System.EventHandler(this.EditorSite_Load);
            this.Click += new System.EventHandler(this.EditorSite_Load);
            this.SiteDetailsGroupBox.ResumeLayout(false);
            this.SiteDetailsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DomainUp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DefaultUp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DefaultDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_DomainDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox DetailsNameTextBox;
        private System.Windows.Forms.TextBox DetailsPathTextBox;
        private System.Windows.Forms.TextBox PortTextBox;
        private System.Windows.Forms.ComboBox DotnetEditionTextBox;
        private System.Windows.Forms.Button UpdateBtn;
        private System.Windows.Forms.Button EXCBtn;
        private System.Windows.Forms.TextBox AddSiteDocTextBox;
        private System.Windows.Forms.ListBox DetailsDomainListBox;
        private System.Windows.Forms.ListBox DetailDefaultListBox;
        private System.Windows.Forms.TextBox maxTextBox;
        private System.Windows.Forms.TextBox BandTextBox;
        private System.Windows.Forms.TextBox LogtextBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox SiteDetailsGroupBox;
        private System.Windows.Forms.ComboBox IsSingleAppPoolComboBox;
        private System.Windows.Forms.ComboBox SiteStatusTextBox;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.PictureBox btn_DomainUp;
        private System.Windows.Forms.PictureBox btn_DefaultUp;
        private System.Windows.Forms.PictureBox btn_DefaultDown;
        private System.Windows.Forms.PictureBox btn_DomainDown;
        private System.Windows.Forms.PictureBox pictureBox7;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label3;
    }
}

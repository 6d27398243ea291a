namespace psglicmgr
{
    partial class psglicmgr
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel_Footer;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button button_DelUser;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button button_LicenseCode;
        private System.Windows.Forms.TextBox textBox_UserName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox_DomainName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox_LicenseKeyCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView_User;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Search;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Button button_CSV;
        private System.Windows.Forms.Label License_count;
        private System.Windows.Forms.Label label4;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(psglicmgr));
            this.panel_Footer = new System.Windows.Forms.Panel();
            this.button_CSV = new System.Windows.Forms.Button();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button_DelUser = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.button_Search = new System.Windows.Forms.Button();
            this.button_LicenseCode = new System.Windows.Forms.Button();
            this.textBox_UserName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_DomainName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox_LicenseKeyCode = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listView_User = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.label4 = new System.Windows.Forms.Label();
            this.License_count = new System.Windows.Forms.Label();
            this.panel_Footer.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            //
            // panel_Footer
            //
            this.panel_Footer.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel_Footer.Controls.Add(this.button_CSV);
            this.panel_Footer.Controls.Add(this.button_OK);
            this.panel_Footer.Controls.Add(this.button_Cancel);
            this.panel_Footer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Footer.Location = new System.Drawing.Point(0, 405);
            this.panel_Footer.Name = "panel_Footer";
            this.panel_Footer.Size = new System.Drawing.Size(630, 40);
            this.panel_Footer.TabIndex = 0;
            //
            // button_CSV
            //
            this.button_CSV.Enabled = false;
            this.button_CSV.ForeColor = System.Drawing.SystemColors.ControlText;
            this.button_CSV.Location = new System.Drawing.Point(14, 6);
            this.button_CSV.Name = "button_CSV";
            this.button_CSV.Size = new System.Drawing.Size(119, 27);
            this.button_CSV.TabIndex = 2;
            this.button_CSV.Text = "CSVファイル出力";
            this.button_CSV.UseVisualStyleBackColor = true;
            this.button_CSV.Click += new System.EventHandler(this.button_CSV_Click);
            //
            // button_OK
            //
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.Location = new System.Drawing.Point(446, 6);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(85, 28);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            //
            // button_Cancel
            //
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.Location = new System.Drawing.Point(537, 6);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(85, 28);
            this.button_Cancel.TabIndex = 0;
            this.button_Cancel.Text = "キャンセル";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            //
            // panel1
            //
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.License_count);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.button_DelUser);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 371);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(630, 34);
            this.panel1.TabIndex = 3;
            //
            // button_DelUser
            //
            this.button_DelUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_DelUser.ImageIndex = 1;
            this.button_DelUser.ImageList = this.imageList;
            this.button_DelUser.Location = new System.Drawing.Point(593, 5);
            this.button_DelUser.Name = "button_DelUser";
            this.button_DelUser.Size = new System.Drawing.Size(24, 24);
            this.button_DelUser.TabIndex = 1;
            this.button_DelUser.UseVisualStyleBackColor = true;
            this.button_DelUser.Click += new System.EventHandler(this.button_DelUser_Click);
            //
            // imageList
            //
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "add.png");
            this.imageList.Images.SetKeyName(1, "del.png");
            this.imageList.Images.SetKeyName(2, "user.png");
            //
            // panel2
            //
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.button_Search);
            this.panel2.Controls.Add(this.button_LicenseCode);
            this.panel2.Controls.Add(this.textBox_UserName);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.textBox_DomainName);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.comboBox_LicenseKeyCode);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(630, 59);
            this.panel2.TabIndex = 4;
            //
            // button_Search
            //
            this.button_Search.Location = new System.Drawing.Point(424, 8);
            this.button_Search.Name = "button_Search";
            this.button_Search.Size = new System.Drawing.Size(72, 44);
            this.button_Search.TabIndex = 10;
            this.button_Search.Text = "検索する";
            this.button_Search.UseVisualStyleBackColor = true;
            this.button_Search.Click += new System.EventHandler(this.button_Search_Click);
            //
            // button_LicenseCode
            //
            this.button_LicenseCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_LicenseCode.Location = new System.Drawing.Point(518, 8);
            this.button_LicenseCode.Name = "button_LicenseCode";
            this.button_LicenseCode.Size = new System.Drawing.Size(103, 44);
            this.button_LicenseCode.TabIndex = 9;
            this.button_LicenseCode.Text = "ライセンスコード";
            this.button_LicenseCode.UseVisualStyleBackColor = true;
            this.button_LicenseCode.Click += new System.EventHandler(this.button_LicenseCode_Click);
            //
            // textBox_UserName
            //
            this.textBox_UserName.Location = new System.Drawing.Point(290, 33);
            this.textBox_UserName.Name = "textBox_UserName";
            this.textBox_UserName.Size = new System.Drawing.Size(128, 19);
            this.textBox_UserName.TabIndex = 7;
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(239, 36);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(45, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = "ユーザー";
            //
            // textBox_DomainName
            //
            this.textBox_DomainName.Location = new System.Drawing.Point(95, 33);
            this.textBox_DomainName.Name = "textBox_DomainName";
            this.textBox_DomainName.Size = new System.Drawing.Size(128, 19);
            this.textBox_DomainName.TabIndex = 5;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "ドメイン";
            //
            // comboBox_LicenseKeyCode
            //
            this.comboBox_LicenseKeyCode.FormattingEnabled = true;
            this.comboBox_LicenseKeyCode.Location = new System.Drawing.Point(95, 8);
            this.comboBox_LicenseKeyCode.Name = "comboBox_LicenseKeyCode";
            this.comboBox_LicenseKeyCode.Size = new System.Drawing.Size(323, 20);
            this.comboBox_LicenseKeyCode.TabIndex = 3;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "ライセンスコード";
            //
            // listView_User
            //
            this.listView_User.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader4,
                this.columnHeader5,
                this.columnHeader2,
                this.columnHeader6,
                this.columnHeader7});
            this.listView_User.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_User.FullRowSelect = true;
            this.listView_User.Location = new System.Drawing.Point(0, 59);
            this.listView_User.Name = "listView_User";
            this.listView_User.Size = new System.Drawing.Size(630, 312);
            this.listView_User.SmallImageList = this.imageList;
            this.listView_User.TabIndex = 6;
            this.listView_User.UseCompatibleStateImageBehavior = false;
            this.listView_User.View = System.Windows.Forms.View.Details;
            this.listView_User.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_User_ColumnClick);
            //
            // columnHeader1
            //
            this.columnHeader1.Text = "ライセンスコード";
            this.columnHeader1.Width = 213;
            //
            // columnHeader4
            //
            this.columnHeader4.Text = "ドメイン";
            this.columnHeader4.Width = 113;
            //
            // columnHeader5
            //
            this.columnHeader5.Text = "ユーザー";
            this.columnHeader5.Width = 102;
            //
            // columnHeader2
            //
            this.columnHeader2.Text = "使用期限";
            this.columnHeader2.Width = 110;
            //
            // columnHeader6
            //
            this.columnHeader6.Text = "最終確認日";
            this.columnHeader6.Width = 110;
            //
            // columnHeader7
            //
            this.columnHeader7.Text = "使用コンピューター";
            this.columnHeader7.Width = 104;
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 11);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(115, 12);
            this.label4.TabIndex = 3;
            this.label4.Text = "認証済みライセンス数：";
            //
            // License_count
            //
            this.License_count.BackColor = System.Drawing.SystemColors.Control;
            this.License_count.Location = new System.Drawing.Point(130, 11);
            this.License_count.Name = "License_count";
            this.License_count.Size = new System.Drawing.Size(53, 12);
            this.License_count.TabIndex = 4;
            this.License_count.Text = "0件";
            this.License_count.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            //
            // psglicmgr
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(630, 445);
            this.Controls.Add(this.listView_User);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel_Footer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(628, 220);
            this.Name = "psglicmgr";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Flex Work Place Passage ライセンス管理";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.psglicmgr_FormClosing);
            this.Load += new System.EventHandler(this.psglicmgr_Load);
            this.panel_Footer.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

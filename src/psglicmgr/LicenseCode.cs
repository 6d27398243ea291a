/*
 * Shows the license keys stored in the LicenseKey table with Type 0 and lets the user add or
 * delete them. Every query runs on the connection and transaction that the caller passes to the
 * constructor. Keys are read through FOR XML into a DataSet, and each code is run through Decoder
 * to fill in the license count and expiry columns. A key is inserted only when Decoder accepts it.
 * The public isChanged flag lets the caller see whether any insert or delete succeeded while the
 * form was open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using YRL.FWP.License;

namespace psglicmgr
{
    public class LicenseCode : Form
    {
        // ライセンスキータイプ
        const int LICTYPE_PASSAGE = 0;

        /// <summary>
        /// Supplied by the caller and used by every query helper, which opens it first if it is not
        /// already open.
        /// </summary>
        private System.Data.SqlClient.SqlConnection sqlConn = null;
        /// <summary>
        /// Attached to every command so that this form's inserts and deletes take part in the
        /// caller's transaction.
        /// </summary>
        private System.Data.SqlClient.SqlTransaction sqlTran = null;
        /// <summary>
        /// Starts false and is set true only after a successful insert or delete. Nothing in this
        /// form resets it.
        /// </summary>
        public bool isChanged = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel_Footer;
        private System.Windows.Forms.Button button_Close;
        private System.Windows.Forms.Panel panel_LeftFooter;
        private System.Windows.Forms.Button button_DelCode;
        private System.Windows.Forms.Button button_AddCode;
        private System.Windows.Forms.ListView listView_License;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.TextBox textBox_LicenseKeyCode;
        private System.Windows.Forms.Label label1;
        private ImageList imageList;

        public LicenseCode(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlTransaction tran)
        {
            this.InitializeComponent();

            // The connection and transaction must be stored before the list is loaded, because
            // SetLicenseKeyCodeListView queries through them straight away.
            this.sqlConn = conn;
            this.sqlTran = tran;

            // ライセンスキーコードリストを設定
            this.SetLicenseKeyCodeListView();
        }

        /**
         * ライセンスキーコードリスト
         */
        private int SetLicenseKeyCodeListView()
        {
            // Returns 1 only when an exception escapes the loop. If SqlSelect fails it returns
            // null and has already shown its own message, so the list stays unchanged and this
            // method returns 0.
            int res = 0;

            try
            {
                // ライセンスキー情報を取得
                DataSet ds = this.SqlSelect("select * from LicenseKey where Type=" + LICTYPE_PASSAGE.ToString() + " for xml auto, xmldata");

                if (ds != null)
                {
                    // アイテム削除
                    this.listView_License.Items.Clear();

                    // 該当データがなければテーブルは返らない
                    if (ds.Tables["LicenseKey"] == null)
                    {
                        // Adding an empty table makes the loop below run zero times when the query
                        // returns no rows.
                        ds.Tables.Add("LicenseKey");
                    }

                    // ライセンスキーを設定
                    foreach (DataRow row in ds.Tables["LicenseKey"].Rows)
                    {
                        // A NULL Code or RegistDate becomes an empty string, which Decoder then
                        // treats like any other code.
                        string licenseKeyCode = (row.IsNull("Code")) ? "" : Convert.ToString(row["Code"]);
                        string LicenseKeyRegistDate = (row.IsNull("RegistDate")) ? "" : Convert.ToString(row["RegistDate"]);

                        string licenseKeySWCount = "";
                        string licenseKeyExpiration = "";

                        // The count and expiry columns are filled only when Decoder accepts the
                        // code. Otherwise they stay empty and the row is still listed.
                        Decoder decoder = new Decoder(licenseKeyCode);
                        if (decoder.IsLicenseKey)
                        {
                            licenseKeySWCount = decoder.LicenseCount.ToString();
                            if (decoder.ExpirationDate != null)
                            {
                                // ExpirationDate is nullable. A null value leaves the expiry
                                // column blank instead of showing a date.
                                licenseKeyExpiration = ((System.DateTime)decoder.ExpirationDate).ToString("yyyy/MM/dd");
                            }
                        }

                        ListViewItem item = new ListViewItem(new string[] { licenseKeyCode, licenseKeySWCount, licenseKeyExpiration, LicenseKeyRegistDate });
                        // Index 2 is the "key.png" entry in imageList.
                        item.ImageIndex = 2;
                        // Tag keeps the raw code, which the delete handler reads back as the key
                        // for its DELETE.
                        item.Tag = licenseKeyCode;

                        this.listView_License.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                res = 1;
                // エラー
                MessageBox.Show("ライセンスコードの取得中にエラーが発生しました。\n\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return res;
        }

        /**
         * SQL実行
         */
        private DataSet SqlSelect(string sql)
        {
            DataSet ds = new DataSet("Result");
            try
            {
                // The command is bound to the shared transaction, so it also sees changes that
                // have not yet been committed.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql, this.sqlConn, this.sqlTran);

                // 結果取得
                if (this.sqlConn.State != System.Data.ConnectionState.Open) this.sqlConn.Open();
                // With FOR XML AUTO, XMLDATA the server returns an inline schema followed by one
                // element per row. Fragment mode reads both, so the rows form a table named after
                // the LicenseKey element.
                System.Xml.XmlReader xmlReader = cmd.ExecuteXmlReader();
                ds.ReadXml(xmlReader, XmlReadMode.Fragment);
            }
            catch (Exception ex)
            {
                // A null return tells the caller that the query failed, and the error has already
                // been shown here.
                ds = null;
                // エラー
                MessageBox.Show("データの取得中にエラーが発生しました。\n\n" + sql + "\n\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return ds;
        }

        /**
         * SQL実行
         */
        private int SqlDelete(string sql, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            // 0 means at least one row was deleted, 1 means no row matched, and 2 means an
            // exception, which has already been reported. Callers treat any non-zero value as
            // failure.
            int res = 0;
            try
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql, this.sqlConn, this.sqlTran);
                if (parameters != null) cmd.Parameters.AddRange(parameters);

                // 削除
                if (this.sqlConn.State != System.Data.ConnectionState.Open) this.sqlConn.Open();
                int count = cmd.ExecuteNonQuery();
                // A statement that runs without error but affects zero rows is still reported as
                // failure (1).
                if (count <= 0)
                {
                    res = 1;
                }
            }
            catch (Exception ex)
            {
                res = 2;
                // エラー
                MessageBox.Show("データの削除中にエラーが発生しました。\n\n" + sql + "\n\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return res;
        }

        /**
         * SQL実行
         */
        private int SqlInsert(string sql, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            // Uses the same return codes as SqlDelete: 0 for at least one row inserted, 1 for
            // none, and 2 for an exception.
            int res = 0;
            try
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql, this.sqlConn, this.sqlTran);
                if (parameters != null) cmd.Parameters.AddRange(parameters);

                // 挿入
                if (this.sqlConn.State != System.Data.ConnectionState.Open) this.sqlConn.Open();
                int count = cmd.ExecuteNonQuery();
                if (count <= 0)
                {
                    res = 1;
                }
            }
            catch (Exception ex)
            {
                res = 2;
                // エラー
                MessageBox.Show("データの追加中にエラーが発生しました。\n\n" + sql + "\n\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return res;
        }

        private void button_Close_Click(object sender, EventArgs e)
        {
            // The designer also gives this button DialogResult.OK, so a modal caller receives OK.
            this.Close();
        }

        private void button_DelCode_Click(object sender, EventArgs e)
        {
            if (this.listView_License.SelectedItems == null)
            {
                return;
            }

            if (this.listView_License.SelectedItems.Count <= 0)
            {
                return;
            }

            // Only the first selected item is used, even if several rows are selected.
            string licenceCode = (string)this.listView_License.SelectedItems[0].Tag;

            if (MessageBox.Show("ライセンスコードを削除します。\n\n削除されるライセンスコード:\n" + licenceCode + "\n\nよろしいですか?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                /**********************************
                 * ライセンスコードの削除
                 **********************************/
                string sql = "delete from LicenseKey where Code=@Code";

                // The DELETE matches on Code alone, so every row with this code is removed
                // whatever its Type. A null Tag is sent as DBNull.
                int res = this.SqlDelete(sql, new System.Data.SqlClient.SqlParameter("@Code", (object)licenceCode ?? DBNull.Value));
                if (res == 0)
                {
                    this.isChanged = true;
                    // The row is removed from the list only after the database reports success,
                    // which keeps the view in step with the table.
                    this.listView_License.SelectedItems[0].Remove();
                    MessageBox.Show("ライセンスコードを削除しました。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // After an exception the user sees this message in addition to the one already
                    // shown by SqlDelete.
                    MessageBox.Show("ライセンスコードの削除中にエラーが発生しました。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void button_AddCode_Click(object sender, EventArgs e)
        {
            // Empty input is ignored without a message. The text is not trimmed, so surrounding
            // spaces are sent to Decoder.
            if (this.textBox_LicenseKeyCode.Text.Length <= 0)
            {
                return;
            }

            string licenceCode   = this.textBox_LicenseKeyCode.Text;

            string licenceCount  = "";
            string licenceExpire = "";
            // The registration time is sent as a formatted string parameter, and the same string
            // is shown in the new list row.
            string licenceAddDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            
            Decoder decoder = new Decoder(licenceCode);
            // Nothing is written to the database unless Decoder accepts the code. An unaccepted
            // code ends with the error message in the else branch.
            if (decoder.IsLicenseKey)
            {
                // For example, a license count of 5 appears as "5" in the count column.
                licenceCount = decoder.LicenseCount.ToString();
                if (decoder.ExpirationDate != null)
                {
                    licenceExpire = ((System.DateTime)decoder.ExpirationDate).ToString("yyyy/MM/dd");
                }

                /**********************************
                 * ライセンスコードの挿入
                 **********************************/
                string sql = "insert into LicenseKey (Code, Type, RegistDate, Enabled) values (@Code, " + LICTYPE_PASSAGE.ToString() + ", @RegistDate, 1)";

                // The new row is stored with Type 0, so the list will show it again the next time
                // it is loaded, and with Enabled set to 1.
                int res = this.SqlInsert(sql,
                    new System.Data.SqlClient.SqlParameter("@Code", licenceCode),
                    new System.Data.SqlClient.SqlParameter("@RegistDate", licenceAddDate));
                // The list gains the new row only when the insert succeeds, so a failed insert
                // leaves the view unchanged.
                if (res == 0)
                {
                    this.isChanged = true;
                    // 登録が成功したらリストに表示
                    ListViewItem item = new ListViewItem(new string[] { licenceCode, licenceCount, licenceExpire, licenceAddDate });
                    item.Tag = licenceCode;
                    item.ImageIndex = 2;
                    this.listView_License.Items.Add(item);
                    
                    MessageBox.Show("ライセンスコードを追加しました。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("ライセンスコードの追加中にエラーが発生しました。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("正しいライセンスコードを入力してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // Only components managed by the designer container, such as imageList, are disposed
            // here. The connection and transaction belong to the caller and are left open.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseCode));
            this.panel_Footer = new System.Windows.Forms.Panel();
            this.button_Close = new System.Windows.Forms.Button();
            this.panel_LeftFooter = new System.Windows.Forms.Panel();
            this.textBox_LicenseKeyCode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_DelCode = new System.Windows.Forms.Button();
            this.button_AddCode = new System.Windows.Forms.Button();
            this.listView_License = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.panel_Footer.SuspendLayout();
            this.panel_LeftFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_Footer
            // 
            this.panel_Footer.Controls.Add(this.button_Close);
            this.panel_Footer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Footer.Location = new System.Drawing.Point(0, 192);
            this.panel_Footer.Name = "panel_Footer";
            this.panel_Footer.Size = new System.Drawing.Size(458, 40);
            this.panel_Footer.TabIndex = 1;
            // 
            // button_Close
            // 
            this.button_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Close.Location = new System.Drawing.Point(365, 6);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(85, 28);
            this.button_Close.TabIndex = 0;
            this.button_Close.Text = "閉じる";
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
            // 
            // panel_LeftFooter
            // 
            this.panel_LeftFooter.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel_LeftFooter.Controls.Add(this.textBox_LicenseKeyCode);
            this.panel_LeftFooter.Controls.Add(this.label1);
            this.panel_LeftFooter.Controls.Add(this.button_DelCode);
            this.panel_LeftFooter.Controls.Add(this.button_AddCode);
            this.panel_LeftFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_LeftFooter.Location = new System.Drawing.Point(0, 158);
            this.panel_LeftFooter.Name = "panel_LeftFooter";
            this.panel_LeftFooter.Size = new System.Drawing.Size(458, 34);
            this.panel_LeftFooter.TabIndex = 2;
            // 
            // textBox_LicenseKeyCode
            // 
            this.textBox_LicenseKeyCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_LicenseKeyCode.Location = new System.Drawing.Point(116, 7);
            this.textBox_LicenseKeyCode.Name = "textBox_LicenseKeyCode";
            this.textBox_LicenseKeyCode.Size = new System.Drawing.Size(264, 19);
            this.textBox_LicenseKeyCode.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(101, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "追加ライセンスコード";
            // 
            // button_DelCode
            // 
            this.button_DelCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_DelCode.ImageIndex = 1;
            this.button_DelCode.ImageList = this.imageList;
            this.button_DelCode.Location = new System.Drawing.Point(421, 5);
            this.button_DelCode.Name = "button_DelCode";
            this.button_DelCode.Size = new System.Drawing.Size(24, 24);
            this.button_DelCode.TabIndex = 1;
            this.button_DelCode.UseVisualStyleBackColor = true;
            this.button_DelCode.Click += new System.EventHandler(this.button_DelCode_Click);
            // 
            // button_AddCode
            // 
            this.button_AddCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_AddCode.ImageIndex = 0;
            this.button_AddCode.ImageList = this.imageList;
            this.button_AddCode.Location = new System.Drawing.Point(383, 5);
            this.button_AddCode.Name = "button_AddCode";
            this.button_AddCode.Size = new System.Drawing.Size(24, 24);
            this.button_AddCode.TabIndex = 0;
            this.button_AddCode.UseVisualStyleBackColor = true;
            this.button_AddCode.Click += new System.EventHandler(this.button_AddCode_Click);
            // 
            // listView_License
            // 
            this.listView_License.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader8});
            this.listView_License.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_License.FullRowSelect = true;
            this.listView_License.HideSelection = false;
            this.listView_License.Location = new System.Drawing.Point(0, 0);
            this.listView_License.Name = "listView_License";
            this.listView_License.Size = new System.Drawing.Size(458, 158);
            this.listView_License.SmallImageList = this.imageList;
            this.listView_License.TabIndex = 3;
            this.listView_License.UseCompatibleStateImageBehavior = false;
            this.listView_License.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ライセンスコード";
            this.columnHeader1.Width = 172;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "ライセンス数";
            this.columnHeader2.Width = 81;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "期限";
            this.columnHeader3.Width = 101;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "登録日";
            this.columnHeader8.Width = 99;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "add.png");
            this.imageList.Images.SetKeyName(1, "del.png");
            this.imageList.Images.SetKeyName(2, "key.png");
            // 
            // LicenseCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(458, 232);
            this.ControlBox = false;
            this.Controls.Add(this.listView_License);
            this.Controls.Add(this.panel_LeftFooter);
            this.Controls.Add(this.panel_Footer);
            this.MinimumSize = new System.Drawing.Size(400, 150);
            this.Name = "LicenseCode";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "登録されているライセンスキー";
            this.panel_Footer.ResumeLayout(false);
            this.panel_LeftFooter.ResumeLayout(false);
            this.panel_LeftFooter.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

/*
 * Manages which users hold license codes by reading and deleting rows in a SQL Server database
 * from a Windows form. The constructor reads the server, instance and database from an XML file
 * beside the executable, or falls back to built-in defaults. It then opens one connection and
 * starts one transaction, which every later query, every delete and the license code dialog share.
 * Loading fills the license code list, searching fills the user list with an expiry date decoded
 * from each code, and deletes stay pending inside the transaction. Closing the form commits that
 * transaction unless the user confirmed a Cancel after changes, in which case it is rolled back,
 * and then writes the settings file if it did not exist yet.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using SortOrder = System.Windows.Forms.SortOrder;
using YRL.FWP.License;

namespace psglicmgr
{
    public partial class psglicmgr : Form
    {
        /// <summary>
        /// Only LicenseKey rows whose Type column equals this value are offered in the license code
        /// list.
        /// </summary>
        private const int LICTYPE_PASSAGE = 0;
        /// <summary>
        /// Settings file name, looked up in the executable's own directory rather than the process
        /// working directory.
        /// </summary>
        private const string CONFIG_FILENAME = "psglicmgr.xml";

        /// <summary>
        /// Defaults used when the settings file is created for the first time and whenever reading
        /// it fails at any stage; together they give the data source ".\FWP" and the catalog FWP.
        /// </summary>
        private const string DEF_SQL_SERVERNAME = ".";
        private const string DEF_SQL_INSTANCENAME = "FWP";
        private const string DEF_SQL_DATABASENAME = "FWP";

        //--------------------------------------------------
        // 構成要素
        private bool isChanged = false;
        /// <summary>
        /// Holds a trailing directory separator once the constructor has run, so file names can be
        /// appended directly.
        /// </summary>
        private string currentDir = @".\";

        /// <summary>
        /// Zero when startup succeeded; set to 1 when the database transaction could not be opened,
        /// which also stops the Load handler from querying.
        /// </summary>
        private int CtorStatus = 0;

        private string sqlServerName;
        private string sqlInstanceName;
        private string sqlDatabaseName;
        /// <summary>
        /// The connection and transaction are opened once in the constructor and reused by every
        /// query, every delete and the license code dialog, so all changes become visible together
        /// on commit.
        /// </summary>
        private SqlConnection sqlConn;
        private SqlTransaction sqlTran;
        /// <summary>
        /// Starts true, so closing the window by any route other than a confirmed Cancel commits
        /// the pending changes.
        /// </summary>
        private bool sqlTranCommit = true;

        /// <summary>
        /// Kept after loading so that the closing handler can write it out as the settings file
        /// when none exists yet.
        /// </summary>
        private DataSet configXml;

        //--------------------------------------------------
        // コンストラクタ
        //
        public psglicmgr()
        {
            // The steps below must stay in this order: the settings path needs currentDir, and the
            // connection needs the values that LoadParameters sets.
            CtorStatus = 0;

            // フォーム コンポーネントを初期化
            InitializeComponent();

            // 自身の格納ディレクトリを取得
            currentDir = Path.GetDirectoryName(Application.ExecutablePath);
            // Example: an executable in C:\Tools gives "C:\Tools" here, which becomes "C:\Tools\"
            // so the settings path is "C:\Tools\psglicmgr.xml".
            if (!currentDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                currentDir = currentDir + Path.DirectorySeparatorChar;
            }

            // 各種情報の取得
            LoadParameters();

            // 各種情報のロード
            if (OpenSqlTransaction() != 0) {
                // OpenSqlTransaction has already shown the error message; the status is recorded
                // so that Load skips filling the list.
                CtorStatus = 1;
            }

            // エラー時の処理
            if (CtorStatus != 0) {
                // ダイアログを強制的に終了する
                Close();
            }
        }

        //--------------------------------------------------
        // 設定の読み込み
        //
        private void LoadParameters()
        {
            // The error codes 1 to 4 only mark which stage failed; any nonzero value makes the
            // method fall back to all three default values together.
            int errNo = 0;
            string filename;

            DataRow configXmlRow;

            // ********** 作業用変数の初期化 **********
            isChanged = false;

            // ********** 参照ファイル名の初期化 **********
            filename = currentDir + CONFIG_FILENAME;

            // ********** フォームの状態を格納する構造体の初期化 **********
            // 初期化するXMLのスキーマ定義
            Action<DataTable, string[], Type[]> createItem = (item, itemstr, itemtype) => {
                // Pairs each column name with the type at the same index, so the type array must
                // be at least as long as the name array.
                int i;
                for (i=0;i<itemstr.Length;i++)
                    item.Columns.Add(itemstr[i],itemtype[i]);
            };

            // ********** 設定ファイルの読み込み **********
            if (!File.Exists(filename)) {
                try {
                    // With no settings file, an in-memory DataSet is built with a single DBServer
                    // table holding one row of defaults; it is written to disk only when the form
                    // closes.
                    DataTable dbserverSchema = new DataTable("DBServer");

                    var dbserverColumns = new string[] { "ServerName", "InstanceName", "DatabaseName" };
                    var dbserverColumnTypes = new Type[] { typeof(String), typeof(String), typeof(String) };
                    createItem(dbserverSchema, dbserverColumns, dbserverColumnTypes);

                    configXml = new DataSet("PsgLicMgr");
                    configXml.Tables.Add(dbserverSchema);

                    DataRow newRow = configXml.Tables["DBServer"].NewRow();
                    newRow["ServerName"] = DEF_SQL_SERVERNAME;
                    newRow["InstanceName"] = DEF_SQL_INSTANCENAME;
                    newRow["DatabaseName"] = DEF_SQL_DATABASENAME;
                    configXml.Tables["DBServer"].Rows.Add(newRow);
                }
                catch {
                    errNo = 1;
                }
            }
            else {
                try {
                    // Reading with ReadSchema takes the column definitions from the inline schema
                    // that the closing handler writes with WriteSchema.
                    configXml = new DataSet("PsgLicMgr");
                    configXml.ReadXml(filename, XmlReadMode.ReadSchema);
                }
                catch {
                    errNo = 2;
                }
            }

            // ********** ポータル情報のロード **********
            configXmlRow = null;
            if (errNo == 0) {
                try {
                    // A missing or empty DBServer table throws here and is caught as stage 3.
                    configXmlRow = configXml.Tables["DBServer"].Rows[0];
                }
                catch {
                    errNo = 3;
                }
            }

            if (errNo == 0) {
                try {
                    // A null column becomes an empty string rather than a default; an empty
                    // instance name makes the data source just the server name.
                    sqlServerName = (configXmlRow.IsNull("ServerName")) ? "" : (string)configXmlRow["ServerName"];
                    sqlInstanceName = (configXmlRow.IsNull("InstanceName")) ? "" : (string)configXmlRow["InstanceName"];
                    sqlDatabaseName = (configXmlRow.IsNull("DatabaseName")) ? "" : (string)configXmlRow["DatabaseName"];
                }
                catch {
                    errNo = 4;
                }
            }

            // Even a partly read row is discarded: all three values are reset, so server, instance
            // and database never come from different sources.
            if (errNo != 0) {
                // ********** ポータル情報がない場合はデフォルトで再設定する **********
                sqlServerName = DEF_SQL_SERVERNAME;
                sqlInstanceName = DEF_SQL_INSTANCENAME;
                sqlDatabaseName = DEF_SQL_DATABASENAME;
            }
        }

        //--------------------------------------------------
        // SQLサーバー関連
        //
        private int OpenSqlTransaction()
        {
            // Returns 0 on success, or a stage code from 1 to 4 after showing an error box that
            // includes the code and, when an exception occurred, its message.
            int errNo = 0;
            string errMsg = null;
            SqlConnectionStringBuilder csb;

            try {
                // SQL Builderの作成
                csb = new SqlConnectionStringBuilder();
                // Example: server "." and instance "FWP" give the data source ".\FWP"; server
                // "DBHOST" with an empty instance gives just "DBHOST". Windows authentication of
                // the running user is used, with no user name or password.
                csb["Data Source"] = (sqlInstanceName.Length > 0) ? sqlServerName + @"\" + sqlInstanceName : sqlServerName;
                csb["integrated Security"] = true;
                csb["Initial Catalog"] = sqlDatabaseName;

                // ********** データベースを開く **********
                sqlConn = new SqlConnection(csb.ConnectionString);
                if (sqlConn == null) {
                    errNo = 1;
                }
            }
            catch (Exception e) {
                errNo = 2;
                errMsg = e.Message;
            }

            if (errNo == 0) {
                try {
                    if (sqlConn.State != ConnectionState.Open) {
                        sqlConn.Open();
                    }
                    // Every command the form builds afterwards passes this transaction, as
                    // SqlClient requires for commands on a connection with an open local
                    // transaction.
                    sqlTran = sqlConn.BeginTransaction("LicenseMgr");
                    if (sqlTran == null) {
                        errNo = 3;
                    }
                }
                catch (Exception e) {
                    errNo = 4;
                    errMsg = e.Message;
                }
            }

            if (errNo != 0) {
                if (errMsg == null) {
                    MessageBox.Show("データベースへの接続中にエラーが発生しました。(" + errNo + ")",
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else {
                    MessageBox.Show("データベースへの接続中にエラーが発生しました。(" + errNo + ")\n\n" + errMsg,
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return errNo;
        }

        /// <summary>
        /// Commits when commit is true and rolls back otherwise, returning 1 if that step threw.
        /// </summary>
        private int CloseSqlTransaction(bool commit)
        {
            int errNo = 0;

            try {
                if (commit) {
                    // ********** データベースのデータを確定させる **********
                    if (sqlTran != null) {
                        sqlTran.Commit();
                    }
                }
                else {
                    // ********** データベースのデータを破棄する **********
                    if (sqlTran != null) {
                        sqlTran.Rollback();
                    }
                }
            }
            catch (Exception) {
                errNo = 1;
            }

            // The connection is closed only after the commit or rollback succeeded; a failure
            // there leaves it open and returns 1 to the caller.
            if (errNo == 0) {
                try {
                    // ********** データベースを閉じる **********
                    if (sqlConn != null) {
                        sqlConn.Close();
                    }
                }
                catch {
                }
            }

            return errNo;
        }

        //--------------------------------------------------
        // 機能群
        //

        //--------------------------------------------------
        // ライセンス
        //
        private int SetLicenseKeyCodeCombobox()
        {
            // Always returns 0: errors from the query are shown by SqlSelect, and any exception
            // while filling the list is swallowed.
            int errNo = 0;

            try {
                DataSet result;

                // FOR XML AUTO, XMLDATA makes the server return an inline schema followed by one
                // element per row, which SqlSelect reads into a DataSet whose table is named after
                // the source table.
                result = SqlSelect("select * from LicenseKey where Type=" + LICTYPE_PASSAGE + " for xml auto, xmldata");
                if (result != null) {
                    comboBox_LicenseKeyCode.Items.Clear();
                    // 該当データがなければテーブルは返らない
                    if (result.Tables["LicenseKey"] == null) {
                        // Adding an empty table lets the loop below run zero times instead of
                        // needing a separate branch.
                        result.Tables.Add("LicenseKey");
                    }
                    foreach(DataRow row in result.Tables["LicenseKey"].Rows) {
                        // Each entry is a Label whose Text and Tag both hold the code; the combo
                        // box shows entries through their Text property, and Search reads the
                        // combo box Text, so a typed pattern and a picked entry are handled alike.
                        Label label = new Label();
                        label.Text = (string)row["Code"];
                        label.Tag = (string)row["Code"];
                        comboBox_LicenseKeyCode.Items.Add(label);
                    }
                    //表示するものをText プロパティの値
                    comboBox_LicenseKeyCode.ValueMember = "Text";
                }
            }
            catch {
            }

            return errNo;
        }

        /// <summary>
        /// Runs in four stages (read the inputs, build the filter, query, fill the list). Each
        /// stage is skipped once an earlier one has set errNo, and a single error box at the end
        /// shows the stage number.
        /// </summary>
        private int Search()
        {
            int errNo = 0;
            string errMsg = null;
            string licenseKeyCode = null;
            string domainName = null;
            string userName = null;

            try {
                // 指定項目毎に検索条件を設定
                if (comboBox_LicenseKeyCode.Text.Length > 0) {
                    licenseKeyCode = comboBox_LicenseKeyCode.Text;
                    // An asterisk typed by the user becomes the SQL wildcard percent sign, e.g.
                    // "ABC*" becomes "ABC%".
                    licenseKeyCode = licenseKeyCode.Replace("*", "%");
                }

                if (textBox_DomainName.Text.Length > 0) {
                    domainName = textBox_DomainName.Text;
                    domainName = domainName.Replace("*", "%");
                }

                if (textBox_UserName.Text.Length > 0) {
                    userName = textBox_UserName.Text;
                    userName = userName.Replace("*", "%");
                }
            }
            catch (Exception exc) {
                errNo = 1;
                errMsg = exc.Message;
            }

            // 絞込条件取得
            string whereCls = "";
            // Values are passed as parameters; only the column names and the operators are written
            // into the SQL text.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (errNo == 0) {
                try {
                    if (licenseKeyCode != null) {
                        if (whereCls.Length <= 0) {
                            whereCls = " where";
                        }
                        else {
                            whereCls = whereCls + " and";
                        }
                        // The operator is chosen per field: any percent sign, typed directly or
                        // produced from an asterisk, selects LIKE, and otherwise equality is used.
                        // Example: domain "CORP" and user "ta*" give " where DomainName =
                        // @DomainName and UserName like @UserName".
                        whereCls = whereCls + " LicenseKeyCode " + ((licenseKeyCode.IndexOf('%') >= 0) ? "like " : "= ")
                                + "@LicenseKeyCode";
                        sqlParams.Add(new SqlParameter("@LicenseKeyCode", licenseKeyCode));
                    }
                    if (domainName != null) {
                        if (whereCls.Length <= 0) {
                            whereCls = " where";
                        }
                        else {
                            whereCls = whereCls + " and";
                        }
                        whereCls = whereCls + " DomainName " + ((domainName.IndexOf('%') >= 0) ? "like " : "= ")
                                + "@DomainName";
                        sqlParams.Add(new SqlParameter("@DomainName", domainName));
                    }
                    if (userName != null) {
                        if (whereCls.Length <= 0) {
                            whereCls = " where";
                        }
                        else {
                            whereCls = whereCls + " and";
                        }
                        whereCls = whereCls + " UserName " + ((userName.IndexOf('%') >= 0) ? "like " : "= ")
                                + "@UserName";
                        sqlParams.Add(new SqlParameter("@UserName", userName));
                    }
                }
                catch (Exception exc) {
                    errNo = 2;
                    errMsg = exc.Message;
                }
            }

            // データ取得
            DataSet result = null;
            if (errNo == 0) {
                // With all three inputs empty, whereCls stays empty and every LicensedUser row is
                // returned.
                string sql = "select * from LicensedUser" + whereCls + " for xml auto, xmldata";
                result = SqlSelect(sql, sqlParams.ToArray());
                if (result == null) {
                    // SqlSelect has already shown its own message, so this stage adds a second box
                    // with code 3; the list keeps its previous items because it is cleared only in
                    // the next stage.
                    errNo = 3;
                }
            }

            // リスト編集
            if (errNo == 0) {
                try {
                    // リスト初期化
                    listView_User.Items.Clear();

                    // 該当データがなければテーブルは返らない
                    if (result.Tables["LicensedUser"] == null) {
                        // As with the license key query, a search that matches nothing returns no
                        // table, so an empty one is added.
                        result.Tables.Add("LicensedUser");
                    }

                    // 一件ずつ処理
                    foreach (DataRow row in result.Tables["LicensedUser"].Rows) {
                        // 各カラムの値を取得
                        string licenseKeyCode_s = (row.IsNull("LicenseKeyCode")) ? "" : Convert.ToString(row["LicenseKeyCode"]);
                        string domainName_s = (row.IsNull("DomainName")) ? "" : Convert.ToString(row["DomainName"]);
                        string userName_s = (row.IsNull("UserName")) ? "" : Convert.ToString(row["UserName"]);
                        string computerName_s = (row.IsNull("ComputerName")) ? "" : Convert.ToString(row["ComputerName"]);
                        // LastDate is shown as Convert.ToString renders it, so its format follows
                        // the current culture, unlike the expiry column.
                        string lastDate_s = row.IsNull("LastDate") ? "" : Convert.ToString(row["LastDate"]);



                        // 有効期限を取得して
                        string expDate_s = "";

                        // The expiry column is not read from the table; it is derived from the
                        // license code itself. It is left blank when the code does not decode as a
                        // license key or carries no expiration date.
                        YRL.FWP.License.Decoder decoder = new YRL.FWP.License.Decoder(licenseKeyCode_s);
                        if (decoder.IsLicenseKey) {
                            if (decoder.ExpirationDate != null) {
                                expDate_s = ((DateTime)decoder.ExpirationDate).ToString("yyyy/MM/dd");
                            }
                        }

                        // リストに追加
                        ListViewItem item = new ListViewItem(new string[] {
                                licenseKeyCode_s, domainName_s, userName_s, expDate_s, lastDate_s, computerName_s
                            });
                        // The six values follow the list's column order (code, domain, user,
                        // expiry, last check, computer), and the delete handler relies on the
                        // first three positions. Index 2 picks the third image in the shared image
                        // list.
                        item.ImageIndex = 2;

                        listView_User.Items.Add(item);
                    }
                    // The CSV button is enabled only when this search returned rows, so exporting
                    // an empty list is not offered.
                    if (result.Tables["LicensedUser"].Rows.Count > 0 ) {
                        button_CSV.Enabled = true;
                    }
                    else {
                        button_CSV.Enabled = false;
                    }
                }
                catch (Exception exc) {
                    errNo = 4;
                    errMsg = exc.Message;
                }
            }

            // エラー時のメッセージ表示
            if (errNo != 0) {
                if (errMsg == null) {
                    MessageBox.Show("ライセンス使用状況の確認中にエラーが発生しました。(" + errNo + ")",
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else {
                    MessageBox.Show("ライセンス使用状況の確認中にエラーが発生しました。(" + errNo + ")\n\n" + errMsg,
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return errNo;
        }

        //--------------------------------------------------
        // SQLサーバー関連
        //
        private DataSet SqlSelect(string sql, params SqlParameter[] parameters)
        {
            // Returns null after showing an error box that includes the SQL text, so callers test
            // for null and need not report the exception again.
            DataSet result = new DataSet("Result");

            try {
                SqlCommand cmd = new SqlCommand(sql, sqlConn, sqlTran);
                if (parameters != null) {
                    cmd.Parameters.AddRange(parameters);
                }
                if (sqlConn.State != ConnectionState.Open) {
                    sqlConn.Open();
                }
                XmlReader read = cmd.ExecuteXmlReader();
                // Fragment mode reads the inline schema and the row elements that FOR XML with
                // XMLDATA returns, and builds the tables from that schema.
                result.ReadXml(read, XmlReadMode.Fragment);
            }
            catch (Exception exc) {
                result = null;
                MessageBox.Show("データの取得中にエラーが発生しました。\n\n" + sql + "\n\n" + exc.Message,
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when at least one row was affected, 1 when the statement ran but matched
        /// nothing, and 2 after showing an error box when it threw; the delete is only final once
        /// the shared transaction commits.
        /// </summary>
        private int SqlDelete(string sql, params SqlParameter[] parameters)
        {
            int errNo = 0;

            try {
                SqlCommand cmd = new SqlCommand(sql, sqlConn, sqlTran);
                if (parameters != null) {
                    cmd.Parameters.AddRange(parameters);
                }
                if (sqlConn.State != ConnectionState.Open) {
                    sqlConn.Open();
                }
                int count = cmd.ExecuteNonQuery();
                if (count <= 0) {
                    errNo = 1;
                }
            }
            catch (Exception exc) {
                errNo = 2;
                MessageBox.Show("データの削除中にエラーが発生しました。\n\n" + sql + "\n\n" + exc.Message,
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return errNo;
        }

        //--------------------------------------------------
        // イベントハンドラ
        private void button_LicenseCode_Click(object sender, EventArgs e)
        {
            LicenseCode dialog;
            DialogResult result;

            // The dialog receives the same connection and transaction, so its changes are
            // committed or rolled back together with the deletes made here.
            dialog = new LicenseCode(sqlConn, sqlTran);
            result = dialog.ShowDialog();
            // Only a dialog closed with OK that reports changes marks this form as changed and
            // reloads the license codes, so added or removed codes appear in the list.
            if ((result == DialogResult.OK) && dialog.isChanged) {
                isChanged = true;
                SetLicenseKeyCodeCombobox();
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            //「キャンセル」が選択された時
            if (isChanged) {
                // Answering Yes is the only path that sets sqlTranCommit to false; answering No
                // leaves the form open with its pending changes.
                DialogResult result = MessageBox.Show(
                    "変更した内容がすべて失われます。\nプログラムを終了してよろしいですか?",
                    this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes) {
                    // SQL更新破棄
                    sqlTranCommit = false;

                    // 画面を閉じる
                    Close();
                }
            }
            else {
                // With no recorded changes, closing keeps sqlTranCommit as it is, so the closing
                // handler commits.
                Close();
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            //「OK」が選択された時
            sqlTranCommit = true;
            // The commit and the settings write both happen in the FormClosing handler, not here.
            Close();
        }

        /// <summary>
        /// Runs for every way the form closes, including the title bar button, so the transaction
        /// is settled here rather than in the button handlers.
        /// </summary>
        private void psglicmgr_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (sqlTranCommit) {
                // ********** データベースのデータを確定させる **********
                if (sqlTran != null) {
                    // If the commit fails, answering No cancels the close and keeps the form open;
                    // answering Yes closes without the changes having been applied.
                    if (CloseSqlTransaction(true) != 0) {
                        DialogResult result = MessageBox.Show(
                            "変更の適用中にエラーが発生しました。\nこのまま終了しますか?",
                            this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        if (result == DialogResult.No) {
                            e.Cancel = true;
                        }
                    }
                }
            }
            else {
                // ********** データベースのデータを破棄する **********
                if (sqlTran != null) {
                    // Rollback errors are not reported; the form closes regardless.
                    CloseSqlTransaction(false);
                }
            }

            // ********** 設定ファイルの書き込み **********
            try {
                // The settings file is written only when absent, so a first run saves the
                // defaults, and an existing file is not overwritten even if reading it failed.
                // Write errors are ignored.
                if (!File.Exists(currentDir + CONFIG_FILENAME)) {
                    configXml.WriteXml(currentDir + CONFIG_FILENAME, XmlWriteMode.WriteSchema);
                }
            }
            catch {
            }
        }

        private void psglicmgr_Load(object sender, EventArgs e)
        {
            // Skips the query when the constructor failed to open the transaction.
            if (CtorStatus == 0) {
                SetLicenseKeyCodeCombobox();
            }
        }

        private void button_Search_Click(object sender, EventArgs e)
        {
            // The count is refreshed even when Search failed; in that case it counts the items
            // left from the previous search.
            Search();
            License_count.Text = listView_User.Items.Count.ToString() + "件";
        }

        private void button_DelUser_Click(object sender, EventArgs e)
        {
            // Nothing is done when no row is selected or when the user answers No.
            if (listView_User.SelectedItems == null) {
                return;
            }
            if (listView_User.SelectedItems.Count <= 0) {
                return;
            }

            DialogResult dres = MessageBox.Show("ライセンスコードの使用情報を削除しますか?", this.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dres == DialogResult.No) {
                return;
            }

            // Deleted items are collected and removed after the loop, because removing them inside
            // it would change SelectedItems while it is being indexed.
            List<ListViewItem> wkList = new List<ListViewItem>();
            int delCount = 0;
            for (var index = 0; index < listView_User.SelectedItems.Count; index++) {
                ListViewItem l = this.listView_User.SelectedItems[index];

                String licensekeycode = l.SubItems[0].Text;
                String domainname = l.SubItems[1].Text;
                String username = l.SubItems[2].Text;

                // A row is deleted only when code, domain and user are all non-empty, matching on
                // these three columns; rows with any empty value are skipped without a message and
                // are not counted.
                if (licensekeycode.Length > 0 && domainname.Length > 0 && username.Length > 0) {
                    String sql = "delete from LicensedUser where LicenseKeyCode=@LicenseKeyCode"
                            + " and DomainName=@DomainName"
                            + " and UserName=@UserName";
                    int errNo = SqlDelete(sql,
                            new SqlParameter("@LicenseKeyCode", licensekeycode),
                            new SqlParameter("@DomainName", domainname),
                            new SqlParameter("@UserName", username));
                    if (errNo == 0) {
                        // Marks the form as changed so that Cancel asks before rolling the delete
                        // back.
                        isChanged = true;
                        wkList.Add(l);
                        delCount++;
                    }
                    else {
                        // A failure is reported per row, and the loop goes on with the remaining
                        // selected rows.
                        MessageBox.Show("ライセンスコードの使用情報の削除中にエラーが発生しました。",
                                this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            // The message reports only successful deletions; for example, three selected rows with
            // one failure give "2件".
            MessageBox.Show(delCount + "件のライセンスコードの使用情報を削除しました。",
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            foreach (ListViewItem itm in wkList) {
                listView_User.Items.Remove(itm);
            }
            License_count.Text = listView_User.Items.Count.ToString() + "件";
        }

        /// <summary>
        /// Each click toggles the direction whatever column was clicked, so clicking a new column
        /// may start it descending. Setting ListViewItemSorter makes the list sort again with the
        /// new comparer, so the final order comes from the comparer for the clicked column.
        /// </summary>
        private void listView_User_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // ソート順を逆にする
            if (listView_User.Sorting == SortOrder.Ascending)
                listView_User.Sorting = SortOrder.Descending;
            else
                listView_User.Sorting = SortOrder.Ascending;

            // ソート実行
            listView_User.Sort();

            // 比較クラスのインスタンスを作成してソート順を指定
            listView_User.ListViewItemSorter =
                new ListViewItemComparer(e.Column, listView_User.Sorting);
        }

        //CSVファイル出力ボタン
        private void button_CSV_Click(object sender, EventArgs e)
        {
            // The save dialog starts in C:\ and offers CSV, TXT and all files, with CSV
            // preselected.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.InitialDirectory = @"C:\";
            dlg.Filter = @"CSVファイル|*.csv|TXTファイル|*.txt|すべてのファイル|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            try {
                if (dlg.ShowDialog() == DialogResult.OK) {

                    // Every field, including the last of each row, is followed by a comma, so each
                    // line of six columns ends with a comma.
                    String outCsv = "";

                    //csvに個々のデータをエクスポートする
                    foreach (ListViewItem item in listView_User.Items) {
                        foreach (ListViewItem.ListViewSubItem subItem in item.SubItems) {
                            outCsv = outCsv + subItem.Text + ",";
                        }
                        outCsv = outCsv + Environment.NewLine;
                    }
                    // File.WriteAllText writes UTF-8 without a byte order mark and replaces any
                    // existing file.
                    File.WriteAllText(dlg.FileName, outCsv);
                    MessageBox.Show("CSVファイルを作成しました。");
                }
            }
            catch (Exception ex) {
                // Errors from the dialog or the write are shown with their message instead of
                // being thrown.
                MessageBox.Show("エラー:" + ex.Message);
            }
        }

        /// <summary>
        /// Orders list rows by one column, numerically when both cells parse as numbers and as text
        /// otherwise.
        /// </summary>
        public class ListViewItemComparer : System.Collections.IComparer
        {
            /// <summary>
            /// Index of the sub-item compared; it must be below the number of sub-items in every
            /// row.
            /// </summary>
            private int col;
            private SortOrder order;

            /// <summary>
            /// Default comparer: first column, ascending.
            /// </summary>
            public ListViewItemComparer()
            {
                col = 0;
                order = SortOrder.Ascending;
            }

            public ListViewItemComparer(int column, SortOrder order)
            {
                col = column;
                this.order = order;
            }

            /// <summary>
            /// Any order other than Descending, including None, sorts ascending.
            /// </summary>
            public int Compare(object x, object y)
            {
                int returnVal = -1;
                Single sngx;
                Single sngy;

                // Single.TryParse uses the current culture. Example: "9" and "10" both parse, so 9
                // sorts before 10; compared as text, "10" would come before "9".
                if (Single.TryParse(((ListViewItem)x).SubItems[col].Text, out sngx) && Single.TryParse(((ListViewItem)y).SubItems[col].Text, out sngy)) {
                    // Gives 1 when x is larger, 0 when equal and -1 when smaller, before the
                    // direction is applied.
                    returnVal = (sngx >= sngy) ? ((sngx == sngy) ? 0 : 1) : -1;

                    if (order == SortOrder.Descending) {
                        returnVal *= -1;
                    }
                }
                else {
                    // String.Compare here is culture-sensitive; when only one of the two cells
                    // parses as a number, both are compared as text.
                    returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);

                    if (order == SortOrder.Descending) {
                        returnVal *= -1;
                    }
                }
                return returnVal;
            }
        }
    }
}

/*
 * Checks how psglicmgr starts and closes with respect to its settings file and the database. The
 * settings live in psglicmgr.xml beside the executable (Ui.ConfigFile) and are written and read as
 * a DataSet with its schema. One test writes a DBServer row naming an instance that no server
 * answers for and expects a single connection error and a disposed form. The others check the
 * combo filled at start and the file written on close when none existed before.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace psglicmgr.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_WithNoServerForInstance_ShowsErrorAndCloses()
        {
            DataSet config = new DataSet("PsgLicMgr");
            DataTable server = config.Tables.Add("DBServer");
            server.Columns.Add("ServerName");
            server.Columns.Add("InstanceName");
            server.Columns.Add("DatabaseName");
            // Server "." with instance NOSERVER; the test SQL Server's browser only answers for
            // its own instance name, so no port is found and connecting fails.
            server.Rows.Add(".", "NOSERVER", "FWP");
            config.WriteXml(Ui.ConfigFile, XmlWriteMode.WriteSchema);
            try {
                psglicmgr form = null;
                // The form is built inside Modal because the error message box appears during the
                // constructor; once OK is pressed the form is expected to be disposed already.
                var messages = Ui.Modal(() => form = new psglicmgr(), Ui.Press("OK"));

                Assert.StartsWith("データベースへの接続中にエラーが発生しました。", Assert.Single(messages));
                Assert.True(form.IsDisposed);
            }
            finally {
                // Removed even when an assertion fails, so later tests do not start with the
                // NOSERVER settings.
                File.Delete(Ui.ConfigFile);
            }
        }

        [Fact]
        public void Start_FillsComboWithPassageCodes()
        {
            // CODE-B has Type 1, so only CODE-A is expected in the combo.
            Ui.Reset(new[] { new[] { "CODE-A", "0", "2026/12/01" }, new[] { "CODE-B", "1", "2026/12/02" } }, new string[0][]);

            psglicmgr form = Ui.Start();
            var items = Ui.Get<ComboBox>(form, "comboBox_LicenseKeyCode").Items.Cast<Label>().Select(l => l.Text);
            form.Close();

            Assert.Equal(new[] { "CODE-A" }, items);
        }

        [Fact]
        public void Close_WritesSettingsWithSchema()
        {
            // Starting with no settings file, closing is expected to write one that carries its
            // schema and the DBServer row ".", "FWP", "FWP".
            File.Delete(Ui.ConfigFile);
            Ui.Start().Close();

            string text = File.ReadAllText(Ui.ConfigFile);
            DataSet config = new DataSet();
            config.ReadXml(Ui.ConfigFile, XmlReadMode.ReadSchema);
            File.Delete(Ui.ConfigFile);

            Assert.Contains("<xs:schema", text);
            Assert.Equal(new object[] { ".", "FWP", "FWP" }, config.Tables["DBServer"].Rows[0].ItemArray);
        }
    }
}

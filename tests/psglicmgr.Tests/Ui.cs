/*
 * Helpers shared by the psglicmgr tests. Modal answers the modal windows that appear while an
 * action runs and collects their texts. Get and Controls reach private fields and nested controls,
 * and Start shows the main form. Sql, Select and Reset read and rewrite the FWP database directly
 * over SqlClient. Test parallelization is turned off for the assembly, since the tests share this
 * database, the settings file and the static active timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace psglicmgr.Tests
{
    static class Ui
    {
        public static readonly string ConfigFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "psglicmgr.xml");

        /// <summary>
        /// Windows authentication against the FWP instance on this machine; the client finds that
        /// instance's TCP port through the SQL Browser UDP port.
        /// </summary>
        private const string CONNECTION = @"Data Source=.\FWP;Integrated Security=true;Initial Catalog=FWP";

        /// <summary>
        /// Timer of the innermost Modal call in progress, or null when none is running.
        /// </summary>
        private static Timer active;

        //--------------------------------------------------
        // action の間に開いたモーダル画面を順に answers で応答し、メッセージを返す (入れ子の間は外側を止める)
        //
        public static List<string> Modal(Action action, params Action<Form>[] answers)
        {
            List<string> messages = new List<string>();
            // Windows already open before the action starts count as seen, so they are never
            // answered.
            HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            // A Windows Forms timer ticks on the UI thread's message loop, so it keeps firing
            // inside the loop ShowDialog runs while action is blocked.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) => {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) {
                    if (form.Modal && seen.Add(form)) {
                        // Windows with a private msgbox_text field report that text; any other
                        // window reports its caption.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        messages.Add((text != null) ? (string)text.GetValue(form) : form.Text);
                        // The n-th new window gets answers[n-1], and later ones get Press("OK");
                        // with two answers, for example, the third window is answered with OK.
                        Action<Form> answer = (messages.Count <= answers.Length) ? answers[messages.Count - 1] : Press("OK");
                        // Queued with BeginInvoke, so the answer runs after this tick handler has
                        // returned, not inside it.
                        form.BeginInvoke((MethodInvoker)(() => answer(form)));
                    }
                }
            };
            // Pausing the enclosing call's timer hands every new window to this call until it
            // ends; the finally block restores it even if action throws.
            Timer outer = active;
            if (outer != null) {
                outer.Stop();
            }
            active = timer;
            timer.Start();
            try {
                action();
            }
            finally {
                timer.Stop();
                active = outer;
                if (outer != null) {
                    outer.Start();
                }
            }
            return messages;
        }

        public static Action<Form> Press(string text)
        {
            // First throws if the window has no button with exactly this text.
            return form => Controls(form).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            // Depth first, each control before its own children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        public static T Get<T>(object form, string name)
        {
            // Reads a private instance field, such as a designer control, by name; a wrong name
            // makes GetField return null and GetValue then throws NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static psglicmgr Start()
        {
            psglicmgr form = new psglicmgr();
            form.Show();
            // Lets the messages queued by Show run before the test touches the form.
            Application.DoEvents();
            return form;
        }

        //--------------------------------------------------
        // 代替 SQL Server への直接の操作
        //
        public static int Sql(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION)) {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(parameters);
                // Returns the affected row count that the server reports in its DONE token.
                return cmd.ExecuteNonQuery();
            }
        }

        public static DataTable Select(string table)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION)) {
                conn.Open();
                DataSet result = new DataSet();
                // FOR XML AUTO, XMLDATA returns an inline schema and then one element per row,
                // named after the table; read as a fragment, this becomes a table of that name.
                // With no rows no schema comes back, so the result is null. The table name is
                // pasted into the SQL as given.
                result.ReadXml(new SqlCommand("select * from " + table + " for xml auto, xmldata", conn).ExecuteXmlReader(), XmlReadMode.Fragment);
                return result.Tables[table];
            }
        }

        // LicenseKey (Code, Type, RegistDate) と LicensedUser (LicenseKeyCode, DomainName, UserName, ComputerName) を入れ直す
        public static void Reset(string[][] keys, string[][] users)
        {
            // Both tables are emptied first, so each test sees only the rows it passes; Enabled is
            // always 1 and LastDate is one fixed value.
            Sql("delete from LicenseKey");
            Sql("delete from LicensedUser");
            foreach (string[] k in keys) {
                Sql("insert into LicenseKey (Code, Type, RegistDate, Enabled) values (@Code, @Type, @RegistDate, 1)",
                        new SqlParameter("@Code", k[0]), new SqlParameter("@Type", k[1]), new SqlParameter("@RegistDate", k[2]));
            }
            foreach (string[] u in users) {
                Sql("insert into LicensedUser (LicenseKeyCode, DomainName, UserName, ComputerName, LastDate) values (@Code, @Domain, @User, @Computer, '2026/12/01')",
                        new SqlParameter("@Code", u[0]), new SqlParameter("@Domain", u[1]), new SqlParameter("@User", u[2]), new SqlParameter("@Computer", u[3]));
            }
        }
    }
}

/*
 * Tests the usage list on the psglicmgr main form: searching, deleting selected rows, sorting by
 * column, CSV export and cancel. The constructor loads three LicensedUser rows and no license
 * keys. Their ComputerName values are numeric strings of different lengths, so sorting as numbers
 * and sorting as text give different orders. Search fills the code, domain and user boxes and
 * presses button_Search inside Modal. The tests then read listView_User, the License_count label
 * and the table read back through Ui.Select.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using SortOrder = System.Windows.Forms.SortOrder;

namespace psglicmgr.Tests
{
    public class UsageTests
    {
        public UsageTests()
        {
            Ui.Reset(new string[0][], new[] {
                    new[] { "CODE-A", "DOM1", "taro", "9" },
                    new[] { "CODE-A", "DOM1", "jiro", "10" },
                    new[] { "CODE-B", "DOM2", "hanako", "100" } });
        }

        private static psglicmgr Search(string code, string domain, string user)
        {
            psglicmgr form = Ui.Start();
            Ui.Get<ComboBox>(form, "comboBox_LicenseKeyCode").Text = code;
            Ui.Get<TextBox>(form, "textBox_DomainName").Text = domain;
            Ui.Get<TextBox>(form, "textBox_UserName").Text = user;
            // Any window the search opens is answered with OK by default, and the messages are
            // dropped here.
            Ui.Modal(() => Ui.Get<Button>(form, "button_Search").PerformClick());
            return form;
        }

        private static string[] Column(psglicmgr form, int column)
        {
            // Column 2 is the user name and column 5 the computer name.
            return Ui.Get<ListView>(form, "listView_User").Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        private static string[] Users()
        {
            // Reads LicensedUser through a separate connection, sorted by user name, to see what
            // the database holds apart from the form.
            return Ui.Select("LicensedUser").Rows.Cast<DataRow>().Select(r => (string)r["UserName"]).OrderBy(u => u).ToArray();
        }

        [Fact]
        public void Search_ListsRowsCountAndEnablesCsv()
        {
            psglicmgr form = Search("", "", "");
            // Expected columns: code, domain, user, an empty fourth column, last date and computer
            // name.
            ListViewItem taro = Ui.Get<ListView>(form, "listView_User").Items.Cast<ListViewItem>().First(i => i.SubItems[2].Text == "taro");
            string count = Ui.Get<Label>(form, "License_count").Text;
            bool csv = Ui.Get<Button>(form, "button_CSV").Enabled;

            // A user name that matches nothing is expected to show no message, set the count to 0件
            // and disable the CSV button.
            Ui.Get<TextBox>(form, "textBox_UserName").Text = "nobody";
            var messages = Ui.Modal(() => Ui.Get<Button>(form, "button_Search").PerformClick());

            Assert.Equal(new[] { "CODE-A", "DOM1", "taro", "", "2026/12/01", "9" }, taro.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal("3件", count);
            Assert.True(csv);
            Assert.Empty(messages);
            Assert.Equal("0件", Ui.Get<Label>(form, "License_count").Text);
            Assert.False(Ui.Get<Button>(form, "button_CSV").Enabled);
            form.Close();
        }

        /// <summary>
        /// CODE-A matches exactly its two users; CODE without a wildcard matches nothing; * stands
        /// for any run of characters, so DOM* with *ro selects jiro and taro; filters combine with
        /// AND, so CODE-* with DOM1 and jiro gives jiro only.
        /// </summary>
        [Theory]
        [InlineData("CODE-A", "", "", "jiro,taro")]
        [InlineData("CODE", "", "", "")]
        [InlineData("", "DOM*", "*ro", "jiro,taro")]
        [InlineData("CODE-*", "DOM1", "jiro", "jiro")]
        public void Search_FiltersExactOrWildcardJoinedWithAnd(string code, string domain, string user, string expected)
        {
            psglicmgr form = Search(code, domain, user);
            string found = string.Join(",", Column(form, 2).OrderBy(u => u));
            form.Close();

            Assert.Equal(expected, found);
        }

        [Fact]
        public void DeleteUsers_YesRemovesSelectedRows_NoKeepsThem()
        {
            psglicmgr form = Search("", "", "");
            ListView list = Ui.Get<ListView>(form, "listView_User");
            // Selects every row except jiro, that is taro and hanako.
            foreach (ListViewItem item in list.Items.Cast<ListViewItem>().Where(i => i.SubItems[2].Text != "jiro")) {
                item.Selected = true;
            }
            // First window: confirmation, answered Yes; second: the report of two deletions,
            // answered OK, which is messages[1].
            var messages = Ui.Modal(() => Ui.Get<Button>(form, "button_DelUser").PerformClick(), Ui.Press("Yes"), Ui.Press("OK"));
            list.Items[0].Selected = true;
            // Answering No is expected to keep jiro both in the list and in the table.
            Ui.Modal(() => Ui.Get<Button>(form, "button_DelUser").PerformClick(), Ui.Press("No"));
            string[] listed = Column(form, 2);
            string count = Ui.Get<Label>(form, "License_count").Text;
            // The table is checked after button_OK has closed the form.
            Ui.Get<Button>(form, "button_OK").PerformClick();

            Assert.Equal("2件のライセンスコードの使用情報を削除しました。", messages[1]);
            Assert.Equal(new[] { "jiro" }, listed);
            Assert.Equal("1件", count);
            Assert.Equal(new[] { "jiro" }, Users());
        }

        [Fact]
        public void ColumnClick_SortsAscendingThenDescending()
        {
            psglicmgr form = Search("", "", "");
            // OnColumnClick is protected, so it is invoked through reflection to raise ColumnClick
            // as a header click would.
            MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            ListView list = Ui.Get<ListView>(form, "listView_User");

            // A first click on column 5 sorts it as numbers ascending (9, 10, 100), a second click
            // on the same column reverses it, and a click on another column starts ascending
            // again.
            click.Invoke(list, new object[] { new ColumnClickEventArgs(5) });
            string[] ascending = Column(form, 5);
            click.Invoke(list, new object[] { new ColumnClickEventArgs(5) });
            string[] descending = Column(form, 5);
            click.Invoke(list, new object[] { new ColumnClickEventArgs(2) });
            string[] users = Column(form, 2);
            form.Close();

            Assert.Equal(new[] { "9", "10", "100" }, ascending);
            Assert.Equal(new[] { "100", "10", "9" }, descending);
            Assert.Equal(new[] { "hanako", "jiro", "taro" }, users);
        }

        /// <summary>
        /// Both numeric: 9 is less than 10, so ascending gives -1 and descending flips it to 1.
        /// With 10a one side is not a number, so the texts compare as strings and "9" follows "10a"
        /// because '9' &gt; '1'. Descending text puts b before a.
        /// </summary>
        [Theory]
        [InlineData("9", "10", SortOrder.Ascending, -1)]
        [InlineData("9", "10", SortOrder.Descending, 1)]
        [InlineData("9", "10a", SortOrder.Ascending, 1)]
        [InlineData("b", "a", SortOrder.Descending, -1)]
        public void Comparer_ComparesNumbersAsNumbersElseText(string x, string y, SortOrder order, int expected)
        {
            var comparer = new psglicmgr.ListViewItemComparer(0, order);

            Assert.Equal(expected, Math.Sign(comparer.Compare(new ListViewItem(x), new ListViewItem(y))));
        }

        [Fact]
        public void Csv_WritesListedRowsToChosenFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "psglicmgr-test.csv");
            File.Delete(file);
            psglicmgr form = Search("CODE-A", "", "");
            // The CSV button opens a save dialog: the path goes into its editable file-name combo
            // (DropDown style) and Save is pressed; the completion message that follows is
            // messages[1].
            var messages = Ui.Modal(() => Ui.Get<Button>(form, "button_CSV").PerformClick(), d => {
                Ui.Controls(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                Ui.Press("Save")(d);
            }, Ui.Press("OK"));
            form.Close();

            Assert.Equal("CSVファイルを作成しました。", messages[1]);
            // Every line ends with a comma, leaving an empty field after the computer name; the
            // lines are sorted so the check does not depend on list order.
            Assert.Equal(new[] { "CODE-A,DOM1,jiro,,2026/12/01,10,", "CODE-A,DOM1,taro,,2026/12/01,9," }, File.ReadAllLines(file).OrderBy(l => l));
        }

        [Fact]
        public void Cancel_AfterChangeAsksAndRollsBack_WithoutChangeJustCloses()
        {
            psglicmgr form = Search("", "", "");
            Ui.Get<ListView>(form, "listView_User").Items[0].Selected = true;
            // Deleting one row leaves the form with an unsaved change.
            Ui.Modal(() => Ui.Get<Button>(form, "button_DelUser").PerformClick(), Ui.Press("Yes"), Ui.Press("OK"));
            // Cancel after a change is expected to ask once (answered Yes), close the form and
            // roll back, so all three users remain.
            var asked = Ui.Modal(() => Ui.Get<Button>(form, "button_Cancel").PerformClick(), Ui.Press("Yes"));
            psglicmgr unchanged = Ui.Start();
            // A new form with no change is expected to close on Cancel without opening any window.
            var notAsked = Ui.Modal(() => Ui.Get<Button>(unchanged, "button_Cancel").PerformClick());

            Assert.StartsWith("変更した内容がすべて失われます。", Assert.Single(asked));
            Assert.True(form.IsDisposed);
            Assert.Equal(new[] { "hanako", "jiro", "taro" }, Users());
            Assert.Empty(notAsked);
            Assert.True(unchanged.IsDisposed);
        }
    }
}

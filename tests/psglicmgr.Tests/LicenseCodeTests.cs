/*
 * Exercises the license code dialog opened from button_LicenseCode on the psglicmgr form. The
 * constructor resets LicenseKey to three keys, two of Type 0 and one of Type 1, with no licensed
 * users. OpenDialog runs each test's actions inside the dialog through Ui.Modal, so every modal
 * window gets a scripted answer. The tests then compare the dialog's list, the messages shown, the
 * main form's combo and the LicenseKey table read back with Ui.Select. The expectations are that
 * only Type 0 keys are listed and that a refused code changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace psglicmgr.Tests
{
    public class LicenseCodeTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts from these three keys;
        /// CODE-C, the Type 1 key, is the one the tests expect to be left out of every list.
        /// </summary>
        public LicenseCodeTests()
        {
            Ui.Reset(new[] { new[] { "CODE-A", "0", "2026/12/01 10:00:00" }, new[] { "CODE-B", "0", "2026/12/02 10:00:00" }, new[] { "CODE-C", "1", "2026/12/03 10:00:00" } },
                    new string[0][]);
        }

        // ライセンスコード画面を開き、dialog の操作の後に閉じる
        private static psglicmgr OpenDialog(Action<Form> dialog, params Action<Form>[] answers)
        {
            psglicmgr form = Ui.Start();
            // The first modal window is the dialog itself: its answer runs the test's actions and
            // then presses 閉じる, so Modal returns only after the dialog is closed; windows after it
            // get answers, and any beyond those get OK.
            Ui.Modal(() => Ui.Get<Button>(form, "button_LicenseCode").PerformClick(),
                    new Action<Form>[] { d => { dialog(d); Ui.Press("閉じる")(d); } }.Concat(answers).ToArray());
            return form;
        }

        [Fact]
        public void Dialog_ListsPassageCodesWithRegistDate()
        {
            string[][] rows = null;
            // Column 0 holds the code and column 3 the registration date; the rows are copied
            // while the dialog is still open.
            OpenDialog(d => rows = Ui.Get<ListView>(d, "listView_License").Items.Cast<ListViewItem>()
                    .Select(i => new[] { i.SubItems[0].Text, i.SubItems[3].Text }).ToArray()).Close();

            // With only the Type 1 key left, the dialog is expected to open with an empty list and
            // no message box, so the single entry in messages is the dialog's own caption.
            Ui.Reset(new[] { new[] { "CODE-C", "1", "2026/12/03 10:00:00" } }, new string[0][]);
            psglicmgr form = Ui.Start();
            int listed = -1;
            // エラーが出ても止まらないよう、メッセージも画面も同じ応答で閉じる
            Action<Form> close = d => {
                // Counts the items of every ListView in the window, so a message box would give 0
                // and the dialog gives its row count.
                listed = Ui.Controls(d).OfType<ListView>().Sum(l => l.Items.Count);
                Ui.Controls(d).OfType<Button>().First(b => b.Text == "閉じる" || b.Text == "OK").PerformClick();
            };
            var messages = Ui.Modal(() => Ui.Get<Button>(form, "button_LicenseCode").PerformClick(), close, close);
            form.Close();

            // Only the two Type 0 keys appear, in this order.
            Assert.Equal(new[] { new[] { "CODE-A", "2026/12/01 10:00:00" }, new[] { "CODE-B", "2026/12/02 10:00:00" } }, rows);
            Assert.Equal(new[] { "登録されているライセンスキー" }, messages);
            Assert.Equal(0, listed);
        }

        [Fact]
        public void AddCode_EmptyDoesNothing_UnrecognisedIsRefused()
        {
            var messages = new List<string>();
            int count = 0;
            OpenDialog(d => {
                // With the text box empty, pressing add is expected to open no window, so this
                // call adds nothing to messages.
                messages.AddRange(Ui.Modal(() => Ui.Get<Button>(d, "button_AddCode").PerformClick()));
                Ui.Get<TextBox>(d, "textBox_LicenseKeyCode").Text = "NOT-A-LICENSE";
                // The Decoder in stubs returns false from IsLicenseKey for every code, so this
                // code gets the single refusal message, answered with OK.
                messages.AddRange(Ui.Modal(() => Ui.Get<Button>(d, "button_AddCode").PerformClick(), Ui.Press("OK")));
                count = Ui.Get<ListView>(d, "listView_License").Items.Count;
            }).Close();

            Assert.Equal(new[] { "正しいライセンスコードを入力してください。" }, messages);
            // Neither the list (still the two Type 0 keys) nor the table (still three rows) grows.
            Assert.Equal(2, count);
            Assert.Equal(3, Ui.Select("LicenseKey").Rows.Count);
        }

        [Fact]
        public void DeleteCode_RemovesRowAndRefillsCombo()
        {
            string[] listed = null;
            psglicmgr form = OpenDialog(d => {
                ListView list = Ui.Get<ListView>(d, "listView_License");
                list.Items[0].Selected = true;
                // Deleting the first listed key, CODE-A, asks for confirmation (Yes) and then
                // shows a completion message (OK).
                Ui.Modal(() => Ui.Get<Button>(d, "button_DelCode").PerformClick(), Ui.Press("Yes"), Ui.Press("OK"));
                listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            });
            // The combo's items are Label objects, so their Text is compared; after the dialog
            // closes only the remaining Type 0 key is expected.
            var items = Ui.Get<ComboBox>(form, "comboBox_LicenseKeyCode").Items.Cast<Label>().Select(l => l.Text).ToArray();
            // The table is read after button_OK closes the form; CODE-C is still there although
            // the dialog never listed it.
            Ui.Get<Button>(form, "button_OK").PerformClick();

            Assert.Equal(new[] { "CODE-B" }, listed);
            Assert.Equal(new[] { "CODE-B" }, items);
            Assert.Equal(new[] { "CODE-B", "CODE-C" }, Ui.Select("LicenseKey").Rows.Cast<DataRow>().Select(r => (string)r["Code"]).OrderBy(c => c));
        }
    }
}

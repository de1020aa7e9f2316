using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// The list of the Music, iPod and Rip tabs (ExListView, set up as the Music tab sets up its tracks):
    /// filtering through its search bar, sorting by a clicked column, the end of an in-place edit; and the message
    /// box's "do not show this message again".
    /// </summary>
    public class ControlsTests : IDisposable
    {
        private readonly Form Window = new Form();
        private readonly Panel Host = new Panel();
        private readonly ExListView List = new ExListView();
        private readonly ExButton FindButton = new ExButton();

        public ControlsTests()
        {
            TestProgram.LoadSysFiles();

            Host.Dock = DockStyle.Fill;
            List.Dock = DockStyle.Fill;
            List.View = View.Details;
            List.FullRowSelect = true;
            foreach (string column in new[] { "Name", "Album", "Artist", "Genre", "Size", "Created" })
            {
                List.Columns.Add(column, 90);
            }
            // The search bar gets a field for each of these, so GetField(0) to GetField(3) are
            // Name, Album, Artist and Genre. Size and Created can't be searched.
            List.pSearchableColumnsIndexes = new List<int> { 0, 1, 2, 3 };
            List.Initialize();
            Host.Controls.Add(List);
            Window.Controls.Add(Host);
            Window.Controls.Add(FindButton);

            // Sizes are 10 MB, 900 KB and 3.5 MB, so by bytes the order is Alpha, Gamma, Beta.
            // Dates are February 2027, December 2026 and March 2026, so by date it is Gamma,
            // Alpha, Beta.
            AddTrack("Beta.mp3", "Album 1", "Zed", "Rock", 10 * 1024 * 1024, new DateTime(2027, 2, 1, 9, 5, 0));
            AddTrack("Alpha.mp3", "Album 2", "Abba", "Pop", 900 * 1024, new DateTime(2026, 12, 10, 18, 40, 0));
            AddTrack("Gamma.mp3", "Album 1", "Cabaret", "Rock", 3.5 * 1024 * 1024, new DateTime(2026, 3, 9, 7, 0, 0));
            // Shown and pumped so the controls have window handles before keys, messages and edits
            // reach them.
            Window.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            Window.Dispose();
        }

        /// <summary>A track row as the Music tab writes it (size and date texts included).</summary>
        private void AddTrack(string name, string album, string artist, string genre, double size, DateTime created)
        {
            ListViewItem item = new ListViewItem(new[] { name, album, artist, genre, Helper.GetFileSizeString(size),
                created.ToShortDateString() + "-" + created.ToShortTimeString() });
            item.Name = name;
            List.Items.Add(item);
        }

        private string Names()
        {
            return string.Join(",", List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        [Fact]
        public void SearchBarFiltersTheItems()
        {
            List.ToggleSearchControl(FindButton);
            ListViewSearchCtrl search = Host.Controls.OfType<ListViewSearchCtrl>().Single();
            ResizableEqualTextFieldsCtrl fields = (ResizableEqualTextFieldsCtrl)search.Controls["fields"];

            // "AB" is in Abba and Cabaret, not in Zed.
            fields.GetField(2).Text = "AB";                 // artist, case ignored, anywhere in the text
            // Sorted here, since only which items remain is checked.
            Assert.Equal("Alpha.mp3,Gamma.mp3", string.Join(",", List.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n).ToArray()));
            fields.GetField(1).Text = "album 1";            // and album: every field must match
            Assert.Equal("Gamma.mp3", Names());
            fields.GetField(3).Text = "jazz";
            Assert.Equal(string.Empty, Names());
            fields.GetField(1).Text = fields.GetField(2).Text = fields.GetField(3).Text = string.Empty;
            Assert.Equal(3, List.Items.Count);

            // A filter still typed when the bar closes doesn't stay in force.
            fields.GetField(0).Text = "beta";
            List.ToggleSearchControl(FindButton);           // the search bar goes, and every item comes back
            Assert.False(Host.Controls.Contains(search));
            Assert.Equal(3, List.Items.Count);
            Assert.Equal(ExListView.FilterState.None, List.pFilterState);
        }

        [Fact]
        public void AClickedColumnSortsByItsValues()
        {
            // OnColumnClick is protected, so a header click is made through reflection.
            MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic);

            click.Invoke(List, new object[] { new ColumnClickEventArgs(4) });   // Size: by bytes, not by text
            Assert.Equal("Alpha.mp3,Gamma.mp3,Beta.mp3", Names());
            click.Invoke(List, new object[] { new ColumnClickEventArgs(4) });   // again: the other way
            Assert.Equal("Beta.mp3,Gamma.mp3,Alpha.mp3", Names());
            // A new column starts ascending, even after the previous one went descending.
            click.Invoke(List, new object[] { new ColumnClickEventArgs(5) });   // Created: by date
            Assert.Equal("Gamma.mp3,Alpha.mp3,Beta.mp3", Names());
            click.Invoke(List, new object[] { new ColumnClickEventArgs(2) });   // Artist: by text, case ignored
            Assert.Equal("Alpha.mp3,Gamma.mp3,Beta.mp3", Names());
        }

        [Fact]
        public void AnInPlaceEditEndsWithEnterOrEscape()
        {
            ExTextBox editor = new ExTextBox();
            ListViewItem item = List.Items["Beta.mp3"];
            List<string> ended = new List<string>();
            // as the iPod tab renames a playlist: a name the rules refuse cancels the change
            List.SubItemEndEditing += delegate(object sender, SubItemEndEditingEventArgs e)
            {
                ended.Add(e.SubItemIndex + ":" + e.DisplayText);
                bool valid = true;
                // A refused name may bring up a message box. It is answered so the handler doesn't
                // wait on it.
                TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewPlaylistName(e.DisplayText), "btnOK");
                e.Cancel = !valid;
            };
            // OnKeyDown is protected, so keys reach the editor through reflection.
            Action<Keys> press = key => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(editor, new object[] { new KeyEventArgs(key) });

            List.StartEditing(editor, item, 2);
            Assert.True(editor.Visible);
            Assert.Equal("Zed", editor.Text);
            editor.Text = "Zed Zeppelin";
            press(Keys.Enter);
            Assert.Equal("Zed Zeppelin", item.SubItems[2].Text);
            Assert.Equal(new[] { "2:Zed Zeppelin" }, ended);
            Assert.False(editor.Visible);
            // No item is left in edit once the edit ends.
            Assert.Null(List.pEditItem);

            List.StartEditing(editor, item, 1);
            editor.Text = "Album 9";
            press(Keys.Escape);                             // Escape: unchanged, no end event
            Assert.Equal("Album 1", item.SubItems[1].Text);

            List.StartEditing(editor, item, 1);
            editor.Text = "  ";
            press(Keys.Enter);                              // refused by the handler: unchanged
            Assert.Equal("Album 1", item.SubItems[1].Text);
            // The refused edit still raised the end event. Escape raised none.
            Assert.Equal(new[] { "2:Zed Zeppelin", "1:  " }, ended);
        }

        [Fact]
        public void DoNotShowAgainIsKeptByCaptionWithTheSettings()
        {
            const string Caption = "Recording Started";
            // Captions are kept lower-cased. This one is removed first so an earlier run's choice
            // doesn't hide the first box.
            MM.Settings.pDB.DoNotShowDialogs.Remove(Caption.ToLower());
            DialogResult result = DialogResult.None;
            // offer: whether the box offers "do not show this message again".
            Func<bool, Action> show = offer => () => result = CustomMessageBox.Show("The recording has started.", Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, offer);

            // shown without the choice: the box is asked again next time
            Assert.NotNull(TestProgram.AnswerMessageBox(show(false), "btnCancel"));
            Assert.Equal(DialogResult.Cancel, result);
            // The last argument takes the choice, after which the caption is stored lower-cased.
            Assert.NotNull(TestProgram.AnswerMessageBox(show(true), "btnCancel", true));
            Assert.Contains(Caption.ToLower(), MM.Settings.pDB.DoNotShowDialogs);

            // kept through the settings file; the message isn't shown again and answers its first button
            MM.Settings.Save();
            Assert.True(MM.Settings.Load());
            // Null means no box was shown, and the result is OK, the first button of OKCancel.
            Assert.Null(TestProgram.AnswerMessageBox(show(true), "btnCancel"));
            Assert.Equal(DialogResult.OK, result);
            // a message that doesn't offer the choice is always shown
            Assert.NotNull(TestProgram.AnswerMessageBox(show(false), "btnOK"));

            // Put back and saved so the settings file doesn't keep the choice.
            MM.Settings.pDB.DoNotShowDialogs.Remove(Caption.ToLower());
            MM.Settings.Save();
        }

        [Fact]
        public void ANameWithSpacesIsTypedIntoATrackNameBoxWithoutItsIllegalCharacters()
        {
            // the Split tab's track name boxes
            ResizableEqualTextFieldsCtrl names = new ResizableEqualTextFieldsCtrl();
            names.Initialize(new List<string> { AuthorizationHelper.GetLabel(467), AuthorizationHelper.GetLabel(468) });
            // Characters not allowed in a path are dropped from what is typed.
            names.pRemoveInvalidPathCharacters = true;
            Window.Controls.Add(names);
            ExTextBox box = names.GetField(0);
            // Each character goes through the box's own key handling, as typing does, so the
            // character removal acts on it.
            MethodInfo wndProc = typeof(TextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (char key in "Part A/ x")
            {
                wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0102, (IntPtr)key, IntPtr.Zero) });    // WM_CHAR: a key typed
            }
            // '/' is dropped and both spaces are kept: "Part A/ x" becomes "Part A x".
            Assert.Equal("Part A x", box.Text);
        }
    }
}

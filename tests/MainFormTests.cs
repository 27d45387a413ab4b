/*
 * Checks that MainForm builds its images, icons and tray menu. Hiding, tray click, dragging and
 * both close handlers must work when called by reflection. Settings must be saved to and read from
 * the ini file in the application data folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SellaTra.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void WindowIsBuiltWithItsResourcesAndTrayMenu()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewMainForm();
                Assert.NotNull(form.BackgroundImage);
                Assert.NotNull(form.Icon);
                Assert.Equal(new[] { "ico16.ico" }, form.imageList1.Images.Keys.Cast<string>().ToArray());
                foreach (string name in new[] { "pictureBox4", "panel1", "close_1", "mini_1" })
                    Assert.True(((Control)Ui.Get(form, name)).Visible);
                Assert.NotNull(((NotifyIcon)Ui.Get(form, "notifyIcon1")).Icon);
                // The tray menu order is fixed: clear cache, a separator, then exit.
                Assert.Equal(new[] { "Wyczyść pamięć podręczna", "-", "Wyjście" },
                    ((ContextMenu)Ui.Get(form, "contextMenu1")).MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());
                form.Close();
            });
        }

        [Fact]
        public void MinimiseTrayClickDragAndClose()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewMainForm();
                Ui.Call(form, "Mini_1Click", null, EventArgs.Empty);
                Assert.False(form.Visible);
                Ui.Call(form, "notifyIcon1_Click", null, EventArgs.Empty);
                Assert.True(form.Visible);

                Point at = form.Location;
                // Press at (10,5) and move with the left button to (40,25), so the form shifts by
                // (30,20); after release, a move with no button must not shift it.
                Ui.Call(form, "POS_MDOWN", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 5, 0));
                Ui.Call(form, "POS_MMOVE", null, new MouseEventArgs(MouseButtons.Left, 0, 40, 25, 0));
                Ui.Call(form, "POS_MUP", null, new MouseEventArgs(MouseButtons.Left, 1, 40, 25, 0));
                Ui.Call(form, "POS_MMOVE", null, new MouseEventArgs(MouseButtons.None, 0, 90, 90, 0));
                Assert.Equal(new Point(at.X + 30, at.Y + 20), form.Location);

                // The exit item and the close button must each dispose the form, so a fresh one is
                // shown for the second check.
                Ui.Call(form, "menuItem1_Click", null, EventArgs.Empty);
                Assert.True(form.IsDisposed);
                form = Ui.NewMainForm();
                Ui.Call(form, "Close_1Click", null, EventArgs.Empty);
                Assert.True(form.IsDisposed);
            });
        }

        [Fact]
        public void SettingsAreReadBackAndAMissingKeyIsEmpty()
        {
            string ini = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/sellatra.ini";
            // Starts from a file holding another section with the same key, which must stay
            // untouched.
            File.WriteAllText(ini, "[other]\nMainURL=inny\n");
            SystemClass.SaveIni("MainURL", "http://sklep.localhost");
            SystemClass.SaveIni("Email", "a@localhost");
            // A second save of the same key overwrites its line instead of adding one.
            SystemClass.SaveIni("MainURL", "http://drugi.localhost");
            Assert.Equal("http://drugi.localhost", SystemClass.LoadIni("setup", "MainURL"));
            Assert.Equal("a@localhost", SystemClass.LoadIni("setup", "Email"));
            Assert.Equal("", SystemClass.LoadIni("setup", "Brak"));
            // With no setup section, the first save appends it at the end, and later new keys go
            // right after that section's last line.
            Assert.Equal("[other]\nMainURL=inny\n[setup]\nMainURL=http://drugi.localhost\nEmail=a@localhost\n", File.ReadAllText(ini));
        }
    }
}

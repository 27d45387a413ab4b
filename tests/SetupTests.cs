/*
 * Tests the settings dialog: what it saves must reach the settings file, show again when the
 * dialog reopens, and change later updates. Each test opens the dialog through Options, fills or
 * reads fields in the callback, then compares the UpdateData lines the shop logged. The last test
 * follows the countdown in MainForm.ProgressText instead.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SellaTra.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Raises the form's OptionClick handler. A Setup dialog goes to fill, and any other form
        /// is answered with OK, so fill only sees the settings dialog.
        /// </summary>
        static void Options(MainForm form, Action<Form> fill)
        {
            Ui.Answer(() => Ui.Call(form, "OptionClick", null, EventArgs.Empty), f =>
            {
                if (f is Setup) fill(f);
                else Ui.Click(f, "OK");
            });
        }

        [Fact]
        public void SettingsSavedInTheDialogAreShownAgainAndUsed()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", UpdateTests.IofOf("001"));
                    MainForm form = Ui.NewMainForm();
                    Options(form, f =>
                    {
                        Ui.Find(f, "textBoxMainStorageId").Text = "7";
                        Ui.Find(f, "textBoxEmail").Text = "biuro@localhost";
                        Ui.Click(f, "Zapisz");
                    });
                    // Shop wrote sklep@localhost as Email, so reading the new address proves the
                    // save reached the settings file.
                    Assert.Equal("biuro@localhost", SystemClass.LoadIni("setup", "Email"));
                    Shop.Update(form);
                    Options(form, f =>
                    {
                        // The reopened dialog shows the saved 7, not the MainStorageId 1 that Shop
                        // set.
                        Assert.Equal("7", Ui.Find(f, "textBoxMainStorageId").Text);
                        Assert.Equal("biuro@localhost", Ui.Find(f, "textBoxEmail").Text);
                        // A storage id that is not a number is saved next. The pushes below still
                        // carry 7, so it did not replace the stored value.
                        Ui.Find(f, "textBoxMainStorageId").Text = "siedem";
                        Ui.Click(f, "Zapisz");
                    });
                    // Points every feed row at a file holding 001 and 003, so the next run has a
                    // new item.
                    new DatabaseConnection().ExecuteQuery("update xml_list set url=@p0", new Uri(Shop.Write("two.feed", UpdateTests.IofOf("001", "003"))).AbsoluteUri);
                    Shop.Update(form);
                    // Lines were never cleared, so this holds IOF-001 from the first run and only
                    // IOF-003 from the second. Both carry 7 in the fifth data field, where the
                    // default settings give 1.
                    Assert.Equal(new[] { "UpdateData IOF-001 data=12.30|10.00|23|5|7| name=Hurtownia IOF", "UpdateData IOF-003 data=12.30|10.00|23|5|7| name=Hurtownia IOF" },
                        shop.Lines.Where(l => l.StartsWith("UpdateData")).ToArray());
                    form.Close();
                });
        }

        [Fact]
        public void FeedAddedInTheDialogIsUpdatedAndARemovedOneIsNot()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    MainForm form = Ui.NewMainForm();
                    Options(form, f =>
                    {
                        Ui.Find(f, "textBoxPrefix").Text = "MOV-";
                        Ui.Find(f, "textBoxUrl").Text = new Uri(Shop.Write("movano.feed", "<items><item><partnr>001</partnr><price>1</price><price_hurt>2</price_hurt><amount>3</amount></item></items>")).AbsoluteUri;
                        Ui.Find(f, "textBoxFeedName").Text = "Movano";
                        ((ComboBox)Ui.Find(f, "comboBoxFormat")).SelectedItem = "XML - Movano";
                        // Dodaj must put the filled feed into listBoxFeeds before Zapisz saves it.
                        Ui.Click(f, "Dodaj");
                        Assert.Equal(1, ((ListBox)Ui.Find(f, "listBoxFeeds")).Items.Count);
                        Ui.Click(f, "Zapisz");
                    });
                    Shop.Update(form);
                    // The Movano item fills data as price 1, then 0 and 0, amount 3, storage 1,
                    // price_hurt 2 and 0.
                    Assert.Equal(new[] { "UpdateData MOV-001 data=1|0|0|3|1|2|0| name=Movano" }, shop.Lines.Where(l => l.StartsWith("UpdateData")).ToArray());
                    Options(form, f =>
                    {
                        Ui.Click(f, "Usuń");
                        Assert.Equal(0, ((ListBox)Ui.Find(f, "listBoxFeeds")).Items.Count);
                        Ui.Click(f, "Zapisz");
                    });
                    // Cleared first, so any UpdateData line found afterwards can only come from
                    // the next run.
                    shop.Lines.Clear();
                    Shop.Update(form);
                    Assert.DoesNotContain(shop.Lines, l => l.StartsWith("UpdateData"));
                    form.Close();
                });
        }

        [Fact]
        public void CountdownReachingZeroStartsAnUpdateAndNoneStopsIt()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", UpdateTests.IofOf("001"));
                    MainForm form = Ui.NewMainForm();
                    Options(form, f =>
                    {
                        ((ComboBox)Ui.Find(f, "comboBoxTimeIntervalIndex")).SelectedIndex = 1;
                        Ui.Click(f, "Zapisz");
                    });
                    Ui.WaitFor(() => MainForm.ProgressText.Text == "Następna aktualizacja za : 01:59:59");
                    // Setting TimerElapsed to 0 makes the countdown reach zero without pressing
                    // the update button.
                    Ui.Set(form, "TimerElapsed", 0);
                    Ui.WaitFor(() => MainForm.ProgressText.Text == "Aktualizacja ukończona.");
                    Assert.Contains("UpdateData IOF-001 data=12.30|10.00|23|5|1| name=Hurtownia IOF", shop.Lines);
                    Ui.WaitFor(() => MainForm.ProgressText.Text.StartsWith("Następna aktualizacja za : 0"));
                    Options(form, f =>
                    {
                        ((ComboBox)Ui.Find(f, "comboBoxTimeIntervalIndex")).SelectedIndex = 0;
                        Ui.Click(f, "Zapisz");
                    });
                    // Saving index 0 must leave TimerUpdate disabled.
                    Assert.False(((Timer)Ui.Get(form, "TimerUpdate")).Enabled);
                    form.Close();
                });
        }
    }
}

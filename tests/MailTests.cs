/*
 * Each test starts mail_server.py through StandIn, adds one supplier file and runs an update on a
 * new MainForm. It then waits for the captured mail and checks its recipient, subject and body.
 */
using System;
using Xunit;

namespace SellaTra.Tests
{
    public class MailTests
    {
        [Fact]
        public void NewItemsReportReachesTheEmailAddress()
        {
            using (Shop shop = new Shop())
            using (StandIn mail = new StandIn("/usr/bin/python3", "mail_server.py", ""))
                Ui.Run(() =>
                {
                    // One line against the shop's two items: each item is listed once.
                    Shop.Feed("CSV-", "Mystic CSV", "CSV - Mystic", "x,x,x,x,x,3,009");
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    // Polls the server output until the report heading shows up, failing after 20
                    // s.
                    Ui.WaitFor(() => mail.Text().Contains("Towary których nie ma w sklepie"));
                    Assert.Contains("To: sklep@localhost\nSubject: SellaTra - raport - nowe towary w XML: Mystic CSV", mail.Text());
                    // The feed's symbol 009 must appear once, right after the heading.
                    Assert.Contains("a występują w XML: <br>009<br><br>Raport", mail.Text());
                    form.Close();
                });
        }

        [Fact]
        public void SwitchOffReportListsTheItemsWithLinks()
        {
            using (Shop shop = new Shop())
            using (StandIn mail = new StandIn("/usr/bin/python3", "mail_server.py", ""))
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", UpdateTests.IofOf());
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    // Waits for the end-of-message line so the whole mail is there before the
                    // checks.
                    Ui.WaitFor(() => mail.Text().Contains("-- end of message"));
                    Assert.Contains("To: sklep@localhost\nSubject: SellaTra - raport: Hurtownia IOF", mail.Text());
                    // Each listed symbol is a link built from the configured shop address; here
                    // both point to the same search page.
                    Assert.Contains("dla dostawcy Hurtownia IOF : <br><a href=\"http://sklep.localhost/szukaj,wys1,3,1,,,,,.html\">IOF-001</a>" +
                        "<br><a href=\"http://sklep.localhost/szukaj,wys1,3,1,,,,,.html\">IOF-003</a><br>", mail.Text());
                    form.Close();
                });
        }
    }
}

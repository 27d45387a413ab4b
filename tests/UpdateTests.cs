/*
 * Runs whole updates against a Shop whose catalogue fixes which symbols exist, with feeds kept as
 * local files listed in xml_list. The tests check the UpdateData and SwitchOff lines the shop
 * logs. Between runs a test rewrites feed files or rows and clears shop.Lines, so each assertion
 * sees only what one run added. IofOf builds IOF feeds with fixed values, and Pushed reduces log
 * lines to symbols.
 */
using System;
using System.Linq;
using Xunit;

namespace SellaTra.Tests
{
    public class UpdateTests
    {
        // The first product lacks its id and is skipped, as are the first ITC and Movano items below.
        public const string Iof = "<offer><products><product code_producer=\"A0\"><price gross=\"1\" net=\"1\" vat=\"0\"/></product>" +
            "<product id=\"001\" code_producer=\"A1\"><price gross=\"12.30\" net=\"10.00\" vat=\"23\"/><sizes><size><stock id=\"1\" quantity=\"5\"/></size></sizes></product>" +
            "<product id=\"009\" code_producer=\"A9\"><price gross=\"1.23\" net=\"1.00\" vat=\"23\"/><sizes><size><stock id=\"1\" quantity=\"2\"/></size></sizes></product>" +
            "</products></offer>";

        /// <summary>
        /// Each row has one item the catalogue knows and others it skips. IOF-009, ITC-009 and
        /// CSV-009 are not listed. For CSV, the seventh column is the id and the sixth the
        /// quantity, so 12,501 gives CSV-501 with amount 12. The ITC row has no prices, which
        /// leaves the first three fields empty.
        /// </summary>
        [Theory]
        [InlineData("IOF-", "IOF", Iof, "UpdateData IOF-001 data=12.30|10.00|23|5|1| name=Kowalski & Syn IOF")]
        [InlineData("ITC-", "ITC", "<katalog><t stan=\"2\"/><t kod=\"ITC-001\" stan=\"7\"/><t kod=\"ITC-009\" stan=\"1\"/></katalog>", "UpdateData ITC-001 data=|||7|1 name=Kowalski & Syn ITC")]
        [InlineData("MOV-", "XML - Movano", "<items><item><price>1</price></item><item><partnr>001</partnr><price>10.50</price><price_hurt>8.00</price_hurt><amount>4</amount></item></items>", "UpdateData MOV-001 data=10.50|0|0|4|1|8.00|0| name=Kowalski & Syn XML - Movano")]
        [InlineData("CSV-", "CSV - Mystic", "x,x,x,x,x,12,501\nx,x,x,x,x,3,009", "UpdateData CSV-501 data=0|0|0|12|1|0|0| name=Kowalski & Syn CSV - Mystic")]
        public void EachFormatPushesItsChangedItems(string prefix, string format, string feed, string pushed)
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    // The feed name holds an ampersand and must reach name= unchanged.
                    Shop.Feed(prefix, "Kowalski & Syn " + format, format, feed);
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    Assert.Equal(new[] { pushed }, shop.Lines.Where(l => l.StartsWith("UpdateData")).ToArray());
                    form.Close();
                });
        }
    
        [Fact]
        public void TwoFeedsRunInTurnAndASecondRunPushesOnlyChanges()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", Iof);
                    Shop.Feed("CSV-", "Hurtownia CSV", "CSV - Mystic", "x,x,x,x,x,12,501\nx,x,x,x,x,3,502");
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    // The IOF push comes before both CSV pushes, in the order the feeds were
                    // added.
                    Assert.Equal(new[] { "IOF-001", "CSV-501", "CSV-502" }, Pushed(shop));
                    // Feed writes to a file named after the feed, so this overwrites the file the
                    // existing CSV row reads and raises CSV-502 from 3 to 4. The delete removes
                    // the duplicate row, relying on it getting id 3.
                    Shop.Feed("CSV-", "Hurtownia CSV", "CSV - Mystic", "x,x,x,x,x,12,501\nx,x,x,x,x,4,502");
                    new DatabaseConnection().ExecuteQuery("delete from xml_list where id=3");
                    shop.Lines.Clear();
                    Shop.Update(form);
                    // IOF-001 and CSV-501 are unchanged, so only CSV-502 is sent again.
                    Assert.Equal(new[] { "UpdateData CSV-502 data=0|0|0|4|1|0|0| name=Hurtownia CSV" }, shop.Lines.Where(l => l.StartsWith("Update")).ToArray());
                    form.Close();
                });
        }

        [Fact]
        public void MissingItemsAreSwitchedOffAndPushedAgainWhenBack()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", IofOf("001", "003"));
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    // Every feed row now reads a file without 003, so this run must find IOF-003
                    // missing.
                    new DatabaseConnection().ExecuteQuery("update xml_list set url=@p0", new Uri(Shop.Write("one.feed", IofOf("001"))).AbsoluteUri);
                    shop.Lines.Clear();
                    Shop.Update(form);
                    Ui.WaitFor(() => shop.Text().Contains("SwitchOff IOF-003 storageId=1"));
                    new DatabaseConnection().ExecuteQuery("update xml_list set url=@p0", new Uri(Shop.Write("both.feed", IofOf("001", "003"))).AbsoluteUri);
                    shop.Lines.Clear();
                    Shop.Update(form);
                    // IOF-001 is unchanged since the first run, while IOF-003 is sent again
                    // because it was switched off.
                    Assert.Equal(new[] { "IOF-003" }, Pushed(shop));
                    form.Close();
                });
        }

        [Fact]
        public void WrongTokenStopsTheRunAndABusyRunRefusesAnother()
        {
            // The settings carry the token wrong, while the catalogue begins with secret.
            using (Shop shop = new Shop("wrong"))
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", Iof);
                    MainForm form = Ui.NewMainForm();
                    object upd = Ui.Get(form, "upd");
                    var said = Ui.Answer(() =>
                    {
                        Ui.Call(form, "UpdateNowClick", null, EventArgs.Empty);
                        // This second click lands while the first run is busy. The wait then holds
                        // until GetStatus returns 0.
                        Ui.Call(form, "UpdateNowClick", null, EventArgs.Empty);
                        Ui.WaitFor(() => (int)Ui.Call(upd, "GetStatus") == 0);
                    }, f => Ui.Click(f, "OK"));
                    // Exactly two messages were answered, the busy notice and the invalid-token
                    // one. Nothing was pushed because the run stopped.
                    Assert.Equal(2, said.Count);
                    Assert.Contains(said, t => t.StartsWith("Program obecnie aktualizuje dane"));
                    Assert.Contains("Nieprawidłowy token", said);
                    Assert.Empty(Pushed(shop));
                    form.Close();
                });
        }

        [Fact]
        public void AFeedThatCannotBeHadIsSkippedAndTheRunGoesOn()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", Iof);
                    // Sorted after it: a file cut short, a file that is not there, symbols the shop can't give.
                    Shop.Feed("ITC-", "Błędny plik", "IOF", "<offer><products><product id=\"001\"");
                    Shop.Feed("CSV-", "Brak pliku CSV", "CSV - Mystic", "");
                    new DatabaseConnection().ExecuteQuery("update xml_list set url='file:///brak/pliku.csv' where prefix='CSV-'");
                    Shop.Feed("BAD-", "Awaria sklepu", "IOF", Iof);
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    // Apart from the first logged line, only the IOF-001 push appears, so none of
                    // the failing feeds added a line.
                    Assert.Equal(new[] { "UpdateData IOF-001 data=12.30|10.00|23|5|1| name=Hurtownia IOF" }, shop.Lines.Skip(1).ToArray());
                    SystemClass.SaveIni("ApiURL", "http://127.0.0.1:1/");
                    // Shop.Update still waits for the completed text, so a run whose ApiURL cannot
                    // be reached must end rather than hang.
                    Shop.Update(form);
                    form.Close();
                });
        }

        [Fact]
        public void SwitchOffEndsBeforeTheNextFeedStarts()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    // This feed has no products, so all twenty OFF- symbols in the catalogue are
                    // missing from it.
                    Shop.Feed("OFF-", "Wyprzedaż", "IOF", IofOf());
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", Iof);
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    // The count is taken after the whole run, IOF feed included, so all twenty
                    // switch-offs must be logged by then.
                    Assert.Equal(20, shop.Lines.Count(l => l.StartsWith("SwitchOff OFF-")));
                    form.Close();
                });
        }

        /// <summary>
        /// Gives each id a product with 12.30 gross, 10.00 net, VAT 23 and quantity 5 in stock 1.
        /// With no ids, the products element is empty.
        /// </summary>
        public static string IofOf(params string[] ids)
        {
            return "<offer><products>" + string.Concat(ids.Select(id => "<product id=\"" + id + "\" code_producer=\"A" + id +
                "\"><price gross=\"12.30\" net=\"10.00\" vat=\"23\"/><sizes><size><stock id=\"1\" quantity=\"5\"/></size></sizes></product>")) + "</products></offer>";
        }

        /// <summary>
        /// Takes the second space-separated word, so "UpdateData IOF-001 data=..." gives IOF-001.
        /// Spaces in the later name field do not affect it.
        /// </summary>
        static string[] Pushed(Shop shop)
        {
            return shop.Lines.Where(l => l.StartsWith("UpdateData")).Select(l => l.Split(' ')[1]).ToArray();
        }
    }
}

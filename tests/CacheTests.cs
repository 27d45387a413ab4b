/*
 * Checks the clear-cache menu item. Cancel on its confirmation keeps the cached items. OK empties
 * items and leaves no feed with a nonzero SymbolsNum. The next update then caches the same three
 * items again.
 */
using System;
using Xunit;

namespace SellaTra.Tests
{
    public class CacheTests
    {
        [Fact]
        public void ClearCacheAsksFirstAndTheNextUpdateFetchesTheSymbolsAgain()
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed("IOF-", "Hurtownia IOF", "IOF", UpdateTests.Iof);
                    Shop.Feed("ITC-", "Hurtownia ITC", "ITC", "<katalog/>");
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    DatabaseConnection sql = new DatabaseConnection();
                    Assert.Equal(3, sql.NumRecord());

                    // The timer in Ui.Answer presses Cancel on the box, and said collects each
                    // message box text shown meanwhile.
                    var said = Ui.Answer(() => Ui.Call(form, "menuItem3_Click", null, EventArgs.Empty), f => Ui.Click(f, "Cancel"));
                    Assert.Equal(new[] { "Czy napewno usunąć pamięć podręczna ?" }, said);
                    Assert.Equal(3, sql.NumRecord());

                    // With OK a second box reports the removal, so two texts are expected.
                    said = Ui.Answer(() => Ui.Call(form, "menuItem3_Click", null, EventArgs.Empty), f => Ui.Click(f, "OK"));
                    Assert.Equal(new[] { "Czy napewno usunąć pamięć podręczna ?", "Pamięć podręczna została usunięta" }, said);
                    Assert.Equal(0, sql.NumRecord());
                    Assert.Equal(0, sql.SelectSpecXML("id", "SymbolsNum<>0").Tables[0].Rows.Count);

                    Shop.Update(form);
                    Assert.Equal(3, sql.NumRecord());
                    form.Close();
                });
        }
    }
}

using System;
using System.Linq;
using Xunit;

namespace SellaTra.Tests
{
    public class UpdateTests
    {
        public const string Iof = "<offer><products>" +
            "<product id=\"001\" code_producer=\"A1\"><price gross=\"12.30\" net=\"10.00\" vat=\"23\"/><sizes><size><stock id=\"1\" quantity=\"5\"/></size></sizes></product>" +
            "<product id=\"009\" code_producer=\"A9\"><price gross=\"1.23\" net=\"1.00\" vat=\"23\"/><sizes><size><stock id=\"1\" quantity=\"2\"/></size></sizes></product>" +
            "</products></offer>";

        [Theory]
        [InlineData("IOF-", "IOF", Iof, "UpdateData IOF-001 data=12.30|10.00|23|5|1| name=Hurtownia IOF")]
        [InlineData("ITC-", "ITC", "<katalog><t kod=\"ITC-001\" stan=\"7\"/><t kod=\"ITC-009\" stan=\"1\"/></katalog>", "UpdateData ITC-001 data=|||7|1 name=Hurtownia ITC")]
        [InlineData("MOV-", "XML - Movano", "<items><item><partnr>001</partnr><price>10.50</price><price_hurt>8.00</price_hurt><amount>4</amount></item></items>", "UpdateData MOV-001 data=10.50|0|0|4|1|8.00|0| name=Hurtownia XML - Movano")]
        [InlineData("CSV-", "CSV - Mystic", "x,x,x,x,x,12,001\nx,x,x,x,x,3,009", "UpdateData CSV-001 data=0|0|0|12|1|0|0| name=Hurtownia CSV - Mystic")]
        public void EachFormatPushesItsChangedItems(string prefix, string format, string feed, string pushed)
        {
            using (Shop shop = new Shop())
                Ui.Run(() =>
                {
                    Shop.Feed(prefix, "Hurtownia " + format, format, feed);
                    MainForm form = Ui.NewMainForm();
                    Shop.Update(form);
                    Assert.Equal(new[] { pushed }, shop.Lines.Where(l => l.StartsWith("UpdateData")).ToArray());
                    form.Close();
                });
        }
    }
}

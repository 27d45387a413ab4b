using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SellaTra.Tests
{
    /// <summary>The shop API stand-in with a test catalogue, the settings pointing at it, and an empty cache.</summary>
    class Shop : StandIn
    {
        // BAD-1's id is no number, so its reply can't be read; OFF- has twenty items to switch off.
        public static readonly string Catalogue = "secret\n101 IOF-001\n102 IOF-003\n201 ITC-001\n301 MOV-001\n501 CSV-501\n502 CSV-502\nx BAD-1\n" +
            string.Concat(Enumerable.Range(1, 20).Select(i => (600 + i) + " OFF-" + i + "\n"));

        public Shop(string token = "secret") : this(FreePort(), token) { }

        Shop(int port, string token) : base("python3", "shop_api.py", Write("catalogue.txt", Catalogue) + " " + port)
        {
            SystemClass.SaveIni("ApiURL", "http://127.0.0.1:" + port + "/");
            SystemClass.SaveIni("ApiToken", token);
            SystemClass.SaveIni("MainStorageId", "1");
            SystemClass.SaveIni("Email", "sklep@localhost");
            SystemClass.SaveIni("MainURL", "http://sklep.localhost");
            SystemClass.SaveIni("SmtpHost", "localhost");
            SystemClass.SaveIni("TimeIntervalIndex", "0");
            new DatabaseConnection().ExecuteQuery("delete from xml_list; delete from items");
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Writes a test file and returns its path.</summary>
        public static string Write(string name, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "sellatra-tests", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Adds a feed of the given format, served as a local file URL.</summary>
        public static void Feed(string prefix, string name, string format, string content)
        {
            new DatabaseConnection().ExecuteQuery("insert into xml_list(prefix,url,name,format) values(@p0,@p1,@p2,@p3)",
                prefix, new Uri(Write(name + ".feed", content)).AbsoluteUri, name, format);
        }

        /// <summary>Presses the update button and waits until the run ends.</summary>
        public static void Update(MainForm form)
        {
            MainForm.ProgressText.Text = "";
            Ui.Call(form, "UpdateNowClick", null, EventArgs.Empty);
            Ui.WaitFor(() => MainForm.ProgressText.Text == "Aktualizacja ukończona.");
        }
    }
}

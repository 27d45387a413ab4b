using System;
using System.Net;
using System.Text;

namespace SellaTra
{
    /// <summary>
    /// Polaczenie z API sklepu
    /// </summary>
    public class SendData
    {
        /// <summary>
        /// Wyslij zapytanie z tokenem pod adres API sklepu i zwroc tekst odpowiedzi
        /// </summary>
        public string Send(string query)
        {
            WebClient wc = new WebClient();
            wc.Encoding = Encoding.UTF8;
            return wc.DownloadString(SystemClass.LoadIni("setup", "ApiURL") + "?token=" + Uri.EscapeDataString(SystemClass.LoadIni("setup", "ApiToken")) + "&method=" + query);
        }
    }
}

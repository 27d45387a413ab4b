/*
 * Shared helpers for the application: settings are read from and written to an INI file in the
 * user's application data folder, message boxes are shown under a common caption, and the class
 * also offers MD5 hashing, CSV line splitting and an optional event log. LoadIni and SaveIni both
 * call CheckFile first, so the INI file exists before Ini.IniFile opens it. SaveLog writes nothing
 * unless the static logging flag is true.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SellaTra
{
    /// <summary>
    /// Support functions
    /// </summary>
    public static class SystemClass
    {
        // folder na pliki: ustawienia uzytkownika, zapisywalne bez praw administratora
        static string INI_F = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
        // logowanie
        static Boolean tryb_LOGUJ_ZDARZENIA = false;
        /// <summary>
        /// Licz hasze
        /// </summary>
        public static string MD5(string input)
        {
            // Each char of input is turned into one byte with ASCII. The 16-byte digest becomes 32
            // uppercase hex characters, two per byte from the "X2" format.
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Utworz plik jesli trzeba
        /// </summary>
        private static void CheckFile()
        {
            // Creates an empty file and disposes the handle at once, so the later INI access does
            // not meet an open stream.
            if (!File.Exists(INI_F + "/sellatra.ini")) File.Create(INI_F + "/sellatra.ini").Dispose();
        }

        /// <summary>
        /// Odczytaj z ini
        /// </summary>
        public static string LoadIni(string section, string what)
        {
            CheckFile();

            Ini.IniFile ini = new Ini.IniFile(INI_F + "/sellatra.ini");

            // Any section may be read, but SaveIni writes only into "setup".
            return ini.IniReadValue(section, what);

        }

        /// <summary>
        /// Zapisz do ini
        /// </summary>
        public static void SaveIni(string what, string val)
        {
            CheckFile();

            Ini.IniFile ini = new Ini.IniFile(INI_F + "/sellatra.ini");

            // The section is fixed, so callers of SaveIni cannot pick one.
            ini.IniWriteValue("setup", what, val);
        }

        /// <summary>
        /// Komunikat bledu
        /// </summary>
        public static void ShowCommError(string info)
        {
            MessageBox.Show(info, "SellaTra",
MessageBoxButtons.OK, MessageBoxIcon.Hand,
MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Komunikat informacyjny
        /// </summary>
        public static void ShowCommAlert(string info)
        {
            MessageBox.Show(info, "SellaTra",
MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Zwraca folder w ktorym znajduje sie aplikacja
        /// </summary>
        public static string AppFolder()
        {
            // This is the process's current working directory, which depends on how the program
            // was started.
            return Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Komunikat potwsierdzenia
        /// </summary>
        public static Boolean ShowCommQuestion(string quest)
        {

            Boolean r = false;
            DialogResult result = MessageBox.Show(quest, "SellaTra",
MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
MessageBoxDefaultButton.Button1);

            // Only OK sets true. Any other result leaves r at its false default.
            switch (result)
            {
                case System.Windows.Forms.DialogResult.OK:
                    r = true;
                    break;
                case System.Windows.Forms.DialogResult.Cancel:
                    r = false;
                    break;
            }
            return r;
        }

        /// <summary>
        /// zapisz do pliku log 
        /// </summary> 
        public static void SaveLog(String logtext)
        {
            // Logging happens only when tryb_LOGUJ_ZDARZENIA is true.
            if (tryb_LOGUJ_ZDARZENIA)
            {
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();

                String time = "";
                // The dashed separator line is written without a time stamp, so it stands alone as
                // a divider.
                if (logtext == "------------------------------------------------------ ")
                {
                    time = "";
                }
                else
                {
                    // With this format, 14:05:09 is written as 14/05/09.
                    time = DateTime.Now.ToString("HH/mm/ss");
                }
                // FileMode.Open does not create the file, so _log/_log.log must already exist.
                FileStream fs = System.IO.File.Open("_log/_log.log", FileMode.Open);
                StreamReader strmReader = new StreamReader(fs);
                String text = strmReader.ReadToEnd();
                strmReader.Close();
                String txt = time + " " + logtext;
                // The new entry is put before the old text, so the newest line comes first in the
                // file.
                byte[] byteArray = asciiEncoding.GetBytes(txt.ToString() + "\n" + text);
                // OpenOrCreate does not truncate. The new bytes are the old text plus one more
                // line, so they always fully cover the old content.
                FileStream fstream = new FileStream("_log/_log.log", FileMode.OpenOrCreate, FileAccess.Write);
                fstream.Write(byteArray, 0, byteArray.Length);
                fstream.Flush();
                fstream.Close();
                txt = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Podziel wiersz csv bez zmiennych rozmiarow
        /// </summary>
        public static String[] SplitCsv(String line)
        {
            List<String> result = new List<String>();

            StringBuilder currentStr = new StringBuilder("");
            bool inQuotes = false;
            // Quote characters are never copied; they only toggle inQuotes. For example, "x""y"
            // toggles four times and gives xy, and a,"b,c",d gives a, b,c and d.
            for (int i = 0; i < line.Length; i++) // For each character
            {
                if (line[i] == '"') // Quotes are closing or opening
                    inQuotes = !inQuotes;
                else if (line[i] == ',') // Comma
                {
                    if (!inQuotes) // If not in quotes, end of current string
                    {
                        result.Add(currentStr.ToString());
                        currentStr.Clear();
                    }
                    else // If in quotes, add comma to current string.
                        currentStr.Append(line[i]);
                }
                else // add regular letters to current string
                    currentStr.Append(line[i]);
            }
            // The last field is added even when it is empty, so an empty line gives one empty
            // field and a trailing comma gives an empty last field.
            result.Add(currentStr.ToString()); // Add last string
            return result.ToArray();
        }
    }
}

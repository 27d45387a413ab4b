using System;
using System.Collections.Generic;
using System.IO;

namespace Ini
{
    /// <summary>
    /// Plik ini czytany i zapisywany w kodzie zarzadzanym (pod Mono nie ma kernel32)
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Zapisz wartosc, pozostale wiersze zostaja bez zmian
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int end;
            int at = Find(lines, Section, Key, out end);
            if (at >= 0)
                lines[at] = Key + "=" + Value;
            else if (end >= 0)
                lines.Insert(end, Key + "=" + Value);
            else
            {
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            File.WriteAllLines(path, lines.ToArray());
        }

        /// <summary>
        /// Odczytaj wartosc, "" gdy jej brak
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int end;
            int at = Find(lines, Section, Key, out end);
            return at < 0 ? "" : lines[at].Substring(lines[at].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Zwraca wiersz klucza (-1 gdy brak), a w end miejsce za ostatnim wierszem sekcji (-1 gdy brak sekcji)
        /// </summary>
        private static int Find(List<string> lines, string Section, string Key, out int end)
        {
            bool inSection = false;
            end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    inSection = String.Equals(line.Trim('[', ']').Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) end = i + 1;
                }
                else if (inSection)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && String.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                        return i;
                    if (line != "") end = i + 1;
                }
            }
            return -1;
        }
    }
}

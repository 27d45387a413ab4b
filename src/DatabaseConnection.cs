using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace SellaTra
{
    /// <summary>
    /// Lokalna pamiec podreczna (SQLite w folderze programu): lista plikow xml_list i towary sklepu items
    /// </summary>
    public class DatabaseConnection
    {
        string table = "items";

        /// <summary>
        /// Tabela dla kolejnych wywolan: "xml_list" lub "items"
        /// </summary>
        public void SetFile(string name)
        {
            table = name;
        }

        private SqliteConnection Open()
        {
            SqliteConnection con = new SqliteConnection("Data Source=" + SystemClass.AppFolder() + "/sellatra.db");
            con.Open();
            Command(con, "create table if not exists xml_list(id integer primary key, prefix text, url text, name text, format text, SymbolsNum integer default 0);" +
                "create table if not exists items(itemId integer primary key, date integer, sign text, xml_list_id integer, crc text)").ExecuteNonQuery();
            return con;
        }

        private static SqliteCommand Command(SqliteConnection con, string query, params object[] values)
        {
            SqliteCommand cmd = con.CreateCommand();
            cmd.CommandText = query;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        private object Scalar(string query, params object[] values)
        {
            using (SqliteConnection con = Open())
                return Command(con, query, values).ExecuteScalar();
        }

        public DataSet SelectSpecXML(string fields, string where)
        {
            return Select(fields, "xml_list", where);
        }

        public DataSet SelectSpec(string fields, string where)
        {
            return Select(fields, table, where);
        }

        private DataSet Select(string fields, string from, string where)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(new DataTable());
            using (SqliteConnection con = Open())
            using (SqliteDataReader reader = Command(con, "select " + fields + " from " + from + " where " + where).ExecuteReader())
                ds.Tables[0].Load(reader);
            return ds;
        }

        public int Num(string field, string value)
        {
            return Convert.ToInt32(Scalar("select count(*) from " + table + " where " + field + "=@p0", value));
        }

        /// <summary>
        /// Pole wiersza o danym kluczu jako tekst, "" gdy puste lub brak wiersza
        /// </summary>
        public string SelObj(string field, string keyField, string value)
        {
            return Convert.ToString(Scalar("select " + field + " from " + table + " where " + keyField + "=@p0", value));
        }

        public int NumRecord()
        {
            return Convert.ToInt32(Scalar("select count(*) from " + table));
        }

        /// <summary>
        /// Wykonaj zapytanie, wartosci jako parametry @p0, @p1...
        /// </summary>
        public void ExecuteQuery(string query, params object[] values)
        {
            using (SqliteConnection con = Open())
                Command(con, query, values).ExecuteNonQuery();
        }

        /// <summary>
        /// Zapisz liczbe symboli sklepu dla pliku id, id 0 oznacza wszystkie pliki
        /// </summary>
        public void UpdateXML(int symbolsNum, int id)
        {
            ExecuteQuery("update xml_list set SymbolsNum=@p0 where id=@p1 or @p1=0", symbolsNum, id);
        }

        /// <summary>
        /// Wyczysc crc wylaczonego towaru, aby wyslac go ponownie gdy wroci do pliku
        /// </summary>
        public void UpdateCRC(string sign)
        {
            ExecuteQuery("update items set crc=null where sign=@p0", sign);
        }
    }
}

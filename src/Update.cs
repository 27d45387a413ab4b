/*
 * Syncs the shop with the supplier feeds listed in the xml_list table, handling one feed per
 * UpdateData call. For a feed it downloads the file asynchronously and checks the shop token. When
 * the shop's symbol count has changed, it refreshes the cached signs in the items table. It then
 * walks the file on a timer, pushing a product's payload only when its MD5 differs from the stored
 * crc. Afterwards the feed's cached signs missing from the file are switched off on a second
 * timer, and mails list new and switched-off items. Progress travels through shared fields: the
 * counters read by GetInfo, and Status, which the caller polls to know whether another feed
 * remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Net.Mail;
using System.IO;
using System.Net;
using System.Xml;
using System.Collections;
using System.Timers;

namespace SellaTra
{
    /// <summary>
    /// Holds the state of one feed at a time; Reset or ResetNext clears the per-feed counters and
    /// lists before the next feed reuses them.
    /// </summary>
    public class Update
    {
        /// <summary>
        /// Calls on this connection are preceded by SetFile with the table they touch, xml_list for
        /// feed rows and items for cached signs.
        /// </summary>
        DatabaseConnection sql = new DatabaseConnection();
        /// <summary>
        /// Holds the downloaded XML feed; UpdateItems reloads it for each XML feed and the format
        /// handlers read it by position.
        /// </summary>
        XmlDocument xmlFeed = new XmlDocument();
        /// <summary>
        /// Every request to the shop goes through Send, whose text reply is compared with values
        /// such as "OK" or "auth_failed".
        /// </summary>
        SendData se = new SendData();



        /// <summary>
        /// Static, so these timers are shared by every Update instance; each is replaced by a new
        /// timer whenever its phase starts.
        /// </summary>
        static System.Timers.Timer TimerGetSymbol;
        static System.Timers.Timer TimerSwitchOff;
        static System.Timers.Timer TimerUpdate;

        string url;
        /// <summary>
        /// Sent with every shop request and used to name the downloaded XML file.
        /// </summary>
        private string SymbolPrefix;
        string Name;
        int id;
        /// <summary>
        /// Number of feeds returned by the last xml_list query, the bound for xml_list_num.
        /// </summary>
        int num;
        /// <summary>
        /// Index of the next xml_list row to process; UpdateData advances it and it returns to 0
        /// once the last feed ends.
        /// </summary>
        int xml_list_num;
        /// <summary>
        /// Symbol count stored in xml_list for the feed, 0 when missing or not a number.
        /// </summary>
        int SymbolsNum;
        int SymbolsNumSql;
        /// <summary>
        /// Reused as two counters: symbols fetched from the shop in GetSymbolsDetails, then records
        /// handled in UpdateRecord.
        /// </summary>
        int SymbolsReaded;
        /// <summary>
        /// First the shop's symbol count, then replaced by the format handlers with the number of
        /// records in the file, which bounds UpdateRecord.
        /// </summary>
        int SymbolsShopNum;
        /// <summary>
        /// Position in ItemToSwitchOff of the next sign to send.
        /// </summary>
        int SwitchOffReaded;
        string SymbolsFormat;
        /// <summary>
        /// 1 once a feed has started, 2 when a feed ended and more rows remain, 0 when the run
        /// ended or the token was refused.
        /// </summary>
        public int Status;
        /// <summary>
        /// Pipe-separated payload for the current product; its MD5 is compared with the crc stored
        /// in items.
        /// </summary>
        string ToUpdate;
        string StepDesc = "Pobieranie pliku";
        string Email;
        int ProductChanged;
        /// <summary>
        /// Storage id from the ini file, placed in each payload and sent with each switch-off.
        /// </summary>
        int MainStorageId;
        string MainURL;
        string SmtpHost;
        string[] lines;

        /// <summary>
        /// Tag and attribute names for IOF: the first entry of each array is a tag, the rest are
        /// attributes read from it in order.
        /// </summary>
        List<string[]> schema = new List<string[]>();
        /// <summary>
        /// Every sign seen in the file during this feed, used to find cached signs that the file no
        /// longer has.
        /// </summary>
        System.Collections.ArrayList AllSigns = new System.Collections.ArrayList();
        /// <summary>
        /// Signs to switch off; UpdateRecord waits until SwitchOffRecord empties this list.
        /// </summary>
        System.Collections.ArrayList ItemToSwitchOff = new System.Collections.ArrayList();
        /// <summary>
        /// Signs in the file that have no row in items, mailed by NewProducts.
        /// </summary>
        System.Collections.ArrayList ItemNew = new System.Collections.ArrayList();

        /// <summary>
        /// Set when the download starts and read by UpdateItems to choose between CSV lines and the
        /// XML document.
        /// </summary>
        string data_type = "XML";

        /// <summary>
        /// Starts the feed at row xml_list_num and returns at once; the rest of the work runs from
        /// the download's completion event. Each call handles one row, so a full run takes one call
        /// per feed.
        /// </summary>
        public void UpdateData()
        {
            try
            {
                sql.SetFile("xml_list");
                // The query runs again on each call and the row is picked by position, so the name
                // order keeps xml_list_num on the same feed while the table is unchanged; the
                // columns 0 to 4 read below follow the order of this select list.
                DataSet ds = sql.SelectSpecXML("prefix,url,id,name,format,SymbolsNum", "id>0 order by name desc");
                num = ds.Tables[0].Rows.Count;
                if (num > 0)
                {
                    Reset();
                    try
                    {
                        // A stored count that is empty or not a number leaves the 0 set by Reset,
                        // which differs from any nonzero shop count and so forces a refetch.
                        this.SymbolsNum = int.Parse(ds.Tables[0].Rows[xml_list_num]["SymbolsNum"].ToString());
                    }
                    catch { }
                    SymbolPrefix = ds.Tables[0].Rows[xml_list_num][0].ToString();
                    url = ds.Tables[0].Rows[xml_list_num][1].ToString();
                    id = int.Parse(ds.Tables[0].Rows[xml_list_num][2].ToString());
                    Name = ds.Tables[0].Rows[xml_list_num][3].ToString();
                    SymbolsFormat = ds.Tables[0].Rows[xml_list_num][4].ToString();
                    // Only the feed's name decides the file type: a name containing "CSV", matched
                    // case-sensitively, is read as CSV and every other as XML.
                    if (Name.IndexOf("CSV") != -1)
                    {
                        GetCSVFile();
                        data_type = "CSV";
                    }
                    else
                    {
                        GetXMLFile();
                        data_type = "XML";
                    }
                    // Set right after the download is started, not when it finishes; a failure or
                    // the end of the feed changes it later.
                    this.Status = 1;
                    xml_list_num++;
                }
            }
            catch { }
        }
        /// <summary>
        /// Appends to schema, so it relies on Reset or ResetNext having cleared it; two calls
        /// without a clear would repeat each field in the payload.
        /// </summary>
        private void Schemat()
        {
            schema.Add(new string[] { "price", "gross", "net", "vat", });
            schema.Add(new string[] { "stock", "quantity", });
        }
        /// <summary>
        /// Feeds a progress display: while symbols are fetched the first two values are symbols
        /// fetched and the shop count, later records handled and records in the file.
        /// </summary>
        public string[] GetInfo()
        {
            string[] data = new string[] { SymbolsReaded.ToString(), SymbolsShopNum.ToString(), StepDesc };
            return data;
        }
        public int GetStatus()
        {
            return Status;
        }
        /// <summary>
        /// UpdateData calls this before each feed; besides the counters and lists it zeroes Status
        /// and rereads the ini settings.
        /// </summary>
        public void Reset()
        {
            this.schema.Clear();
            SymbolsNumSql = 0;
            SymbolsNum = 0;
            SymbolsReaded = 0;
            SymbolsShopNum = 0;
            SwitchOffReaded = 0;
            ToUpdate = null;
            ProductChanged = 0;
            Status = 0;
            AllSigns.Clear();
            ItemToSwitchOff.Clear();
            ItemNew.Clear();
            LoadDefault();
        }
        /// <summary>
        /// Same as Reset but keeps Status and the ini settings.
        /// </summary>
        public void ResetNext()
        {
            this.schema.Clear();
            SymbolsNumSql = 0;
            SymbolsNum = 0;
            SymbolsReaded = 0;
            SymbolsShopNum = 0;
            SwitchOffReaded = 0;
            ToUpdate = null;
            ProductChanged = 0;
            AllSigns.Clear();
            ItemToSwitchOff.Clear();
            ItemNew.Clear();
        }
        /// <summary>
        /// Each key is read in its own try, so a missing or bad value only leaves that field as it
        /// was and doesn't stop the others; MainStorageId keeps its previous value, initially 0.
        /// </summary>
        public void LoadDefault()
        {
            try
            {
                MainStorageId = int.Parse(SystemClass.LoadIni("setup", "MainStorageId").ToString());
            }
            catch (Exception) { }

            try
            {
                Email = (SystemClass.LoadIni("setup", "Email").ToString());
            }
            catch (Exception) { }
            try
            {
                MainURL = (SystemClass.LoadIni("setup", "MainURL").ToString());
            }
            catch (Exception) { }
            try
            {
                SmtpHost = (SystemClass.LoadIni("setup", "SmtpHost").ToString());
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Saves under _xml in the current directory, in a file named from SymbolPrefix through
        /// PrefixFileReplacer; UpdateItems rebuilds the same path to read it back.
        /// </summary>
        public void GetXMLFile()
        {
            if (!Directory.Exists("_xml"))
            {
                Directory.CreateDirectory("_xml");
            }
            MainForm.ProgressBar1.Visible = true;
            MainForm.ProgressText.Visible = true;
            MainForm.ProgressText.Text = "Pobieranie pliku XML... proszę czekać...";
            WebClient wc = new WebClient();
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            wc.DownloadFileAsync(new Uri(url), Directory.GetCurrentDirectory() + "/_xml/" + PrefixFileReplacer(SymbolPrefix) + ".xml");
        }
        /// <summary>
        /// Same flow as GetXMLFile, but the file under _csv is named from Name, which UpdateItems
        /// also uses to find it.
        /// </summary>
        public void GetCSVFile()
        {
            if (!Directory.Exists("_csv"))
            {
                Directory.CreateDirectory("_csv");
            }
            MainForm.ProgressBar1.Visible = true;
            MainForm.ProgressText.Visible = true;
            MainForm.ProgressText.Text = "Pobieranie pliku CSV... proszę czekać...";
            WebClient wc = new WebClient();
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            wc.DownloadFileAsync(new Uri(url), Directory.GetCurrentDirectory() + "/_csv/" + PrefixFileReplacer(Name) + ".csv");
        }
        /// <summary>
        /// Mirrors the download percentage in the main form's progress bar and text.
        /// </summary>
        void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            MainForm.ProgressBar1.Value = e.ProgressPercentage;
            MainForm.ProgressText.Text = "Pobieranie pliku - " + e.ProgressPercentage.ToString() + " %";
        }
        /// <summary>
        /// Runs when the download ends, with or without an error, and hands over to GetSymbols.
        /// </summary>
        void Completed(object sender, AsyncCompletedEventArgs e)
        {
            MainForm.ProgressBar1.Visible = false;
            MainForm.ProgressText.Visible = false;
            SystemClass.SaveLog("Pobieranie symbolu - SymbolPrefix:" + SymbolPrefix.ToString() + " ,id:" + id.ToString());

            // A failed download ends this feed, so no document or file left from before is read
            // under it.
            if (e.Error != null)
            {
                SkipFeed(e.Error);
                return;
            }
            try
            {
                GetSymbols();
            }
            catch (Exception ee)
            {
                // The shop did not answer the token check.
                SkipFeed(ee);
            }
        }
        /// <summary>
        /// An empty command serves as the token check before any feed work.
        /// </summary>
        public void GetSymbols()
        {
            string result1 = se.Send("");
            if (result1 == "auth_failed")
            {
                MainForm.ProgressBar1.Visible = false;
                MainForm.ProgressText.Visible = false;
                this.Status = 0;
                // The feed stops here with Status 0 and no timer started.
                SystemClass.ShowCommAlert("Nieprawidłowy token");
            }
            else
            {
                try
                {
                    StepDesc = "Pobieranie danych ze sklepu dla prefixu: " + SymbolPrefix.ToString();
                    // The shop's reply must be a plain integer; anything else throws and ends the
                    // feed through SkipFeed.
                    this.SymbolsShopNum = int.Parse(se.Send("GetSymbolNum&SymbolPrefix=" + Uri.EscapeDataString(SymbolPrefix)));

                    SystemClass.SaveLog("GetSymbols - " + SymbolsNum.ToString() + ":" + SymbolsShopNum.ToString());

                    // For example, a stored 120 and a shop count of 125 start a full refetch of
                    // the 125 symbols; equal counts go straight to UpdateItems with the signs
                    // already in items.
                    if (SymbolsNum != SymbolsShopNum)
                    {
                        TimerGetSymbol = new System.Timers.Timer(50);
                        TimerGetSymbol.Elapsed += new ElapsedEventHandler(GetSymbolsDetails);
                        TimerGetSymbol.Enabled = true;
                    }
                    else
                    {
                        SystemClass.SaveLog("GetSymbols - UpdateItems");
                        this.UpdateItems();
                    }
                }
                catch (Exception ee)
                {
                    SkipFeed(ee);
                }
            }

        }
        /// <summary>
        /// Fetches one shop symbol per 50 ms tick and caches it in items; after the last one it
        /// stores the count and moves on to UpdateItems.
        /// </summary>
        public void GetSymbolsDetails(object sender, ElapsedEventArgs e)
        {
            SystemClass.SaveLog("GetSymbolsDetails - SymbolsReaded: " + SymbolsReaded.ToString() + " SymbolsShopNum: " + SymbolsShopNum.ToString());

            if (this.SymbolsReaded < this.SymbolsShopNum)
            {
                this.SymbolsReaded++;
                // Disabled while the shop request runs, so another tick can't start the same step;
                // it is re-enabled after the insert.
                TimerGetSymbol.Enabled = false;

                int date = 1;
                int itemId;
                string sign;
                try
                {
                    // limit is the zero-based position: the first tick raises SymbolsReaded to 1
                    // and asks for 0. With a shop count of 3, ticks ask for 0, 1 and 2, and the
                    // fourth tick finishes.
                    string result1 = se.Send("GetSymbolData&SymbolPrefix=" + Uri.EscapeDataString(this.SymbolPrefix) + "&limit=" + (this.SymbolsReaded - 1));
                    // The reply is read as "itemId|sign", for example "57|AB12"; a reply without a
                    // separator or with a non-numeric id throws, and the timer stays disabled.
                    string[] data = result1.Split('|');
                    itemId = int.Parse(data[0]);
                    sign = data[1];
                }
                catch (Exception ee)
                {
                    // The count is not stored, so the next run fetches the symbols again.
                    SkipFeed(ee);
                    return;
                }

                try
                {
                    // date is always 1 here. A failing insert is ignored and fetching goes on.
                    string query = "insert into items(date,itemId,sign,xml_list_id)" +
                    " values(" + date + "," + itemId + ",'" + SqlEscape(sign) + "','" + this.id + "')";
                    sql.SetFile("items");
                    sql.ExecuteQuery(query);
                }
                catch { }

                TimerGetSymbol.Enabled = true;
            }
            else
            {
                TimerGetSymbol.Enabled = false;
                sql.SetFile("xml_list");
                // Written only after every symbol is cached, so an interrupted fetch leaves the
                // old count and the next run fetches again.
                sql.UpdateXML(this.SymbolsShopNum, this.id);
                UpdateItems();
            }
        }
        /// <summary>
        /// Loads the file for the feed's type, then walks it on a 10 ms timer through UpdateRecord.
        /// </summary>
        public void UpdateItems()
        {
            SystemClass.SaveLog("UpdateItems - this.SymbolPrefix: " + PrefixFileReplacer(this.SymbolPrefix.ToString()));
            if (data_type == "CSV")
            {
                // Read relative to the current directory, the same folder GetCSVFile wrote to.
                lines = System.IO.File.ReadAllLines(@"_csv/" + PrefixFileReplacer(Name) + ".csv");
            }
            else
            {
                this.Schemat();
                try
                {
                    xmlFeed.Load(Directory.GetCurrentDirectory() + "/_xml/" + PrefixFileReplacer(this.SymbolPrefix) + ".xml");
                }
                catch (Exception ee)
                {
                    // A file that can't be read ends this feed, so no part of it is pushed or
                    // switched off.
                    SkipFeed(ee);
                    return;
                }
            }
            // Resets the counter left by symbol fetching so it now counts records in the file.
            SymbolsReaded = 0;
            TimerUpdate = new System.Timers.Timer(10);
            TimerUpdate.Elapsed += new ElapsedEventHandler(UpdateRecord);
            TimerUpdate.Enabled = true;
        }
        /// <summary>
        /// Handles the IOF product at position SymbolsReaded: builds its payload from the schema
        /// fields and pushes it when its hash changed.
        /// </summary>
        private void IOFUpdate()
        {
            string sign = null;
            string code = null;
            try
            {
                XmlNodeList products = xmlFeed.GetElementsByTagName("product");
                this.SymbolsShopNum = products.Count;
                // The product's id attribute is its sign; code_producer only goes into the
                // new-items mail.
                sign = products[SymbolsReaded].Attributes["id"].InnerText;
                code = products[SymbolsReaded].Attributes["code_producer"].InnerText;
                AllSigns.Add(sign);
                try
                {
                    // A sign found by Num is updated; any other is collected as new.
                    if (sql.Num("sign", sign) > 0)
                    {
                        this.ToUpdate = null;
                        for (int k = 0; k < schema.Count; k++)
                        {
                            // Takes the element at the same position as the product, so the price
                            // fields are right only when each product has exactly one price
                            // element, in document order.
                            XmlNodeList lstId = xmlFeed.GetElementsByTagName(schema[k][0]);
                            for (int r = 0; r < (schema[k].Length - 1); r++)
                            {
                                string attribute = schema[k][r + 1];
                                if (attribute == "quantity")
                                {
                                    ToUpdate = ToUpdate + IOFQuantity(products, sign) + "|";
                                }
                                else
                                {
                                    ToUpdate = ToUpdate + lstId[SymbolsReaded].Attributes[attribute].InnerText + "|";
                                }
                            }
                        }
                        // For example gross 12.30, net 10.00, vat 23, stock quantity 5 and storage
                        // 1 give "12.30|10.00|23|5|1|".
                        ToUpdate = ToUpdate + MainStorageId + "|";

                        string crc = SystemClass.MD5(ToUpdate);
                        // An unchanged hash means the shop already has this data, so nothing is
                        // sent.
                        if (sql.SelObj("crc", "sign", sign) != crc)
                        {
                            ProductChanged++;
                            string resp = se.Send("UpdateData&SymbolPrefix=" + Uri.EscapeDataString(this.SymbolPrefix) + "&data=" + Uri.EscapeDataString(ToUpdate) + "&sign=" + Uri.EscapeDataString(sign) + "&name=" + Uri.EscapeDataString(this.Name));
                            // The crc is stored only on "OK", so a refused update is sent again on
                            // the next run.
                            if (resp == "OK")
                            {
                                sql.SetFile("items");
                                sql.ExecuteQuery("update items set crc='" + crc + "' where sign='" + SqlEscape(sign) + "' and xml_list_id='" + id + "'");
                            }
                        }
                    }
                    else
                    {
                        ItemNew.Add(sign + " " + code);
                    }
                }
                catch
                {

                }
                // Advanced even after a failed lookup or push, so one bad product never stalls the
                // walk.
                this.SymbolsReaded++;
            }
            catch
            {
                // A product that lacks its id or code is passed over too.
                this.SymbolsReaded++;
            }


        }
        /// <summary>
        /// Handles the ITC item at position SymbolsReaded, whose only data is the stock in its stan
        /// attribute.
        /// </summary>
        private void ITCUpdate()
        {
            string sign = null;
            try
            {
                XmlNodeList items = xmlFeed.GetElementsByTagName("t");
                this.SymbolsShopNum = items.Count;
                // Every occurrence of the prefix is removed from kod; for example prefix "IT" and
                // kod "IT123" give sign "123".
                sign = items[SymbolsReaded].Attributes["kod"].InnerText.Replace(this.SymbolPrefix,"");
                AllSigns.Add(sign);


                try
                {
                    sql.SetFile("items");
                    if (sql.Num("sign", sign) > 0)
                    {
                        // The payload starts with three empty fields. For example stan 7 and
                        // storage 3 give "|||7|3", with no trailing separator.
                        this.ToUpdate = "|||" + items[SymbolsReaded].Attributes["stan"].InnerText + "|" + MainStorageId;
                        sql.SetFile("items");
                        string crc = SystemClass.MD5(ToUpdate);
                        if (sql.SelObj("crc", "sign", sign) != crc)
                        {
                            ProductChanged++;
                            string resp = se.Send("UpdateData&SymbolPrefix=" + Uri.EscapeDataString(this.SymbolPrefix) + "&data=" + Uri.EscapeDataString(ToUpdate) + "&sign=" + Uri.EscapeDataString(sign) + "&name=" + Uri.EscapeDataString(this.Name));
                            if (resp == "OK")
                            {
                                sql.SetFile("items");
                                sql.ExecuteQuery("update items set crc='" + crc + "' where sign='" + SqlEscape(sign) + "' and xml_list_id='" + id + "'");
                            }
                        }
                    }
                    else
                    {
                        ItemNew.Add(sign);
                    }
                }
                catch
                {
                }
                this.SymbolsReaded++;
            }
            catch
            {
                // An item without its kod is passed over too.
                this.SymbolsReaded++;
            }
        }
        /// <summary>
        /// Handles the Movano item at position SymbolsReaded, reading its values from child
        /// elements rather than attributes.
        /// </summary>
        private void XMLMovano()
        {
            string kod = null;
            string hurt = null;
            string detal = null;
            string ilosc = null;
            try
            {
                XmlNodeList items = xmlFeed.GetElementsByTagName("item");
                this.SymbolsShopNum = items.Count;
                XmlNode node = items[SymbolsReaded];
                kod = node["partnr"].InnerText;
                detal = node["price"].InnerText;
                hurt = node["price_hurt"].InnerText;
                ilosc = node["amount"].InnerText;
                AllSigns.Add(kod);
                try
                {
                    sql.SetFile("items");
                    if (sql.Num("sign", kod) > 0)
                    {
                        // For example price 19.99, price_hurt 15.00, amount 4 and storage 2 give
                        // "19.99|0|0|4|2|15.00|0|".
                        this.ToUpdate = detal + "|0|0|" + ilosc + "|" + MainStorageId + "|" + hurt + "|0|";
                        sql.SetFile("items");
                        string crc = SystemClass.MD5(ToUpdate);
                        if (sql.SelObj("crc", "sign", kod) != crc)
                        {
                            ProductChanged++;
                            string resp = se.Send("UpdateData&SymbolPrefix=" + Uri.EscapeDataString(this.SymbolPrefix) + "&data=" + Uri.EscapeDataString(ToUpdate) + "&sign=" + Uri.EscapeDataString(kod) + "&name=" + Uri.EscapeDataString(this.Name));
                            SystemClass.SaveLog(resp);
                            if (resp == "OK")
                            {
                                sql.SetFile("items");
                                sql.ExecuteQuery("update items set crc='" + crc + "' where sign='" + SqlEscape(kod) + "' and xml_list_id='" + id + "'");
                            }
                        }
                    }
                    else
                    {
                        ItemNew.Add(kod);
                    }
                }
                catch
                {

                }
                this.SymbolsReaded++;
            }
            catch (Exception e)
            {
                // An item that lacks one of its elements is passed over too.
                SystemClass.SaveLog(e.ToString());
                this.SymbolsReaded++;
            }
        }
        /// <summary>
        /// Handles the CSV lines, taking the sign from the seventh column and the quantity from the
        /// sixth.
        /// </summary>
        private void CSV(string format)
        {
            string kod = null;
            string ilosc = null;
            try
            {
                // Unlike the XML formats, this goes through every line of the file in one timer
                // tick, so the loop bound of UpdateRecord becomes the number of lines.
                this.SymbolsShopNum = lines.Length;
                foreach (string line in lines)
                {
                    // Split on every comma with no quoting; for example "a,b,c,d,e,7,XY9" gives
                    // sign XY9, quantity 7 and, for storage 1, payload "0|0|0|7|1|0|0|".
                    string[] columns = line.Split(',');
                    kod = columns[6];
                    ilosc = columns[5];
                    AllSigns.Add(kod);

                    sql.SetFile("items");
                    if (sql.Num("sign", kod) > 0)
                    {
                        this.ToUpdate = "0|0|0|" + ilosc + "|" + MainStorageId + "|0|0|";
                        sql.SetFile("items");
                        string crc = SystemClass.MD5(ToUpdate);
                        if (sql.SelObj("crc", "sign", kod) != crc)
                        {
                            ProductChanged++;
                            string resp = se.Send("UpdateData&SymbolPrefix=" + Uri.EscapeDataString(this.SymbolPrefix) + "&data=" + Uri.EscapeDataString(ToUpdate) + "&sign=" + Uri.EscapeDataString(kod) + "&name=" + Uri.EscapeDataString(this.Name));
                            SystemClass.SaveLog(resp);
                            if (resp == "OK")
                            {
                                sql.SetFile("items");
                                sql.ExecuteQuery("update items set crc='" + crc + "' where sign='" + SqlEscape(kod) + "' and xml_list_id='" + id + "'");
                            }
                        }
                    }
                    else
                    {
                        ItemNew.Add(kod);
                    }
                    this.SymbolsReaded++;
                }
            }
            catch (Exception ee)
            {
                // Any failure, such as a line with fewer than seven columns, stops the loop at
                // that line and shows the exception text.
                SystemClass.ShowCommAlert(ee.ToString());
            }
        }
        /// <summary>
        /// Ticks every 10 ms until SymbolsReaded reaches SymbolsShopNum; the first bound is still
        /// the shop's count until a handler replaces it with the file's count.
        /// </summary>
        void UpdateRecord(object sender, ElapsedEventArgs e)
        {
            sql.SetFile("items");

            if (this.SymbolsReaded < this.SymbolsShopNum)
            {
                // Disabled while a record is handled, so ticks never overlap on the shared
                // counters.
                TimerUpdate.Enabled = false;
                this.StepDesc = "Aktualizacja produktów z bazy " + Name + " - prefix: " + this.SymbolPrefix.ToString() + " - znaleziono zmian : " + ProductChanged.ToString() + " ";
                // The feed's format must match one of these four strings exactly.
                switch (this.SymbolsFormat)
                {
                    case "IOF":
                        IOFUpdate();
                        break;
                    case "ITC":
                        ITCUpdate();
                        break;
                    case "XML - Movano":
                        XMLMovano();
                        break;
                    case "CSV - Mystic":
                        CSV("Mystic");
                        break;
                }
                TimerUpdate.Enabled = true;
            }
            else
            {
                TimerUpdate.Enabled = false;
                // Switch-off runs on its own timer while new items are mailed. The feed ends only
                // when SwitchOffRecord has cleared its list, as the next feed's ResetNext clears it
                // and changes the prefix.
                SwitchOffProducts();
                NewProducts();
                while (ItemToSwitchOff.Count > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
                // xml_list_num was already advanced in UpdateData, so it counts started feeds:
                // with 3 feeds, ending the second gives 2 < 3 and Status 2; ending the third gives
                // Status 0 and resets the counters so the next run starts from row 0.
                if (xml_list_num < num)
                {
                    this.Status = 2;
                }
                else
                {
                    this.Status = 0;
                    xml_list_num = 0;
                    num = 0;
                }
            }
        }
        /// <summary>
        /// Clears the cached signs only after the user confirms.
        /// </summary>
        public void ClearCache()
        {
            if (SystemClass.ShowCommQuestion("Czy napewno usunąć pamięć podręczna ?"))
            {
                sql.SetFile("xml_list");
                // Stored count 0 for every feed, so the next run fetches the shop's symbols again.
                sql.UpdateXML(0, 0);
                // Deleting the rows drops their crc values too, so once the symbols are fetched
                // again each matching product is pushed once more.
                string query = "delete from items where itemId>=0";
                sql.SetFile("items");
                sql.ExecuteQuery(query);
                SystemClass.ShowCommAlert("Pamięć podręczna została usunięta");
            }
        }
        /// <summary>
        /// Finds this feed's cached signs that were missing from the file and, if any, starts a 10
        /// ms timer that switches them off one per tick.
        /// </summary>
        private void SwitchOffProducts()
        {

            sql.SetFile("items");
            SymbolsNumSql = int.Parse(sql.NumRecord().ToString());
            // The lookup runs only when the count of signs seen differs from NumRecord's count;
            // for example 200 seen and 203 rows start it, 200 and 200 skip it.
            if (AllSigns.Count != SymbolsNumSql)
            {
                try
                {
                    // Each sign is quote-escaped and joined inside one IN list; for example A and
                    // B'C give ('A','B''C').
                    string signs = String.Join("','", Array.ConvertAll<string, string>((string[])AllSigns.ToArray(typeof(string)), SqlEscape));
                    sql.SetFile("items");
                    // Only rows of this feed are checked, through xml_list_id.
                    DataSet ds = sql.SelectSpec("sign", "sign not in('" + signs + "') and xml_list_id='" + this.id + "'");

                    for (int i = 0; i < (ds.Tables[0].Rows.Count); i++)
                    {
                        ItemToSwitchOff.Add(ds.Tables[0].Rows[i][0].ToString());
                    }
                }
                catch { }
                // When no missing sign is found, no timer starts and UpdateRecord's wait ends at
                // once.
                if (ItemToSwitchOff.Count > 0)
                {
                    TimerSwitchOff = new System.Timers.Timer(10);
                    TimerSwitchOff.Elapsed += new ElapsedEventHandler(SwitchOffRecord);
                    TimerSwitchOff.Enabled = true;
                }

            }
        }
        /// <summary>
        /// Mails the signs found in the file but not in items, one per line, to the configured
        /// address through SmtpHost; a send failure is ignored.
        /// </summary>
        private void NewProducts()
        {
            if (ItemNew.Count > 0)
            {
                string res = null;
                foreach (string l in ItemNew)
                {
                    res = res + "<br>" + l.ToString();
                }


                try
                {
                    string body = "<html><body>Towary których nie ma w sklepie dla dostawcy " + this.Name + " a występują w XML: " + res;
                    body += "<br><br>Raport wysłany automatycznie przez program SellaTra.</body></html>";
                    MailMessage message = new MailMessage();
                    SmtpClient SC = new SmtpClient(SmtpHost);
                    message.IsBodyHtml = true;
                    message.From = new System.Net.Mail.MailAddress("no_reply@mail.example");
                    message.To.Add(this.Email);
                    message.Subject = "SellaTra - raport - nowe towary w XML: " + this.Name;
                    message.Body = body;
                    SC.Port = 587;
                    SC.EnableSsl = true;
                    SC.Credentials = new NetworkCredential("no_reply@mail.example", "SMTP_PASSWORD");
                    SC.Send(message);
                    message.Dispose();
                    SC.Dispose();
                }
                catch { }
            }
        }
        /// <summary>
        /// Switches off one sign per tick, then sends the report and empties the list.
        /// </summary>
        private void SwitchOffRecord(object sender, ElapsedEventArgs e)
        {
            TimerSwitchOff.Enabled = false;
            if (SwitchOffReaded < ItemToSwitchOff.Count)
            {
                string sign = ItemToSwitchOff[SwitchOffReaded].ToString();
                string result1 = null;
                try
                {
                    // A failed request leaves result1 null, so the row is not updated.
                    result1 = se.Send("SwitchOff&SymbolPrefix=" + Uri.EscapeDataString(this.SymbolPrefix) + "&storageId=" + MainStorageId + "&sign=" + Uri.EscapeDataString(sign));
                }
                catch (Exception ee)
                {
                    // UpdateRecord waits for the end of the list, so a failed request only leaves
                    // this item for the next run.
                    SystemClass.SaveLog("SwitchOffRecord - Error: " + ee.ToString());
                }

                if (result1 == "OK")
                {
                    sql.SetFile("items");
                    sql.UpdateCRC(sign);
                }

                SwitchOffReaded++;
                TimerSwitchOff.Enabled = true;
            }
            else
            {
                // The report is built before Clear because it reads the list; Clear comes last as
                // it releases the wait in UpdateRecord, after which the next feed may reset these
                // fields.
                SendReport();
                ItemToSwitchOff.Clear();
                TimerSwitchOff.Enabled = false;
                // Set back to 0 for the next feed's switch-off pass.
                SwitchOffReaded = 0;
            }

        }
        /// <summary>
        /// Mails the switched-off signs, each shown with the feed prefix as a link to the shop's
        /// search page under MainURL.
        /// </summary>
        private void SendReport()
        {
            string res = null;

            string prod = null;
            foreach (string l in ItemToSwitchOff)
            {
                prod = prod + "<br><a href=\"" + this.MainURL + "/szukaj,wys1,3,1,,,,,.html\">" + this.SymbolPrefix + l.ToString() + "</a>";
            }
            if (res != "")
            {
                try
                {
                    string body = "<html><body>Towary których brakuje w pliku XML dla dostawcy " + this.Name + " : " + prod;
                    body += "<br><br>Raport wysłany automatycznie przez program SellaTra.</body></html>";
                    MailMessage message = new MailMessage();
                    SmtpClient SC = new SmtpClient(SmtpHost);
                    message.IsBodyHtml = true;
                    message.From = new System.Net.Mail.MailAddress("no_reply@mail.example");
                    message.To.Add(this.Email);
                    message.Subject = "SellaTra - raport: " + this.Name;
                    message.Body = body;
                    SC.Port = 587;
                    SC.EnableSsl = true;
                    SC.Credentials = new NetworkCredential("no_reply@mail.example", "SMTP_PASSWORD");
                    SC.Send(message);
                    message.Dispose();
                    SC.Dispose();
                }
                catch { }
            }
        }
        /// <summary>
        /// Returns the quantity of stock id 1 in the first size of the product with this id.
        /// </summary>
        string IOFQuantity(XmlNodeList products, string sign)
        {
            string quantity = null;
            // Scans every product for a matching id, so a later match replaces an earlier one. A
            // product without an id is passed over. If no product matches, the result is null.
            foreach (XmlNode product in products)
            {
                if (product.Attributes["id"]?.InnerText == sign)
                {
                    // A matching product without sizes, size or that stock throws here;
                    // IOFUpdate's inner catch then skips that product's update.
                    var sizes = product.SelectSingleNode("sizes");
                    var size = sizes.SelectSingleNode("size");
                    var stock = size.SelectSingleNode("stock[@id='1']");
                    quantity = stock.Attributes["quantity"].InnerText;
                }
            }
            return quantity;
        }
        /// <summary>
        /// Ends a feed whose file or shop symbols could not be had: nothing is pushed or switched
        /// off for it, and the run moves on to the next feed as at the end of UpdateRecord.
        /// </summary>
        private void SkipFeed(Exception e)
        {
            SystemClass.SaveLog("SkipFeed - " + Name + " - Error: " + e.ToString());
            // Same rule as the end of UpdateRecord: xml_list_num already counts this feed, so
            // Status 2 means more rows remain.
            this.Status = xml_list_num < num ? 2 : 0;
            if (this.Status == 0)
            {
                xml_list_num = 0;
                num = 0;
            }
        }
        /// <summary>
        /// The result names both the downloaded file and the file read back, so both calls must
        /// pass the same value; for example "ab__/" becomes "abxml".
        /// </summary>
        private string PrefixFileReplacer(string name)
        {
            return name.Replace("__/", "xml");
        }
        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, for example a'b becomes a''b;
        /// null passes through unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }

}

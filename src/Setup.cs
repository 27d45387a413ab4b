/*
 * Settings dialog: each TextBox with a Tag, plus the interval combo, is loaded from the ini setup
 * section and written back only on Save, keyed by the Tag text. The supplier file list is bound to
 * xml_list. Add and Remove write to the database at once, so Cancel does not undo them.
 */
using System;
using System.Windows.Forms;

namespace SellaTra
{
	/// <summary>
	/// Ustawienia programu i lista plikow dostawcow
	/// </summary>
	public class Setup : Form
	{
		private Label labelTimeIntervalIndex;
		private ComboBox comboBoxTimeIntervalIndex;
		private Label labelMainStorageId;
		private TextBox textBoxMainStorageId;
		private Label labelEmail;
		private TextBox textBoxEmail;
		private Label labelMainURL;
		private TextBox textBoxMainURL;
		private Label labelApiURL;
		private TextBox textBoxApiURL;
		private Label labelApiToken;
		private TextBox textBoxApiToken;
		private Label labelSmtpHost;
		private TextBox textBoxSmtpHost;
		private Label labelFeeds;
		private ListBox listBoxFeeds;
		private Label labelPrefix;
		private TextBox textBoxPrefix;
		private Label labelUrl;
		private TextBox textBoxUrl;
		private Label labelFeedName;
		private TextBox textBoxFeedName;
		private Label labelFormat;
		private ComboBox comboBoxFormat;
		private Button buttonAdd;
		private Button buttonRemove;
		private Button buttonSave;
		private Button buttonCancel;
		/// <summary>
		/// Only xml_list calls are made here, so the table this object is set to does not matter.
		/// </summary>
		DatabaseConnection sql = new DatabaseConnection();
		
		public Setup()
		{
			InitializeComponent();
			try
			{
				// A missing key reads as "", which Parse rejects, and an index beyond the seven
				// items also throws; both fall back to item 0.
				this.comboBoxTimeIntervalIndex.SelectedIndex = Int32.Parse(SystemClass.LoadIni("setup", "TimeIntervalIndex"));
			}
			catch
			{
				this.comboBoxTimeIntervalIndex.SelectedIndex = 0;
			}
			foreach(Control c in this.Controls)
			{
				// The feed entry boxes carry no Tag, so they never reach the ini; a new setting
				// box only needs a Tag naming its key.
				if(c is TextBox && c.Tag != null)
					c.Text = SystemClass.LoadIni("setup", c.Tag.ToString());
			}
			LoadFeeds();
		}
		
		void LoadFeeds()
		{
			// The order by rides in the where argument because Select appends it after "where"; id
			// is the ValueMember that RemoveClick deletes by.
			this.listBoxFeeds.DataSource = sql.SelectSpecXML("id,name || ' - ' || format || ' - ' || prefix as label", "id>0 order by name desc").Tables[0];
		}
		
		void SaveClick(object sender, EventArgs e)
		{
			// The saved value is the item index, so reordering the combo items in
			// InitializeComponent changes what stored settings mean.
			SystemClass.SaveIni("TimeIntervalIndex", this.comboBoxTimeIntervalIndex.SelectedIndex.ToString());
			foreach(Control c in this.Controls)
			{
				if(c is TextBox && c.Tag != null)
					SystemClass.SaveIni(c.Tag.ToString(), c.Text);
			}
			this.Close();
		}
		
		void CancelClick(object sender, EventArgs e)
		{
			this.Close();
		}
		
		void AddClick(object sender, EventArgs e)
		{
			if(this.textBoxPrefix.Text == "" || this.textBoxUrl.Text == "" || this.textBoxFeedName.Text == "" || this.comboBoxFormat.SelectedItem == null)
			{
				SystemClass.ShowCommError("Uzupełnij prefix, adres pliku, nazwę i format.");
				return;
			}
			sql.ExecuteQuery("insert into xml_list(prefix,url,name,format,SymbolsNum) values(@p0,@p1,@p2,@p3,0)",
				this.textBoxPrefix.Text, this.textBoxUrl.Text, this.textBoxFeedName.Text, this.comboBoxFormat.SelectedItem.ToString());
			// The format choice stays selected for the next entry; only the text boxes are
			// cleared.
			this.textBoxPrefix.Text = "";
			this.textBoxUrl.Text = "";
			this.textBoxFeedName.Text = "";
			LoadFeeds();
		}
		
		void RemoveClick(object sender, EventArgs e)
		{
			if(this.listBoxFeeds.SelectedValue == null)
				return;
			// Towary usunietego pliku znikaja z pamieci podrecznej razem z nim.
			sql.ExecuteQuery("delete from xml_list where id=@p0; delete from items where xml_list_id=@p0", this.listBoxFeeds.SelectedValue);
			LoadFeeds();
		}
		
		void InitializeComponent()
		{
			this.labelTimeIntervalIndex = new System.Windows.Forms.Label();
			this.comboBoxTimeIntervalIndex = new System.Windows.Forms.ComboBox();
			this.labelMainStorageId = new System.Windows.Forms.Label();
			this.textBoxMainStorageId = new System.Windows.Forms.TextBox();
			this.labelEmail = new System.Windows.Forms.Label();
			this.textBoxEmail = new System.Windows.Forms.TextBox();
			this.labelMainURL = new System.Windows.Forms.Label();
			this.textBoxMainURL = new System.Windows.Forms.TextBox();
			this.labelApiURL = new System.Windows.Forms.Label();
			this.textBoxApiURL = new System.Windows.Forms.TextBox();
			this.labelApiToken = new System.Windows.Forms.Label();
			this.textBoxApiToken = new System.Windows.Forms.TextBox();
			this.labelSmtpHost = new System.Windows.Forms.Label();
			this.textBoxSmtpHost = new System.Windows.Forms.TextBox();
			this.labelFeeds = new System.Windows.Forms.Label();
			this.listBoxFeeds = new System.Windows.Forms.ListBox();
			this.labelPrefix = new System.Windows.Forms.Label();
			this.textBoxPrefix = new System.Windows.Forms.TextBox();
			this.labelUrl = new System.Windows.Forms.Label();
			this.textBoxUrl = new System.Windows.Forms.TextBox();
			this.labelFeedName = new System.Windows.Forms.Label();
			this.textBoxFeedName = new System.Windows.Forms.TextBox();
			this.labelFormat = new System.Windows.Forms.Label();
			this.comboBoxFormat = new System.Windows.Forms.ComboBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelTimeIntervalIndex
			// 
			this.labelTimeIntervalIndex.Location = new System.Drawing.Point(12, 15);
			this.labelTimeIntervalIndex.Name = "labelTimeIntervalIndex";
			this.labelTimeIntervalIndex.Size = new System.Drawing.Size(130, 20);
			this.labelTimeIntervalIndex.Text = "Aktualizacja co:";
			// 
			// comboBoxTimeIntervalIndex
			// 
			this.comboBoxTimeIntervalIndex.Location = new System.Drawing.Point(150, 12);
			this.comboBoxTimeIntervalIndex.Name = "comboBoxTimeIntervalIndex";
			this.comboBoxTimeIntervalIndex.Size = new System.Drawing.Size(290, 20);
			this.comboBoxTimeIntervalIndex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxTimeIntervalIndex.Items.AddRange(new object[] {"brak", "2 h", "3 h", "4 h", "5 h", "6 h", "12 h"});
			// 
			// labelMainStorageId
			// 
			this.labelMainStorageId.Location = new System.Drawing.Point(12, 42);
			this.labelMainStorageId.Name = "labelMainStorageId";
			this.labelMainStorageId.Size = new System.Drawing.Size(130, 20);
			this.labelMainStorageId.Text = "Id magazynu:";
			// 
			// textBoxMainStorageId
			// 
			this.textBoxMainStorageId.Location = new System.Drawing.Point(150, 39);
			this.textBoxMainStorageId.Name = "textBoxMainStorageId";
			this.textBoxMainStorageId.Size = new System.Drawing.Size(290, 20);
			this.textBoxMainStorageId.Tag = "MainStorageId";
			// 
			// labelEmail
			// 
			this.labelEmail.Location = new System.Drawing.Point(12, 69);
			this.labelEmail.Name = "labelEmail";
			this.labelEmail.Size = new System.Drawing.Size(130, 20);
			this.labelEmail.Text = "E-mail do raportów:";
			// 
			// textBoxEmail
			// 
			this.textBoxEmail.Location = new System.Drawing.Point(150, 66);
			this.textBoxEmail.Name = "textBoxEmail";
			this.textBoxEmail.Size = new System.Drawing.Size(290, 20);
			this.textBoxEmail.Tag = "Email";
			// 
			// labelMainURL
			// 
			this.labelMainURL.Location = new System.Drawing.Point(12, 96);
			this.labelMainURL.Name = "labelMainURL";
			this.labelMainURL.Size = new System.Drawing.Size(130, 20);
			this.labelMainURL.Text = "Adres sklepu:";
			// 
			// textBoxMainURL
			// 
			this.textBoxMainURL.Location = new System.Drawing.Point(150, 93);
			this.textBoxMainURL.Name = "textBoxMainURL";
			this.textBoxMainURL.Size = new System.Drawing.Size(290, 20);
			this.textBoxMainURL.Tag = "MainURL";
			// 
			// labelApiURL
			// 
			this.labelApiURL.Location = new System.Drawing.Point(12, 123);
			this.labelApiURL.Name = "labelApiURL";
			this.labelApiURL.Size = new System.Drawing.Size(130, 20);
			this.labelApiURL.Text = "Adres API sklepu:";
			// 
			// textBoxApiURL
			// 
			this.textBoxApiURL.Location = new System.Drawing.Point(150, 120);
			this.textBoxApiURL.Name = "textBoxApiURL";
			this.textBoxApiURL.Size = new System.Drawing.Size(290, 20);
			this.textBoxApiURL.Tag = "ApiURL";
			// 
			// labelApiToken
			// 
			this.labelApiToken.Location = new System.Drawing.Point(12, 150);
			this.labelApiToken.Name = "labelApiToken";
			this.labelApiToken.Size = new System.Drawing.Size(130, 20);
			this.labelApiToken.Text = "Token API:";
			// 
			// textBoxApiToken
			// 
			this.textBoxApiToken.Location = new System.Drawing.Point(150, 147);
			this.textBoxApiToken.Name = "textBoxApiToken";
			this.textBoxApiToken.Size = new System.Drawing.Size(290, 20);
			this.textBoxApiToken.Tag = "ApiToken";
			// 
			// labelSmtpHost
			// 
			this.labelSmtpHost.Location = new System.Drawing.Point(12, 177);
			this.labelSmtpHost.Name = "labelSmtpHost";
			this.labelSmtpHost.Size = new System.Drawing.Size(130, 20);
			this.labelSmtpHost.Text = "Serwer poczty:";
			// 
			// textBoxSmtpHost
			// 
			this.textBoxSmtpHost.Location = new System.Drawing.Point(150, 174);
			this.textBoxSmtpHost.Name = "textBoxSmtpHost";
			this.textBoxSmtpHost.Size = new System.Drawing.Size(290, 20);
			this.textBoxSmtpHost.Tag = "SmtpHost";
			// 
			// labelFeeds
			// 
			this.labelFeeds.Location = new System.Drawing.Point(12, 204);
			this.labelFeeds.Name = "labelFeeds";
			this.labelFeeds.Size = new System.Drawing.Size(428, 20);
			this.labelFeeds.Text = "Pliki dostawców:";
			// 
			// listBoxFeeds
			// 
			this.listBoxFeeds.DisplayMember = "label";
			this.listBoxFeeds.Location = new System.Drawing.Point(12, 227);
			this.listBoxFeeds.Name = "listBoxFeeds";
			this.listBoxFeeds.Size = new System.Drawing.Size(428, 95);
			this.listBoxFeeds.ValueMember = "id";
			// 
			// labelPrefix
			// 
			this.labelPrefix.Location = new System.Drawing.Point(12, 335);
			this.labelPrefix.Name = "labelPrefix";
			this.labelPrefix.Size = new System.Drawing.Size(130, 20);
			this.labelPrefix.Text = "Prefix:";
			// 
			// textBoxPrefix
			// 
			this.textBoxPrefix.Location = new System.Drawing.Point(150, 332);
			this.textBoxPrefix.Name = "textBoxPrefix";
			this.textBoxPrefix.Size = new System.Drawing.Size(290, 20);
			// 
			// labelUrl
			// 
			this.labelUrl.Location = new System.Drawing.Point(12, 362);
			this.labelUrl.Name = "labelUrl";
			this.labelUrl.Size = new System.Drawing.Size(130, 20);
			this.labelUrl.Text = "Adres pliku:";
			// 
			// textBoxUrl
			// 
			this.textBoxUrl.Location = new System.Drawing.Point(150, 359);
			this.textBoxUrl.Name = "textBoxUrl";
			this.textBoxUrl.Size = new System.Drawing.Size(290, 20);
			// 
			// labelFeedName
			// 
			this.labelFeedName.Location = new System.Drawing.Point(12, 389);
			this.labelFeedName.Name = "labelFeedName";
			this.labelFeedName.Size = new System.Drawing.Size(130, 20);
			this.labelFeedName.Text = "Nazwa:";
			// 
			// textBoxFeedName
			// 
			this.textBoxFeedName.Location = new System.Drawing.Point(150, 386);
			this.textBoxFeedName.Name = "textBoxFeedName";
			this.textBoxFeedName.Size = new System.Drawing.Size(290, 20);
			// 
			// labelFormat
			// 
			this.labelFormat.Location = new System.Drawing.Point(12, 416);
			this.labelFormat.Name = "labelFormat";
			this.labelFormat.Size = new System.Drawing.Size(130, 20);
			this.labelFormat.Text = "Format:";
			// 
			// comboBoxFormat
			// 
			this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFormat.Items.AddRange(new object[] {"IOF", "ITC", "XML - Movano", "CSV - Mystic"});
			this.comboBoxFormat.Location = new System.Drawing.Point(150, 413);
			this.comboBoxFormat.Name = "comboBoxFormat";
			this.comboBoxFormat.Size = new System.Drawing.Size(290, 21);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new System.Drawing.Point(259, 442);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(87, 25);
			this.buttonAdd.Text = "Dodaj";
			this.buttonAdd.Click += new System.EventHandler(this.AddClick);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Location = new System.Drawing.Point(353, 442);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(87, 25);
			this.buttonRemove.Text = "Usuń";
			this.buttonRemove.Click += new System.EventHandler(this.RemoveClick);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(259, 485);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(87, 25);
			this.buttonSave.Text = "Zapisz";
			this.buttonSave.Click += new System.EventHandler(this.SaveClick);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(353, 485);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(87, 25);
			this.buttonCancel.Text = "Anuluj";
			this.buttonCancel.Click += new System.EventHandler(this.CancelClick);
			// 
			// Setup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(452, 522);
			this.Controls.Add(this.labelTimeIntervalIndex);
			this.Controls.Add(this.comboBoxTimeIntervalIndex);
			this.Controls.Add(this.labelMainStorageId);
			this.Controls.Add(this.textBoxMainStorageId);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.textBoxEmail);
			this.Controls.Add(this.labelMainURL);
			this.Controls.Add(this.textBoxMainURL);
			this.Controls.Add(this.labelApiURL);
			this.Controls.Add(this.textBoxApiURL);
			this.Controls.Add(this.labelApiToken);
			this.Controls.Add(this.textBoxApiToken);
			this.Controls.Add(this.labelSmtpHost);
			this.Controls.Add(this.textBoxSmtpHost);
			this.Controls.Add(this.labelFeeds);
			this.Controls.Add(this.listBoxFeeds);
			this.Controls.Add(this.labelPrefix);
			this.Controls.Add(this.textBoxPrefix);
			this.Controls.Add(this.labelUrl);
			this.Controls.Add(this.textBoxUrl);
			this.Controls.Add(this.labelFeedName);
			this.Controls.Add(this.textBoxFeedName);
			this.Controls.Add(this.labelFormat);
			this.Controls.Add(this.comboBoxFormat);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Setup";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SellaTra - ustawienia";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

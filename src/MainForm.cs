/*
 * Runs a borderless tray window that counts down to a scheduled data update, starts that update
 * through the Update object and shows its progress. TimerUpdate ticks once a second, decrementing
 * TimerElapsed and showing the remaining time. At zero, or on a click of panel1, it stops and
 * timer1 starts polling Update's status and progress. When polling sees status 0, LoadDefault
 * rereads the saved interval and restarts the countdown. Both timers write to the static
 * ProgressBar1 and ProgressText.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SellaTra
{
	public class MainForm : Form
	{
		private NotifyIcon notifyIcon1;
		private ContextMenu contextMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private MenuItem menuItem3;		
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Hours for each saved interval index; index 0 is handled in LoadDefault as no schedule.
		/// </summary>
		int[] TimerClock = new int[] { 0, 2, 3, 4, 5, 6, 12 };
		int TimerInterwal;
		int TimerElapsed;
		public string DH;
		public string DM;
		public string DS;
		bool drag;
		DatabaseConnection sql = new DatabaseConnection();
		private Point start_point = new Point(0, 0);
		Update upd = new Update();
		public static ProgressBar ProgressBar1;
		public ImageList imageList1;
		private Timer TimerUpdate;
		private Timer timer1;
		public static Label ProgressText;
		private PictureBox mini_1;
		private PictureBox close_1;
		private Panel panel1;
		private PictureBox pictureBox4;
		private Panel panel4;
		
		/// <summary>
		/// InitializeComponent must run first: NotifyInit needs components, and LoadDefault needs
		/// TimerUpdate.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
			NotifyInit();
			LoadDefault();
		}
		
		void NotifyInit()
		{
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			
			this.notifyIcon1.Icon = new Icon("notify.ico");
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
			this.notifyIcon1.ContextMenu = this.contextMenu1;
			
			// Added in menu order (Mono's MenuItem.Index does not reorder): clear cache at the top,
			// then a separator, then exit; the Index values match it.
			this.contextMenu1.MenuItems.Add(this.menuItem3);
			this.contextMenu1.MenuItems.Add(this.menuItem2);
			this.contextMenu1.MenuItems.Add(this.menuItem1);
			
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "Wyjście";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			
			this.menuItem3.Index = 0;
			this.menuItem3.Text = "Wyczyść pamięć podręczna";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
		}
		
		private void notifyIcon1_Click(object Sender, System.EventArgs e)
		{
			WindowState = FormWindowState.Normal;
			Show();
			Activate();
		}
		
		private void menuItem1_Click(object Sender, System.EventArgs e)
		{
			this.Close();
		}
		
		private void menuItem3_Click(object Sender, System.EventArgs e)
		{
			upd.ClearCache();
		}
		
		void Panel1Paint(object sender, PaintEventArgs e)
		{
		}
		
		void Close_1Click(object sender, EventArgs e)
		{
			Close();
		}
		void Mini_1Click(object sender, EventArgs e)
		{
			this.Hide();
		}
		
		/// <summary>
		/// If the ini value is missing or unparsable, TimerInterwal keeps its previous value, which
		/// is 0 on the first call.
		/// </summary>
		private void LoadDefault()
		{
			try
			{
				this.TimerInterwal = Int32.Parse(SystemClass.LoadIni("setup", "TimeIntervalIndex"));
			}
			catch
			{
				
			}
			// With no schedule the countdown timer is stopped.
			if(this.TimerInterwal == 0)
			{
				this.TimerUpdate.Enabled = false;
				return;
			}
			// For example, index 2 gives 3 hours, so 10800 seconds are counted down.
			this.TimerElapsed = TimerClock[this.TimerInterwal] * 3600;
			this.TimerUpdate.Interval = 1000;
			this.TimerUpdate.Enabled = true;
		}
		
		void UpdateNowClick(object sender, EventArgs e)
		{
			// Status 0 is treated as idle; the countdown is stopped so it cannot start a second
			// update while this one runs.
			if(upd.GetStatus() == 0)
			{
				TimerUpdate.Enabled = false;
				upd.UpdateData();
				this.timer1.Enabled = true;
			}
			else
			{
				SystemClass.ShowCommAlert("Program obecnie aktualizuje dane, poczekaj na zakończenie aktualizacji przed ponownym jej włączeniem.");
			}
		}
		
		public void UpdateNowFromTimer()
		{
			if(upd.GetStatus() == 0)
			{
				TimerUpdate.Enabled = false;
				upd.UpdateData();
				this.timer1.Enabled = true;
			}
		}
		
		/// <summary>
		/// Polled by timer1 while an update runs. Status 2 restarts the update after ResetNext. Any
		/// other non-zero status shows progress as info[0] of info[1] under the label info[2].
		/// </summary>
		void TimerTick(object sender, EventArgs e)
		{
			try
			{
				string[] info = upd.GetInfo();
				int stat = upd.GetStatus();
				if(stat == 0)
				{
					MainForm.ProgressBar1.Visible = false;
					MainForm.ProgressText.Text = "Aktualizacja ukończona.";
					this.timer1.Enabled = false;

					this.LoadDefault();
				}
				else if(stat == 2)
				{
					this.timer1.Enabled = false;
					upd.ResetNext();
					upd.UpdateData();
					this.timer1.Enabled = true;
				}
				else
				{
					int cur = Int32.Parse(info[0]);
					int to = Int32.Parse(info[1]);
					MainForm.ProgressBar1.Visible = true;
					MainForm.ProgressText.Visible = true;
					MainForm.ProgressText.Text = info[2] + ", " + info[0] + " z " + info[1];
					// For example, cur 30 and to 120 give 25 percent.
					MainForm.ProgressBar1.Value = (cur * 100) / to; 
				}
			}
			catch(Exception)
			{
				return;
			}
		}		
		
		/// <summary>
		/// Once TimerElapsed reaches 0, UpdateNowFromTimer disables this timer if no update is
		/// running, so at most this tick's label is still shown.
		/// </summary>
		void TimerUpdateTick(object sender, EventArgs e)
		{
			if(TimerElapsed <= 0)
				UpdateNowFromTimer();
			// For example, 3661 seconds format as 01:01:01; TimeSpan.Hours is below 24, and the
			// largest interval is 12 hours.
			TimeSpan ts = TimeSpan.FromSeconds(this.TimerElapsed);
			DH = ts.Hours.ToString();
			if(DH.Length == 1)
				DH = "0" + DH;
			DM = ts.Minutes.ToString();
			if(DM.Length == 1) 
				DM = "0" + DM;
			DS = ts.Seconds.ToString();
			if(DS.Length == 1)
				DS = "0" + DS;
			
			MainForm.ProgressText.Visible = true; 
			MainForm.ProgressText.Text = "Następna aktualizacja za : " + DH.ToString() + ":" + DM + ":" + DS;
			TimerElapsed--;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.panel4 = new System.Windows.Forms.Panel();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.close_1 = new System.Windows.Forms.PictureBox();
			this.mini_1 = new System.Windows.Forms.PictureBox();
			MainForm.ProgressBar1 = new System.Windows.Forms.ProgressBar();
			MainForm.ProgressText = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.TimerUpdate = new System.Windows.Forms.Timer(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.close_1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mini_1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.Color.Transparent;
			this.panel4.Cursor = System.Windows.Forms.Cursors.Default;
			this.panel4.Location = new System.Drawing.Point(2, 1);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(427, 20);
			this.panel4.TabIndex = 21;
			this.panel4.MouseMove += new System.Windows.Forms.MouseEventHandler(this.POS_MMOVE);
			this.panel4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.POS_MDOWN);
			this.panel4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.POS_MUP);
			// 
			// pictureBox4
			// 
			this.pictureBox4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox4.BackgroundImage")));
			this.pictureBox4.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
			this.pictureBox4.Location = new System.Drawing.Point(436, 2);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(36, 15);
			this.pictureBox4.TabIndex = 27;
			this.pictureBox4.TabStop = false;
			this.pictureBox4.Click += new System.EventHandler(this.OptionClick);
			// 
			// panel1
			// 
			this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
			this.panel1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.panel1.Location = new System.Drawing.Point(404, 208);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(113, 39);
			this.panel1.TabIndex = 28;
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.Panel1Paint);
			this.panel1.Click += new System.EventHandler(this.UpdateNowClick);
			// 
			// close_1
			// 
			this.close_1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.close_1.Image = ((System.Drawing.Image)(resources.GetObject("close_1.Image")));
			this.close_1.Location = new System.Drawing.Point(503, 2);
			this.close_1.Name = "close_1";
			this.close_1.Size = new System.Drawing.Size(23, 15);
			this.close_1.TabIndex = 29;
			this.close_1.TabStop = false;
			this.close_1.Click += new System.EventHandler(this.Close_1Click);
			// 
			// mini_1
			// 
			this.mini_1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mini_1.BackgroundImage")));
			this.mini_1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mini_1.Location = new System.Drawing.Point(476, 2);
			this.mini_1.Name = "mini_1";
			this.mini_1.Size = new System.Drawing.Size(23, 15);
			this.mini_1.TabIndex = 30;
			this.mini_1.TabStop = false;
			this.mini_1.Click += new System.EventHandler(this.Mini_1Click);
			// 
			// ProgressBar1
			// 
			MainForm.ProgressBar1.Location = new System.Drawing.Point(12, 259);
			MainForm.ProgressBar1.Name = "ProgressBar1";
			MainForm.ProgressBar1.Size = new System.Drawing.Size(505, 14);
			MainForm.ProgressBar1.TabIndex = 31;
			MainForm.ProgressBar1.Visible = false;
			// 
			// ProgressText
			// 
			MainForm.ProgressText.BackColor = System.Drawing.Color.Transparent;
			MainForm.ProgressText.ForeColor = System.Drawing.Color.White;
			MainForm.ProgressText.Location = new System.Drawing.Point(13, 278);
			MainForm.ProgressText.Name = "ProgressText";
			MainForm.ProgressText.Size = new System.Drawing.Size(504, 20);
			MainForm.ProgressText.TabIndex = 32;
			MainForm.ProgressText.Visible = false;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.TimerTick);
			// 
			// TimerUpdate
			// 
			this.TimerUpdate.Interval = 1000;
			this.TimerUpdate.Tick += new System.EventHandler(this.TimerUpdateTick);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "ico16.ico");
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(529, 310);
			this.Controls.Add(MainForm.ProgressText);
			this.Controls.Add(MainForm.ProgressBar1);
			this.Controls.Add(this.mini_1);
			this.Controls.Add(this.close_1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pictureBox4);
			this.Controls.Add(this.panel4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SellaTra";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.close_1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mini_1)).EndInit();
			this.ResumeLayout(false);
		}			
		
		/// <summary>
		/// Records where panel4 was grabbed so POS_MMOVE can offset the form by that point.
		/// </summary>
		void POS_MDOWN(object sender, MouseEventArgs e)
		{
			this.drag = true;
			this.start_point = new Point(e.X, e.Y);
		}

		void POS_MMOVE(object sender, MouseEventArgs e)
		{
			if (this.drag)
			{
				Point point = this.PointToScreen(new Point(e.X, e.Y));
				// Subtracting the grab offset from the cursor's screen position keeps the grabbed
				// point under the cursor while dragging.
				this.Location = new Point(point.X - this.start_point.X, point.Y - this.start_point.Y);
			}
		}

		void POS_MUP(object sender, MouseEventArgs e)
		{
			this.drag = false;
		}
		
		void OptionClick(object sender, EventArgs e)
		{
			Setup s = new Setup();
			s.ShowDialog();
			// The schedule is reloaded only when idle, because LoadDefault re-enables the
			// countdown, which would conflict with a running update.
			if(upd.GetStatus() == 0)
			{
				this.LoadDefault();
			}
		}
	}
}

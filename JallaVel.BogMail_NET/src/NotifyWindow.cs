/*
 * Shows a small notice window that slides up from just below the bottom-right corner of the
 * screen's working area, stays for a while, then slides back down and disposes itself. The
 * constructor places it under the working area, and Go makes it visible and starts moveTimer. The
 * moveTimer handler raises the window and, after timerDuration ticks, hands over to hideTimer,
 * which lowers it back to startY. The close button stops both timers and disposes the window at
 * once, and the link opens the header dialog unless it was cleared.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	public class NotifyWindow : System.Windows.Forms.Form
	{
		private const int timerDuration = 50;
		private System.Timers.Timer moveTimer;
		private System.ComponentModel.Container components = null;
		private int destinationY = 0;
		private int startY = 0;
		private int timerCount = 0;
		private System.Timers.Timer hideTimer;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox statusIcon;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.LinkLabel infoLabel;

		public NotifyWindow(string text, Icon icon)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.statusIcon.Image = icon.ToBitmap();
			if (null != text)
				this.infoLabel.Text = text;

			Rectangle s = Screen.GetWorkingArea(this);
			// Starting at s.Bottom puts the window just below the working area, 5 pixels in from
			// its right edge; destinationY is the position at which its bottom edge meets the
			// working area's bottom.
			this.Location = new Point(s.Right - (Size.Width + 5), s.Bottom);
			destinationY = s.Bottom - Size.Height;
			startY = s.Bottom;
			// Disable link when messages can not be shown.
			disableLink();
		}

		/// <summary>
		/// With its links cleared the label is plain text that no longer raises LinkClicked, so
		/// OnShowMessages cannot run.
		/// </summary>
		private void disableLink()
		{
			infoLabel.Links.Clear();
		}

		/// <summary>
		/// Unlike the two-argument constructor, which always clears the link, this one keeps it
		/// when showMessages is true.
		/// </summary>
		public NotifyWindow(string text, Icon icon, bool showMessages)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.statusIcon.Image = icon.ToBitmap();
			if (null != text)
				this.infoLabel.Text = text;

			Rectangle s = Screen.GetWorkingArea(this);
			this.Location = new Point(s.Right - (Size.Width + 5), s.Bottom);
			destinationY = s.Bottom - Size.Height;
			startY = s.Bottom;

			if (false == showMessages)
			{
				disableLink();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NotifyWindow));
			this.statusIcon = new System.Windows.Forms.PictureBox();
			this.moveTimer = new System.Timers.Timer();
			this.hideTimer = new System.Timers.Timer();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.infoLabel = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.moveTimer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.hideTimer)).BeginInit();
			this.SuspendLayout();
			// 
			// statusIcon
			// 
			this.statusIcon.BackColor = System.Drawing.Color.Transparent;
			this.statusIcon.Image = ((System.Drawing.Image)(resources.GetObject("statusIcon.Image")));
			this.statusIcon.Location = new System.Drawing.Point(8, 8);
			this.statusIcon.Name = "statusIcon";
			this.statusIcon.Size = new System.Drawing.Size(24, 24);
			this.statusIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.statusIcon.TabIndex = 0;
			this.statusIcon.TabStop = false;
			// 
			// moveTimer
			// 
			this.moveTimer.SynchronizingObject = this;
			this.moveTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnShowEvent);
			// 
			// hideTimer
			// 
			this.hideTimer.SynchronizingObject = this;
			this.hideTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnHideEvent);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label1.Location = new System.Drawing.Point(32, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 24);
			this.label1.TabIndex = 3;
			this.label1.Text = "BogMail";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.Red;
			this.button1.CausesValidation = false;
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button1.ForeColor = System.Drawing.Color.White;
			this.button1.Location = new System.Drawing.Point(96, 8);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(16, 16);
			this.button1.TabIndex = 4;
			this.button1.TabStop = false;
			this.button1.Text = "X";
			this.button1.Click += new System.EventHandler(this.OnClosePressed);
			// 
			// infoLabel
			// 
			this.infoLabel.BackColor = System.Drawing.Color.Transparent;
			this.infoLabel.DisabledLinkColor = System.Drawing.Color.Black;
			this.infoLabel.Location = new System.Drawing.Point(0, 32);
			this.infoLabel.Name = "infoLabel";
			this.infoLabel.Size = new System.Drawing.Size(120, 72);
			this.infoLabel.TabIndex = 5;
			this.infoLabel.TabStop = true;
			this.infoLabel.Text = "No message";
			this.infoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.infoLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnShowMessages);
			// 
			// NotifyWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(122, 106);
			this.ControlBox = false;
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.statusIcon);
			this.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "NotifyWindow";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			((System.ComponentModel.ISupportInitialize)(this.moveTimer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.hideTimer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public void Go() 
		{
			this.Visible = true;
			moveTimer.Start();
		}

		void OnShowEvent(object sender, System.Timers.ElapsedEventArgs e) 
		{
			// Each tick raises the window by at most 15 pixels until it reaches destinationY; the
			// 50 ticks count from the first tick, so the time it stays fully up is 50 ticks minus
			// the ticks spent rising.
			if (++timerCount < timerDuration) 
			{
				if (this.Location.Y > destinationY) 
				{
					this.Location = new Point(
						this.Location.X, 
						this.Location.Y - Math.Min(15, this.Location.Y - destinationY));
				}
			} 
			else 
			{
				moveTimer.Stop();
				hideTimer.Start();
			}
		}
		void OnHideEvent(object sender, System.Timers.ElapsedEventArgs e) 
		{
			// Lowers the window by up to 15 pixels per tick: a window 120 pixels above startY is
			// back after eight ticks and is disposed on the ninth.
			if (this.Location.Y < startY) 
			{
				this.Location = new Point(
					this.Location.X, 
					this.Location.Y + Math.Min(15, startY - this.Location.Y));
			} 
			else 
			{
				hideTimer.Stop();
				this.Dispose();
			}
		}
		void OnClosePressed(object sender, System.EventArgs e) 
		{
			// Both timers are stopped first so that neither keeps ticking against the disposed
			// form.
			moveTimer.Stop();
			hideTimer.Stop();
			this.Dispose();
		}

		void OnShowMessages(object sender, LinkLabelLinkClickedEventArgs e) 
		{
			// Opens the header dialog modally, owned by the main window.
			HeaderDialog hd = new HeaderDialog();			
			hd.ShowDialog(MainWindow.TheInstance);
		}
	}
}

/*
 * Dialog that shows the ErrorLog entries in a details list, one row per entry with time, account
 * and message. PopulateList runs once from the constructor and again after the log is cleared.
 * Each time it reads a copy from GetEntries, so entries added while the dialog is open do not
 * appear. Close is both the accept and the cancel button, and it returns OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// Lists the entries of the error log and offers to clear it.
	/// </summary>
	public class ErrorDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView errorList;
		private System.Windows.Forms.ColumnHeader timeHeader;
		private System.Windows.Forms.ColumnHeader accountHeader;
		private System.Windows.Forms.ColumnHeader messageHeader;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public ErrorDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			PopulateList();
		}

		private void PopulateList()
		{
			// Emptying the list first keeps rows from doubling when OnClearLog refills it.
			errorList.Items.Clear();
			foreach (ErrorLog.Entry entry in ErrorLog.GetInstance().GetEntries())
			{
				// The quoted colons stay literal whatever the culture's time separator is, and HH
				// gives a 24-hour clock.
				ListViewItem lvItem = new ListViewItem(entry.Time.ToString("yyyy-MM-dd HH':'mm':'ss"));
				lvItem.SubItems.Add(entry.Account);
				lvItem.SubItems.Add(entry.Message);
				errorList.Items.Add(lvItem);
			}
			// An empty log leaves Clear disabled, which is also the case right after clearing.
			clearButton.Enabled = errorList.Items.Count > 0;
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
			this.errorList = new System.Windows.Forms.ListView();
			this.timeHeader = new System.Windows.Forms.ColumnHeader();
			this.accountHeader = new System.Windows.Forms.ColumnHeader();
			this.messageHeader = new System.Windows.Forms.ColumnHeader();
			this.clearButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// errorList
			// 
			this.errorList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.timeHeader,
																						this.accountHeader,
																						this.messageHeader});
			this.errorList.FullRowSelect = true;
			this.errorList.Location = new System.Drawing.Point(8, 8);
			this.errorList.Name = "errorList";
			this.errorList.Size = new System.Drawing.Size(576, 256);
			this.errorList.TabIndex = 0;
			this.errorList.View = System.Windows.Forms.View.Details;
			// 
			// timeHeader
			// 
			this.timeHeader.Text = "Time";
			this.timeHeader.Width = 120;
			// 
			// accountHeader
			// 
			this.accountHeader.Text = "Account";
			this.accountHeader.Width = 120;
			// 
			// messageHeader
			// 
			this.messageHeader.Text = "Message";
			this.messageHeader.Width = 320;
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(8, 272);
			this.clearButton.Name = "clearButton";
			this.clearButton.TabIndex = 1;
			this.clearButton.Text = "C&lear Log";
			this.clearButton.Click += new System.EventHandler(this.OnClearLog);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(508, 272);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "&Close";
			// 
			// ErrorDialog
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(592, 304);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.errorList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorDialog";
			this.ShowInTaskbar = false;
			this.Text = "Error Log";
			this.ResumeLayout(false);
		}
		#endregion

		private void OnClearLog(object sender, System.EventArgs e)
		{
			// Clear raises ErrorsChanged with zero before the list is refilled.
			ErrorLog.GetInstance().Clear();
			PopulateList();
		}
	}
}

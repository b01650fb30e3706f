/*
 * Reads message headers from every configured mail account on a background thread and lists them
 * in a sortable dialog, where the user can inspect, copy, preview and delete them.
 * StartReadHeaders starts a thread that runs ReadHeaders. Under a lock, DoReadHeaders visits the
 * accounts in turn and passes each change of the controls through OnDialogThread. Each list row
 * keeps its MessageHeaders in Tag, and the comparer, field list, copy, preview and delete handlers
 * all read it from there. Deleting runs on the dialog's thread, groups the selected messages by
 * account, and then starts a new read that rebuilds the list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Threading;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// The form is also the IComparer for headerList, so its sorting goes through Compare and the
	/// sortingMode and ascending fields.
	/// </summary>
	public class HeaderDialog : System.Windows.Forms.Form, IComparer
	{
		private System.Windows.Forms.MainMenu headerDlgMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView headerList;
		private System.Windows.Forms.ColumnHeader fromHeader;
		private System.Windows.Forms.ColumnHeader dateHeader;
		private System.Windows.Forms.ColumnHeader toHeader;
		private System.Windows.Forms.ColumnHeader accountHeader;

		/// <summary>
		/// The order follows the headerList columns, which is how OnColumnClick maps a clicked
		/// column to a mode.
		/// </summary>
		private enum SortMode { SubjectSort, FromSort, SizeSort, DateSort, AccountSort, ToSort } ;

		/// <summary>
		/// Keys are consecutive ints from nextMessageId, starting at 0 in order of arrival.
		/// ClearMessages replaces the table at the start of every read.
		/// </summary>
		private Hashtable messages = new Hashtable();
		private int nextMessageId = 0;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ProgressBar accountProgress;
		private System.Windows.Forms.ProgressBar headerProgress;
		private System.Windows.Forms.Label accountLabel;
		private System.Windows.Forms.Label headerLabel;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel selectedMessagePanel;
		private System.Windows.Forms.StatusBarPanel totalMessagePanel;
		private System.Windows.Forms.ColumnHeader sizeHeader;
		private System.Windows.Forms.ColumnHeader subjectHeader;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.ContextMenu popupMenu;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.ListView fieldList;
		private System.Windows.Forms.ColumnHeader fieldNameHeader;
		private System.Windows.Forms.ColumnHeader fieldValueHeader;
		private System.Windows.Forms.MenuItem menuDelete;
		private System.Windows.Forms.MenuItem popupDelete;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.StatusBarPanel messagePanel;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem selectAllItem;
		private System.Windows.Forms.MenuItem selectNoneItem;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem copyMenuItem;
		private System.Windows.Forms.MenuItem copyPopupItem;
		private System.Windows.Forms.MenuItem previewMenuItem;
		private System.Windows.Forms.MenuItem previewPopupItem;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem helpItem;

		/// <summary>
		/// DateSort has no case of its own in CompareHeaders, so the initial order comes from
		/// DateCompare with Subject as the tie-break.
		/// </summary>
		private SortMode sortingMode = SortMode.DateSort;
		private bool ascending = true;
		/// <summary>
		/// Held by ReadHeaders for a whole read, so reads started by refresh or delete run one
		/// after another, never at once.
		/// </summary>
		private object readLock = new object();

		private System.ComponentModel.Container components = null;

		public HeaderDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// From here on, any sort of headerList goes through Compare.
			this.headerList.ListViewItemSorter = this;
			// The window is made here, on the dialog's own thread, so that the read thread can hand
			// its changes of the controls to this thread.
			this.CreateHandle();
			// The first read starts as soon as the dialog is built, before it is shown.
			this.StartReadHeaders();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The selection-dependent menu items start disabled; SetTotalMessages and
		/// OnSelectionChange turn them on.
		/// </summary>
		private void InitializeComponent()
		{
			this.headerDlgMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.selectAllItem = new System.Windows.Forms.MenuItem();
			this.selectNoneItem = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.previewMenuItem = new System.Windows.Forms.MenuItem();
			this.menuDelete = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.copyMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.headerList = new System.Windows.Forms.ListView();
			this.subjectHeader = new System.Windows.Forms.ColumnHeader();
			this.fromHeader = new System.Windows.Forms.ColumnHeader();
			this.sizeHeader = new System.Windows.Forms.ColumnHeader();
			this.dateHeader = new System.Windows.Forms.ColumnHeader();
			this.accountHeader = new System.Windows.Forms.ColumnHeader();
			this.toHeader = new System.Windows.Forms.ColumnHeader();
			this.popupMenu = new System.Windows.Forms.ContextMenu();
			this.previewPopupItem = new System.Windows.Forms.MenuItem();
			this.popupDelete = new System.Windows.Forms.MenuItem();
			this.copyPopupItem = new System.Windows.Forms.MenuItem();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.headerLabel = new System.Windows.Forms.Label();
			this.accountLabel = new System.Windows.Forms.Label();
			this.headerProgress = new System.Windows.Forms.ProgressBar();
			this.accountProgress = new System.Windows.Forms.ProgressBar();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.selectedMessagePanel = new System.Windows.Forms.StatusBarPanel();
			this.totalMessagePanel = new System.Windows.Forms.StatusBarPanel();
			this.messagePanel = new System.Windows.Forms.StatusBarPanel();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.fieldList = new System.Windows.Forms.ListView();
			this.fieldNameHeader = new System.Windows.Forms.ColumnHeader();
			this.fieldValueHeader = new System.Windows.Forms.ColumnHeader();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.selectedMessagePanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.totalMessagePanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.messagePanel)).BeginInit();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// headerDlgMenu
			// 
			this.headerDlgMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItem1,
																						   this.menuItem3,
																						   this.menuItem6,
																						   this.menuItem7});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2});
			this.menuItem1.Text = "&Window";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
			this.menuItem2.Text = "&Close";
			this.menuItem2.Click += new System.EventHandler(this.OnCloseWindow);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.selectAllItem,
																					  this.selectNoneItem,
																					  this.menuItem4,
																					  this.menuItem5,
																					  this.previewMenuItem,
																					  this.menuDelete});
			this.menuItem3.Text = "&Messages";
			// 
			// selectAllItem
			// 
			this.selectAllItem.Enabled = false;
			this.selectAllItem.Index = 0;
			this.selectAllItem.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.selectAllItem.Text = "Select &All";
			this.selectAllItem.Click += new System.EventHandler(this.OnSelectAll);
			// 
			// selectNoneItem
			// 
			this.selectNoneItem.Enabled = false;
			this.selectNoneItem.Index = 1;
			this.selectNoneItem.Text = "Select &None";
			this.selectNoneItem.Click += new System.EventHandler(this.OnSelectNone);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.menuItem4.Text = "&Refresh List";
			this.menuItem4.Click += new System.EventHandler(this.OnRefreshList);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 3;
			this.menuItem5.Text = "-";
			// 
			// previewMenuItem
			// 
			this.previewMenuItem.Enabled = false;
			this.previewMenuItem.Index = 4;
			this.previewMenuItem.Text = "&Preview Content";
			this.previewMenuItem.Click += new System.EventHandler(this.OnPreview);
			// 
			// menuDelete
			// 
			this.menuDelete.Enabled = false;
			this.menuDelete.Index = 5;
			this.menuDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuDelete.Text = "&Delete";
			this.menuDelete.Click += new System.EventHandler(this.OnDeleteMessages);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 2;
			this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.copyMenuItem});
			this.menuItem6.Text = "&Headers";
			// 
			// copyMenuItem
			// 
			this.copyMenuItem.Enabled = false;
			this.copyMenuItem.Index = 0;
			this.copyMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.copyMenuItem.Text = "&Copy to Clipboard";
			this.copyMenuItem.Click += new System.EventHandler(this.OnCopyHeaders);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 3;
			this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.helpItem});
			this.menuItem7.Text = "&Help";
			// 
			// helpItem
			// 
			this.helpItem.Index = 0;
			this.helpItem.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.helpItem.Text = "&Help";
			this.helpItem.Click += new System.EventHandler(this.OnHelp);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.headerList);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(744, 240);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Message List";
			// 
			// headerList
			// 
			this.headerList.AllowColumnReorder = true;
			this.headerList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.subjectHeader,
																						 this.fromHeader,
																						 this.sizeHeader,
																						 this.dateHeader,
																						 this.accountHeader,
																						 this.toHeader});
			this.headerList.ContextMenu = this.popupMenu;
			this.headerList.FullRowSelect = true;
			this.headerList.HideSelection = false;
			this.headerList.Location = new System.Drawing.Point(16, 24);
			this.headerList.Name = "headerList";
			this.headerList.Size = new System.Drawing.Size(712, 208);
			this.headerList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.headerList.TabIndex = 0;
			this.headerList.View = System.Windows.Forms.View.Details;
			this.headerList.DoubleClick += new System.EventHandler(this.OnPreview);
			this.headerList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			this.headerList.SelectedIndexChanged += new System.EventHandler(this.OnSelectionChange);
			// 
			// subjectHeader
			// 
			this.subjectHeader.Text = "Subject";
			this.subjectHeader.Width = 105;
			// 
			// fromHeader
			// 
			this.fromHeader.Text = "From";
			this.fromHeader.Width = 180;
			// 
			// sizeHeader
			// 
			this.sizeHeader.Text = "Size";
			// 
			// dateHeader
			// 
			this.dateHeader.Text = "Date";
			this.dateHeader.Width = 120;
			// 
			// accountHeader
			// 
			this.accountHeader.Text = "Account Name";
			this.accountHeader.Width = 100;
			// 
			// toHeader
			// 
			this.toHeader.Text = "To";
			this.toHeader.Width = 180;
			// 
			// popupMenu
			// 
			this.popupMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.previewPopupItem,
																					  this.popupDelete,
																					  this.copyPopupItem});
			// 
			// previewPopupItem
			// 
			this.previewPopupItem.DefaultItem = true;
			this.previewPopupItem.Enabled = false;
			this.previewPopupItem.Index = 0;
			this.previewPopupItem.Text = "&Preview Content";
			this.previewPopupItem.Click += new System.EventHandler(this.OnPreview);
			// 
			// popupDelete
			// 
			this.popupDelete.Enabled = false;
			this.popupDelete.Index = 1;
			this.popupDelete.Text = "&Delete";
			this.popupDelete.Click += new System.EventHandler(this.OnDeleteMessages);
			// 
			// copyPopupItem
			// 
			this.copyPopupItem.Enabled = false;
			this.copyPopupItem.Index = 2;
			this.copyPopupItem.Text = "&Copy Headers to Clipboard";
			this.copyPopupItem.Click += new System.EventHandler(this.OnCopyHeaders);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.headerLabel);
			this.groupBox2.Controls.Add(this.accountLabel);
			this.groupBox2.Controls.Add(this.headerProgress);
			this.groupBox2.Controls.Add(this.accountProgress);
			this.groupBox2.Location = new System.Drawing.Point(8, 448);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(744, 48);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Read Progress";
			// 
			// headerLabel
			// 
			this.headerLabel.Location = new System.Drawing.Point(568, 16);
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(160, 24);
			this.headerLabel.TabIndex = 3;
			this.headerLabel.Text = "Read 0 of 0 messages";
			this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// accountLabel
			// 
			this.accountLabel.BackColor = System.Drawing.SystemColors.Control;
			this.accountLabel.Location = new System.Drawing.Point(200, 16);
			this.accountLabel.Name = "accountLabel";
			this.accountLabel.Size = new System.Drawing.Size(168, 24);
			this.accountLabel.TabIndex = 2;
			this.accountLabel.Text = "Read 0 of 0 accounts";
			this.accountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// headerProgress
			// 
			this.headerProgress.Location = new System.Drawing.Point(376, 16);
			this.headerProgress.Name = "headerProgress";
			this.headerProgress.Size = new System.Drawing.Size(184, 24);
			this.headerProgress.TabIndex = 1;
			// 
			// accountProgress
			// 
			this.accountProgress.Location = new System.Drawing.Point(8, 16);
			this.accountProgress.Maximum = 10;
			this.accountProgress.Name = "accountProgress";
			this.accountProgress.Size = new System.Drawing.Size(184, 24);
			this.accountProgress.Step = 1;
			this.accountProgress.TabIndex = 0;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 498);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.selectedMessagePanel,
																						  this.totalMessagePanel,
																						  this.messagePanel});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(762, 22);
			this.statusBar1.TabIndex = 2;
			// 
			// selectedMessagePanel
			// 
			this.selectedMessagePanel.MinWidth = 120;
			this.selectedMessagePanel.Text = "Selected messages: 0";
			this.selectedMessagePanel.Width = 120;
			// 
			// totalMessagePanel
			// 
			this.totalMessagePanel.MinWidth = 120;
			this.totalMessagePanel.Text = "Total messages: 0";
			this.totalMessagePanel.Width = 120;
			// 
			// messagePanel
			// 
			this.messagePanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.messagePanel.Width = 506;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.fieldList);
			this.groupBox3.Location = new System.Drawing.Point(8, 256);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(744, 176);
			this.groupBox3.TabIndex = 3;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Fields";
			// 
			// fieldList
			// 
			this.fieldList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.fieldNameHeader,
																						this.fieldValueHeader});
			this.fieldList.FullRowSelect = true;
			this.fieldList.GridLines = true;
			this.fieldList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.fieldList.LabelWrap = false;
			this.fieldList.Location = new System.Drawing.Point(16, 16);
			this.fieldList.MultiSelect = false;
			this.fieldList.Name = "fieldList";
			this.fieldList.Size = new System.Drawing.Size(712, 152);
			this.fieldList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.fieldList.TabIndex = 0;
			this.fieldList.View = System.Windows.Forms.View.Details;
			// 
			// fieldNameHeader
			// 
			this.fieldNameHeader.Text = "Name";
			// 
			// fieldValueHeader
			// 
			this.fieldValueHeader.Text = "Value";
			// 
			// HeaderDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(762, 520);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Menu = this.headerDlgMenu;
			this.MinimizeBox = false;
			this.Name = "HeaderDialog";
			this.Text = "Message List";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.selectedMessagePanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.totalMessagePanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.messagePanel)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnCloseWindow(object sender, System.EventArgs e)
		{
			// Closing ends the modal loop; Mono leaves the owner disabled when a modal form is
			// disposed instead.
			this.Close();
		}

		/// <summary>
		/// Entry point of the worker thread made by StartReadHeaders.
		/// </summary>
		private void ReadHeaders() 
		{
			// One read at a time: a refresh or a delete during a read starts its own after it.
			lock (this.readLock)
				DoReadHeaders();
		}

		/// <summary>
		/// DoReadHeaders runs on a worker thread, so each change of the controls is run on the
		/// dialog's own thread; once the dialog's window is gone it is dropped.
		/// </summary>
		private void OnDialogThread(MethodInvoker change)
		{
			// Invoke waits until the change has run on the dialog's thread, so the worker's
			// updates take effect one at a time in the order they were sent.
			if (this.IsHandleCreated)
				this.Invoke(change);
		}

		/// <summary>
		/// Runs on the dialog's thread at the start of each read; the message table and the id
		/// counter restart from empty and 0.
		/// </summary>
		private void ClearMessages()
		{
			this.headerList.Items.Clear();
			this.messages = new Hashtable();
			this.nextMessageId = 0;
			SetTotalMessages(0);

			foreach (ColumnHeader ch in this.headerList.Columns)
			{
				// A width of -2 sizes each column to its header text while the list is empty.
				ch.Width = -2;
			}
		}

		private void AddMessage(MessageHeaders mh)
		{
			// Post-increment, so the first message after a clear gets key 0.
			this.messages[this.nextMessageId++] = mh;

			// Cell order must match the headerList column order: Subject, From, Size, Date,
			// Account, To. Sorting by size uses MessageSize, not this text.
			string[] text = {
								mh.GetValue("Subject"), 
								mh.GetValue("From"), 
								mh.GetValue("X-BogMail-Size"),
								mh.GetValue("X-BogMail-LocalDate"),
								mh.AccountName,
                                mh.GetValue("To")
							};

			ListViewItem lvItem = new ListViewItem(text);
			// The other handlers find the message's headers through Tag.
			lvItem.Tag = mh;

			this.headerList.Items.Add(lvItem);

			foreach (ColumnHeader ch in this.headerList.Columns)
			{
				// A width of -1 refits each column to its longest item after every add.
				ch.Width = -1;
			}

		}

		private void DoReadHeaders() 
		{
			// Clears the old rows before any account is contacted, so a refresh starts from an
			// empty list.
			OnDialogThread(new MethodInvoker(ClearMessages));
			MailAccount[] accounts = MailAccount.GetAccounts();
			int messageCount = 0;

			// With no accounts it shows an error and returns, leaving the progress bars as they
			// were.
			if (accounts.Length <= 0)
			{
				OnDialogThread(delegate { MessageBox.Show(this, "No accounts defined", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); });
				return;
			}

			OnDialogThread(delegate { SetAccountProgress(0, accounts.Length, "Read"); });

			for (int acct = 0; acct < accounts.Length; acct++)
			{
				POP3Connection con = null;

				try
				{
					Stream sock = accounts[acct].GetConnection();
					// con is set only after the connection exists, so if GetConnection throws, the
					// finally block has nothing to close but still counts the account.
					con = new POP3Connection(sock, accounts[acct].AccountName);
					con.VerifyConnection();

					POP3Connection.ResultType res = con.SendLogin(accounts[acct].UserName, accounts[acct].Password);
					if (res != POP3Connection.ResultType.Success)
					{
						OnDialogThread(delegate { MessageBox.Show(String.Format("Login Failure on account {0}", accounts[acct].AccountName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); });
						// This skips the rest of the account; the finally block still closes the
						// connection and counts the account.
						continue;
					}

					// Maps message id to size, as the casts below read it; a null table skips
					// straight to SendQuit.
					Hashtable messageList = con.GetMessageList();
					if (messageList != null) 
					{
						OnDialogThread(delegate { SetHeaderProgress(0, messageList.Keys.Count, accounts[acct].AccountName, "Read"); });
						IEnumerator e = messageList.Keys.GetEnumerator();
						int msgIndex = 0;
						while (e.MoveNext())
						{
							// The running total spans all accounts: 3 messages from the first and
							// 2 from the second show 5.
							messageCount++;
							OnDialogThread(delegate { SetTotalMessages(messageCount); });
							int messageId = (int) e.Current;
							int messageSize = (int) messageList[messageId];
							// Only the headers plus the number of preview lines set in Preferences
							// are fetched per message.
							MessageHeaders mh = con.GetHeaders(messageId, Preferences.GetInstance().PreviewLines);
							mh.AccountName = accounts[acct].AccountName;
							mh.MessageId = messageId;
							mh.MessageSize = messageSize;
							// mh is declared inside the loop and Invoke waits, so each call adds
							// that iteration's headers.
							OnDialogThread(delegate { this.AddMessage(mh); });
							msgIndex++;
							OnDialogThread(delegate { SetHeaderProgress(msgIndex, messageList.Keys.Count, accounts[acct].AccountName, "Read"); });
						}
					}

					con.SendQuit();
				}
				catch (Exception ex) 
				{
					// Any failure is shown and logged, and the loop goes on with the next account.
					OnDialogThread(delegate { MessageBox.Show(String.Format("Communications failure on account {0}:\n{1}", accounts[acct].AccountName, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); });
					ErrorLog.GetInstance().AddEntry(accounts[acct].AccountName, ex.Message);
				}
				finally 
				{
					if (con != null)
						con.Close();
					// Counts the account whether it succeeded, failed login or threw; after the
					// second of 3 accounts the label reads "Read 2 of 3 accounts".
					OnDialogThread(delegate { SetAccountProgress(acct+1, accounts.Length, "Read"); });
				}
			}
		}

		private void SetTotalMessages(int count)
		{
			this.totalMessagePanel.Text = String.Format("Total messages: {0}", count);
			// Select All and Select None are enabled only while the list holds at least one
			// message.
			this.selectAllItem.Enabled = count > 0;
			this.selectNoneItem.Enabled = count > 0;
		}

		private void SetAccountProgress(int count, int max, string operation)
		{
			// Maximum is set before Value because ProgressBar rejects a Value above the current
			// Maximum.
			this.accountProgress.Maximum = max;
			this.accountProgress.Value = count;
			// The operation comes first in the text: SetAccountProgress(1, 3, "Deleted from")
			// gives "Deleted from 1 of 3 accounts".
			this.accountLabel.Text = String.Format("{2} {0} of {1} accounts", count, max, operation);
		}

		private void SetHeaderProgress(int count, int max, string name, string operation)
		{
			this.headerProgress.Maximum = max;
			this.headerProgress.Value = count;
			// For example, count 4, max 10, operation "Read" gives "Read 4 of 10 messages from "
			// followed by the account name.
			this.headerLabel.Text = String.Format("{3} {0} of {1} messages from {2}", count, max, name, operation);
		}

		private void StartReadHeaders()
		{
			// Each call makes a new thread; while one read holds readLock, the others wait for it.
			Thread t = new Thread(new ThreadStart(this.ReadHeaders));
			// A read that waits for the dialog's thread does not keep the program from ending.
			t.IsBackground = true;
			t.Start();
		}

		private void OnColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SortMode previousMode = this.sortingMode;

			// Index is the position in the Columns collection set in InitializeComponent, so the
			// mapping follows that order even after the user drags columns.
			switch (headerList.Columns[e.Column].Index)
			{
				case 0:
					this.sortingMode = SortMode.SubjectSort;
					break;
				case 1:
					this.sortingMode = SortMode.FromSort;
					break;
				case 2:
					this.sortingMode = SortMode.SizeSort;
					break;
				case 3:
					this.sortingMode = SortMode.DateSort;
					break;
				case 4:
					this.sortingMode = SortMode.AccountSort;
					break;
                case 5:
                    this.sortingMode = SortMode.ToSort;
                    break;
				default:
					MessageBox.Show("Which column was that?");
					break;
			}

			// Clicking the same column again flips the direction, so two clicks on Size give
			// descending; a different column always starts ascending.
			if (previousMode == this.sortingMode)
			{
				this.ascending = !this.ascending;
			}
			else 
			{
				this.ascending = true;
			}
			// Re-sorts all rows with the new mode through Compare.
			this.headerList.Sort();
		}

		public int CompareHeaders(MessageHeaders x, MessageHeaders y) 
		{
			int ret = 0;

			// Modes without a case here, DateSort included, leave ret at 0, so DateCompare
			// decides.
			switch (this.sortingMode)
			{
				case SortMode.SubjectSort:
					ret = x.GetValue("Subject").CompareTo(y.GetValue("Subject"));
					break;
				case SortMode.FromSort:
					ret = x.GetValue("From").CompareTo(y.GetValue("From"));
					break;
				case SortMode.SizeSort:
					// Negative when x is smaller, so ascending puts small messages first.
					ret = x.MessageSize - y.MessageSize;
					break;
				case SortMode.AccountSort:
					ret = x.AccountName.CompareTo(y.AccountName);
					break;
                case SortMode.ToSort:
                    ret = x.GetValue("To").CompareTo(y.GetValue("To"));
                    break;
			}
			// Ties are broken by date, then by subject, whatever the mode.
			if (ret == 0) 
			{
				ret = x.DateCompare(y);
			}
			if (ret == 0) 
			{
				ret = x.GetValue("Subject").CompareTo(y.GetValue("Subject"));
			}
			return ret;
		}

		public int Compare(object x, object y)
		{
			// Both arguments are ListViewItems whose Tag holds MessageHeaders. For descending
			// order the result is negated rather than the arguments swapped.
			int ret = CompareHeaders((MessageHeaders) (((ListViewItem)x).Tag), (MessageHeaders) (((ListViewItem)y).Tag));
			if (!this.ascending)
				return -ret;
			return ret;
		}

		private void PopulateFieldList()
		{
			// Needs at least one selected item; OnSelectionChange calls this only then.
			MessageHeaders mh = (MessageHeaders) this.headerList.SelectedItems[0].Tag;
			foreach (string key in mh.GetKeys()) 
			{
				bool identical = true;
				// A key is kept only if every other selected message has it with an equal value;
				// string != compares content in C#.
				for (int i = 1; i < this.headerList.SelectedItems.Count; i++) 
				{
					MessageHeaders mh2 = (MessageHeaders) this.headerList.SelectedItems[i].Tag;
					if (!mh2.HasValue(key) || mh2.GetValue(key) != mh.GetValue(key))
					{
						identical = false;
						break;
					}

				}
				if (identical)
				{
					string[] text = {
										key,
										mh.GetValue(key).Replace("\n", " ")
									};
					ListViewItem lvItem = new ListViewItem(text);
					this.fieldList.Items.Add(lvItem);
				}
			}

			foreach (ColumnHeader ch in this.fieldList.Columns)
			{
				ch.Width = -1;
			}
		}

		private void ClearFieldList()
		{
			this.fieldList.Items.Clear();
			foreach (ColumnHeader ch in this.fieldList.Columns)
			{
				ch.Width = -2;
			}
		}

		/// <summary>
		/// Updates the menus, the counts and the field pane. Preview needs exactly one selection;
		/// delete and copy need at least one.
		/// </summary>
		private void OnSelectionChange(object sender, System.EventArgs e)
		{
			bool selected = this.headerList.SelectedItems.Count > 0;
            this.selectedMessagePanel.Text = String.Format("Selected messages: {0}", this.headerList.SelectedItems.Count);
			this.menuDelete.Enabled = selected;
			this.popupDelete.Enabled = selected;
			this.copyMenuItem.Enabled = selected;
			this.copyPopupItem.Enabled = selected;
            this.previewPopupItem.Enabled = headerList.SelectedItems.Count == 1;
            this.previewMenuItem.Enabled = headerList.SelectedItems.Count == 1;
			// The field pane is emptied first, so it never keeps rows from an earlier selection.
			ClearFieldList();
			if (this.headerList.SelectedItems.Count >= 1) 
			{
				PopulateFieldList();
			}
			if (this.headerList.SelectedItems.Count > 1) 
				this.messagePanel.Text = "Only headers identical in all selected messages are displayed";
            else if (this.headerList.SelectedItems.Count == 1)
                this.messagePanel.Text = "Double-click selected item to preview content";
            else
                this.messagePanel.Text = "";

		}

		/// <summary>
		/// Runs on the dialog's own thread, so it sets the controls directly. Exceptions go back to
		/// OnDeleteMessages, which logs them.
		/// </summary>
		private void DeleteMailItems(string accountName, ArrayList ids)
		{
			SetHeaderProgress(0, ids.Count, accountName, "Deleted");

			MailAccount acct = new MailAccount(accountName);
			// If the account is not found in the registry, no connection is made for it.
			if (!acct.ExistsInRegistry()) 
			{
				MessageBox.Show(String.Format("Account {0} is invalid", accountName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Stream sock = acct.GetConnection();
			POP3Connection con = new POP3Connection(sock, accountName);
			try
			{
				con.VerifyConnection();

				POP3Connection.ResultType res = con.SendLogin(acct.UserName, acct.Password);
				if (res != POP3Connection.ResultType.Success)
				{
					MessageBox.Show(String.Format("Login Failure on account {0}", acct.AccountName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				int count = 0;
				// Stops at the first delete that is refused, so the progress bar shows how many
				// went through.
				foreach (int id in ids)
				{
					res = con.SendDelete(id);
					if (res != POP3Connection.ResultType.Success)
						break;
					count++;
					SetHeaderProgress(count, ids.Count, accountName, "Deleted");
				}

				con.SendQuit();
			}
			finally
			{
				con.Close();
			}
		}

		private void OnDeleteMessages(object sender, System.EventArgs e)
		{
			// Does nothing with no selection, which also covers the Del shortcut on an empty list.
			if (this.headerList.SelectedItems.Count <= 0)
				return;

			string message;
			if (this.headerList.SelectedItems.Count == 1) 
			{
				message = "Are you sure that you want to delete this message?\nThis operation cannot be undone";
			} 
			else 
			{
				message = String.Format("Are you sure that you want to delete these {0} messages?\nThis operation cannot be undone", this.headerList.SelectedItems.Count);
			}

			DialogResult res = MessageBox.Show(message, "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (res != DialogResult.Yes)
				return;

			this.ClearFieldList();

			// build hashtable

			Hashtable acctSet = new Hashtable();
			// Groups ids by account, one connection per account: ids 3 and 7 from A and 2 from B
			// give A: [3, 7] and B: [2].
			foreach (ListViewItem lvItem in this.headerList.SelectedItems)
			{
				MessageHeaders mh = (MessageHeaders) lvItem.Tag;
				if (!acctSet.Contains(mh.AccountName))
					acctSet.Add(mh.AccountName, new ArrayList());
				((ArrayList)acctSet[mh.AccountName]).Add(mh.MessageId);
			}

			SetAccountProgress(0, acctSet.Keys.Count, "Deleted from");
			int acctCount = 0;
			foreach (string acctName in acctSet.Keys)
			{
				ArrayList messageIds = (ArrayList) acctSet[acctName];
				
				try
				{
					DeleteMailItems(acctName, messageIds);
				}
				catch (Exception ex) 
				{
					// A failure on one account is logged with its full exception text, and the
					// other accounts are still processed.
					ErrorLog.GetInstance().AddEntry(acctName, ex.ToString());
				}
				acctCount++;
				SetAccountProgress(acctCount, acctSet.Keys.Count, "Deleted from");
			}
			// Waits half a second on the dialog's thread, then starts a read that clears the list
			// and rebuilds it from the servers.
			System.Threading.Thread.Sleep(500);
			this.StartReadHeaders();
		}

		private void OnRefreshList(object sender, System.EventArgs e)
		{
			this.StartReadHeaders();
		}

		private void OnSelectAll(object sender, System.EventArgs e)
		{
			// Selecting each item fires the selection-change handling, which refreshes the menus
			// and the field pane.
			foreach (ListViewItem lvItem in this.headerList.Items)
			{
				lvItem.Selected = true;
			}
		}

		private void OnSelectNone(object sender, System.EventArgs e)
		{
			foreach (ListViewItem lvItem in this.headerList.Items)
			{
				lvItem.Selected = false;
			}
		}

		private void OnCopyHeaders(object sender, System.EventArgs e)
		{
			if (this.headerList.SelectedItems.Count < 1)
				return;
			StringBuilder headerCopy = new System.Text.StringBuilder();

			MessageHeaders first = (MessageHeaders) this.headerList.SelectedItems[0].Tag;

			// The keys are sorted, so the copied text lists headers alphabetically.
			ArrayList keys = new ArrayList(first.GetKeys());
			keys.Sort();

			foreach (string key in keys)
			{
				// X-BogMail keys are skipped; that prefix marks the size and local-date entries
				// shown in the list.
				if (key.StartsWith("X-BogMail"))
					continue;

				bool identical = true;
				for (int i = 1; i < this.headerList.SelectedItems.Count; i++) 
				{
					MessageHeaders mh2 = (MessageHeaders) this.headerList.SelectedItems[i].Tag;
					// Same rule as the field pane: only headers equal in all selected messages are
					// copied.
					if (!mh2.HasValue(key) || mh2.GetValue(key) != first.GetValue(key))
					{
						identical = false;
						break;
					}

				}
				if (identical)
				{
					headerCopy.Append(key);
					headerCopy.Append(": ");
					// Each newline becomes CRLF plus a tab, so "a\nb" is copied as "a\r\n\tb", a
					// folded continuation line.
					headerCopy.Append(first.GetValue(key).Replace("\n", "\r\n\t"));
					headerCopy.Append("\r\n");
					// Replaces the clipboard with the text built so far; true keeps the data after
					// the program exits.
					Clipboard.SetDataObject(headerCopy.ToString(), true);
				}

			}

		}

		private void OnPreview(object sender, System.EventArgs e)
		{
			// Preview works only with exactly one selected message, whether reached by menu, popup
			// or double-click.
			if (this.headerList.SelectedItems.Count != 1)
				return;
			PreviewWindow pw = new PreviewWindow((MessageHeaders)this.headerList.SelectedItems[0].Tag);
			// ShowDialog blocks until the preview closes; Dispose follows because a form shown
			// modally is not disposed when it closes.
			pw.ShowDialog();
			pw.Dispose();
		}

		private void OnHelp(object sender, System.EventArgs e)
		{
			HelpHelper.Launch(this, "headerlist.htm");
		}

	}
}

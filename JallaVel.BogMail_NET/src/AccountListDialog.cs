/*
 * Shows the stored mail accounts in a list and lets the user add, edit, delete or migrate them.
 * Each action reads or writes through MailAccount and then calls PopulateList to rebuild the whole
 * list, so the view never holds its own copy of account data. The selected row is turned back into
 * an account by its name alone. Menu items that act on a selection are enabled or shown only while
 * a row is selected.
 */
namespace JallaVel.BogMail_NET
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class AccountListDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader serverColumn;
		private System.Windows.Forms.ColumnHeader typeColumn;
		private System.Windows.Forms.ListView accountListView;
		private System.Windows.Forms.ContextMenu listMenu;
		private System.Windows.Forms.MenuItem addItem;
		private System.Windows.Forms.MenuItem editItem;
		private System.Windows.Forms.MenuItem deleteItem;
		private System.Windows.Forms.ColumnHeader userColumn;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem deleteSelectedItem;
		private System.Windows.Forms.MenuItem editSelectedItem;
		private System.Windows.Forms.MenuItem migrateItem;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem helpItem;
		private System.ComponentModel.Container components = null;

		public AccountListDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			PopulateList();
			// The Migrate menu item stays enabled only when GetOldAccount returns an account.
			if (MailAccount.GetOldAccount("Junk") == null)
			{
				migrateItem.Enabled=false;
			}
		}

		/// <summary>
		/// Rebuilds the rows from scratch on each call. Subitems are added in the same order as the
		/// column headers: server, user, then type. The list sorts ascending on the row text, which
		/// is the account name.
		/// </summary>
		private void PopulateList()
		{
			accountListView.Items.Clear();
			MailAccount[] accounts=MailAccount.GetAccounts();
			for (int i=0;i<accounts.Length;i++)
			{
				ListViewItem lvit=new ListViewItem(accounts[i].AccountName);
				lvit.SubItems.Add(accounts[i].ServerName);
				lvit.SubItems.Add(accounts[i].UserName);
				lvit.SubItems.Add(accounts[i].GetAccountTypeName());
				accountListView.Items.Add(lvit);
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.accountListView = new System.Windows.Forms.ListView();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.serverColumn = new System.Windows.Forms.ColumnHeader();
			this.userColumn = new System.Windows.Forms.ColumnHeader();
			this.typeColumn = new System.Windows.Forms.ColumnHeader();
			this.listMenu = new System.Windows.Forms.ContextMenu();
			this.addItem = new System.Windows.Forms.MenuItem();
			this.editItem = new System.Windows.Forms.MenuItem();
			this.deleteItem = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.editSelectedItem = new System.Windows.Forms.MenuItem();
			this.deleteSelectedItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.migrateItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.helpItem = new System.Windows.Forms.MenuItem();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.accountListView);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(544, 320);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Accounts";
			// 
			// accountListView
			// 
			this.accountListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							   this.nameColumnHeader,
																							   this.serverColumn,
																							   this.userColumn,
																							   this.typeColumn});
			this.accountListView.ContextMenu = this.listMenu;
			this.accountListView.FullRowSelect = true;
			this.accountListView.HideSelection = false;
			this.accountListView.LabelWrap = false;
			this.accountListView.Location = new System.Drawing.Point(8, 16);
			this.accountListView.MultiSelect = false;
			this.accountListView.Name = "accountListView";
			this.accountListView.Size = new System.Drawing.Size(528, 296);
			this.accountListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.accountListView.TabIndex = 0;
			this.accountListView.View = System.Windows.Forms.View.Details;
			this.accountListView.DoubleClick += new System.EventHandler(this.OnEditSelected);
			this.accountListView.SelectedIndexChanged += new System.EventHandler(this.SelectionChanged);
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "Account Name";
			this.nameColumnHeader.Width = 150;
			// 
			// serverColumn
			// 
			this.serverColumn.Text = "Server Name";
			this.serverColumn.Width = 120;
			// 
			// userColumn
			// 
			this.userColumn.Text = "User Name";
			this.userColumn.Width = 120;
			// 
			// typeColumn
			// 
			this.typeColumn.Text = "Account Type";
			this.typeColumn.Width = 134;
			// 
			// listMenu
			// 
			this.listMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.addItem,
																					  this.editItem,
																					  this.deleteItem});
			// 
			// addItem
			// 
			this.addItem.Index = 0;
			this.addItem.Text = "&Add Account...";
			this.addItem.Click += new System.EventHandler(this.OnAddAccount);
			// 
			// editItem
			// 
			this.editItem.Index = 1;
			this.editItem.Text = "&Edit Account...";
			this.editItem.Visible = false;
			this.editItem.Click += new System.EventHandler(this.OnEditSelected);
			// 
			// deleteItem
			// 
			this.deleteItem.Index = 2;
			this.deleteItem.Text = "&Delete Account...";
			this.deleteItem.Visible = false;
			this.deleteItem.Click += new System.EventHandler(this.OnDeleteSelected);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem6,
																					   this.menuItem1,
																					   this.menuItem3});
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 0;
			this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem4});
			this.menuItem6.Text = "&Window";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 0;
			this.menuItem4.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
			this.menuItem4.Text = "&Close";
			this.menuItem4.Click += new System.EventHandler(this.OnCloseWindow);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem2,
																					   this.editSelectedItem,
																					   this.deleteSelectedItem,
																					   this.menuItem5,
																					   this.migrateItem});
			this.menuItem1.Text = "&Account";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuItem2.Text = "&Add New...";
			this.menuItem2.Click += new System.EventHandler(this.OnAddAccount);
			// 
			// editSelectedItem
			// 
			this.editSelectedItem.Enabled = false;
			this.editSelectedItem.Index = 1;
			this.editSelectedItem.Text = "&Edit Selected...";
			this.editSelectedItem.Click += new System.EventHandler(this.OnEditSelected);
			// 
			// deleteSelectedItem
			// 
			this.deleteSelectedItem.Enabled = false;
			this.deleteSelectedItem.Index = 2;
			this.deleteSelectedItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.deleteSelectedItem.Text = "&Delete Selected...";
			this.deleteSelectedItem.Click += new System.EventHandler(this.OnDeleteSelected);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 3;
			this.menuItem5.Text = "-";
			// 
			// migrateItem
			// 
			this.migrateItem.Index = 4;
			this.migrateItem.Text = "&Migrate BogMail v1 Account";
			this.migrateItem.Click += new System.EventHandler(this.MigrateOldAccount);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.helpItem});
			this.menuItem3.Text = "&Help";
			// 
			// helpItem
			// 
			this.helpItem.Index = 0;
			this.helpItem.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.helpItem.Text = "&Help";
			this.helpItem.Click += new System.EventHandler(this.OnHelp);
			// 
			// AccountListDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(560, 336);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "AccountListDialog";
			this.ShowInTaskbar = false;
			this.Text = "Mail Accounts";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void OnAddAccount(object sender, System.EventArgs e)
		{
			AccountPropertiesForm propForm=new AccountPropertiesForm();
			propForm.Text="Add Mail Account";
			propForm.ValidateDuplication=true;
			propForm.ShowDialog();
			// A cancelled form writes nothing and leaves the list unchanged.
			if (propForm.DialogResult==DialogResult.Cancel) return;
			
			MailAccount account=propForm.Account;
			try
			{
				account.Write();
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,
					String.Format("Failed to add account {0} to registry: {1}",account.AccountName,ex.Message),
					"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// Runs even after a failed write, so the list shows what was actually stored.
			PopulateList();
		}

		/// <summary>
		/// Returns null unless exactly one row is selected and an account with that row's name
		/// still exists. The account is built fresh from the name, not taken from the list.
		/// </summary>
		private MailAccount GetSelectedAccount()
		{
			ICollection selCol=accountListView.SelectedItems;
			if (selCol.Count==1)
			{
				IEnumerator e=selCol.GetEnumerator();
				e.MoveNext();
				string selAccName=((ListViewItem)e.Current).Text;
				MailAccount account=new MailAccount(selAccName);
				if (account.ExistsInRegistry()) return account;
			}
			return null;
		}

		private void OnEditSelected(object sender, System.EventArgs e)
		{
			MailAccount curAccount=GetSelectedAccount();
			if (curAccount == null) return;

			AccountPropertiesForm propForm=new AccountPropertiesForm();
			propForm.Text="Modify Mail Account";
			bool retry=true;
			// The loop reopens the form only when the user declines to overwrite another existing
			// account. Cancel in the form returns without refreshing the list.
			while (retry)
			{
				propForm.Account=curAccount;
				propForm.ShowDialog();
				if (propForm.DialogResult==DialogResult.Cancel) return;

				MailAccount newAccount=propForm.Account;
				// The overwrite prompt appears only when the name changed. Saving under the
				// account's own name never asks.
				if ((newAccount.AccountName!=curAccount.AccountName)&&
					 newAccount.ExistsInRegistry())
				{
					DialogResult confResult=MessageBox.Show(this,
						String.Format("Account {0} already exists, overwrite?",newAccount.AccountName),
						"Confirm",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning);
					if (confResult==DialogResult.Cancel) continue;
				}

				// This is cleared before the write, so a failed write shows an error and ends the
				// loop instead of reopening the form.
				retry=false;
				try
				{
					// The new entry is written before the old one is erased, so a failed write keeps
					// the account. A rename leaves nothing under the old name; a name that differs
					// only in case is the same registry key, which the write has just updated.
					newAccount.Write();
					if (String.Compare(newAccount.AccountName, curAccount.AccountName, true) != 0)
						curAccount.Erase();
				}
				catch(Exception ex)
				{
					MessageBox.Show(this,
						String.Format("Failed to update account {0} to registry: {1}",curAccount.AccountName,ex.Message),
						"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}

			PopulateList();
		}

		/// <summary>
		/// Main-menu items are enabled or disabled, while context-menu items are shown or hidden.
		/// Add stays available in both menus.
		/// </summary>
		private void EnableSelectionOps(bool selected)
		{
			editSelectedItem.Enabled=selected;
			deleteSelectedItem.Enabled=selected;
			editItem.Visible=selected;
			deleteItem.Visible=selected;
		}

		private void SelectionChanged(object sender, System.EventArgs e)
		{
			// MultiSelect is off, so the count is only 0 or 1.
			EnableSelectionOps(accountListView.SelectedItems.Count!=0);
		}

		private void OnDeleteSelected(object sender, System.EventArgs e)
		{
			MailAccount curAccount=GetSelectedAccount();
			if (curAccount != null)
			{
				DialogResult confResult=MessageBox.Show(this,
					String.Format("Delete account {0}?\nThis operation cannot be undone.",curAccount.AccountName),
					"Confirm",MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
				if (confResult==DialogResult.Yes)
				{
					try
					{
						curAccount.Erase();
					}
					catch(Exception ex)
					{
						MessageBox.Show(this,
							String.Format("Failed to delete account:\n{0}",ex.Message),
							"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
					// The list is refreshed whether or not the erase failed.
					PopulateList();
				}
			}
		}

		private void MigrateOldAccount(object sender, System.EventArgs e)
		{
			/** Get the old account */
			MailAccount acct=MailAccount.GetOldAccount("Old BogMail Account");
			if (acct==null)
			{
				MessageBox.Show(this,"No old account information to migrate","Migration Failed",MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}
			/** Change the account name to Old BogMail Account n until we get an account name that doesn't exist */
			int nextVal;
			// The condition is tested before the first rename, so a free original name is kept as
			// is. If "Old BogMail Account" exists, the next tries are "Old BogMail Account 2",
			// then 3, and so on until a name is free.
			for (nextVal=2;acct.ExistsInRegistry();nextVal++)
			{
				acct.AccountName=String.Format("Old BogMail Account {0}",nextVal);
			}
			/** Write out the migrated account and then offer to remove the old one */
			try
			{
				acct.Write();
				PopulateList();
				// The old account is offered for removal only after the migrated copy was written.
				// The default button is No.
				DialogResult dr=MessageBox.Show(this,"Do you wish to erase the old BogMail v1 account?",
					"Question",
					MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
				if (dr==DialogResult.Yes)
				{
					try
					{
						MailAccount.RemoveOldAccount();
					}
					catch (Exception)
					{
						// A failed removal is only logged, and the migration still counts as done.
						ErrorLog.GetInstance().AddEntry("BogMail v1 Account","Failed to delete from registry");
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this,
					String.Format("Failed to add account {0} to registry: {1}",acct.AccountName,ex.Message),
					"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}			
		}

		private void OnCloseWindow(object sender, System.EventArgs e)
		{
			// Closing ends the modal loop; Mono leaves the owner disabled when a modal form is
			// disposed instead.
			Close();
		}

		private void OnHelp(object sender, System.EventArgs e)
		{
			// Opens the help page for this dialog, passing the form as owner.
			HelpHelper.Launch(this,"accounts.htm");
		}
	}
}

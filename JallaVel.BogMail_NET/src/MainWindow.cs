/*
 * Polls every configured POP3 account on a timer, adds up their message counts and reports the
 * result through the tray icon, while this form stays hidden until the user asks for it. Main
 * holds a named mutex so that only one process polls. A later launch instead broadcasts a
 * registered window message, and the first instance's WndProc turns that message into showing the
 * window. The constructor wires up the tray, preference and error-log events, runs a first check
 * and starts the timer. mailCounter carries the previous total between checks so that DoCheckMail
 * can tell new mail from old. Closing the window only hides it; the process ends through
 * Application.Exit, and the ThreadExit handler then disposes the form and removes the tray icon.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace JallaVel.BogMail_NET {
	/// <summary>
	/// Summary description for MainWindow.
	/// </summary>
	public class MainWindow : System.Windows.Forms.Form {
		/// <summary>
		/// Set by the constructor, so TheInstance returns the last window built and is null before
		/// any window exists.
		/// </summary>
		private static MainWindow theInstance = null;
		// controls
		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.LinkLabel bogZoneLabel;
		private System.Windows.Forms.ContextMenu iconContextMenu;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem showMenuItem;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel operationalState;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem prefsItem;
		private System.Windows.Forms.MenuItem accountsItem;
		private System.Windows.Forms.MenuItem readMailItemPopup;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.Label versionLabel;
		private System.Timers.Timer checkMailTimer;
		private System.Windows.Forms.StatusBarPanel intervalPanel;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.StatusBarPanel errorPanel;
		private System.Windows.Forms.MenuItem helpMenu;
		private System.Windows.Forms.MenuItem contentsItem;
		private System.Windows.Forms.MenuItem indexItem;
		private System.Windows.Forms.MenuItem searchItem;
		// fields
		private int mailCounter = 0;

		/// <summary>
		/// WndProc watches for these messages so it can turn a close request into a hide.
		/// </summary>
		private const int WM_SYSCOMMAND  = 0x112;
		private const int SC_CLOSE       = 0xf060;	// press close
		private const int WM_CLOSE       = 0x10;
		/// <summary>
		/// Mirrors Visible so that ToggleShow knows which way to flip.
		/// </summary>
		private bool isVisible = false;

		/// <summary>
		/// iWillBeTheOne is true only in the process that created the mutex, which is the first
		/// instance.
		/// </summary>
		private static System.Threading.Mutex singleInstance;
		private static bool iWillBeTheOne;

		public static MainWindow TheInstance {
			get {
				return theInstance;
			}
		}

		/// <summary>
		/// RegisterWindowMessage gives the same id to every process that registers the same string,
		/// so a second instance can signal the first one.
		/// </summary>
		private static uint theOneMessage;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		public MainWindow()	{
			theInstance = this;
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// The icon in the system tray is the important thing, and we're not doing anything
			// more than just displaying info, so we don't care about setting Parent/Child over
			// the controls here.
			BogMailTray tray = BogMailTray.GetInstance();
			tray.SetInitialState( );
			tray.SetMenu( iconContextMenu );
			tray.Clickers += new EventHandler( ToggleShow );
	
			System.Windows.Forms.Application.ThreadExit +=  new EventHandler( OnThreadExit );

			ApplyVersionInformation();

			Preferences prefs = Preferences.GetInstance();
			// CheckInterval is in minutes and the timer counts milliseconds, so 5 minutes becomes
			// 300000. Timer.Interval throws on a value of zero or less.
			checkMailTimer.Interval = 60000 * prefs.CheckInterval;
			// Later preference changes reset the interval through OnPreferencesChanged.
			prefs.OnPreferenceChange += new EventHandler(OnPreferencesChanged);

			intervalPanel.Text = String.Format("Checking mail every {0} minutes", prefs.CheckInterval);

			// register our error handler for changes in the error log state
			ErrorLog.GetInstance().ErrorsChanged += new ErrorLog.ErrorEvent(OnErrorsChanged);
			
			// do our initial poll of the mail server....
			CheckMail();
			checkMailTimer.Start();
		}

		private void ApplyVersionInformation() {
			// Each number is padded to two digits, so 1, 0, 0 with an empty suffix gives "Version
			// 01.00.00" followed by the bracketed date.
			versionLabel.Text = String.Format("Version {0:00}.{1:00}.{2:00}{3} ({4})", 1, 0, 0, "", "2004-02-05");
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are disposed only on an explicit Dispose, but the tray icon is removed on
			// both paths.
			if( disposing ) {
				if(components != null) 	{
					components.Dispose();
				}
			}

			// remove the controls from the SystemTray ASAP, since we're dead....
			BogMailTray.GetInstance().Remove();
			
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainWindow));
			TitleLabel = new System.Windows.Forms.Label();
			groupBox1 = new System.Windows.Forms.GroupBox();
			versionLabel = new System.Windows.Forms.Label();
			bogZoneLabel = new System.Windows.Forms.LinkLabel();
			iconContextMenu = new System.Windows.Forms.ContextMenu();
			showMenuItem = new System.Windows.Forms.MenuItem();
			menuItem2 = new System.Windows.Forms.MenuItem();
			menuItem3 = new System.Windows.Forms.MenuItem();
			readMailItemPopup = new System.Windows.Forms.MenuItem();
			menuItem15 = new System.Windows.Forms.MenuItem();
			menuItem4 = new System.Windows.Forms.MenuItem();
			label2 = new System.Windows.Forms.Label();
			statusBar1 = new System.Windows.Forms.StatusBar();
			operationalState = new System.Windows.Forms.StatusBarPanel();
			intervalPanel = new System.Windows.Forms.StatusBarPanel();
			errorPanel = new System.Windows.Forms.StatusBarPanel();
			mainMenu = new System.Windows.Forms.MainMenu();
			menuItem1 = new System.Windows.Forms.MenuItem();
			menuItem8 = new System.Windows.Forms.MenuItem();
			menuItem9 = new System.Windows.Forms.MenuItem();
			menuItem5 = new System.Windows.Forms.MenuItem();
			menuItem11 = new System.Windows.Forms.MenuItem();
			menuItem12 = new System.Windows.Forms.MenuItem();
			menuItem13 = new System.Windows.Forms.MenuItem();
			menuItem14 = new System.Windows.Forms.MenuItem();
			menuItem10 = new System.Windows.Forms.MenuItem();
			prefsItem = new System.Windows.Forms.MenuItem();
			accountsItem = new System.Windows.Forms.MenuItem();
			menuItem6 = new System.Windows.Forms.MenuItem();
			menuItem7 = new System.Windows.Forms.MenuItem();
			helpMenu = new System.Windows.Forms.MenuItem();
			contentsItem = new System.Windows.Forms.MenuItem();
			checkMailTimer = new System.Timers.Timer();
			indexItem = new System.Windows.Forms.MenuItem();
			searchItem = new System.Windows.Forms.MenuItem();
			groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(operationalState)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(intervalPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(errorPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(checkMailTimer)).BeginInit();
			SuspendLayout();
			// 
			// TitleLabel
			// 
			this.TitleLabel.Font = new System.Drawing.Font("Arial Black", 24F, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TitleLabel.Location = new System.Drawing.Point(16, 16);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new System.Drawing.Size(464, 48);
			this.TitleLabel.TabIndex = 0;
			this.TitleLabel.Text = "BogMail for .NET";
			this.TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.versionLabel);
			this.groupBox1.Controls.Add(this.bogZoneLabel);
			this.groupBox1.Controls.Add(this.TitleLabel);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(488, 128);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Application Information";
			// 
			// versionLabel
			// 
			this.versionLabel.Location = new System.Drawing.Point(16, 64);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(464, 32);
			this.versionLabel.TabIndex = 3;
			this.versionLabel.Text = "Version x.xx (nnnn-nn-nn)";
			this.versionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// bogZoneLabel
			// 
			this.bogZoneLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bogZoneLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.bogZoneLabel.Location = new System.Drawing.Point(16, 96);
			this.bogZoneLabel.Name = "bogZoneLabel";
			this.bogZoneLabel.Size = new System.Drawing.Size(464, 24);
			this.bogZoneLabel.TabIndex = 2;
			this.bogZoneLabel.TabStop = true;
			this.bogZoneLabel.Text = "(C) 2003 The QuabeRa Zone";
			this.bogZoneLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.bogZoneLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.GoToQuaberaZone);
			// 
			// iconContextMenu
			// 
			this.iconContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.showMenuItem,
																							 this.menuItem2,
																							 this.menuItem3,
																							 this.readMailItemPopup,
																							 this.menuItem15,
																							 this.menuItem4});
			// 
			// showMenuItem
			// 
			this.showMenuItem.DefaultItem = true;
			this.showMenuItem.Index = 0;
			this.showMenuItem.Text = "&Show Main Window...";
			this.showMenuItem.Click += new System.EventHandler(this.ToggleShow);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "&Check Mail Now";
			this.menuItem2.Click += new System.EventHandler(this.CheckMailNow);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "&List Messages...";
			this.menuItem3.Click += new System.EventHandler(this.OnListMessages);
			// 
			// readMailItemPopup
			// 
			this.readMailItemPopup.Index = 3;
			this.readMailItemPopup.Text = "&Read Mail";
			this.readMailItemPopup.Click += new System.EventHandler(this.OnReadMail);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 4;
			this.menuItem15.Text = "-";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 5;
			this.menuItem4.Text = "E&xit";
			this.menuItem4.Click += new System.EventHandler(this.OnExit);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 144);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(488, 32);
			this.label2.TabIndex = 2;
			this.label2.Text = "Clicking the [X] icon in the top-right of the window will minimise this window to" +
				" the system tray";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 178);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.operationalState,
																						  this.intervalPanel,
																						  this.errorPanel});
			this.statusBar1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(506, 22);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 3;
			// 
			// operationalState
			// 
			this.operationalState.Text = "Ready";
			this.operationalState.ToolTipText = "Operational state of the application";
			// 
			// intervalPanel
			// 
			this.intervalPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.intervalPanel.ToolTipText = "Frequency with which your mail is checked";
			this.intervalPanel.Width = 306;
			// 
			// errorPanel
			// 
			this.errorPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.errorPanel.MinWidth = 100;
			this.errorPanel.ToolTipText = "Number of application errors detected.  See Tools->Error Log... for details";
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItem1,
																					 this.menuItem11,
																					 this.menuItem10,
																					 this.helpMenu});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem8,
																					   this.menuItem9,
																					   this.menuItem5});
			this.menuItem1.Text = "&File";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 0;
			this.menuItem8.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
			this.menuItem8.Text = "&Minimise to System Tray";
			this.menuItem8.Click += new System.EventHandler(this.ToggleShow);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.Text = "-";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuItem5.Text = "E&xit";
			this.menuItem5.Click += new System.EventHandler(this.OnExit);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 1;
			this.menuItem11.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuItem12,
																						this.menuItem13,
																						this.menuItem14});
			this.menuItem11.Text = "&Mail";
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 0;
			this.menuItem12.Text = "&Check Mail Now";
			this.menuItem12.Click += new System.EventHandler(this.CheckMailNow);
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 1;
			this.menuItem13.Text = "&Read Mail";
			this.menuItem13.Click += new System.EventHandler(this.OnReadMail);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 2;
			this.menuItem14.Text = "&List Messages...";
			this.menuItem14.Click += new System.EventHandler(this.OnListMessages);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 2;
			this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.prefsItem,
																					   this.accountsItem,
																					   this.menuItem6,
																					   this.menuItem7});
			this.menuItem10.Text = "&Tools";
			// 
			// prefsItem
			// 
			this.prefsItem.Index = 0;
			this.prefsItem.Text = "&Preferences...";
			this.prefsItem.Click += new System.EventHandler(this.OnPreferences);
			// 
			// accountsItem
			// 
			this.accountsItem.Index = 1;
			this.accountsItem.Text = "Mail &Accounts...";
			this.accountsItem.Click += new System.EventHandler(this.OnAccountsItem);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 2;
			this.menuItem6.Text = "-";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 3;
			this.menuItem7.Text = "&Error Log...";
			this.menuItem7.Click += new System.EventHandler(this.OnErrorLog);
			// 
			// helpMenu
			// 
			this.helpMenu.Index = 3;
			this.helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.contentsItem,
																					 this.indexItem,
																					 this.searchItem});
			this.helpMenu.Text = "&Help";
			// 
			// contentsItem
			// 
			this.contentsItem.Index = 0;
			this.contentsItem.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.contentsItem.Text = "&Contents...";
			this.contentsItem.Click += new System.EventHandler(this.OnHelp);
			// 
			// checkMailTimer
			// 
			this.checkMailTimer.Interval = 360000;
			this.checkMailTimer.SynchronizingObject = this;
			this.checkMailTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.checkMailTimer_Elapsed);
			// 
			// indexItem
			// 
			this.indexItem.Index = 1;
			this.indexItem.Text = "&Index...";
			this.indexItem.Click += new System.EventHandler(this.OnHelpIndex);
			// 
			// searchItem
			// 
			this.searchItem.Index = 2;
			this.searchItem.Text = "&Search...";
			this.searchItem.Click += new System.EventHandler(this.OnHelpSearch);
			// 
			// MainWindow
			// 
			this.AccessibleDescription = "BogMail Main Window";
			this.AccessibleName = "BogMail Main Window";
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 200);
			this.ContextMenu = this.iconContextMenu;
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "MainWindow";
			this.Text = "BogMail for .NET";
			groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(operationalState)).EndInit();
			((System.ComponentModel.ISupportInitialize)(intervalPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(errorPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(checkMailTimer)).EndInit();
			ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		/// <param Name="args"></param>
		[STAThread]
		static void Main(String[] args) {
			// The message is registered before the mutex check because both branches need its id.
			theOneMessage = Win32.RegisterWindowMessage( "BogMailOpener" );

			// This is one of the few uses of a mutex that I can come up with in .NET....
			singleInstance = new Mutex( true, "BogMailInstance", out iWillBeTheOne );
			if( iWillBeTheOne ) {
				MainWindow mw = new MainWindow( );

				// should force server initialisation..
				mw.SetVisible(true);
				// Showing the form creates its window handle, so WndProc can receive the broadcast
				// while the window is hidden; hiding it again leaves the menu item reading "Show".
				mw.SetVisible(false);

				// This runs a message loop with no main form, so closing the window does not end
				// it; only Application.Exit does.
				Application.Run();	// wait for requests
			} else {
				// Tell the first instance to open up it's window (0xffff is HWND_BROADCAST).
				Win32.PostMessage( 0xffff, theOneMessage, 0, 0 );
			}
			// Each instance reaches this line, the first one only after its loop has ended.
			singleInstance.Close();
		}

		/// <summary>
		/// Returns another process with this process's name when this assembly's path, with forward
		/// slashes turned into backslashes, equals the current process's main module file name;
		/// otherwise it returns null.
		/// </summary>
		private static System.Diagnostics.Process RunningInstance() {
			Process current = Process.GetCurrentProcess();
			Process []processes = Process.GetProcessesByName(current.ProcessName);

			foreach( Process process in processes ) {
				if( process.Id != current.Id ) {
					if( Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == current.MainModule.FileName ) {
						return process;
					}
				}
			}
			return null;
		}

		protected override void WndProc( ref Message m ) {
			// The close button only hides the window, so the process keeps polling from the tray;
			// leaving goes through OnExit instead. Mono follows SC_CLOSE with a WM_CLOSE of its own.
			if( ( m.Msg == WM_SYSCOMMAND && ( (int)m.WParam ) == SC_CLOSE ) || m.Msg == WM_CLOSE ) {
				this.SetVisible(false);
			} else {
				// A second launch posts this message, which brings the hidden window back into
				// view.
				if( (UInt32) ( m.Msg ) == theOneMessage ) {
					this.SetVisible(true);
				} else {
					base.WndProc(ref m);
				}
			}
		}

		private void OnExit(object sender, System.EventArgs e) {
			Application.Exit();
		}

		/// <summary>
		/// Sets Visible and isVisible together so they stay in step, and flips the text of the
		/// tray's default menu item between Show and Hide.
		/// </summary>
		private void SetVisible(bool visible) {
			this.Visible = visible;
			isVisible = visible;

			if( visible ) {
				Show();
			}

			// Keep the state of the context menus up to date
			showMenuItem.Text = String.Format( "{0} Main Window...", (visible ? "Hide" : "Show" ) );			
		}

		private void ShowWindow(object sender, EventArgs e) {
			this.SetVisible(true);
		}

		/// <summary>
		/// Used by tray clicks, the tray's Show/Hide item and File &gt; Minimise.
		/// </summary>
		private void ToggleShow(object sender, EventArgs e) {
			this.SetVisible(!isVisible);
		}
	
		/// <summary>
		/// ThreadExit fires as the UI thread leaves its message loop, so the tray icon is removed
		/// on the way out.
		/// </summary>
		private void OnThreadExit(object sender, EventArgs e) {
			Dispose();
		}

		#region OnClick handlers
		private void GoToQuaberaZone(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			HelpHelper.OpenInBrowser("http://www.softzone.example/");
		}
		private void OnAccountsItem(object sender, System.EventArgs e) {
			AccountListDialog accounts = new AccountListDialog();
			accounts.ShowDialog(this);
		}
		/// <summary>
		/// A count of 0 clears the panel; a count of 3 shows "3 Errors!!!". Off the UI thread,
		/// BeginInvoke queues this same method with the same count.
		/// </summary>
		void OnErrorsChanged(int count) {
			// Errors are also logged on the message list's read thread.
			if(InvokeRequired) {
				BeginInvoke(new ErrorLog.ErrorEvent(OnErrorsChanged), new object[] { count });
				return;
			}
			if(count > 0) {
				errorPanel.Text = String.Format("{0} Errors!!!", count);
			} else {
				errorPanel.Text = "";
			}
		}
		private void CheckMailNow(object sender, System.EventArgs e) {
			CheckMail();
		}
		/// <summary>
		/// The poll runs synchronously on the UI thread. The timer is stopped so no tick fires
		/// during the poll, and Start begins a full interval again.
		/// </summary>
		private void CheckMail() {
			operationalState.Text = "Checking mail";
			checkMailTimer.Stop();

			DoCheckMail();

			checkMailTimer.Start();
			operationalState.Text = "Ready";
		}
		private void DoCheckMail() {
			MailAccount[] accounts = MailAccount.GetAccounts();

			// With no accounts the method returns before mailCounter is touched, so the last total
			// is kept.
			if(accounts.Length <= 0) {
				BogMailTray.GetInstance().SetErrorState("No mail accounts defined", false);
				return;
			}
			
			// The argument is true when the previous check found messages.
			BogMailTray.GetInstance().SetChecking(mailCounter > 0);

			bool errorCheck = false;
			uint total = 0;
			for(int i = 0; i < accounts.Length; i++) {
				POP3Connection pc = null;
				try {
					Stream stream = accounts[i].GetConnection();
					pc = new POP3Connection(stream, accounts[i].AccountName);
					pc.VerifyConnection();
	
					// On a failed login, continue still runs the finally block, so the connection
					// is closed without SendQuit.
					if(pc.SendLogin(accounts[i].UserName, accounts[i].Password) != POP3Connection.ResultType.Success) {
						BogMailTray.GetInstance().SetErrorState(String.Format("Login Failure on account {0}", accounts[i].AccountName));
						errorCheck = true;
						continue;
					}
	
					uint count = (uint)pc.GetMessageCount();
					total += count;

					pc.SendQuit();
				} catch(Exception e) {
					// Failures in connecting, verifying, logging in or counting all land here, and
					// that account adds nothing to total.
					BogMailTray.GetInstance().SetErrorState(String.Format("Connect error on account: {0}", accounts[i].AccountName));
					ErrorLog.GetInstance().AddEntry(accounts[i].AccountName, e.Message);
					errorCheck = true;
				} finally {
					if(pc != null) {
						pc.Close();
					}
				}
			} // do all accounts

			// Any error takes precedence even when total is above 0. Otherwise the counts are
			// compared: with 3 before, 5 now gives SetNewMessages(5), and 2 now gives
			// SetOldMessages(2).
			if(errorCheck) {
				BogMailTray.GetInstance().SetPartialError(total);
			} else if(total == 0) {
				BogMailTray.GetInstance().SetNoMessages();
			} else if(total <= mailCounter) {
				BogMailTray.GetInstance().SetOldMessages(total);
			} else {
				BogMailTray.GetInstance().SetNewMessages(total);
			}

			// The total is stored even after errors, so a partial total becomes the baseline for
			// the next comparison.
			mailCounter = (int) total;
		}
		/// <summary>
		/// Because SynchronizingObject is the form, this handler runs on the UI thread.
		/// </summary>
		private void checkMailTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			CheckMail();
		}
		private void OnListMessages(object sender, System.EventArgs e) {
			operationalState.Text = "Listing Messages";
			// ShowDialog blocks, so polling pauses until the dialog closes and then restarts with
			// a full interval.
			this.checkMailTimer.Stop();

			HeaderDialog dlog = new HeaderDialog();
			dlog.ShowDialog(this);
			
			this.checkMailTimer.Start();
			operationalState.Text = "Ready";
		}
		private void DoListMessages() {}
		/// <summary>
		/// A change to 10 minutes sets 600000 ms; CheckMail then polls at once and restarts the
		/// timer.
		/// </summary>
		private void OnPreferencesChanged(Object sender, EventArgs e) {
			checkMailTimer.Stop();
			checkMailTimer.Interval = 60000 * Preferences.GetInstance().CheckInterval;
			intervalPanel.Text = String.Format("Checking mail every {0} minutes", Preferences.GetInstance().CheckInterval);
			CheckMail();
		}
		private void OnReadMail(object sender, System.EventArgs e) {
			String mailcommand = MailApplication.GetInstance().CommandLine;
			// A null command line and an empty one are handled the same way.
			if(mailcommand == null || mailcommand == "") {
				MessageBox.Show("No system default mail application is configured", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			} else {
				MailApplication.GetInstance().Execute();
			}
		}
		private void OnPreferences(object sender, System.EventArgs e) {
			PrefsWindow dlog = new PrefsWindow();
			dlog.ShowDialog();
		}
		private void OnErrorLog(object sender, System.EventArgs e) {
			ErrorDialog dlog = new ErrorDialog();
			dlog.ShowDialog();
		}
		private void OnHelp(object sender, System.EventArgs e) {
			HelpHelper.LaunchDefault(this);
		}
		private void OnHelpIndex(object sender, System.EventArgs e) {
			HelpHelper.LaunchIndex(this);
		}
		private void OnHelpSearch(object sender, System.EventArgs e) {
			HelpHelper.LaunchSearch(this);
		}
		#endregion
	} // MainWindow
} // JallaVel.BogMail_NET

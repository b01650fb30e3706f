/*
 * Dialog for editing one mail account. The Account setter copies an account's values into the
 * controls, and the getter builds a new MailAccount from whatever the controls hold. OK runs
 * CheckAccountName and sets DialogResult.OK only when it returns null, so a refused name keeps the
 * dialog open with its fields intact. Cancel closes through its button's DialogResult.
 * ValidateDuplication has to be set before OK is pressed for the duplicate check to apply.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// The fields of one mail account. Account fills them from an account, and hands back a new
	/// account made from them.
	/// </summary>
	public class AccountPropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox accountNameText;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox serverNameText;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown portNumberUpDown;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox userNameText;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox passwordText;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox accountTypeCombo;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// False by default, so only an empty name is refused.
		/// </summary>
		private bool validateDuplication = false;

		public AccountPropertiesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Without this the combo starts with no selection, so SelectedIndex is -1 and the
			// getter would cast -1 into AccountType.
			accountTypeCombo.SelectedIndex = 0;
		}

		/// <summary>
		/// When set, OK refuses the name of an account that already exists.
		/// </summary>
		public bool ValidateDuplication
		{
			get { return validateDuplication; }
			set { validateDuplication = value; }
		}

		public MailAccount Account
		{
			get
			{
				// Each read builds a fresh account, so changing the returned object does not
				// change the form.
				MailAccount account = new MailAccount(accountNameText.Text);
				account.ServerName = serverNameText.Text;
				// The up-down keeps Value within 0..65535, with a default of 110, so the cast to
				// uint cannot overflow.
				account.PortNumber = (uint)portNumberUpDown.Value;
				account.UserName = userNameText.Text;
				account.Password = passwordText.Text;
				// The items stand in the order of MailAccount.AccountType.
				account.AccountClass = (MailAccount.AccountType)accountTypeCombo.SelectedIndex;
				return account;
			}
			set
			{
				accountNameText.Text = value.AccountName;
				serverNameText.Text = value.ServerName;
				// NumericUpDown throws ArgumentOutOfRangeException for a port above 65535.
				portNumberUpDown.Value = value.PortNumber;
				userNameText.Text = value.UserName;
				passwordText.Text = value.Password;
				// The combo has two items, so any AccountClass whose value is above 1 throws
				// ArgumentOutOfRangeException.
				accountTypeCombo.SelectedIndex = (int)value.AccountClass;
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
			this.label1 = new System.Windows.Forms.Label();
			this.accountNameText = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.serverNameText = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.portNumberUpDown = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.userNameText = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.passwordText = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.accountTypeCombo = new System.Windows.Forms.ComboBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.portNumberUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.accountNameText);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.serverNameText);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.portNumberUpDown);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.userNameText);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.passwordText);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.accountTypeCombo);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(368, 192);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Account Properties";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Account &name:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// accountNameText
			// 
			this.accountNameText.Location = new System.Drawing.Point(136, 20);
			this.accountNameText.Name = "accountNameText";
			this.accountNameText.Size = new System.Drawing.Size(216, 20);
			this.accountNameText.TabIndex = 1;
			this.accountNameText.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "&Server name:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// serverNameText
			// 
			this.serverNameText.Location = new System.Drawing.Point(136, 48);
			this.serverNameText.Name = "serverNameText";
			this.serverNameText.Size = new System.Drawing.Size(216, 20);
			this.serverNameText.TabIndex = 3;
			this.serverNameText.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 20);
			this.label3.TabIndex = 4;
			this.label3.Text = "&Port number:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// portNumberUpDown
			// 
			this.portNumberUpDown.Location = new System.Drawing.Point(136, 76);
			this.portNumberUpDown.Maximum = new System.Decimal(new int[] {65535, 0, 0, 0});
			this.portNumberUpDown.Name = "portNumberUpDown";
			this.portNumberUpDown.Size = new System.Drawing.Size(96, 20);
			this.portNumberUpDown.TabIndex = 5;
			this.portNumberUpDown.Value = new System.Decimal(new int[] {110, 0, 0, 0});
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 104);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 20);
			this.label4.TabIndex = 6;
			this.label4.Text = "&User name:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// userNameText
			// 
			this.userNameText.Location = new System.Drawing.Point(136, 104);
			this.userNameText.Name = "userNameText";
			this.userNameText.Size = new System.Drawing.Size(216, 20);
			this.userNameText.TabIndex = 7;
			this.userNameText.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 132);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(112, 20);
			this.label5.TabIndex = 8;
			this.label5.Text = "Pass&word:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// passwordText
			// 
			this.passwordText.Location = new System.Drawing.Point(136, 132);
			this.passwordText.Name = "passwordText";
			this.passwordText.PasswordChar = '*';
			this.passwordText.Size = new System.Drawing.Size(216, 20);
			this.passwordText.TabIndex = 9;
			this.passwordText.Text = "";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 160);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(112, 20);
			this.label6.TabIndex = 10;
			this.label6.Text = "Account &type:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// accountTypeCombo
			// 
			this.accountTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.accountTypeCombo.Items.AddRange(new object[] {
																  "Insecure POP3",
																  "Secure POP3 (SSL/TLS)"});
			this.accountTypeCombo.Location = new System.Drawing.Point(136, 160);
			this.accountTypeCombo.Name = "accountTypeCombo";
			this.accountTypeCombo.Size = new System.Drawing.Size(216, 21);
			this.accountTypeCombo.TabIndex = 11;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(216, 208);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.OnOK);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(300, 208);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// AccountPropertiesForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(384, 240);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccountPropertiesForm";
			this.ShowInTaskbar = false;
			this.Text = "Mail Account";
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.portNumberUpDown)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The reason OK is refused, or null when the fields can be taken.
		/// </summary>
		private string CheckAccountName()
		{
			if (accountNameText.Text == "")
				return "Please enter an account name";
			// Only the exact empty string is refused here; a name made of blanks goes on to the
			// registry lookup.
			if (validateDuplication && new MailAccount(accountNameText.Text).ExistsInRegistry())
				return String.Format("Account {0} already exists, please choose another name", accountNameText.Text);
			return null;
		}

		private void OnOK(object sender, System.EventArgs e)
		{
			string refusal = CheckAccountName();
			if (refusal != null)
			{
				MessageBox.Show(this, refusal, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The OK button has no DialogResult of its own, so setting it here is what closes the
			// modal dialog.
			this.DialogResult = DialogResult.OK;
		}
	}
}

/*
 * Dialog for all six preferences. The constructor copies each value from Preferences into its
 * control. OK copies every control back, calls Write once and then sets DialogResult.OK, which
 * closes the form. Nothing is assigned to Preferences before OK, so Cancel, which closes through
 * its button's DialogResult, leaves every setting as it was.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// Edits every preference; OK sets them through Preferences and writes them, Cancel changes
	/// nothing.
	/// </summary>
	public class PrefsWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown intervalUpDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown previewLinesUpDown;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox useSpamAssassinCheck;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox perlLocationText;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox spamAssassinLocationText;
		private System.Windows.Forms.CheckBox useSpeechCheck;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;

		public PrefsWindow()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Preferences prefs = Preferences.GetInstance();
			// Setting a Value outside the up-down's range throws ArgumentOutOfRangeException. The
			// interval must lie within 1..1440 and the preview lines within 10..10000, or
			// constructing the window fails.
			intervalUpDown.Value = prefs.CheckInterval;
			previewLinesUpDown.Value = prefs.PreviewLines;
			useSpamAssassinCheck.Checked = prefs.UseSpamAssassin;
			perlLocationText.Text = prefs.PerlLocation;
			spamAssassinLocationText.Text = prefs.SpamAssassinLocation;
			useSpeechCheck.Checked = prefs.UseSpeech;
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
			this.intervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.previewLinesUpDown = new System.Windows.Forms.NumericUpDown();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.useSpamAssassinCheck = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.perlLocationText = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.spamAssassinLocationText = new System.Windows.Forms.TextBox();
			this.useSpeechCheck = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.previewLinesUpDown)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.intervalUpDown);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.previewLinesUpDown);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(400, 80);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Mail Checking";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Check mail every (minutes):";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// intervalUpDown
			// 
			this.intervalUpDown.Location = new System.Drawing.Point(264, 20);
			this.intervalUpDown.Maximum = new System.Decimal(new int[] {1440, 0, 0, 0});
			this.intervalUpDown.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.intervalUpDown.Name = "intervalUpDown";
			this.intervalUpDown.Size = new System.Drawing.Size(120, 20);
			this.intervalUpDown.TabIndex = 1;
			this.intervalUpDown.Value = new System.Decimal(new int[] {6, 0, 0, 0});
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(240, 20);
			this.label2.TabIndex = 2;
			this.label2.Text = "Lines of the message body to preview:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// previewLinesUpDown
			// 
			this.previewLinesUpDown.Location = new System.Drawing.Point(264, 48);
			this.previewLinesUpDown.Maximum = new System.Decimal(new int[] {10000, 0, 0, 0});
			this.previewLinesUpDown.Minimum = new System.Decimal(new int[] {10, 0, 0, 0});
			this.previewLinesUpDown.Name = "previewLinesUpDown";
			this.previewLinesUpDown.Size = new System.Drawing.Size(120, 20);
			this.previewLinesUpDown.TabIndex = 3;
			this.previewLinesUpDown.Value = new System.Decimal(new int[] {50, 0, 0, 0});
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.useSpamAssassinCheck);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.perlLocationText);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.spamAssassinLocationText);
			this.groupBox2.Location = new System.Drawing.Point(8, 96);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(400, 104);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "SpamAssassin";
			// 
			// useSpamAssassinCheck
			// 
			this.useSpamAssassinCheck.Location = new System.Drawing.Point(16, 20);
			this.useSpamAssassinCheck.Name = "useSpamAssassinCheck";
			this.useSpamAssassinCheck.Size = new System.Drawing.Size(368, 20);
			this.useSpamAssassinCheck.TabIndex = 0;
			this.useSpamAssassinCheck.Text = "&Filter listed messages through SpamAssassin";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 20);
			this.label3.TabIndex = 1;
			this.label3.Text = "Perl location:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// perlLocationText
			// 
			this.perlLocationText.Location = new System.Drawing.Point(144, 48);
			this.perlLocationText.Name = "perlLocationText";
			this.perlLocationText.Size = new System.Drawing.Size(240, 20);
			this.perlLocationText.TabIndex = 2;
			this.perlLocationText.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 76);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 20);
			this.label4.TabIndex = 3;
			this.label4.Text = "SpamAssassin location:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// spamAssassinLocationText
			// 
			this.spamAssassinLocationText.Location = new System.Drawing.Point(144, 76);
			this.spamAssassinLocationText.Name = "spamAssassinLocationText";
			this.spamAssassinLocationText.Size = new System.Drawing.Size(240, 20);
			this.spamAssassinLocationText.TabIndex = 4;
			this.spamAssassinLocationText.Text = "";
			// 
			// useSpeechCheck
			// 
			this.useSpeechCheck.Location = new System.Drawing.Point(24, 208);
			this.useSpeechCheck.Name = "useSpeechCheck";
			this.useSpeechCheck.Size = new System.Drawing.Size(368, 20);
			this.useSpeechCheck.TabIndex = 2;
			this.useSpeechCheck.Text = "&Speak the new mail notice";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(248, 240);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.OnOK);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(332, 240);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			// 
			// PrefsWindow
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(416, 272);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.useSpeechCheck);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrefsWindow";
			this.ShowInTaskbar = false;
			this.Text = "Preferences";
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.intervalUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.previewLinesUpDown)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void OnOK(object sender, System.EventArgs e)
		{
			Preferences prefs = Preferences.GetInstance();
			// The up-downs hold Value within 1..1440 and 10..10000, so these int casts cannot
			// overflow.
			prefs.CheckInterval = (int)intervalUpDown.Value;
			prefs.PreviewLines = (int)previewLinesUpDown.Value;
			prefs.UseSpamAssassin = useSpamAssassinCheck.Checked;
			prefs.PerlLocation = perlLocationText.Text;
			prefs.SpamAssassinLocation = spamAssassinLocationText.Text;
			prefs.UseSpeech = useSpeechCheck.Checked;
			// Write runs only after all six setters, so a single write carries the whole edit.
			prefs.Write();
			this.DialogResult = DialogResult.OK;
		}
	}
}

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// Shows what TOP returned for one message: its headers and first PreviewLines lines.
	/// </summary>
	public class PreviewWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox previewText;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;

		public PreviewWindow(MessageHeaders mh)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text = String.Format("Preview: {0}", mh.GetValue("Subject"));
			this.previewText.Text = mh.Preview;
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
			this.previewText = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// previewText
			// 
			this.previewText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.previewText.Location = new System.Drawing.Point(8, 8);
			this.previewText.Multiline = true;
			this.previewText.Name = "previewText";
			this.previewText.ReadOnly = true;
			this.previewText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.previewText.Size = new System.Drawing.Size(592, 384);
			this.previewText.TabIndex = 0;
			this.previewText.WordWrap = false;
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(524, 400);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "&Close";
			// 
			// PreviewWindow
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(608, 432);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.previewText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PreviewWindow";
			this.ShowInTaskbar = false;
			this.Text = "Preview";
			this.ResumeLayout(false);
		}
		#endregion
	}
}

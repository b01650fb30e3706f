using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// Opens the help pages, plain HTML in the help folder beside the program, in the system's
	/// browser.
	/// </summary>
	public class HelpHelper
	{
		private const string ContentsPage = "contents.htm";
		private const string IndexPage = "index.htm";

		private static string HelpFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help"); }
		}

		public static void LaunchDefault(Control parent)
		{
			Launch(parent, ContentsPage);
		}

		public static void LaunchIndex(Control parent)
		{
			Launch(parent, IndexPage);
		}

		public static void Launch(Control parent, string topic)
		{
			OpenInBrowser(Path.Combine(HelpFolder, topic));
		}

		/// <summary>
		/// Opens a page or an address in the system's browser. Mono's shell execute does not hand
		/// a document to xdg-open, so it is called by name there.
		/// </summary>
		public static void OpenInBrowser(string target)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				Process.Start("xdg-open", String.Format("\"{0}\"", target));
			else
				Process.Start(target);
		}

		/// <summary>
		/// Asks for a word and opens the first help page that holds it.
		/// </summary>
		public static void LaunchSearch(Control parent)
		{
			string word = AskForWord(parent);
			if (word == null || word == "")
				return;
			string page = FindPage(word);
			if (page == null)
				MessageBox.Show(parent, String.Format("No help page contains \"{0}\"", word), "Search Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				Launch(parent, page);
		}

		/// <summary>
		/// The name of the first page, in the order of their names, whose text holds the word in
		/// any case; null when none does.
		/// </summary>
		public static string FindPage(string word)
		{
			string[] pages = Directory.GetFiles(HelpFolder, "*.htm");
			Array.Sort(pages);
			foreach (string page in pages)
			{
				string text = Regex.Replace(File.ReadAllText(page), "<[^>]*>", " ");
				if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
					return Path.GetFileName(page);
			}
			return null;
		}

		private static string AskForWord(Control parent)
		{
			Form prompt = new Form();
			Label label = new Label();
			TextBox wordText = new TextBox();
			Button okButton = new Button();
			Button cancelButton = new Button();
			label.Location = new System.Drawing.Point(8, 8);
			label.Size = new System.Drawing.Size(272, 20);
			label.Text = "Find the help page that holds the word:";
			wordText.Location = new System.Drawing.Point(8, 32);
			wordText.Size = new System.Drawing.Size(272, 20);
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(124, 64);
			okButton.Text = "OK";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(206, 64);
			cancelButton.Text = "Cancel";
			prompt.AcceptButton = okButton;
			prompt.CancelButton = cancelButton;
			prompt.ClientSize = new System.Drawing.Size(288, 96);
			prompt.Controls.AddRange(new Control[] { label, wordText, okButton, cancelButton });
			prompt.FormBorderStyle = FormBorderStyle.FixedDialog;
			prompt.MaximizeBox = false;
			prompt.MinimizeBox = false;
			prompt.ShowInTaskbar = false;
			prompt.Text = "Search Help";
			string word = prompt.ShowDialog(parent) == DialogResult.OK ? wordText.Text.Trim() : null;
			prompt.Dispose();
			return word;
		}
	}
}

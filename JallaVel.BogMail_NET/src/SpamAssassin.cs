using System;
using System.Diagnostics;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// Runs the text of a message through SpamAssassin when the preferences ask for it, so its
	/// X-Spam-* headers show among the message's fields.
	/// </summary>
	public class SpamAssassin
	{
		public string FilterString(string text)
		{
			Preferences prefs = Preferences.GetInstance();
			if (!prefs.UseSpamAssassin)
				return text;

			Process spamAssassin = new Process();
			spamAssassin.StartInfo.FileName = prefs.PerlLocation;
			// SpamAssassin's #! line asks for taint mode, which perl then wants on its command line.
			spamAssassin.StartInfo.Arguments = String.Format("-T \"{0}\"", prefs.SpamAssassinLocation);
			spamAssassin.StartInfo.UseShellExecute = false;
			spamAssassin.StartInfo.CreateNoWindow = true;
			spamAssassin.StartInfo.RedirectStandardInput = true;
			spamAssassin.StartInfo.RedirectStandardOutput = true;
			spamAssassin.Start();
			// SpamAssassin reads the whole message before it writes anything back, so writing it
			// all first cannot block.
			spamAssassin.StandardInput.Write(text);
			spamAssassin.StandardInput.Close();
			string filtered = spamAssassin.StandardOutput.ReadToEnd();
			spamAssassin.WaitForExit();
			return filtered;
		}
	}
}

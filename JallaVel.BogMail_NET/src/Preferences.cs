/*
 * Holds the program's settings as one shared instance, created on the first GetInstance call,
 * which reads them from a key under the current user's registry hive. Write stores them back under
 * the same key and raises OnPreferenceChange so that listeners can pick up the new values. Values
 * read from the registry go through the property setters, so out-of-range ones are dropped and the
 * defaults stay.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	public class Preferences
	{
		private const string keyBase = @"Software\DorvoVan\BogMail";
		private int interval = 6;
		private int previewLines = 50;
		private string perlLocation = "";
		private string spamAssassinLocation = "";
		private bool useSpamAssassin = false;
		private bool enableSpeech = false;
		private static Preferences theInstance = null;

		private Preferences() 
		{
			Populate();

		}

		public int CheckInterval 
		{
			get
			{
				return this.interval;
			}
			set 
			{
				// A value of zero or less is ignored, keeping the previous interval.
				if (value > 0)
					this.interval = value;
			}
		}

		public int PreviewLines
		{
			get
			{
				return this.previewLines;
			}
			set 
			{
				// A value below 10 is ignored: a stored 5 leaves the default of 50 in place.
				if (value >= 10)
					this.previewLines = value;
			}
		}

		public string PerlLocation 
		{
			get
			{
				return this.perlLocation;
			}
			set
			{
				this.perlLocation = value;
			}
		}

		public string SpamAssassinLocation {
			get
			{
				return this.spamAssassinLocation;
			}
			set 
			{
				this.spamAssassinLocation = value;
			}
		}

		public bool UseSpamAssassin
		{
			get
			{
				return this.useSpamAssassin;
			}
			set 
			{
				this.useSpamAssassin = value;
			}
		}

		public bool UseSpeech
		{
			get
			{
				return this.enableSpeech;
			}
			set 
			{
				this.enableSpeech = value;
			}
		}

		public event EventHandler OnPreferenceChange;

		public static Preferences GetInstance() 
		{
			if (null == theInstance)
				theInstance = new Preferences();
			return theInstance;
		}

		private void ShowUpdate()
		{
			this.OnPreferenceChange (this, null);
		}

		public void Write() 
		{
			// The key is opened writable, and if it does not exist yet it is created.
			RegistryKey rk = Registry.CurrentUser.OpenSubKey (keyBase, true);
			if (null == rk) 
			{
				rk = Registry.CurrentUser.CreateSubKey (keyBase);
			}
			if (null == rk) 
			{
				MessageBox.Show (
					"Could not open or create registry key",
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return;
			}
			rk.SetValue("Interval", this.CheckInterval);
			rk.SetValue("PreviewLines", this.PreviewLines);
			// Flags are stored as the strings "1" and "0", which Populate turns back into numbers
			// with Convert.ToInt32.
			rk.SetValue("EnableSpamAssassin", this.UseSpamAssassin ? "1" : "0");
			rk.SetValue("PerlLocation", this.PerlLocation);
			rk.SetValue("SpamAssassin", this.SpamAssassinLocation);
			rk.SetValue("UseSpeech", this.UseSpeech ? "1" : "0");
			rk.Close();
			this.OnPreferenceChange (this, null);
		}

		private void Populate() 

		{
			// When the key is missing, every default stays in place.
			RegistryKey rk = Registry.CurrentUser.OpenSubKey (keyBase);
			if (null == rk)
				return;
			this.CheckInterval = Convert.ToInt32(rk.GetValue("Interval", this.interval));
			this.PreviewLines = Convert.ToInt32(rk.GetValue("PreviewLines", this.previewLines));
			this.UseSpamAssassin = Convert.ToInt32(rk.GetValue("EnableSpamAssassin", 0)) != 0;
			// "as string" yields null when the stored value is not a string.
			this.PerlLocation = rk.GetValue("PerlLocation", "") as string;
			this.SpamAssassinLocation = rk.GetValue("SpamAssassin", "") as string;
			this.UseSpeech = Convert.ToInt32(rk.GetValue("UseSpeech", 0)) != 0;
			rk.Close();
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using SpeechLib;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// The icon in the system tray: every state sets its icon and its tooltip, which tells the
	/// state and the message count. New mail and errors that notify pop up a NotifyWindow.
	/// </summary>
	public class BogMailTray
	{
		// NotifyIcon refuses a longer tooltip on .NET Framework.
		private const int MaxTipLength = 63;

		private static BogMailTray theInstance = null;
		private NotifyIcon notifyIcon;
		private System.Resources.ResourceManager resources;

		/// <summary>
		/// Raised when the icon is clicked with the left button; the right button opens the menu.
		/// </summary>
		public event EventHandler Clickers;

		private BogMailTray()
		{
			resources = new System.Resources.ResourceManager(typeof(BogMailTray));
			notifyIcon = new NotifyIcon();
			// Click comes for the right button too, and under Mono without the button in its
			// EventArgs; MouseClick carries it.
			notifyIcon.MouseClick += new MouseEventHandler(OnClick);
		}

		public static BogMailTray GetInstance()
		{
			if (theInstance == null)
				theInstance = new BogMailTray();
			return theInstance;
		}

		private void OnClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && Clickers != null)
				Clickers(this, e);
		}

		private Icon SetState(string iconName, string text)
		{
			Icon icon = (Icon)resources.GetObject(iconName);
			notifyIcon.Icon = icon;
			notifyIcon.Text = text.Length > MaxTipLength ? text.Substring(0, MaxTipLength) : text;
			return icon;
		}

		public void SetInitialState()
		{
			SetState("initialIcon", "BogMail for .NET");
			notifyIcon.Visible = true;
		}

		public void SetMenu(ContextMenu menu)
		{
			notifyIcon.ContextMenu = menu;
		}

		public void Remove()
		{
			notifyIcon.Visible = false;
		}

		public void SetErrorState(string message)
		{
			SetErrorState(message, true);
		}

		public void SetErrorState(string message, bool notify)
		{
			Icon icon = SetState("errorIcon", message);
			if (notify)
				new NotifyWindow(message, icon).Go();
		}

		/// <summary>
		/// hadMail tells whether the previous check saw any mail.
		/// </summary>
		public void SetChecking(bool hadMail)
		{
			SetState(hadMail ? "checkingMailIcon" : "checkingIcon", "Checking mail...");
		}

		/// <summary>
		/// Some accounts failed and the others hold count messages. With nothing counted the error
		/// state of the failed account stands.
		/// </summary>
		public void SetPartialError(uint count)
		{
			if (count == 0)
				return;
			SetState("partialErrorIcon", String.Format("Errors on some accounts, {0} message(s) on the others", count));
		}

		public void SetNoMessages()
		{
			SetState("noMessagesIcon", "No messages");
		}

		public void SetOldMessages(uint count)
		{
			SetState("oldMessagesIcon", String.Format("{0} message(s), no new mail", count));
		}

		public void SetNewMessages(uint count)
		{
			string text = String.Format("New mail: {0} message(s)", count);
			Icon icon = SetState("newMessagesIcon", text);
			new NotifyWindow(text, icon, true).Go();
			if (Preferences.GetInstance().UseSpeech)
				new SpVoice().Speak(text, SpeechVoiceSpeakFlags.SVSFlagsAsync);
		}
	}
}

using System;
using System.Runtime.InteropServices;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// The user32 calls that let a second launch signal the running copy.
	/// </summary>
	public class Win32
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(int hWnd, uint Msg, int wParam, int lParam);
	}
}

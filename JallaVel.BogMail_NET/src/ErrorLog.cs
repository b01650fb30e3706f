using System;
using System.Collections;

namespace JallaVel.BogMail_NET
{
	/// <summary>
	/// The errors met while checking and listing mail, with their time and account; entries come
	/// from the header-reading thread too, so every change is locked.
	/// </summary>
	public class ErrorLog
	{
		public delegate void ErrorEvent(int count);

		/// <summary>
		/// Raised with the new count after each change; a count of zero means the log was cleared.
		/// </summary>
		public event ErrorEvent ErrorsChanged;

		public class Entry
		{
			public DateTime Time;
			public string Account;
			public string Message;
		}

		private static ErrorLog theInstance = null;
		private ArrayList entries = new ArrayList();

		private ErrorLog()
		{
		}

		public static ErrorLog GetInstance()
		{
			lock (typeof(ErrorLog))
			{
				if (theInstance == null)
					theInstance = new ErrorLog();
				return theInstance;
			}
		}

		public void AddEntry(string account, string message)
		{
			Entry entry = new Entry();
			entry.Time = DateTime.Now;
			entry.Account = account;
			entry.Message = message;
			int count;
			lock (entries)
			{
				entries.Add(entry);
				count = entries.Count;
			}
			OnChanged(count);
		}

		public void Clear()
		{
			lock (entries)
			{
				entries.Clear();
			}
			OnChanged(0);
		}

		/// <summary>
		/// A copy of the entries, oldest first.
		/// </summary>
		public Entry[] GetEntries()
		{
			lock (entries)
			{
				return (Entry[])entries.ToArray(typeof(Entry));
			}
		}

		private void OnChanged(int count)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(count);
		}
	}
}

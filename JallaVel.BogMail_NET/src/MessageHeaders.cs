/*
 * Stores the header fields of one mail message for one account in a hashtable keyed by field name,
 * alongside the message's number, size and preview text. Callers feed fields in through SetValue,
 * which joins repeated names with a newline and, on the first Date field, adds a derived
 * local-time field. GetDate turns the Date field into a UTC DateTime by rewriting zone suffixes to
 * numeric offsets and then trying a list of exact formats, and DateCompare orders messages by that
 * date. The size setter keeps a readable size field in the same table, so it is listed with the
 * other headers.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace JallaVel.BogMail_NET
{
	public class MessageHeaders
	{
		public MessageHeaders() 
		{
		}
		public MessageHeaders(string account, int id) 
		{
			this.accountName = account;
			this.messageId = id;
		}
		/// <summary>
		/// Field name to value; a name seen more than once holds all its values joined by newlines.
		/// </summary>
		private Hashtable hash = new Hashtable();
		private string accountName = "";
		public string AccountName 
		{
			set 
			{
				accountName = value;
			}
			get 
			{
				return accountName;
			}
		}
		private int messageId = 0;
		public int MessageId {
			set 
			{
				this.messageId = value;
			}
			get 
			{
				return this.messageId;
			}
		}

		private int messageSize = 0;
		public int MessageSize 
		{
			set 
			{
				this.messageSize = value;
				// Removing first lets a second set replace the stored size text, because
				// Hashtable.Add throws on an existing key.
				this.hash.Remove ("X-BogMail-Size");
				this.hash.Add ("X-BogMail-Size", formatSize(value));
			}
			get 
			{
				return this.messageSize;
			}
		}

		/// <summary>
		/// Divides by the largest unit the size strictly exceeds, using integer division: 1536
		/// gives "1 kb", while exactly 1024 is not above 1 &lt;&lt; 10 and gives "1024 bytes".
		/// </summary>
		public static string formatSize (int messageSize) 
		{
			if (messageSize > 1 << 30) 
			{
				return string.Format("{0:g} Gb", messageSize / (1 << 30));
			}
			if (messageSize > 1 << 20) 
			{
				return string.Format("{0:g} Mb", messageSize / (1 << 20));
			}
			if (messageSize > 1 << 10)
			{
				return string.Format("{0:g} kb", messageSize / (1 << 10));
			}
			return string.Format("{0:g} bytes", messageSize);
		}

		private string preview = "";
		public string Preview {
			set 
			{
				this.preview = value;
			}
			get 
			{
				return this.preview;
			}
		}
		public void SetValue (string key, string value) 
		{
			if (this.hash.Contains (key)) 
			{
				this.hash[key] = string.Format ("{0}\n{1}", this.hash[key], value);
			} 
			else 
			{
				hash.Add (key, value);
				// The local-date field is made only when Date is first added, so it reflects the
				// first Date value; GetDate can read Date because it was stored on the line above.
				if (key == "Date") 
				{
					this.SetValue ("X-BogMail-LocalDate", string.Format ("{0:dddd, dd MMM yyyy HH':'mm':'ss}", this.GetDate().ToLocalTime()));
				}
			}
		}

		public System.Collections.ICollection GetKeys() 
		{
			return this.hash.Keys;
		}

		public string GetValue (string key) 
		{
			if (this.hash.ContainsKey (key)) 
			{
				return this.hash[key].ToString();
			} 
			else 
			{
				return "";
			}
		}

		public bool HasValue (string key) 
		{
			return this.hash.ContainsKey (key);
		}

		static private string RemoveDupZone (Match m) 
		{
			return (m.Groups[1].Value);
		}

		static private string RemoveParens(Match m) 
		{
			return (m.Groups[2].Value);
		}

		public DateTime GetDate() 
		{
			string dateString = this.GetValue("Date");
			// Example: "... +0200 (CEST)" becomes "+0200 CEST" here, and the next step drops a
			// trailing word after a numeric offset, leaving "+0200".
			dateString = Regex.Replace (dateString, @"(\(([^ \t]+)\))$", new MatchEvaluator(RemoveParens), RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"((\+|-)[0-9]+)[ \t]+[^ \t]+$", new MatchEvaluator(RemoveDupZone), RegexOptions.IgnoreCase);
			// Zone names left at the end of the string become fixed numeric offsets, so the zzz
			// formats below can read them.
			dateString = Regex.Replace (dateString, @"[ \t]+(UT|Z|GMT)$", "+0000", RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"[ \t]+A$", "-0100", RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"[ \t]+EDT$", "-0400", RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"[ \t]+(EST|CDT)$", "-0500", RegexOptions.IgnoreCase); 
			dateString = Regex.Replace (dateString, @"[ \t]+(CST|MDT)$", "-0600", RegexOptions.IgnoreCase); 
			dateString = Regex.Replace (dateString, @"[ \t]+(MST|PDT)$", "-0700", RegexOptions.IgnoreCase); 
			dateString = Regex.Replace (dateString, @"[ \t]+(PST)$", "-0800", RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"[ \t]+(M)$", "-1200", RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"[ \t]+(N|BST)$", "+0100", RegexOptions.IgnoreCase);
			dateString = Regex.Replace (dateString, @"[ \t]+(Y)$", "+1200", RegexOptions.IgnoreCase);
			string[] formats = 
				new string[] 
				{
					"R",
					"r",
					"ddd, d MMM yyyy HH':'mm':'ss zzz",
					"ddd, dd MMM yyyy HH':'mm':'ss zzz",
					"dd MMM yyyy HH':'mm':'ss zzz",
					"d MMM yyyy HH':'mm':'ss zzz",
					"ddd, d MMM yyyy H':'mm':'ss zzz",
					"ddd, dd MMM yyyy H':'mm':'ss zzz",
					"dd MMM yyyy H':'mm':'ss zzz",
					"d MMM yyyy H':'mm':'ss zzz",
					"ddd, d MMM yy HH':'mm':'ss zzz",
					"ddd, dd MMM yy HH':'mm':'ss zzz",
					"dd MMM yy HH':'mm':'ss zzz",
					"d MMM yy HH':'mm':'ss zzz",
					"ddd, d MMM yy H':'mm':'ss zzz",
					"ddd, dd MMM yy H':'mm':'ss zzz",
					"dd MMM yy H':'mm':'ss zzz",
					"d MMM yy H':'mm':'ss zzz"
				};
			DateTime dt;
			try 
			{
				
				// AdjustToUniversal converts the result to UTC, which is why SetValue calls
				// ToLocalTime for display.
				dt = DateTime.ParseExact (
					dateString,
					formats,
					System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.AllowWhiteSpaces |
					System.Globalization.DateTimeStyles.AdjustToUniversal);
			}
			catch (Exception e) 
			{
				// Any parse failure is logged under the account, and the date falls back to
				// midnight 1 January 1970, so such messages sort first in DateCompare.
				ErrorLog.GetInstance().AddEntry (accountName, string.Format ("Failed to parse date {0}: {1}", dateString, e.Message));
				dt = new DateTime (1970, 1, 1, 0, 0, 0);
			}
			return dt;
		}
		public int DateCompare (MessageHeaders other)
		{
			// Both dates are reparsed from their Date fields on every call.
			return GetDate().CompareTo(other.GetDate());
		}
		public void ShowInfo() 
		{
			// Shows one message box per field, one after another.
			foreach (string key in this.hash.Keys) 
			{
				MessageBox.Show (
					string.Format ("{0} = {1}", key, this.hash[key].ToString()),
					"Header");
			}
		}
	}
}

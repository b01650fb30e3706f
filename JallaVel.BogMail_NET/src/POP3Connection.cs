/*
 * Speaks POP3 over an already opened stream, writing one ASCII command line at a time and reading
 * the reply lines through a reader and writer that share that stream. The first line of each reply
 * goes through ParseResultLine, which logs failures under the account name and keeps the text
 * after the status in lastMessage. VerifyConnection must consume the greeting before SendLogin;
 * after that LIST, TOP, DELE and STAT may be sent. Multi-line replies are read up to a lone "." so
 * that the next command's reply is read in step. SendQuit and Close end the session, and SendLogin
 * closes the connection itself when the user or password is refused.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

namespace JallaVel.BogMail_NET
{
	public class POP3Connection
	{
		private Stream connection = null;
		private StreamWriter writer = null;
		private StreamReader reader = null;
		private string lastMessage = "";
		private string accountName = "";

		/// <summary>
		/// Sign, a status word of two or three capitals, then the rest: "+OK 3 messages" gives "+",
		/// "OK" and "3 messages".
		/// </summary>
		private const string ResultLineRegex = "([+-])([A-Z]{2,3}) *(.*)";
		/// <summary>
		/// The STAT reply "+OK 2 320" gives the sign, the status, a message count of 2 and a total
		/// size of 320.
		/// </summary>
		private const string StatLineRegex = "([+-])([A-Z]{2,3}) *([0-9]+) *([0-9]+)";
		/// <summary>
		/// A field line is a name not starting with a space, tab or colon, then a colon, at least
		/// one space or tab, and the value; a line with nothing after the colon does not match and
		/// is joined to the previous field.
		/// </summary>
		private const string HeaderFieldRegex = "^([^: \\t][^:]*):[ \\t]+(.*)$";
		/// <summary>
		/// A LIST line holds a message number and its size, for example "1 1205".
		/// </summary>
		private const string ListItemRegex = @"^([0-9]+)[ \t]+([0-9]+)";

		public POP3Connection(Stream conn, string acc)
		{
			accountName = acc;
			connection = conn;
			writer = new StreamWriter(conn, System.Text.Encoding.ASCII);
			reader = new StreamReader(conn, System.Text.Encoding.ASCII, false);
		}

		private void WriteLine(string s) 
		{
			writer.WriteLine(s);
			// Flushing after every line sends each command at once, since its reply is read right
			// after.
			writer.Flush();
		}

		private string ReadLine() 
		{
			string s = reader.ReadLine();
			// A closed or dropped connection fails the command, where a null would keep the reply
			// loops reading for ever.
			if (s == null)
				throw new IOException("The server closed the connection");
			return s;
		}

		public enum ResultType 
		{
			Success,
			Failure
		}

		/// <summary>
		/// Returns the message count from a STAT reply, or -1 when the sign is "-" or the status is
		/// not OK; the size group is never read.
		/// </summary>
		private int ParseStatLine (string line) 
		{
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(StatLineRegex);
			Match m = r.Match (line);
			if (m.Groups.Count != 5) 
			{
				ErrorLog.GetInstance().AddEntry(accountName, string.Format ("Failed to parse: {0}", line));
				return 0;
			}
			// The first MoveNext lands on group 0, the whole match, so a second one is needed to
			// reach the sign.
			IEnumerator e = m.Groups.GetEnumerator();
			e.MoveNext();
			e.MoveNext();
			string first = e.Current.ToString();
			e.MoveNext();
			string second = e.Current.ToString();
			e.MoveNext();
			string third = e.Current.ToString();
			if (first == "-" || second != "OK") 
			{
				return -1;
			}
			return int.Parse(third, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign);
		}

		private ResultType ParseResultLine(string line)
		{
			Regex r = new Regex(ResultLineRegex);
			Match m = r.Match (line);
			if (m.Groups.Count != 4) 
			{
				ErrorLog.GetInstance().AddEntry(accountName, string.Format ("Failed to parse: {0}", line));
				return ResultType.Failure;
			}
			IEnumerator e = m.Groups.GetEnumerator();
			e.MoveNext();
			e.MoveNext();
			string first = e.Current.ToString();
			e.MoveNext();
			string second = e.Current.ToString();
			e.MoveNext();
			// Stored for every reply, whether it succeeds or not; a line that does not match
			// leaves empty groups, so the sign check fails and the line is logged.
			lastMessage = e.Current.ToString();
			if (first != "+") 
			{
				ErrorLog.GetInstance().AddEntry(accountName, line);
				return ResultType.Failure;
			}
			return ResultType.Success;
		}
		public ResultType VerifyConnection() 
		{
			string line = ReadLine();
			// The greeting is read so the next reply lines up with the next command.
			return ParseResultLine(line);
		}

		public ResultType SendLogin(string username, string password) 
		{
			WriteLine (string.Format ("USER {0}", username));
			string line = ReadLine();
			if (ResultType.Failure == ParseResultLine(line))
			{
				// Close shuts the stream, so after a refused login this object cannot send further
				// commands.
				Close ();
				return ResultType.Failure;
			}
			WriteLine (string.Format ("PASS {0}", password));
			line = ReadLine();
			if (ResultType.Failure == ParseResultLine(line)) 
			{
				Close ();
				return ResultType.Failure;
			}
			return ResultType.Success;
		}

		/// <summary>
		/// Returns a table from message number to size, or null when the server refuses LIST.
		/// </summary>
		public Hashtable GetMessageList() 
		{
			Hashtable messages = new Hashtable();
			WriteLine ("LIST");
			string line = ReadLine();
			if (ResultType.Failure == ParseResultLine(line)) 
			{
				return null;
			}
			Regex r = new Regex (ListItemRegex);
			while (true) 
			{
				line = ReadLine ();
				// Blank lines are skipped; only a lone "." ends the listing.
				if (line == "")
				{
					continue;
				}
				if (line == ".") 
				{
					break;
				} 
				Match m = r.Match(line);
				if (m.Success) 
				{
					IEnumerator e = m.Groups.GetEnumerator();
					e.MoveNext();
					e.MoveNext();
					int messageIndex = int.Parse (e.Current.ToString());
					e.MoveNext();
					int messageSize = int.Parse (e.Current.ToString());
					// A repeated message number makes Hashtable.Add throw, and a number beyond the
					// int range makes int.Parse throw.
					messages.Add (messageIndex, messageSize);
				} 
				else 
				{
					ErrorLog.GetInstance().AddEntry(accountName, string.Format ("Failed to parse: {0}", line));
				}
			}
			return messages;
		}

		public MessageHeaders GetHeaders (int messageIndex, int lineCount)
		{
			// TOP returns the header block plus lineCount body lines, and the whole reply,
			// including the final ".", is gathered before any parsing.
			WriteLine (string.Format ("TOP {0} {1}", messageIndex, lineCount));
			string line = ReadLine();
			if (ResultType.Failure == ParseResultLine(line)) 
			{
				return null;
			}
			MessageHeaders mh = new MessageHeaders(accountName, messageIndex);
			// PreviewLines only sets the builder's starting capacity here.
			System.Text.StringBuilder sb = new StringBuilder(Preferences.GetInstance().PreviewLines);
			while (true) 
			{
				 line = ReadLine();
				sb.Append (line);
				sb.Append ("\n");
				if (line == ".") {
					break;
				}
			}
			string retValue = new SpamAssassin().FilterString(sb.ToString());
			Regex r = new Regex(HeaderFieldRegex);
			char[] trimChars = new char[2]{'\t', ' '};
			string key = "";
			string value = "";
			mh.Preview = retValue.Replace("\n", "\r\n");
			// A field line stores the pending field and starts a new one, and any other line is
			// trimmed and added to the current value after a newline. The first empty line or "."
			// stores the pending field and ends the header block. For "Subject: Hi" followed by
			// "\tthere", Subject becomes "Hi\nthere".
			foreach (string x in retValue.Split('\n')) 
			{
				string s = x;
				// Strips trailing carriage returns from the filtered text, so "Subject: Hi\r"
				// still matches and stores "Hi".
				while (s.EndsWith ("\r") || s.EndsWith ("\n")) 
				{
					s = s.Substring(0, s.Length - 1);
				}

				if (s == "." || s == "") 
				{
					if (key != "") 
					{
						mh.SetValue(key, value);
					}
					break;
				}
				Match m = r.Match (s);
				if (m.Success) 
				{
					if (key != "") 
					{
						mh.SetValue (key, value);
					}
					IEnumerator e = m.Groups.GetEnumerator();
					e.MoveNext();
					e.MoveNext();
					key = e.Current.ToString();
					e.MoveNext();
					value = e.Current.ToString();
				} 
				else 
				{
					value = string.Format ("{0}\n{1}", value, s.Trim(trimChars));
				}
			}
		return mh;
		}

		public ResultType SendDelete (int messageId) 
		{
			WriteLine (string.Format ("DELE {0}", messageId));
			string line = ReadLine();
			if (ResultType.Failure == ParseResultLine(line)) 
			{
				return ResultType.Failure;
			}
			return ResultType.Success;
		}

		public ResultType SendQuit() 
		{
			WriteLine("QUIT");
			string line = ReadLine();
			// The reply is parsed only so that a refusal is logged; the result is Success either
			// way.
			ParseResultLine(line);
			return ResultType.Success;
		}

		public int GetMessageCount() 
		{
			WriteLine ("STAT");
			string line = ReadLine();
			// Gives the message count from STAT, or -1 if the server refuses.
			return ParseStatLine(line);
		}

		public void Close() 
		{
			// Closes the writer, the reader and the stream they share.
			writer.Close();
			reader.Close();
			connection.Close ();
		}

	}
}

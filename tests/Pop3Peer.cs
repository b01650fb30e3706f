/*
 * Serves POP3 on a loopback port picked by the system, one client at a time, from a background
 * thread started in the constructor. The test thread adds users and messages while sessions may be
 * running, so every access to the dictionaries and mailboxes takes a lock on the peer itself. Each
 * message has fixed From, To, Subject and Date headers, optional extra header lines, a blank line
 * and a two-line body. Dispose stops the listener, which makes the pending accept throw and ends
 * the serving thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BogMail.Tests
{
	/// <summary>
	/// A POP3 server on loopback: a mailbox a user, answering USER, PASS, STAT, LIST, TOP, DELE and
	/// QUIT; deletions take effect on QUIT.
	/// </summary>
	public class Pop3Peer : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, which Port reads back after Start.
		/// </summary>
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
		private readonly Dictionary<string, List<string>> mailboxes = new Dictionary<string, List<string>>();
		private int sessions;

		/// <summary>
		/// When set, the server closes the connection in the middle of its answer to TOP.
		/// </summary>
		public bool DropDuringTop { get; set; }

		public Pop3Peer()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void AddUser(string user, string password)
		{
			lock (this) { passwords[user] = password; mailboxes[user] = new List<string>(); }
		}

		/// <summary>
		/// Each line of extra must end in CRLF, because it is placed just before the blank line
		/// that ends the headers.
		/// </summary>
		public void Deliver(string user, string subject, string date = "Mon, 7 Dec 2026 10:00:00 +0000", string extra = "")
		{
			string message = string.Format("From: sender@example.org\r\nTo: {0}@example.org\r\nSubject: {1}\r\nDate: {2}\r\n{3}\r\nBody of {1}\r\nline 2\r\n",
				user, subject, date, extra);
			lock (this) mailboxes[user].Add(message);
		}

		public int Count(string user)
		{
			lock (this) return mailboxes[user].Count;
		}

		/// <summary>
		/// How many sessions have ended.
		/// </summary>
		public int Sessions
		{
			get { lock (this) return sessions; }
		}

		public void Dispose()
		{
			listener.Stop();
		}

		private void Serve()
		{
			while (true)
			{
				TcpClient client;
				// Once Dispose stops the listener, the accept throws and the loop ends.
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				using (client)
				{
					// A client that drops its connection ends only its own session; the server
					// keeps accepting.
					try { Session(client.GetStream()); }
					catch (IOException) { }
				}
				// The count goes up only after the client is disposed, so Sessions counts sessions
				// that have fully ended.
				lock (this) sessions++;
			}
		}

		private void Session(Stream stream)
		{
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
			writer.WriteLine("+OK ready");
			string user = null;
			List<string> box = null;
			List<int> deleted = new List<int>();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] words = line.Split(' ');
				lock (this)
				{
					switch (words[0])
					{
						case "USER":
							user = words[1];
							writer.WriteLine("+OK");
							break;
						case "PASS":
							string password;
							// PASS fails both for an unknown user and for PASS sent before USER.
							if (user != null && passwords.TryGetValue(user, out password) && password == words[1])
							{
								box = mailboxes[user];
								writer.WriteLine("+OK Logged in.");
							}
							else
								writer.WriteLine("-ERR [AUTH] Authentication failed.");
							break;
						case "STAT":
							// Sizes are string lengths, which equal the byte counts because the
							// messages are ASCII.
							writer.WriteLine("+OK {0} {1}", box.Count, box.Sum(m => m.Length));
							break;
						case "LIST":
							writer.WriteLine("+OK {0} messages:", box.Count);
							for (int i = 0; i < box.Count; i++)
								writer.WriteLine("{0} {1}", i + 1, box[i].Length);
							writer.WriteLine(".");
							break;
						case "TOP":
							string message = box[int.Parse(words[1]) - 1];
							// headerEnd points just past the blank line, so the header part sent
							// below includes that blank line.
							int headerEnd = message.IndexOf("\r\n\r\n") + 4;
							string[] body = message.Substring(headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None);
							writer.WriteLine("+OK");
							if (DropDuringTop)
							{
								writer.Write("From: sender@example.org\r\n");
								// Returning here leaves the answer without its closing "." and
								// closes the connection.
								return;
							}
							writer.Write(message.Substring(0, headerEnd));
							// The body ends in CRLF, so the split leaves an empty last element
							// that Length - 1 excludes. For the two-line body, TOP with 10 sends 2
							// lines and TOP with 1 sends 1.
							foreach (string bodyLine in body.Take(Math.Min(int.Parse(words[2]), body.Length - 1)))
								writer.WriteLine(bodyLine);
							writer.WriteLine(".");
							break;
						case "DELE":
							// Messages are only marked here; a session that ends without QUIT
							// deletes nothing.
							deleted.Add(int.Parse(words[1]) - 1);
							writer.WriteLine("+OK Marked to be deleted.");
							break;
						case "QUIT":
							// Removing from the highest index down keeps the earlier indexes
							// valid: marks 0 and 1 remove index 1 first, then index 0.
							foreach (int index in deleted.OrderByDescending(i => i))
								box.RemoveAt(index);
							writer.WriteLine("+OK Logging out.");
							return;
						default:
							writer.WriteLine("-ERR Unknown command.");
							break;
					}
				}
			}
		}
	}
}

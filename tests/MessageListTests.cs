/*
 * Tests HeaderDialog, which reads the headers of every account on a background thread, and the
 * POP3Connection and MessageHeaders beneath it. The dialog tests point accounts at a Pop3Peer and
 * wait until the account label reports every account read. They then drive sorting, selection,
 * copying, deletion, refresh and preview through the dialog's private handlers. Other tests open a
 * POP3Connection on a raw TcpClient to check header parsing and a dropped connection, and the rest
 * check date parsing, size formatting and the sort comparison with no server.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;
using JallaVel.BogMail_NET;
using Xunit;

namespace BogMail.Tests
{
	public class MessageListTests
	{
		private static ListView List(HeaderDialog dialog, string name)
		{
			return TestBed.Field<ListView>(dialog, name);
		}

		private static void WaitForMessages(HeaderDialog dialog, int count)
		{
			// This waits for the label "Read 2 of 2 accounts", so it suits only tests with exactly
			// two accounts.
			TestBed.WaitFor(() => List(dialog, "headerList").Items.Count == count
				&& TestBed.Field<Label>(dialog, "accountLabel").Text == "Read 2 of 2 accounts");
		}

		[Fact]
		public void ListsEveryAccountAndDeletesOnTheServer()
		{
			TestBed.ResetRegistry();
			using (Pop3Peer peer = new Pop3Peer())
			{
				peer.AddUser("alice", "a");
				peer.AddUser("bob", "b");
				peer.Deliver("alice", "first", "Mon, 7 Dec 2026 10:00:00 +0000");
				peer.Deliver("alice", "second", "Tue, 8 Dec 2026 10:00:00 +0000");
				peer.Deliver("bob", "third", "Wed, 9 Dec 2026 10:00:00 +0000");
				TestBed.AddAccount("Home", peer.Port, "alice", "a");
				TestBed.AddAccount("Work", peer.Port, "bob", "b");

				// Creating the dialog starts the read; the compare test below waits for it without
				// ever showing the dialog.
				HeaderDialog dialog = new HeaderDialog();
				// The read thread changes the controls only through the dialog's own thread.
				int dialogThread = Thread.CurrentThread.ManagedThreadId;
				bool changedElsewhere = false;
				TestBed.Field<Label>(dialog, "accountLabel").TextChanged += delegate
				{
					// Set if any TextChanged of the label runs on a thread other than the
					// dialog's.
					changedElsewhere |= Thread.CurrentThread.ManagedThreadId != dialogThread;
				};
				// Mono's ListView sorts only once it has a window.
				dialog.Show();
				WaitForMessages(dialog, 3);
				Assert.False(changedElsewhere);
				ListView headerList = List(dialog, "headerList");
				// Sorted by date, oldest first; the date column again reverses it.
				Assert.Equal(new[] { "first", "second", "third" }, headerList.Items.Cast<ListViewItem>().Select(i => i.Text));
				// Column 3 holds the date. A second sort on it reverses the order.
				TestBed.Call(dialog, "OnColumnClick", null, new ColumnClickEventArgs(3));
				Assert.Equal(new[] { "third", "second", "first" }, headerList.Items.Cast<ListViewItem>().Select(i => i.Text));
				// Column 0 sorts by subject. For these three subjects that matches the date order,
				// so items 0 and 1 are Home's two messages.
				TestBed.Call(dialog, "OnColumnClick", null, new ColumnClickEventArgs(0));

				// With both of Home's messages selected, only their common fields are listed.
				headerList.Items[0].Selected = true;
				headerList.Items[1].Selected = true;
				TestBed.Call(dialog, "OnSelectionChange", null, EventArgs.Empty);
				string[] fields = List(dialog, "fieldList").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
				Assert.Contains("From", fields);
				Assert.Contains("To", fields);
				// Subject and Date differ between the two selected messages, so they are left out.
				// From and To are equal in both, so they stay.
				Assert.DoesNotContain("Subject", fields);
				TestBed.Call(dialog, "OnCopyHeaders", null, EventArgs.Empty);
				// The copy writes each listed field as "Name: value" with CRLF line ends.
				Assert.Equal("From: sender@example.org\r\nTo: alice@example.org\r\n", Clipboard.GetText());

				MessageHeaders second = (MessageHeaders)headerList.Items[1].Tag;
				// The deletion names the account and the message ids. The peer drops the message
				// only on QUIT, so a count of 1 means the dialog's session ended properly.
				TestBed.Call(dialog, "DeleteMailItems", "Home", new ArrayList { second.MessageId });
				Assert.Equal(1, peer.Count("alice"));
				// A refresh during a read waits for it: the list is filled once, not twice.
				int sessions = peer.Sessions;
				TestBed.Call(dialog, "OnRefreshList", null, EventArgs.Empty);
				TestBed.Call(dialog, "OnRefreshList", null, EventArgs.Empty);
				// Each full read opens one session per account, so two reads of two accounts end
				// four sessions; a third read would make it six.
				TestBed.WaitFor(() => peer.Sessions == sessions + 4);
				WaitForMessages(dialog, 2);
				Assert.Equal(new[] { "first", "third" }, headerList.Items.Cast<ListViewItem>().Select(i => i.Text));

				// Preview of one message: its subject in the title, what TOP returned in the text.
				headerList.Items[1].Selected = true;
				string title = null, text = null;
				// OnPreview opens the preview modally and blocks, so the timer reads the window
				// and closes it from inside that modal loop.
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += delegate
				{
					PreviewWindow preview = Application.OpenForms.OfType<PreviewWindow>().FirstOrDefault();
					if (preview == null)
						return;
					timer.Stop();
					title = preview.Text;
					text = TestBed.Field<TextBox>(preview, "previewText").Text;
					preview.Close();
				};
				timer.Start();
				TestBed.Call(dialog, "OnPreview", null, EventArgs.Empty);
				Assert.Equal("Preview: third", title);
				Assert.Contains("Subject: third", text);
				Assert.Contains("Body of third", text);
			}
		}

		[Fact]
		public void HeadersUnfoldJoinRepeatsAndStopAtTheBody()
		{
			using (Pop3Peer peer = new Pop3Peer())
			{
				peer.AddUser("alice", "a");
				// The extra text adds two Received lines and an X-Long header whose second line
				// starts with a tab, which makes it a continuation.
				peer.Deliver("alice", "folded", extra: "Received: by one\r\nReceived: by two\r\nX-Long: first part\r\n\tsecond part\r\n");
				TcpClient client = new TcpClient("127.0.0.1", peer.Port);
				POP3Connection connection = new POP3Connection(client.GetStream(), "Home");
				connection.VerifyConnection();
				Assert.Equal(POP3Connection.ResultType.Success, connection.SendLogin("alice", "a"));
				// The request is for message 1 with up to 10 body lines, which TOP returns after
				// the headers.
				MessageHeaders mh = connection.GetHeaders(1, 10);
				connection.SendQuit();
				connection.Close();

				Assert.Equal("folded", mh.GetValue("Subject"));
				// Repeated fields and folded continuations are both joined with "\n", and the
				// leading tab of the continuation is dropped.
				Assert.Equal("by one\nby two", mh.GetValue("Received"));
				Assert.Equal("first part\nsecond part", mh.GetValue("X-Long"));
				// Parsing of fields stops at the blank line, but the body lines still reach
				// Preview.
				Assert.False(mh.HasValue("Body of folded"));
				Assert.Contains("Body of folded\r\nline 2\r\n", mh.Preview);
			}
		}

		[Fact]
		public void AConnectionDroppedDuringTopEndsTheRead()
		{
			using (Pop3Peer peer = new Pop3Peer())
			{
				peer.AddUser("alice", "a");
				peer.Deliver("alice", "cut");
				// The peer sends one header line of the TOP answer and then closes the connection.
				peer.DropDuringTop = true;
				TcpClient client = new TcpClient("127.0.0.1", peer.Port);
				POP3Connection connection = new POP3Connection(client.GetStream(), "Home");
				connection.VerifyConnection();
				connection.SendLogin("alice", "a");
				Exception error = null;
				// GetHeaders runs on a background thread with a ten-second join, so a read that
				// hangs fails the test instead of stalling the whole run.
				Thread read = new Thread(() => error = Record.Exception(() => connection.GetHeaders(1, 10))) { IsBackground = true };
				read.Start();
				Assert.True(read.Join(10000));
				Assert.IsType<IOException>(error);
			}
		}

		/// <summary>
		/// Zone names are turned into offsets and the result is in universal time: 11:00 EST is
		/// 16:00, 11:00 PDT is 18:00, and 11:00 +0200 is 09:00. A two-digit year also parses, and
		/// so do English names under a German culture.
		/// </summary>
		[Theory]
		[InlineData("Tue, 8 Dec 2026 11:00:00 EST", 16)]
		[InlineData("Tue, 8 Dec 2026 11:00:00 GMT", 11)]
		[InlineData("8 Dec 2026 11:00:00 +0200 (CEST)", 9)]
		[InlineData("Tue, 8 Dec 26 11:00:00 PDT", 18)]
		[InlineData("Tue, 8 Dec 2026 11:00:00 GMT", 11, "de-DE")]
		public void DatesWithZoneNamesParseToUniversalTime(string date, int hour, string culture = null)
		{
			System.Globalization.CultureInfo current = Thread.CurrentThread.CurrentCulture;
			if (culture != null)
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
			try
			{
				MessageHeaders mh = new MessageHeaders();
				mh.SetValue("Date", date);
				Assert.Equal(new DateTime(2026, 12, 8, hour, 0, 0), mh.GetDate());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = current;
			}
		}

		[Fact]
		public void AnUnreadableDateIsLoggedAndFallsBackTo1970()
		{
			ErrorLog.GetInstance().Clear();
			// The account name given to this constructor is written into the log entry for the
			// unreadable date.
			MessageHeaders mh = new MessageHeaders("Home", 1);
			mh.SetValue("Date", "sometime last week");
			Assert.Equal(new DateTime(1970, 1, 1), mh.GetDate());
			Assert.Equal("Home", ErrorLog.GetInstance().GetEntries()[0].Account);
		}

		[Fact]
		public void SizesUseTheLargestUnitTheyExceed()
		{
			// Each size is shown in the largest unit it exceeds, with the value cut to a whole
			// number. 1024 stays in bytes, 1025 gives 1 kb, 1572864 (one and a half Mb) gives 1
			// Mb, and int.MaxValue, just under two Gb, gives 1 Gb.
			Assert.Equal("1024 bytes", MessageHeaders.formatSize(1024));
			Assert.Equal("1 kb", MessageHeaders.formatSize(1025));
			Assert.Equal("1 Mb", MessageHeaders.formatSize(1572864));
			Assert.Equal("1 Gb", MessageHeaders.formatSize(int.MaxValue));
		}

		[Fact]
		public void CompareHeadersBreaksTiesByDateThenSubject()
		{
			TestBed.ResetRegistry();
			using (Pop3Peer peer = new Pop3Peer())
			{
				peer.AddUser("alice", "a");
				TestBed.AddAccount("Home", peer.Port, "alice", "a");
				HeaderDialog dialog = new HeaderDialog();
				// The dialog is not shown; waiting for the single account's read keeps that read
				// from changing the sort state while the comparisons run.
				TestBed.WaitFor(() => TestBed.Field<Label>(dialog, "accountLabel").Text == "Read 1 of 1 accounts");
				MessageHeaders older = Message("b", "Mon, 7 Dec 2026 10:00:00 +0000", 100);
				MessageHeaders newer = Message("a", "Tue, 8 Dec 2026 10:00:00 +0000", 100);
				MessageHeaders sameDate = Message("c", "Tue, 8 Dec 2026 10:00:00 +0000", 100);

				// Size first: equal sizes fall back to the date, equal dates to the subject.
				TestBed.Call(dialog, "OnColumnClick", null, new ColumnClickEventArgs(2));
				// The sizes are equal, so the earlier date sorts first. With equal dates, subject
				// "a" sorts before "c". The smaller size wins despite its later subject.
				Assert.True(dialog.CompareHeaders(older, newer) < 0);
				Assert.True(dialog.CompareHeaders(newer, sameDate) < 0);
				Assert.True(dialog.CompareHeaders(Message("z", "Mon, 7 Dec 2026 10:00:00 +0000", 50), newer) < 0);
			}
		}

		private static MessageHeaders Message(string subject, string date, int size)
		{
			MessageHeaders mh = new MessageHeaders();
			mh.SetValue("Subject", subject);
			mh.SetValue("Date", date);
			mh.MessageSize = size;
			return mh;
		}

		[Fact]
		public void SpamAssassinAddsItsHeadersOnlyWhenTurnedOn()
		{
			Preferences prefs = Preferences.GetInstance();
			// The message uses bare "\n" line ends and ends with a "." line.
			string message = "From: a@example.org\nTo: b@example.org\nSubject: hi\n\nhello\n.\n";
			prefs.UseSpamAssassin = false;
			// With the preference off, the text comes back unchanged and no process is started.
			Assert.Equal(message, new SpamAssassin().FilterString(message));

			prefs.UseSpamAssassin = true;
			prefs.PerlLocation = "/usr/bin/perl";
			prefs.SpamAssassinLocation = "/usr/bin/spamassassin";
			try
			{
				string filtered = new SpamAssassin().FilterString(message);
				Assert.Contains("X-Spam-Status: ", filtered);
				// The original headers are still present among the added X-Spam headers.
				Assert.Contains("Subject: hi\n", filtered);
			}
			finally
			{
				// The preference is turned off again, because the singleton is shared with other
				// tests.
				prefs.UseSpamAssassin = false;
			}
		}
	}
}

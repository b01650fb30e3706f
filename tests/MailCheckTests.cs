/*
 * Runs MainWindow's mail check against a loopback Pop3Peer and reads the outcome from the tray
 * icon text, the window's error panel and ErrorLog. Each test resets the registry, adds accounts
 * that point at the peer's port, and calls the private CheckMailNow handler directly instead of
 * waiting for the timer. BogMailTray states are also set by hand to check the exact wording of
 * each state, including the 63-character limit.
 */
using System;
using System.Windows.Forms;
using JallaVel.BogMail_NET;
using Xunit;

namespace BogMail.Tests
{
	public class MailCheckTests
	{
		private static void CheckMailNow(MainWindow window)
		{
			// The null sender and empty arguments fit the event-handler signature that
			// CheckMailNow has.
			TestBed.Call(window, "CheckMailNow", null, EventArgs.Empty);
		}

		[Fact]
		public void StartUpAndCheckMailNowCountNewThenOldMail()
		{
			TestBed.ResetRegistry();
			using (Pop3Peer peer = new Pop3Peer())
			{
				peer.AddUser("alice", "secret");
				peer.Deliver("alice", "one");
				peer.Deliver("alice", "two");
				TestBed.AddAccount("Home", peer.Port, "alice", "secret");

				MainWindow window = new MainWindow();
				// Building the window already runs one check, so both delivered messages count as
				// new.
				Assert.Equal("New mail: 2 message(s)", TestBed.TrayText());
				peer.Deliver("alice", "three");
				CheckMailNow(window);
				Assert.Equal("New mail: 3 message(s)", TestBed.TrayText());
				CheckMailNow(window);
				// Nothing has arrived since the last check, so the same three messages are
				// reported as old.
				Assert.Equal("3 message(s), no new mail", TestBed.TrayText());
			}
		}

		[Fact]
		public void FailedAccountsSetTheErrorStatesAndTheLog()
		{
			TestBed.ResetRegistry();
			ErrorLog.GetInstance().Clear();
			using (Pop3Peer peer = new Pop3Peer())
			{
				MainWindow window = new MainWindow();
				Assert.Equal("No mail accounts defined", TestBed.TrayText());

				peer.AddUser("alice", "secret");
				MailAccount bad = TestBed.AddAccount("Bad", peer.Port, "alice", "wrong");
				CheckMailNow(window);
				Assert.Equal("Login Failure on account Bad", TestBed.TrayText());
				int errors = ErrorLog.GetInstance().GetEntries().Length;
				Assert.True(errors > 0);
				// The error panel shows the number of ErrorLog entries, not the number of failed
				// accounts.
				Assert.Equal(String.Format("{0} Errors!!!", errors), TestBed.Field<StatusBarPanel>(window, "errorPanel").Text);

				bad.Erase();
				// Nothing listens on ClosedPort, so this account fails at connect and not at
				// login.
				MailAccount down = TestBed.AddAccount("Down", TestBed.ClosedPort(), "alice", "secret");
				CheckMailNow(window);
				Assert.Equal("Connect error on account: Down", TestBed.TrayText());

				down.Erase();
				TestBed.AddAccount("Bad", peer.Port, "alice", "wrong");
				TestBed.AddAccount("Good", peer.Port, "alice", "secret");
				peer.Deliver("alice", "one");
				peer.Deliver("alice", "two");
				peer.Deliver("alice", "three");
				CheckMailNow(window);
				// One account fails and one succeeds, so the tray reports the partial error
				// together with the good account's count of three.
				Assert.Equal("Errors on some accounts, 3 message(s) on the others", TestBed.TrayText());
			}
		}

		/// <summary>
		/// Raises what a click of the tray icon raises under Mono: MouseClick and then Click.
		/// </summary>
		private static void ClickIcon(MouseButtons button)
		{
			// MouseClick comes before Click, the same order as a real click of the icon.
			TestBed.Call(TestBed.TrayIcon(), "OnMouseClick", new MouseEventArgs(button, 1, 0, 0, 0));
			TestBed.Call(TestBed.TrayIcon(), "OnClick", EventArgs.Empty);
		}

		[Fact]
		public void TrayClicksAndStatesTellTheStateAndTheCount()
		{
			TestBed.ResetRegistry();
			MainWindow window = new MainWindow();
			// A left click of the icon shows or hides the window; a right click only opens the menu.
			BogMailTray tray = BogMailTray.GetInstance();
			// The first left click shows the window, the right click leaves it as it was, and the
			// second left click hides it.
			ClickIcon(MouseButtons.Left);
			Assert.True(window.Visible);
			ClickIcon(MouseButtons.Right);
			Assert.True(window.Visible);
			ClickIcon(MouseButtons.Left);
			Assert.False(window.Visible);

			tray.SetNoMessages();
			Assert.Equal("No messages", TestBed.TrayText());
			tray.SetOldMessages(4);
			Assert.Equal("4 message(s), no new mail", TestBed.TrayText());
			tray.SetNewMessages(5);
			Assert.Equal("New mail: 5 message(s)", TestBed.TrayText());

			// With nothing counted elsewhere, the error of the failed account stands.
			tray.SetErrorState("Login Failure on account Home", false);
			// A partial count of zero keeps the failed account's own message; a count of two
			// switches to the combined message.
			tray.SetPartialError(0);
			Assert.Equal("Login Failure on account Home", TestBed.TrayText());
			tray.SetPartialError(2);
			Assert.Equal("Errors on some accounts, 2 message(s) on the others", TestBed.TrayText());

			// NotifyIcon takes at most 63 characters.
			tray.SetErrorState("Login Failure on account " + new string('x', 80), false);
			// The text here is 105 characters long and is cut to 63.
			Assert.Equal(63, TestBed.TrayText().Length);
		}

		[Fact]
		public void ErrorLogCountsAndClears()
		{
			ErrorLog log = ErrorLog.GetInstance();
			log.Clear();
			int lastCount = -1;
			// The handler receives the running total after each AddEntry, and 0 after Clear.
			ErrorLog.ErrorEvent handler = delegate(int count) { lastCount = count; };
			log.ErrorsChanged += handler;
			try
			{
				log.AddEntry("Home", "first");
				log.AddEntry("Work", "second");
				Assert.Equal(2, lastCount);
				Assert.Equal("Work", log.GetEntries()[1].Account);
				Assert.Equal("second", log.GetEntries()[1].Message);

				log.Clear();
				Assert.Equal(0, lastCount);
				Assert.Empty(log.GetEntries());
			}
			finally
			{
				log.ErrorsChanged -= handler;
			}
		}
	}
}

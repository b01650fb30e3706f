/*
 * Stores, reads, renames and erases mail accounts and preferences in the registry, as the account
 * dialogs do. Each test starts with TestBed.ResetRegistry, creates accounts through
 * TestBed.AddAccount or MailAccount, and checks what MailAccount.GetAccounts reads back. The forms
 * are driven by setting their private controls through TestBed.Field and calling their private
 * handlers through TestBed.Call, so renaming a control or a handler breaks these tests. The
 * preferences test works on the shared Preferences singleton and resets UseSpeech in a finally
 * block, because other tests see the same instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JallaVel.BogMail_NET;
using Microsoft.Win32;
using Xunit;

namespace BogMail.Tests
{
	public class AccountTests
	{
		[Fact]
		public void AccountsAreWrittenReadBackRenamedAndErasedAsTheDialogsDoIt()
		{
			TestBed.ResetRegistry();
			AccountPropertiesForm form = new AccountPropertiesForm();
			// AddAccount already stores the account, so this Write stores it a second time under
			// the same name; Assert.Single below shows that the second write replaces the entry
			// and does not add another.
			MailAccount written = TestBed.AddAccount("Home Mail", 995, "alice", "pa55 word");
			written.AccountClass = MailAccount.AccountType.SecurePop3;
			written.Write();

			MailAccount read = Assert.Single(MailAccount.GetAccounts());
			Assert.Equal("Home Mail", read.AccountName);
			Assert.Equal("pa55 word", read.Password);
			Assert.Equal(MailAccount.AccountType.SecurePop3, read.AccountClass);
			Assert.Equal("Secure POP3 (SSL/TLS)", read.GetAccountTypeName());

			// Edit and rename: the form hands back a new account, the old entry is erased.
			form.Account = read;
			TestBed.Field<TextBox>(form, "accountNameText").Text = "Work Mail";
			TestBed.Field<TextBox>(form, "serverNameText").Text = "mail.example.org";
			// Reading Account after editing the text boxes gives a new MailAccount object. Port
			// and password are not edited here, and the checks below show that they carry over
			// from the account that was passed in.
			MailAccount renamed = form.Account;
			Assert.NotSame(read, renamed);
			// The old entry is erased before the new one is written. The renamed entry is stored
			// under its new name, so the old one stays unless it is erased.
			read.Erase();
			renamed.Write();

			read = Assert.Single(MailAccount.GetAccounts());
			Assert.Equal("Work Mail", read.AccountName);
			Assert.Equal("mail.example.org", read.ServerName);
			Assert.Equal(995u, read.PortNumber);
			Assert.Equal("pa55 word", read.Password);

			read.Erase();
			Assert.Empty(MailAccount.GetAccounts());
		}

		[Fact]
		public void AnEditWhoseWriteFailsKeepsTheAccount()
		{
			TestBed.ResetRegistry();
			TestBed.AddAccount("Work", 110, "bob", "b");
			// A file where the key "Blocked" would go makes the write under that name fail.
			string blocker = Environment.GetEnvironmentVariable("HOME") + "/.mono/registry/CurrentUser/software/dorvovan/bogmail/blocked";
			// With this file in place, writing the key for an account named "Blocked" fails, while
			// the existing "Work" entry stays as it was.
			File.WriteAllText(blocker, "");
			AccountListDialog dialog = new AccountListDialog();
			dialog.Show();
			// The dialog is shown without blocking, so that an item can be selected before the
			// edit handler runs.
			TestBed.Field<ListView>(dialog, "accountListView").Items[0].Selected = true;
			// Rename to "Blocked" in the modal form, then dismiss the error box.
			Timer timer = new Timer { Interval = 100 };
			// OnEditSelected opens the properties form modally and does not return until it
			// closes, so the rename is made from timer ticks that run inside that modal loop.
			// ToArray takes a snapshot, because closing a form while looping over OpenForms would
			// change the collection.
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form is AccountPropertiesForm)
					{
						TestBed.Field<TextBox>(form, "accountNameText").Text = "Blocked";
						// After OnOK's write fails, an error box opens modally; a later tick
						// closes it through the else branch.
						TestBed.Call(form, "OnOK", null, EventArgs.Empty);
					}
					else if (form != dialog && form.Modal)
						form.Close();
				}
			};
			timer.Start();
			try
			{
				TestBed.Call(dialog, "OnEditSelected", null, EventArgs.Empty);
			}
			finally
			{
				// The blocker file is removed even if the call throws, so later tests can write
				// that key.
				timer.Stop();
				File.Delete(blocker);
				dialog.Close();
			}
			// Only "Work" remains: the failed write under the new name neither added an entry nor
			// removed the old one.
			Assert.Equal("Work", Assert.Single(MailAccount.GetAccounts()).AccountName);
		}

		[Fact]
		public void AV1AccountIsOfferedAndMigrated()
		{
			TestBed.ResetRegistry();
			Assert.Null(MailAccount.GetOldAccount("Old BogMail Account"));
			// Before any old-style values exist, there is nothing to migrate, so the migrate menu
			// item is disabled.
			Assert.False(TestBed.Field<MenuItem>(new AccountListDialog(), "migrateItem").Enabled);

			// These values sit directly under the BogMail key, outside the per-account layout.
			// Their presence alone enables migration.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DorvoVan\BogMail");
			key.SetValue("Server", "pop.example.org");
			key.SetValue("Username", "olduser");
			key.SetValue("Password", "oldpass");
			key.Close();
			Assert.True(TestBed.Field<MenuItem>(new AccountListDialog(), "migrateItem").Enabled);

			MailAccount old = MailAccount.GetOldAccount("Old BogMail Account");
			// No port was stored for the old account, and it comes back as 110.
			Assert.Equal(110u, old.PortNumber);
			old.Write();
			// RemoveOldAccount runs after Write, so the values are moved rather than lost;
			// afterwards GetOldAccount returns null.
			MailAccount.RemoveOldAccount();

			MailAccount migrated = Assert.Single(MailAccount.GetAccounts());
			Assert.Equal("Old BogMail Account", migrated.AccountName);
			Assert.Equal("olduser", migrated.UserName);
			Assert.Equal("oldpass", migrated.Password);
			Assert.Null(MailAccount.GetOldAccount("Old BogMail Account"));
		}

		[Fact]
		public void TheFormRefusesAnEmptyOrADuplicateName()
		{
			TestBed.ResetRegistry();
			TestBed.AddAccount("Home", 110, "alice", "a");
			AccountPropertiesForm form = new AccountPropertiesForm();
			TextBox name = TestBed.Field<TextBox>(form, "accountNameText");

			// A non-null result is a refusal: first the empty name is refused. "Home" passes while
			// ValidateDuplication is off and is refused once it is on.
			Assert.NotNull(TestBed.Call(form, "CheckAccountName"));
			name.Text = "Home";
			Assert.Null(TestBed.Call(form, "CheckAccountName"));
			form.ValidateDuplication = true;
			Assert.NotNull(TestBed.Call(form, "CheckAccountName"));
			name.Text = "Work";
			Assert.Null(TestBed.Call(form, "CheckAccountName"));
		}

		[Fact]
		public void PreferencesAreStoredAndKeepTheirRanges()
		{
			TestBed.ResetRegistry();
			Preferences prefs = Preferences.GetInstance();
			int changes = 0;
			EventHandler handler = delegate { changes++; };
			prefs.OnPreferenceChange += handler;
			try
			{
				// The out-of-range values 0 and 9 are ignored, because 15 and 20 are read back.
				// All these sets plus Write raise a single change event.
				prefs.CheckInterval = 15;
				prefs.CheckInterval = 0;
				prefs.PreviewLines = 20;
				prefs.PreviewLines = 9;
				prefs.PerlLocation = "/usr/bin/perl";
				prefs.UseSpeech = true;
				prefs.Write();
				Assert.Equal(1, changes);

				// A fresh instance is built through the non-public constructor, so the values come
				// from storage and not from the singleton's memory.
				Preferences stored = (Preferences)Activator.CreateInstance(typeof(Preferences), true);
				Assert.Equal(15, stored.CheckInterval);
				Assert.Equal(20, stored.PreviewLines);
				Assert.Equal("/usr/bin/perl", stored.PerlLocation);
				Assert.True(stored.UseSpeech);
				Assert.False(stored.UseSpamAssassin);
			}
			finally
			{
				prefs.OnPreferenceChange -= handler;
				prefs.UseSpeech = false;
			}
		}
	}
}

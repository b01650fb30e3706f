/*
 * Registers a recording script as the current user's default mail client, then calls the main
 * window's read-mail handler. It waits until the script records the expected arguments. This is
 * checked twice: once with a command whose arguments contain %HOME%, and once with a bare command.
 */
using System;
using System.IO;
using System.Reflection;
using JallaVel.BogMail_NET;
using Microsoft.Win32;
using Xunit;

namespace BogMail.Tests
{
	public class ReadMailTests
	{
		[Fact]
		public void ReadMailStartsTheDefaultClientWithItsArguments()
		{
			string started;
			string mailer = TestBed.ArgumentRecorder("bogmail-mailer", out started);

			RegistryKey clients = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Clients\Mail");
			clients.SetValue("", "TestMail");
			clients.CreateSubKey(@"TestMail\shell\open\command").SetValue("", mailer + " -mail %HOME%");
			// MailApplication reads the registry once, at its first use.
			FieldInfo instance = typeof(MailApplication).GetField("theInstance", BindingFlags.Static | BindingFlags.NonPublic);
			instance.SetValue(null, null);

			TestBed.ResetRegistry();
			MainWindow window = new MainWindow();
			TestBed.Call(window, "OnReadMail", null, EventArgs.Empty);
			// The recorded text shows that %HOME% in the registry command was expanded to the
			// environment value.
			TestBed.WaitFor(() => File.Exists(started)
				&& File.ReadAllText(started).Trim() == "-mail " + Environment.GetEnvironmentVariable("HOME"));

			// A command with no arguments starts too.
			File.Delete(started);
			clients.CreateSubKey(@"TestMail\shell\open\command").SetValue("", mailer);
			// Clears the singleton again so the changed command is read.
			instance.SetValue(null, null);
			TestBed.Call(window, "OnReadMail", null, EventArgs.Empty);
			TestBed.WaitFor(() => File.Exists(started) && File.ReadAllText(started).Trim() == "");
		}
	}
}

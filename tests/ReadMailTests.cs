using System;
using System.Diagnostics;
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
			string dir = Path.Combine(Path.GetTempPath(), "bogmail-mailer");
			Directory.CreateDirectory(dir);
			string started = Path.Combine(dir, "started");
			File.Delete(started);
			string mailer = Path.Combine(dir, "mailer");
			File.WriteAllText(mailer, "#!/bin/sh\necho \"$@\" > " + started + "\n");
			Process.Start("chmod", "+x " + mailer).WaitForExit();

			RegistryKey clients = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Clients\Mail");
			clients.SetValue("", "TestMail");
			clients.CreateSubKey(@"TestMail\shell\open\command").SetValue("", mailer + " -mail %HOME%");
			// MailApplication reads the registry once, at its first use.
			typeof(MailApplication).GetField("theInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

			TestBed.ResetRegistry();
			MainWindow window = new MainWindow();
			TestBed.Call(window, "OnReadMail", null, EventArgs.Empty);
			TestBed.WaitFor(() => File.Exists(started)
				&& File.ReadAllText(started).Trim() == "-mail " + Environment.GetEnvironmentVariable("HOME"));
		}
	}
}

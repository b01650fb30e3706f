using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using JallaVel.BogMail_NET;
using Microsoft.Win32;
using Xunit;

// The program's state lives in singletons and in the registry, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BogMail.Tests
{
	public static class TestBed
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Removes every account and preference the program keeps.
		/// </summary>
		public static void ResetRegistry()
		{
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\DorvoVan\BogMail", false);
		}

		public static MailAccount AddAccount(string name, int port, string user, string password)
		{
			MailAccount account = new MailAccount(name);
			account.ServerName = "127.0.0.1";
			account.PortNumber = (uint)port;
			account.UserName = user;
			account.Password = password;
			account.Write();
			return account;
		}

		/// <summary>
		/// A loopback port with nothing listening on it.
		/// </summary>
		public static int ClosedPort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static T Field<T>(object target, string name)
		{
			Type type = target as Type ?? target.GetType();
			return (T)type.GetField(name, Members).GetValue(target is Type ? null : target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			Type type = target as Type ?? target.GetType();
			return type.GetMethod(name, Members).Invoke(target is Type ? null : target, args);
		}

		public static System.Windows.Forms.NotifyIcon TrayIcon()
		{
			return Field<System.Windows.Forms.NotifyIcon>(BogMailTray.GetInstance(), "notifyIcon");
		}

		public static string TrayText()
		{
			return TrayIcon().Text;
		}

		/// <summary>
		/// A script in a temporary folder of its own that writes its arguments to the file record.
		/// </summary>
		public static string ArgumentRecorder(string folder, out string record)
		{
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), folder);
			System.IO.Directory.CreateDirectory(dir);
			record = System.IO.Path.Combine(dir, "record");
			System.IO.File.Delete(record);
			string script = System.IO.Path.Combine(dir, "script");
			System.IO.File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + record + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
			return script;
		}

		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++)
			{
				// The message list's read thread hands its changes of the controls to this thread.
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(50);
			}
			Assert.True(condition());
		}
	}
}

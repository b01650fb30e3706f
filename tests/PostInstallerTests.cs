/*
 * Runs the installer's entry point through reflection and checks what it leaves behind. An install
 * with desktop, startup and run-now options must write two shortcut files that point at the
 * notifier's build folder and must start the notifier. A later uninstall must delete both files
 * and leave no notifier process running.
 */
using System;
using System.IO;
using System.Linq;
using BogMailInstallation;
using Xunit;

namespace BogMail.Tests
{
	public class PostInstallerTests
	{
		private static void Main(params string[] args)
		{
			// Main is private and found by name, so the args array goes in as its single params
			// argument.
			TestBed.Call(typeof(PostInstaller), "Main", new object[] { args });
		}

		/// <summary>
		/// The processes, Mono's among them, whose command line names the notifier.
		/// </summary>
		private static string[] Notifiers()
		{
			return Directory.GetDirectories("/proc")
				.Where(dir => File.Exists(dir + "/cmdline") && File.ReadAllText(dir + "/cmdline").Contains("BogMail.NET.exe"))
				.ToArray();
		}

		[Fact]
		public void InstallMakesTheShortcutsAndStartsTheNotifierAndUninstallUndoesIt()
		{
			// The notifier's own build folder, beside this one.
			string installDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/').Replace(
				Path.Combine("tests", "bin"), Path.Combine("JallaVel.BogMail_NET", "bin")) + "/";
			string desktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "BogMail.lnk");
			string startupShortcut = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "/BogMail.lnk";

			Main(installDir, "desktop=1", "startup=1", "runnow=1");
			Assert.Contains("TargetPath=" + installDir + "BogMail.NET.exe", File.ReadAllText(desktopShortcut));
			Assert.Contains("WorkingDirectory=" + installDir, File.ReadAllText(startupShortcut));
			// The notifier starts asynchronously, so this polls instead of checking once.
			TestBed.WaitFor(() => Notifiers().Length > 0);

			Main("/uninstall");
			Assert.False(File.Exists(desktopShortcut));
			Assert.False(File.Exists(startupShortcut));
			Assert.Empty(Notifiers());
		}
	}
}

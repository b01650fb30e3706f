using System;
using System.Collections;
using System.IO;
using System.Diagnostics;

namespace BogMailInstallation
{
	public class PostInstaller
	{
		/// <summary>
		///  does the actual post-installation work. Any argument that
		///  is not one of the recognised options is taken as the folder
		///  where BogMail was installed; the last such argument wins.
		///  With /uninstall, running instances are stopped and the
		///  shortcuts are removed instead.
		/// </summary>
		/// <remarks>
		///  <para>Usage: BogMailInstallation /uninstall</para>
		///  <para>Usage: BogMailInstallation "installdir" desktop=1 startup=1 runnow=1</para>
		/// </remarks>
		[STAThread]
		static void Main(string[] args)
		{
			bool doUninstall = false;
			bool doDesktopItem = false;
			bool doStartupItem = false;
			bool doRunNow = false;
			string targetDir = "";

			// An empty or missing folder argument leaves targetDir as "", so the paths point at
			// the bare executable name.
			for (int argc=0; argc<args.Length; argc++)
			{
				switch (args[argc])
				{
					case "/uninstall":
						doUninstall = true;
						break;
					case "desktop=1":
						doDesktopItem = true;
						break;
					case "startup=1":
						doStartupItem = true;
						break;
					case "runnow=1":
						doRunNow = true;
						break;
					default:
						targetDir = args[argc];
						break;
				}
			}

			if (doUninstall)
			{
				// Running copies are stopped before the shortcuts are removed, and uninstall
				// returns before any shortcut is created or the program is started, whatever other
				// options were given.
				KillTool();

				RemoveItems();

				return;
			}

			if (doDesktopItem)
			{
				CreateDesktopShortcut(targetDir);
			}

			if (doStartupItem)
			{
				CreateStartupShortcut(targetDir);
			}

			if (doRunNow)
			{
				RunTarget(targetDir);
			}
		}


		private static void RemoveItems()
		{
			string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
			string startupPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);

			// File.Delete does not fail when the file is absent, so removal still works if a
			// shortcut was never created.
			File.Delete(startupPath + "\\" + shortcutName);
			File.Delete(desktopPath + "\\" + shortcutName);
		}


		private static void KillTool()
		{
			// kill all instances of the tool
			ArrayList procMatch = new ArrayList(Process.GetProcessesByName("BogMail.NET"));
			procMatch.AddRange(GetMonoInstances());
			foreach (Process p in procMatch)
			{
				p.Kill();
				// Waiting for each instance to exit means none is still running when the shortcuts
				// are removed.
				p.WaitForExit();
			}
		}


		/// <summary>
		///  Under Mono the tool runs in a process named after the runtime,
		///  whose command line names the tool: "mono installdir/BogMail.NET.exe".
		/// </summary>
		private static ArrayList GetMonoInstances()
		{
			ArrayList instances = new ArrayList();
			foreach (Process p in Process.GetProcesses())
			{
				string cmdline = "/proc/" + p.Id + "/cmdline";
				if (!File.Exists(cmdline))
					continue;
				foreach (string arg in File.ReadAllText(cmdline).Split('\0'))
				{
					if (Path.GetFileName(arg) == targetName)
					{
						instances.Add(p);
						break;
					}
				}
			}
			return instances;
		}


		private static void CreateShortcut(string target, string linkname, string dir)
		{
			IWshRuntimeLibrary.WshShellClass Shell = new IWshRuntimeLibrary.WshShellClass();
			IWshRuntimeLibrary.WshShortcut Shortcut = (IWshRuntimeLibrary.WshShortcut)Shell.CreateShortcut(linkname);

			Shortcut.TargetPath = target;
			Shortcut.WorkingDirectory = dir;
			// The icon is taken from the executable itself.
			Shortcut.IconLocation = target;
			Shortcut.Save();
		}

		private static void CreateDesktopShortcut(string targetDir)
		{
			string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
			
			// targetDir is joined to targetName with no separator, so it must end in a backslash;
			// "C:\BogMail\" gives "C:\BogMail\BogMail.NET.exe", while "C:\BogMail" gives
			// "C:\BogMailBogMail.NET.exe".
			CreateShortcut(targetDir + targetName, desktopPath + "\\" + shortcutName, targetDir);
		}

		private static void CreateStartupShortcut(string targetDir)
		{
			string startupPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);

			CreateShortcut(targetDir + targetName, startupPath + "\\" + shortcutName, targetDir);
		}

		private static void RunTarget(string targetDir)
		{
			Process.Start(targetDir + targetName);
		}

		const string shortcutName = "BogMail.lnk";
		const string targetName = "BogMail.NET.exe";
	}
}

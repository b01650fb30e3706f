/*
 * Finds the default mail client's launch command in the registry and starts it. GetInstance
 * creates the one instance on its first call. The constructor looks up the client name under the
 * current user and then the local machine, and only when a name is found does it read that
 * client's open command in the same order. Execute splits the command into program and arguments
 * and starts the program; it does nothing when no command was found or the command does not parse.
 */
using System;

namespace JallaVel.BogMail_NET
{
	using System.Text.RegularExpressions;
	using Microsoft.Win32;
	using System.Diagnostics;

	public class MailApplication
	{
		private static MailApplication theInstance = null;

		private const string mailReadKey = @"SOFTWARE\Clients\Mail";
		private const string mailExeKey = @"shell\open\command";

		private string appName = null;
		private string commandLine = null;

		private MailApplication()
		{
			Initialise();
		}

		private void Initialise()
		{
			appName = GetDefaultAppName();
			if (appName != "" && appName != null)
				commandLine = GetCommandLine(appName);
		}

		public string ApplicationName { get { return appName; } }
		public string CommandLine { get { return commandLine; } }
	
		private string GetDefaultAppName()
		{
			string name = GetDefaultAppName(Registry.CurrentUser);
			if (name == "" || name == null)
				name = GetDefaultAppName(Registry.LocalMachine);
			return name;
		}

		private string GetDefaultAppName(RegistryKey baseKey)
		{
			RegistryKey key = baseKey.OpenSubKey(mailReadKey);
			if (key == null)
				return null;
			// GetValue(null) reads the key's default value; a value that is not a string also
			// gives null, which moves the lookup on to the local machine.
			string value = key.GetValue(null) as string;
			key.Close();
			return value;
		}
	
		private string GetCommandLine(string appName)
		{
			string cmdLine = GetCommandLine(appName, Registry.CurrentUser);
			if (cmdLine == "" || cmdLine == null)
				cmdLine = GetCommandLine(appName, Registry.LocalMachine);
			return cmdLine;
		}

		private string GetCommandLine(string appName, RegistryKey baseKey)
		{
			string keyName = String.Format(@"{0}\{1}\{2}", mailReadKey, appName, mailExeKey);
			RegistryKey key = baseKey.OpenSubKey(keyName);
			if (key == null)
				return null;

			string value = key.GetValue(null) as string;
			key.Close();
			if (value != null)
				value = Environment.ExpandEnvironmentVariables(value);
			return value;
		}

		public void Execute()
		{
			if (CommandLine == null)
				return;
			// Group 1 is the executable path, possibly quoted; group 6 is everything after the
			// first run of spaces or tabs, empty for a command with no arguments.
			string regParse = @"^(((""[^""]*"")|('[^']*')|([^' ""	]*))+)(?:[ 	]+(.*))?$";
			Regex regex = new Regex(regParse);
			Match match = regex.Match(CommandLine);
			if (!match.Success)
				return;
			// For mail.exe -compose the regex gives FileName mail.exe and Arguments -compose; with
			// UseShellExecute off, the program is started directly and not through the shell.
			Process mailProcess = new Process();
			mailProcess.StartInfo.UseShellExecute = false;
			mailProcess.StartInfo.CreateNoWindow = true;
			mailProcess.StartInfo.FileName = match.Groups[1].Value;
			mailProcess.StartInfo.Arguments = match.Groups[6].Value;
			mailProcess.Start();
		}

		public static MailApplication GetInstance()
		{
			if (theInstance == null)
				theInstance = new MailApplication();
			return theInstance;
		}
	}
}

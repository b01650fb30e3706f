// Stand-in for the Windows Script Host shell's IWshRuntimeLibrary (a host program that is not
// here): only what PostInstaller calls. Save writes a shortcut file holding its target, working
// folder and icon as text.
using System.IO;

namespace IWshRuntimeLibrary
{
	public class WshShellClass
	{
		public object CreateShortcut(string PathLink)
		{
			return new WshShortcut(PathLink);
		}
	}

	public class WshShortcut
	{
		private string fullName;

		public WshShortcut(string pathLink)
		{
			// The caller builds Windows paths; "\" is taken as the folder separator here too.
			fullName = pathLink.Replace('\\', Path.DirectorySeparatorChar);
		}

		public string TargetPath { get; set; }
		public string WorkingDirectory { get; set; }
		public string IconLocation { get; set; }

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fullName)));
			File.WriteAllText(fullName, string.Format("TargetPath={0}\nWorkingDirectory={1}\nIconLocation={2}\n",
				TargetPath, WorkingDirectory, IconLocation));
		}
	}
}

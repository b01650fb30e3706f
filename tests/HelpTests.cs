using System;
using System.IO;
using JallaVel.BogMail_NET;
using Xunit;

namespace BogMail.Tests
{
	public class HelpTests
	{
		[Fact]
		public void ATopicOpensInTheBrowser()
		{
			// xdg-open hands the page to the command in BROWSER.
			string dir = Path.Combine(Path.GetTempPath(), "bogmail-browser");
			Directory.CreateDirectory(dir);
			string opened = Path.Combine(dir, "opened");
			File.Delete(opened);
			File.WriteAllText(Path.Combine(dir, "browser"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "browser")).WaitForExit();
			Environment.SetEnvironmentVariable("BROWSER", Path.Combine(dir, "browser"));

			HelpHelper.Launch(null, "accounts.htm");
			TestBed.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Trim().EndsWith("/help/accounts.htm"));
		}

		[Fact]
		public void SearchFindsThePageThatHoldsTheWord()
		{
			Assert.Equal("accounts.htm", HelpHelper.FindPage("MIGRATE"));
			Assert.Equal("headerlist.htm", HelpHelper.FindPage("clipboard"));
			Assert.Null(HelpHelper.FindPage("xylophone"));
		}
	}
}

/*
 * Checks that a help topic opens in the browser and that searching for a word finds the help page
 * that contains it.
 */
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
			string opened;
			// The test waits until the file named by opened ends with the topic's help path.
			Environment.SetEnvironmentVariable("BROWSER", TestBed.ArgumentRecorder("bogmail-browser", out opened));

			HelpHelper.Launch(null, "accounts.htm");
			TestBed.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Trim().EndsWith("/help/accounts.htm"));
		}

		[Fact]
		public void SearchFindsThePageThatHoldsTheWord()
		{
			// "MIGRATE" in capitals still finds its page, so the search ignores case. A word on no
			// page gives null.
			Assert.Equal("accounts.htm", HelpHelper.FindPage("MIGRATE"));
			Assert.Equal("headerlist.htm", HelpHelper.FindPage("clipboard"));
			Assert.Null(HelpHelper.FindPage("xylophone"));
		}
	}
}

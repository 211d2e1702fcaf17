/*
 * Checks that Log keeps lines in memory until Open, then appends to a file beside the program
 * without clearing it.
 */
using System;
using System.IO;
using Xunit;

namespace IcePadSetup.Tests
{
	public class LogTests
	{
		[Fact]
		public void LinesStayInTextUntilOpenThenAppendBesideTheProgram()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup-window.log");
			File.WriteAllText(file, "from an earlier run" + Environment.NewLine);

			Log.Write("before open");
			Assert.Contains("before open", Log.Text.ToString());
			Assert.DoesNotContain("before open", File.ReadAllText(file));

			Log.Open(Options.Parse(new string[0]));
			Log.Write("after open");

			string[] lines = File.ReadAllLines(file);
			// Two lines prove that Open keeps the earlier contents and does not write the buffered
			// line.
			Assert.Equal(2, lines.Length);
			Assert.Equal("from an earlier run", lines[0]);
			// Each line in the file starts with a two-digit hour, minute and second stamp.
			Assert.Matches(@"^\d\d:\d\d:\d\d after open$", lines[1]);
			Assert.Contains("after open", Log.Text.ToString());
		}
	}
}

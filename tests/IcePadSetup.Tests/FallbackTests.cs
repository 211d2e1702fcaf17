using System;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using Xunit;

namespace IcePadSetup.Tests
{
	// The runner these tests write is a shell script.
	[UnsupportedOSPlatform("windows")]
	public class FallbackTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "icepad-fallback-" + Guid.NewGuid().ToString("N"));
		private readonly string runner;
		private readonly string calls;

		public FallbackTests()
		{
			Directory.CreateDirectory(dir);
			runner = Path.Combine(dir, "runner.sh");
			calls = Path.Combine(dir, "calls.txt");
			// The runner records how many arguments it got and what they were, one line a start.
			File.WriteAllText(runner, String.Format("#!/bin/sh\necho \"$# $*\" >> '{0}'\n", calls));
			File.SetUnixFileMode(runner, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string[] WaitForCalls()
		{
			for (int i = 0; i < 100 && !File.Exists(calls); i++) Thread.Sleep(100);
			// Leaves time for any other start to be recorded too.
			Thread.Sleep(500);
			return File.Exists(calls) ? File.ReadAllLines(calls) : new string[0];
		}

		[Fact]
		public void ClassicStartsTheRunnerWithClassicAlone()
		{
			Fallback.Classic(Options.Parse(new string[] { "--install", "--runner", runner }));

			Assert.Equal(new string[] { "1 --classic" }, WaitForCalls());
		}

		[Fact]
		public void ClassicStartsNothingInPreviewShotOrWithoutTheRunnerFile()
		{
			Fallback.Classic(Options.Parse(new string[] { "--preview", "install", "--runner", runner }));
			Fallback.Classic(Options.Parse(new string[] { "--shot", "welcome", "--runner", runner }));
			Fallback.Classic(Options.Parse(new string[] { "--runner", Path.Combine(dir, "missing.sh") }));
			Fallback.Classic(Options.Parse(new string[] { "--install" }));
			// A last real start shows that only it was recorded.
			Fallback.Classic(Options.Parse(new string[] { "--runner", runner }));

			Assert.Single(WaitForCalls());
		}
	}
}

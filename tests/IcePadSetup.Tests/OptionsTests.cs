/*
 * Checks how Options.Parse turns command-line words into fields: which flag wins when kinds
 * conflict, how preview and shot names pick the kind, and how value flags take their argument.
 */
using Xunit;

// Localization's language and Log's path are static, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IcePadSetup.Tests
{
	public class OptionsTests
	{
		[Fact]
		public void RealRunFlagsFillTheirFields()
		{
			// Kind flags and value flags can come in any order; each value flag takes the word
			// right after it.
			Options o = Options.Parse(new string[] { "--uninstall", "--runner", "R", "--instdir", "D", "--size", "1234", "--lang", "1046" });

			Assert.Equal(Kind.Uninstall, o.Kind);
			Assert.Equal("R", o.Runner);
			Assert.Equal("D", o.InstDir);
			Assert.Equal(1234L, o.SizeKB);
			Assert.Equal(1046, o.Lang);
			Assert.False(o.Preview);
			Assert.Null(o.Shot);
		}

		[Fact]
		public void KindFlagsAndPreviewFollowTheLastOneGiven()
		{
			// When kind flags conflict, the last one wins.
			Assert.Equal(Kind.Uninstall, Options.Parse(new string[] { "--install", "--uninstall" }).Kind);

			Options un = Options.Parse(new string[] { "--preview", "uninstall" });
			Assert.True(un.Preview);
			Assert.Equal(Kind.Uninstall, un.Kind);

			// Preview resets the kind to Install unless the word after it is a bare uninstall.
			Options alone = Options.Parse(new string[] { "--uninstall", "--preview" });
			Assert.True(alone.Preview);
			Assert.Equal(Kind.Install, alone.Kind);
		}

		[Fact]
		public void ShotNameDecidesTheKindOverKindFlags()
		{
			// The shot name decides the kind on its own, whatever kind flags come before or after
			// it.
			Options un = Options.Parse(new string[] { "--shot", "unmic", "--install", "--out", "a.png" });
			Assert.Equal("unmic", un.Shot);
			Assert.Equal("a.png", un.Out);
			Assert.Equal(Kind.Uninstall, un.Kind);

			Assert.Equal(Kind.Install, Options.Parse(new string[] { "--uninstall", "--shot", "welcome" }).Kind);
		}

		[Fact]
		public void ValueFlagsSwallowTheNextArgumentAndTakeEmptyWhenLast()
		{
			// The runner takes --uninstall as its value, so that word never acts as a kind flag
			// and the kind stays Install.
			Options swallowed = Options.Parse(new string[] { "--runner", "--uninstall", "--lang", "x1046" });
			Assert.Equal("--uninstall", swallowed.Runner);
			Assert.Equal(Kind.Install, swallowed.Kind);
			// A --lang that does not parse gives 0, which Localization serves in English.
			Assert.Equal(0, swallowed.Lang);

			// A value flag given last has nothing to take and yields an empty string, replacing
			// any earlier value.
			Options last = Options.Parse(new string[] { "--runner", "R", "--runner" });
			Assert.Equal("", last.Runner);
			Assert.Equal("", Options.Parse(new string[] { "--shot" }).Shot);
		}
	}
}

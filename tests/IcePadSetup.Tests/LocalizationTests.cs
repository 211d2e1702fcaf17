/*
 * Checks that Localization picks a culture from a numeric language id, fills numbered placeholders
 * in each language, and fails loudly on unknown keys. Init sets static state, so each test calls
 * it first.
 */
using System.Collections.Generic;
using Xunit;

namespace IcePadSetup.Tests
{
	public class LocalizationTests
	{
		[Theory]
		[InlineData(0x0416, "Instalar", "pt-PT")]
		[InlineData(0x080A, "Instalar", "es-ES")]
		[InlineData(0x0809, "Install", "en-US")]
		[InlineData(0, "Install", "en-US")]
		public void InitServesTheLanguageOfTheLcid(int lcid, string install, string culture)
		{
			Localization.Init(lcid);

			Assert.Equal(install, Localization.Get("install"));
			Assert.Equal(culture, Localization.Culture.Name);
		}

		[Theory]
		[InlineData(0x0409, "Step 2 of 4", "Setup ended before finishing (code 5).")]
		[InlineData(0x0416, "Passo 2 de 4", "O instalador terminou antes do fim (código 5).")]
		[InlineData(0x0C0A, "Paso 2 de 4", "El instalador terminó antes de acabar (código 5).")]
		public void FormatFillsThePlaceholdersInEveryLanguage(int lcid, string stepOf, string failed)
		{
			Localization.Init(lcid);

			Assert.Equal(stepOf, Localization.Format("stepOf", 2, 4));
			// StartsWith lets the failure text carry more wording after this sentence.
			Assert.StartsWith(failed, Localization.Format("installFailedCode", 5));
		}

		[Fact]
		public void AKeyThatWasNeverAddedThrows()
		{
			Localization.Init(0x0409);

			// A missing key throws rather than returning a fallback string.
			Assert.Throws<KeyNotFoundException>(delegate { Localization.Get("noSuchKey"); });
		}
	}
}

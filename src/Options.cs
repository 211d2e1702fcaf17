using System;
using System.Globalization;

namespace IcePadSetup
{
	// How the window was asked to behave. Kept apart from the window so that it can be
	// unit-tested without opening a single pixel.
	internal sealed class Options
	{
		/// <summary>
		/// Unset unless a flag sets it, and a later flag overrides an earlier one.
		/// </summary>
		public Kind Kind;

		// Defaults to the language Windows is already using. There is no language switch
		// inside the window.
		public int    Lang;

		// Only for previewing the layout. They let it jump straight to a page that needs
		// nothing to happen before it can be seen. They are not shown in the UI.
		public long   SizeKB;          // A size to show on the welcome page.
		public bool   Preview;         // Ready-to-use page instead of running an install.
		public bool   PreviewReboot;   // That page with the restart offer.

		// Previews the page for a run that failed.
		public bool   PreviewFail;

		/// <summary>
		/// A name starting with "un" makes the run an uninstall, overriding `--install` and
		/// `--preview`, because the check runs after the loop.
		/// </summary>
		public string Shot;            // Render this page to a PNG and quit.
		public string Out;

		public string Runner  = "";
		public string InstDir = "";

		public static Options Parse(string[] args)
		{
			Options o = new Options();
			o.Lang = CultureInfo.CurrentUICulture.LCID;

			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				// Empty when a flag that takes a value comes last. The i++ then ends the loop.
				string next = i + 1 < args.Length ? args[i + 1] : "";

				// Unknown arguments are skipped. A flag that takes a value always swallows the
				// next argument, even when it is another flag.
				switch (a)
				{
					case "--install":   o.Kind = Kind.Install;   break;
					case "--uninstall": o.Kind = Kind.Uninstall; break;

					case "--runner":  o.Runner  = next; i++; break;
					case "--instdir": o.InstDir = next; i++; break;

					case "--lang":
						// TryParse writes 0 when it fails, so a bad value drops the Windows
						// language and Localization serves English.
						Int32.TryParse(next, out o.Lang);
						i++;
						break;

					case "--size":
						Int64.TryParse(next, out o.SizeKB);
						i++;
						break;

					case "--preview":
						o.Preview = true;
						o.Kind = next == "uninstall" ? Kind.Uninstall : Kind.Install;
						i++;
						break;

					case "--reboot":  o.PreviewReboot = true; break;
					case "--fail":    o.PreviewFail   = true; break;
					case "--shot":    o.Shot = next; i++; break;
					case "--out":     o.Out  = next; i++; break;
				}
			}

			// `--shot` can name a page on its own, without `--preview`, so each page can
			// be rendered in one go with only this file to run.
			if (o.Shot != null)
				o.Kind = o.Shot.StartsWith("un") ? Kind.Uninstall : Kind.Install;

			return o;
		}
	}
}

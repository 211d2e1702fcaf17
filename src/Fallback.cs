using System;
using System.Diagnostics;
using System.IO;

namespace IcePadSetup
{
	// Hands the classic wizard back, untouched, when the window cannot run. After work
	// has started nothing runs twice over: the caller checks for that before it calls this.
	internal static class Fallback
	{
		public static void Classic(Options o)
		{
			if (o.Preview || o.Shot != null) return;
			// Runner is "" unless `--runner` named it, so without that flag nothing starts.
			if (String.IsNullOrEmpty(o.Runner) || !File.Exists(o.Runner)) return;

			try
			{
				// A failure here is only logged, and Main still returns 1.
				Process.Start(new ProcessStartInfo(o.Runner, "--classic") { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Log.Write("classic failed " + ex.Message);
			}
		}
	}
}

// A stand-in for the installer that the setup window starts with --runner. It installs and
// removes nothing: it only writes the progress lines that SetupWindow.OnLine reads, logs what it
// was asked in runner.log beside itself, and exits with the code that was asked of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace IcePadSetup.Runner
{
	internal static class Program
	{
		// Lines to write after the steps, separated by '|', for example
		// "warn mic The microphone is busy|reboot" or "error Disk full".
		private const string LinesVariable = "ICEPAD_RUNNER_LINES";
		// The exit code to end with; 0 when unset or not a number.
		private const string ExitVariable = "ICEPAD_RUNNER_EXIT";

		private static int Main(string[] args)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			File.AppendAllText(Path.Combine(dir, "runner.log"),
				String.Format("{0:HH:mm:ss} {1}{2}", DateTime.Now, String.Join(" ", args), Environment.NewLine));

			// The classic wizard that Fallback.Classic hands over to.
			if (Array.IndexOf(args, "--classic") >= 0) return 0;

			string progress = null;
			bool uninstall = false, deleteData = false;
			foreach (string a in args)
			{
				if (a.StartsWith("--icepad-progress=")) progress = a.Substring("--icepad-progress=".Length);
				else if (a == "--icepad-delete-data") deleteData = true;
				// Only an uninstall is given the folder it removes.
				else if (a.StartsWith("_?=")) uninstall = true;
			}

			List<string> lines = new List<string>();
			if (uninstall)
				lines.AddRange(new string[] { "step mic", "step network", deleteData ? "step data" : "step cleanup", "step files" });
			else
				lines.AddRange(new string[] { "step network", "step mic" });
			string extra = Environment.GetEnvironmentVariable(LinesVariable);
			if (!String.IsNullOrEmpty(extra)) lines.AddRange(extra.Split('|'));

			if (progress != null)
			{
				// Kept open and shared, so the window reads the file while it grows.
				using (FileStream stream = new FileStream(progress, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
				using (StreamWriter writer = new StreamWriter(stream, Encoding.Unicode))
				{
					foreach (string line in lines)
					{
						Thread.Sleep(1000);
						// The window handles only lines that end in CRLF.
						writer.Write(line + "\r\n");
						writer.Flush();
					}
				}
			}

			int code;
			Int32.TryParse(Environment.GetEnvironmentVariable(ExitVariable), out code);
			return code;
		}
	}
}

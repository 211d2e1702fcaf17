using System;
using System.IO;
using System.Text;

namespace IcePadSetup
{
	// Writes to the folder where the program itself is. A missing UI is exactly when this
	// file matters.
	internal static class Log
	{
		public static readonly StringBuilder Text = new StringBuilder();

		private static string path;

		public static void Open(Options o)
		{
			try
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				path = Path.Combine(dir, "setup-window.log");
			}
			catch
			{
				path = null;
			}
		}

		public static void Write(string line)
		{
			string stamped = DateTime.Now.ToString("HH:mm:ss") + " " + line;
			Text.AppendLine(stamped);

			// Before Open, or when rendering a page, lines still go to Text.
			if (path == null) return;

			try
			{
				// Appends, so lines from earlier runs stay in the file.
				File.AppendAllText(path, stamped + Environment.NewLine, Encoding.UTF8);
			}
			catch
			{
				// The log is a convenience. It must never fail the thing it was meant to
				// record.
			}
		}
	}
}

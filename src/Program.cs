using System;
using System.Windows;
using System.Windows.Threading;

namespace IcePadSetup
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			Options o = Options.Parse(args);

			// Rendering a page to a file writes no log file.
			if (o.Shot == null)
				Log.Open(o);

			Log.Write("start " + String.Join(" ", args));

			SetupWindow win = null;

			try
			{
				Application app = new Application();
				// Closing the window does not end Run. The process stays up until Shutdown is
				// called.
				app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

				// Must run before any page is built, shots included, because Get only works once
				// Init has filled the texts.
				Localization.Init(o.Lang);
				Theme.Init();

				if (o.Shot != null)
					return Shots.Render(o);

				win = new SetupWindow(o);
				// Ends Run once the window has closed, whether by Finish, Close, Cancel or Crashed.
				win.Closed += delegate { app.Shutdown(); };

				// Last resort only. Keeping the page up is better than throwing the user
				// back to the classic wizard for a binding that failed in one place.
				// Covers only exceptions on the dispatcher thread. Once marked handled, they never
				// reach the catch below.
				app.DispatcherUnhandledException += delegate(object s, DispatcherUnhandledExceptionEventArgs e)
				{
					e.Handled = true;
					win.Crashed(e.Exception);
				};

				app.Run(win);
				return 0;
			}
			catch (Exception ex)
			{
				Log.Write("failed " + ex);

				// Until the work is running, the classic wizard can still take over, so
				// the window failing is not what decides whether the install works.
				if (win == null || !win.WorkStarted)
					Fallback.Classic(o);

				return 1;
			}
		}
	}
}

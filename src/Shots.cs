/*
 * Runs a setup window through a timed fake run, and renders one window state to a PNG file.
 * Simulation counts ticks of a 100 ms dispatcher timer and, at fixed tick counts, calls the
 * window's percent, step and finish methods, stopping the timer when it finishes. Shots builds the
 * window in preview mode, lays out its content at that content's own size and draws it at double
 * resolution.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IcePadSetup
{
    internal sealed class Simulation
    {
        readonly SetupWindow w;
        readonly Options o;
        int tick;
        readonly System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        public Simulation(SetupWindow window, Options options) { w = window; o = options; }
        public void Start()
        {
            if (o.PreviewReboot) w.SimReboot();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            // Tick runs on the dispatcher thread, so it can call the window directly.
            timer.Tick += delegate { Tick(); };
            timer.Start();
        }
        void Tick()
        {
            tick++;
            if (w.Installing)
            {
                // The first 30 ticks (3 s) report progress: tick 15 gives 15*100/30 = 50 percent.
                if (tick <= 30) { w.SimPercent(tick * 100 / 30); return; }
                if (tick == 31) w.SimStep(1);
                if (tick == 50) w.SimStep(2);
                // The failure comes after step 2 and before step 3; the return skips every later
                // check.
                if (tick == 80 && o.PreviewFail)
                {
                    timer.Stop();
                    w.Finished(false, SetupWindow.PreviewWarning()); return;
                }
                if (tick == 95) w.SimStep(3);
                if (tick == 105) { timer.Stop(); w.Finished(true, null); }
            }
            else
            {
                if (tick == 25) w.SimStep(1);
                if (tick == 35 && o.PreviewFail)
                {
                    timer.Stop();
                    w.Finished(false, SetupWindow.PreviewFailure()); return;
                }
                if (tick == 45) w.SimStep(2);
                if (tick == 65) w.SimStep(3);
                if (tick == 85) { timer.Stop(); w.Finished(true, null); }
            }
        }
    }

    internal static class Shots
    {
        public static int Render(Options o)
        {
            Theme.Still = true;
            o.Preview = true;
            SetupWindow w = new SetupWindow(o);
            w.ShotState(o.Shot);
            FrameworkElement fe = (FrameworkElement)w.Content;
            // The window is never shown, so layout is forced here, or the bitmap would come out
            // empty.
            fe.Measure(new Size(fe.Width, fe.Height));
            fe.Arrange(new Rect(0, 0, fe.Width, fe.Height));
            fe.UpdateLayout();
            // 192 DPI is twice 96, so a 480-wide element gives 960 pixels.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)(fe.Width * 2), (int)(fe.Height * 2), 192, 192, PixelFormats.Pbgra32);
            bmp.Render(fe);
            PngBitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            using (FileStream fs = File.Create(o.Out)) enc.Save(fs);
            return 0;
        }
    }
}

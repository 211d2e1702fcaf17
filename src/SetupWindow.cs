/*
 * Runs the install or uninstall flow in one borderless, rounded window whose pages are swapped on
 * a single canvas over a shared animated backdrop. BeginWork asks any needed question through an
 * in-window dialog. Run then starts the external worker, or a Simulation in preview, and a 150 ms
 * timer polls it. Complete lines of the worker's UTF-16 progress file become step changes,
 * warnings, an error text or a reboot flag. A background thread sizes the install folder to give
 * the first install step a percentage. The working flag blocks every way of closing until Finished
 * or ShowStopped clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace IcePadSetup
{
    // The setup window. One animated background; the pages, the steps, the
    // confirmations and the progress are content, never separate windows.
    internal sealed class SetupWindow : Window
    {
        /// <summary>
        /// W and H are the size of the visible scene in pixels. Pad is both the dialog's inner
        /// padding and the margin around the scene: 720 + 2·24 = 768 and 480 + 2·24 = 528, the
        /// window size set in the constructor.
        /// </summary>
        private const double W = 720, H = 480, Pad = 24;

        /// <summary>
        /// The options for this run. Kind, InstDir, Runner, Preview, Shot and SizeKB decide what is
        /// shown and which process is started.
        /// </summary>
        private readonly Options o;
        /// <summary>
        /// The clipped, rounded 720x480 surface. Its children stack in insertion order: aurora,
        /// curve, scene, overlay and finally the rim highlight.
        /// </summary>
        private readonly Grid frame  = new Grid();
        /// <summary>
        /// Holds the page canvas and the title bar. The dialog blurs and disables it, so the page
        /// and the chrome buttons stop taking input together.
        /// </summary>
        private readonly Grid scene  = new Grid();
        /// <summary>
        /// The one canvas every page draws on. NewPage clears it, and Place positions children on
        /// it absolutely.
        /// </summary>
        private readonly Canvas page = new Canvas();
        /// <summary>
        /// The layer for the in-window confirmation. It is empty except while Ask's scrim and panel
        /// are shown.
        /// </summary>
        private readonly Grid overlay = new Grid();
        private readonly Button closeButton;
        private readonly Button minimizeButton;

        /// <summary>
        /// The four rows of the current progress list, rebuilt by ShowProgress. CurrentStep,
        /// AdvanceTo and the bar labels all read it, so it must be set before any of them runs.
        /// </summary>
        private Step[] steps;
        private StackPanel stepList;
        /// <summary>
        /// These belong to the progress page most recently built by BuildProgressPage. Each rebuild
        /// replaces them, so the bar methods only ever touch the page on screen.
        /// </summary>
        private Border barTrack, barFill, barRunner;
        private TextBlock barLeft, barRight;
        /// <summary>
        /// The percentage the bar last showed, or -1 while the runner is shown or before any
        /// percentage. SetBarPercent uses -1 to start its animation from zero, and Poll uses it as
        /// the floor for folder readings.
        /// </summary>
        private int barPercent = -1;
        /// <summary>
        /// True from Run until a result page is shown. While true, the Closing handler cancels,
        /// Alt+F4 is swallowed and the close button is disabled.
        /// </summary>
        private bool working;
        private bool deleteData;
        private bool rebootNeeded;
        /// <summary>
        /// Set on the first successful Finished call. Any later call, successful or not, is then
        /// ignored.
        /// </summary>
        private bool finishedOk;
        private readonly List<string> warnings = new List<string>();
        /// <summary>
        /// The text of the last "error" line from the worker. When it is set, Poll uses it in place
        /// of the generic exit-code message.
        /// </summary>
        private string failure;
        /// <summary>
        /// Set once the worker process has been started. Crashed reads it to decide between falling
        /// back to the classic installer and showing the stopped page.
        /// </summary>
        public  bool WorkStarted;
        private Process process;
        private string progressFile;
        private int linesRead;
        private DispatcherTimer poll;
        /// <summary>
        /// The smallest folder size seen so far, in KB, used as the baseline for the folder
        /// percentage. -1 means not yet measured; only the size-watch thread uses it.
        /// </summary>
        private long minSizeKB = -1;
        /// <summary>
        /// Written by the size-watch thread and read by Poll on the UI thread, hence volatile. -1
        /// means no reading yet.
        /// </summary>
        private volatile int filesPercent = -1;
        private Simulation simulation;
        private CheckBox openApp;
        private RadioButton restartNow;
        /// <summary>
        /// A screenshot switch. While true, AppIsOpen reports the app as running without looking at
        /// the machine; CloseApp clears it.
        /// </summary>
        public  bool ShotAppOpen;

        /// <summary>
        /// Builds the window in layers: a shadow under a clipped, gradient frame, then the aurora,
        /// the curve, the page scene, the dialog overlay and a rim. In screenshot mode (o.Shot set)
        /// no first page is shown; ShotState is left to pick one.
        /// </summary>
        public SetupWindow(Options options)
        {
            o = options;
            Title = Localization.Get(o.Kind == Kind.Install ? "titleInstall" : "titleUninstall");
            // No system frame plus AllowsTransparency lets the transparent margin around the
            // 720x480 scene show the drop shadow and the rounded corners.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.CanMinimize;
            // 48 px larger than the scene in each direction, leaving 24 px on every side for the
            // shadow with its depth of 10 and blur of 34.
            Width = 768;
            Height = 528;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            UseLayoutRounding = true;
            FontFamily = Theme.Font;
            if (Theme.Logo != null) Icon = Theme.Logo;
            Resources.MergedDictionaries.Add(Theme.Styles);

            // The window interior is a 720x480 scene, centred in the 768x528
            // window so its shadow has room.
            Grid root = new Grid();
            root.Width = 768;
            root.Height = 528;

            // A plain border the size of the scene, under the frame, whose only job is to cast the
            // drop shadow. The frame's clip would cut off a shadow drawn by the frame itself.
            Border shadow = new Border();
            shadow.Width = W;
            shadow.Height = H;
            shadow.CornerRadius = new CornerRadius(20);
            shadow.Background = Theme.Hex("#01060F");
            shadow.Effect = new DropShadowEffect { BlurRadius = 34, ShadowDepth = 10, Direction = 270, Opacity = 0.5, Color = Colors.Black };
            root.Children.Add(shadow);

            frame.Width = W;
            frame.Height = H;
            // Rounds the corners of everything inside the frame, including the oversized aurora
            // image that spills past the edges.
            frame.Clip = new RectangleGeometry(new Rect(0, 0, W, H), 20, 20);
            LinearGradientBrush bg = new LinearGradientBrush();
            // Absolute mapping places the gradient axis in pixels of the 720x480 frame, from above
            // the top edge to below the bottom edge, so the stops do not move with the element's
            // size.
            bg.MappingMode = BrushMappingMode.Absolute;
            bg.StartPoint = new Point(241, -88);
            bg.EndPoint = new Point(479, 568);
            bg.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#03081E"), 0));
            bg.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#01060F"), 0.45));
            bg.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#10233B"), 1));
            frame.Background = bg;
            root.Children.Add(frame);

            // The shared aurora and the curve under the pages.
            frame.Children.Add(BuildAurora());
            // Added right after the aurora and before the scene, so both pieces of artwork sit
            // under the pages and the dialog.
            frame.Children.Add(BuildCurve());

            // The pages and the dialog layer sit above the artwork.
            frame.Children.Add(scene);
            // Added after the scene so the dialog's scrim and panel cover the page and the title
            // bar.
            frame.Children.Add(overlay);

            page.Width = W;
            page.Height = H;
            scene.Children.Add(page);

            // Window chrome: close, minimise, and dragging anywhere it is not.
            DockPanel bar = new DockPanel();
            bar.Height = 52;
            bar.VerticalAlignment = VerticalAlignment.Top;
            bar.Background = Brushes.Transparent;
            bar.Margin = new Thickness(22, 0, 14, 0);
            // The 52 px strip behind the title bar drags the window. Its transparent background
            // makes empty space hit-testable, and the buttons handle their own clicks, so drags
            // start only on the rest of the strip.
            bar.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    // DragMove throws if the left button is no longer down when it runs. The
                    // exception is swallowed and the drag simply does not happen.
                    try { DragMove(); } catch { }
                }
            };

            // The close button goes through CloseRequested, which refuses while work runs. Run
            // also disables the button during work.
            closeButton = ChromeButton(Icons.Close, Localization.Get("close"));
            closeButton.Click += delegate { CloseRequested(); };
            minimizeButton = ChromeButton(Icons.Minimize, Localization.Get("minimize"));
            minimizeButton.Click += delegate { WindowState = WindowState.Minimized; };

            DockPanel.SetDock(closeButton, Dock.Right);
            DockPanel.SetDock(minimizeButton, Dock.Right);
            closeButton.Margin = new Thickness(4, 0, 0, 0);
            bar.Children.Add(closeButton);
            bar.Children.Add(minimizeButton);

            StackPanel mark = new StackPanel();
            mark.Orientation = Orientation.Horizontal;
            mark.VerticalAlignment = VerticalAlignment.Center;
            mark.IsHitTestVisible = false;
            if (Theme.Logo != null)
            {
                Image icon = new Image();
                icon.Source = Theme.Logo;
                icon.Width = 21;
                icon.Height = 22;
                RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
                mark.Children.Add(icon);
            }
            TextBlock markText = Theme.Text("icepad", 17, FontWeights.ExtraBold, Brushes.White);
            markText.Margin = new Thickness(9, -2, 0, 0);
            markText.VerticalAlignment = VerticalAlignment.Center;
            mark.Children.Add(markText);
            bar.Children.Add(mark);
            scene.Children.Add(bar);

            // Rim highlight over everything.
            Border rim = new Border();
            rim.CornerRadius = new CornerRadius(20);
            rim.BorderThickness = new Thickness(1);
            rim.BorderBrush = Theme.White(0.10);
            rim.IsHitTestVisible = false;
            frame.Children.Add(rim);

            Content = root;
            TextOptions.SetTextFormattingMode(root, TextFormattingMode.Ideal);
            PreviewKeyDown += OnKey;
            // The last guard against closing during work, covering Close calls from code and from
            // the system as well as the chrome button.
            Closing += delegate(object s, System.ComponentModel.CancelEventArgs e) { if (working) e.Cancel = true; };
            // After the window has closed, the temporary setup folder is scheduled for removal.
            Closed += delegate { CleanUpTemp(); };

            // Welcome or remove is the first page for a normal start. In screenshot mode nothing
            // is shown here.
            if (o.Shot == null)
            {
                if (o.Kind == Kind.Install) ShowWelcome();
                else ShowRemove();
            }
        }

        // ------------------------------------------------------------------
        // Chrome
        // ------------------------------------------------------------------

        private Button ChromeButton(string icon, string name)
        {
            // Makes a chrome button whose icon colour follows the button's Foreground, so the
            // style's hover and pressed colours also recolour the glyph.
            Button b = new Button();
            b.Style = (Style)Theme.Styles["ChromeButton"];
            Viewbox v = Theme.Icon(icon, 11, null, 2f);
            System.Windows.Shapes.Path p = ((Canvas)v.Child).Children[0] as System.Windows.Shapes.Path;
            // This assumes Theme.Icon returns a Viewbox wrapping a Canvas whose first child is a
            // Path; a different shape would make the cast throw or p be null. The binding ties the
            // stroke to the button's Foreground.
            p.SetBinding(Shape.StrokeProperty, new System.Windows.Data.Binding("Foreground") { Source = b });
            b.Content = v;
            System.Windows.Automation.AutomationProperties.SetName(b, name);
            b.ToolTip = name;
            return b;
        }

        // ------------------------------------------------------------------
        // Artwork: the aurora blobs and the curve. The blurred canvas is
        // rendered once to a bitmap; the ambient drift only moves transforms.
        // ------------------------------------------------------------------

        private UIElement BuildAurora()
        {
            // The aurora canvas is 1.4 times the scene (1008x672), so the drift and the 3-degree
            // turn never expose its edges inside the 720x480 frame.
            Canvas canvas = new Canvas();
            canvas.Width = W * 1.4;
            canvas.Height = H * 1.4;
            AddBlob(canvas, W * 1.4, H * 1.4, 0.08, 0.52, 0.62, 0.34, Color.FromArgb(107, 139, 92, 246), -14);
            AddBlob(canvas, W * 1.4, H * 1.4, 0.46, 0.58, 0.58, 0.26, Color.FromArgb(51, 134, 217, 241), -8);
            AddBlob(canvas, W * 1.4, H * 1.4, 0.58, 0.06, 0.46, 0.30, Color.FromArgb(41, 165, 180, 252), 18);
            // A 120 px blur on three translucent ellipses is costly, so it is rendered once into a
            // frozen bitmap below. The animations then move only that image.
            canvas.Effect = new BlurEffect { Radius = 120, RenderingBias = RenderingBias.Quality };

            // The canvas is laid out before it is rendered to a bitmap. The
            // image is then rotated about its centre and drifts slowly.
            Grid measure = new Grid();
            measure.Width = W * 1.4;
            measure.Height = H * 1.4;
            measure.Children.Add(canvas);
            // An element outside the visual tree has no layout. Measure, Arrange and UpdateLayout
            // give the canvas real bounds before RenderTargetBitmap draws it.
            measure.Measure(new Size(W * 1.4, H * 1.4));
            measure.Arrange(new Rect(0, 0, W * 1.4, H * 1.4));
            measure.UpdateLayout();

            // Freezing the bitmap after rendering makes it read-only and shareable, and the blur
            // effect is not evaluated again afterwards.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(1007, 672, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(measure);
            bitmap.Freeze();

            Image image = new Image();
            image.Source = bitmap;
            image.Width = W * 1.4;
            image.Height = H * 1.4;
            image.Stretch = Stretch.Fill;
            image.IsHitTestVisible = false;

            Canvas holder = new Canvas();
            holder.IsHitTestVisible = false;
            // Offsets of -144 and -96 centre the 1008x672 image on the 720x480 frame: (1008 − 720)
            // / 2 = 144 and (672 − 480) / 2 = 96.
            Canvas.SetLeft(image, -144);
            Canvas.SetTop(image, -96);
            holder.Children.Add(image);
            // The rotation is applied first, about the image centre (504, 336), and the
            // translation after it. The starting X of -20.16 px equals the drift animation's first
            // value, so the drift starts without a jump.
            TranslateTransform drift = new TranslateTransform(-W * 1.4 * 0.02, 0);
            RotateTransform turn = new RotateTransform(0, W * 1.4 / 2, H * 1.4 / 2);
            TransformGroup group = new TransformGroup();
            group.Children.Add(turn);
            group.Children.Add(drift);
            image.RenderTransform = group;

            // With Theme.Still set the image stays at its initial offset and angle; otherwise X
            // goes from -20.16 to +30.24 px, Y from 0 to -20.16 px and the angle from 0 to 3
            // degrees.
            if (!Theme.Still)
            {
                SineEase ease = new SineEase();
                ease.EasingMode = EasingMode.EaseInOut;
                Drift(drift, TranslateTransform.XProperty, -W * 1.4 * 0.02, W * 1.4 * 0.03, ease);
                Drift(drift, TranslateTransform.YProperty, 0, -H * 1.4 * 0.03, ease);
                Drift(turn, RotateTransform.AngleProperty, 0, 3, ease);
            }
            return holder;
        }

        /// <summary>
        /// Starts a 24-second animation that plays forward, then back, without end. The three
        /// drifts share one duration, so they stay in phase.
        /// </summary>
        private static void Drift(Animatable target, DependencyProperty prop,
            double from, double to, IEasingFunction ease)
        {
            DoubleAnimation a = new DoubleAnimation(from, to, TimeSpan.FromSeconds(24));
            a.AutoReverse = true;
            a.RepeatBehavior = RepeatBehavior.Forever;
            a.EasingFunction = ease;
            target.BeginAnimation(prop, a);
        }

        /// <summary>
        /// Adds an ellipse whose position and size are fractions of the canvas, turned by angle
        /// degrees about its own centre. For example, l = 0.08 on a 1008-wide canvas puts its left
        /// edge at 80.64 px.
        /// </summary>
        private static void AddBlob(Canvas c, double cw, double ch, double l, double t, double w, double h, Color color, double angle)
        {
            Ellipse e = new Ellipse();
            e.Width = cw * w;
            e.Height = ch * h;
            e.Fill = new SolidColorBrush(color);
            // The rotation centre is half the ellipse's own size, so each blob turns in place
            // instead of swinging around the canvas corner.
            e.RenderTransform = new RotateTransform(angle, e.Width / 2, e.Height / 2);
            Canvas.SetLeft(e, cw * l);
            Canvas.SetTop(e, ch * t);
            c.Children.Add(e);
        }

        /// <summary>
        /// A thin elliptical arc under the pages. Its stroke fades from faint cyan at the top to
        /// transparent at 30% of the height, so only the upper rim shows.
        /// </summary>
        private static UIElement BuildCurve()
        {
            Ellipse curve = new Ellipse();
            curve.Width = 864;
            curve.Height = 200;
            LinearGradientBrush g = new LinearGradientBrush();
            g.StartPoint = new Point(0, 0);
            g.EndPoint = new Point(0, 1);
            g.GradientStops.Add(new GradientStop(Color.FromArgb(36, 134, 217, 241), 0));
            g.GradientStops.Add(new GradientStop(Color.FromArgb(0, 134, 217, 241), 0.3));
            curve.Stroke = g;
            curve.StrokeThickness = 1;
            curve.IsHitTestVisible = false;
            Canvas canvas = new Canvas();
            canvas.IsHitTestVisible = false;
            // The 864 px ellipse is centred on the 720 px scene: (864 − 720) / 2 = 72 on each
            // side. Its top sits at 310 px, in the lower part of the page.
            Canvas.SetLeft(curve, -72);
            Canvas.SetTop(curve, 310);
            canvas.Children.Add(curve);
            return canvas;
        }

        // ------------------------------------------------------------------
        // Page helpers
        // ------------------------------------------------------------------

        private void NewPage()
        {
            // Starts a fresh page. Callers then add content with Place, Column and Footer, which
            // all add to this same canvas.
            page.Children.Clear();
            // Opacity is reset here because with Theme.Still no animation sets it, and a page must
            // not stay transparent.
            page.Opacity = 1;
            if (!Theme.Still)
            {
                // The page rises 8 px and settles in 0.26 s.
                TranslateTransform lift = new TranslateTransform(0, 8);
                page.RenderTransform = lift;
                Theme.Animate(page, UIElement.OpacityProperty, 0, 1, 260, Theme.Out());
                Theme.Animate(lift, TranslateTransform.YProperty, 8, 0, 260, Theme.Out());
            }
        }

        /// <summary>
        /// Positions an element on the page canvas at absolute coordinates and adds it. Every page
        /// element passes through here.
        /// </summary>
        private void Place(UIElement e, double left, double top)
        {
            Canvas.SetLeft(e, left);
            Canvas.SetTop(e, top);
            page.Children.Add(e);
        }

        /// <summary>
        /// Draws the logo with a breathing halo at the right of the page, at (494, 136). When faded
        /// is true the logo is drawn at 75% opacity.
        /// </summary>
        private void Hero(bool faded)
        {
            Grid art = new Grid();
            art.Width = 170;
            art.Height = 170;
            Ellipse halo = new Ellipse();
            halo.Width = 230;
            halo.Height = 230;
            // The 230 px halo overhangs the 170 px grid by 30 px on each side: 170 + 2·30 = 230.
            halo.Margin = new Thickness(-30);
            RadialGradientBrush g = new RadialGradientBrush();
            g.GradientStops.Add(new GradientStop(Color.FromArgb(107, 134, 217, 241), 0));
            g.GradientStops.Add(new GradientStop(Color.FromArgb(46, 139, 92, 246), 0.55));
            g.GradientStops.Add(new GradientStop(Color.FromArgb(0, 139, 92, 246), 1));
            halo.Fill = g;
            halo.RenderTransformOrigin = new Point(0.5, 0.5);
            ScaleTransform breath = new ScaleTransform(1, 1);
            halo.RenderTransform = breath;
            art.Children.Add(halo);
            if (!Theme.Still)
            {
                SineEase e = new SineEase();
                e.EasingMode = EasingMode.EaseInOut;
                Breathe(breath, ScaleTransform.ScaleXProperty, 0.92, 1.05, e);
                Breathe(breath, ScaleTransform.ScaleYProperty, 0.92, 1.05, e);
                Breathe(halo, UIElement.OpacityProperty, 0.6, 1, e);
            }
            if (Theme.Logo != null)
            {
                Image icon = new Image();
                icon.Source = Theme.Logo;
                icon.Width = 104;
                icon.Opacity = faded ? 0.75 : 1;
                icon.HorizontalAlignment = HorizontalAlignment.Center;
                icon.VerticalAlignment = VerticalAlignment.Center;
                RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
                icon.Effect = new DropShadowEffect { Color = Color.FromRgb(134, 217, 241), BlurRadius = 30, ShadowDepth = 10, Direction = 270, Opacity = 0.35 };
                art.Children.Add(icon);
            }
            art.IsHitTestVisible = false;
            // Placed with its left edge at W − 226, about where the 420 px text column, which
            // starts at 40, ends.
            Place(art, W - 226, 136);
        }

        /// <summary>
        /// Like Drift but with a 2.4-second cycle. It takes IAnimatable, so it can drive both the
        /// ScaleTransform and the halo element itself.
        /// </summary>
        private static void Breathe(IAnimatable target, DependencyProperty prop,
            double from, double to, IEasingFunction ease)
        {
            DoubleAnimation a = new DoubleAnimation(from, to, TimeSpan.FromSeconds(2.4));
            a.AutoReverse = true;
            a.RepeatBehavior = RepeatBehavior.Forever;
            a.EasingFunction = ease;
            target.BeginAnimation(prop, a);
        }

        /// <summary>
        /// Creates a vertical stack at the page's left margin of 40 px and the given top. Children
        /// added later flow down inside it.
        /// </summary>
        private StackPanel Column(double top, double width)
        {
            StackPanel panel = new StackPanel();
            panel.Width = width;
            Place(panel, 40, top);
            return panel;
        }

        /// <summary>
        /// Replaces the whole margin with a top gap, so any margin set earlier on the element is
        /// lost.
        /// </summary>
        private static void Gap(FrameworkElement e, double gap)
        {
            e.Margin = new Thickness(0, gap, 0, 0);
        }

        /// <summary>
        /// Heading line height is the size times 1.12, rounded: 30 gives 33.6, which becomes 34,
        /// and 24 gives 26.88, which becomes 27. A block line height keeps every line at that
        /// height.
        /// </summary>
        private static TextBlock Heading(string s, double size)
        {
            TextBlock t = Theme.Text(s, size, FontWeights.ExtraBold, Theme.Text1);
            t.LineHeight = Math.Round(size * 1.12);
            t.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            return t;
        }

        /// <summary>
        /// Takes items as pairs of icon and label, so the count must be even; an odd count makes
        /// items[i + 1] go out of range. Each pair becomes one rounded chip, and the chips wrap
        /// onto further rows.
        /// </summary>
        private static WrapPanel Chips(params string[] items)
        {
            WrapPanel row = new WrapPanel();
            Gap(row, 20);
            // The index advances by two, reading the icon at i and its label at i + 1.
            for (int i = 0; i < items.Length; i += 2)
            {
                Border chip = new Border();
                chip.Height = 32;
                chip.CornerRadius = new CornerRadius(10);
                chip.Background = Theme.White(0.04);
                chip.BorderBrush = Theme.White(0.09);
                chip.BorderThickness = new Thickness(1);
                chip.Padding = new Thickness(9, 0, 12, 0);
                chip.Margin = new Thickness(0, 0, 8, 8);
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                panel.VerticalAlignment = VerticalAlignment.Center;
                panel.Children.Add(Theme.Icon(items[i], 15, Theme.Ice, 2f));
                TextBlock label = Theme.Text(items[i + 1], 12.5, FontWeights.SemiBold, Theme.Text2);
                label.Margin = new Thickness(8, 0, 0, 0);
                label.VerticalAlignment = VerticalAlignment.Center;
                panel.Children.Add(label);
                chip.Child = panel;
                row.Children.Add(chip);
            }
            return row;
        }

        /// <summary>
        /// A 44 px check badge. The neutral look, plain and grey, is used after removal; the other
        /// look, a cyan-to-indigo gradient with a glow, is used after install.
        /// </summary>
        private static Border Badge(bool neutral)
        {
            Border badge = new Border();
            badge.Width = 44;
            badge.Height = 44;
            badge.CornerRadius = new CornerRadius(14);
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            if (neutral)
            {
                badge.Background = Theme.White(0.06);
                badge.BorderBrush = Theme.White(0.12);
                badge.BorderThickness = new Thickness(1);
                badge.Child = Theme.Icon(Icons.Check, 22, Theme.Text2, 2f);
            }
            else
            {
                LinearGradientBrush g = new LinearGradientBrush(Color.FromRgb(134, 217, 241), Color.FromRgb(165, 180, 252), new Point(0, 0), new Point(1, 1));
                badge.Background = g;
                badge.Effect = new DropShadowEffect { Color = Color.FromRgb(134, 217, 241), BlurRadius = 24, ShadowDepth = 8, Direction = 270, Opacity = 0.45 };
                badge.Child = Theme.Icon(Icons.Check, 22, Theme.Navy, 2f);
            }
            return badge;
        }

        /// <summary>
        /// A rounded panel in the error colour for a reason or a warning text. The text wraps or
        /// not as Theme.Text sets it, with a fixed line height of 19.5.
        /// </summary>
        private static Border Notice(string text)
        {
            Border b = new Border();
            b.CornerRadius = new CornerRadius(12);
            b.Padding = new Thickness(14, 11, 14, 11);
            b.Background = Theme.Rgba(255, 185, 197, 0.07);
            b.BorderBrush = Theme.Rgba(255, 185, 197, 0.25);
            b.BorderThickness = new Thickness(1);
            TextBlock t = Theme.Text(text, 13, FontWeights.Medium, Theme.Error);
            t.LineHeight = 19.5;
            t.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            b.Child = t;
            return b;
        }

        /// <summary>
        /// Builds the bottom bar: an optional note on the left and the buttons on the right, in the
        /// order given. The bar is 652 px wide and sits at (40, 414).
        /// </summary>
        private void Footer(string note, params Button[] buttons)
        {
            DockPanel bar = new DockPanel();
            bar.Width = W - 68;
            bar.Height = 40;
            bar.LastChildFill = true;
            // Adding in reverse with Dock.Right makes the last button the rightmost, so (cancel,
            // install) shows cancel to the left of install.
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                DockPanel.SetDock(buttons[i], Dock.Right);
                buttons[i].Margin = new Thickness(10, 0, 0, 0);
                bar.Children.Add(buttons[i]);
            }
            // A null note becomes an empty text that still takes up the remaining width.
            TextBlock n = Theme.Text(note ?? "", 12, FontWeights.Normal, Theme.Text3);
            n.VerticalAlignment = VerticalAlignment.Center;
            bar.Children.Add(n);
            Place(bar, 40, H - 66);
        }

        // ------------------------------------------------------------------
        // Pages
        // ------------------------------------------------------------------

        public void ShowWelcome()
        {
            // Cancel is the Escape button and Install the Enter button. Install runs BeginWork,
            // which may first show a dialog.
            NewPage();
            Hero(false);
            StackPanel content = Column(84, 420);
            content.Children.Add(Theme.Eyebrow(Localization.Get("eyebrowInstall"), Theme.Ice));
            TextBlock t = Heading(Localization.Get("welcomeTitle"), 30);
            Gap(t, 14);
            content.Children.Add(t);
            TextBlock p = Theme.Para(Localization.Get("welcomeText"));
            Gap(p, 14);
            content.Children.Add(p);
            content.Children.Add(Chips(
                Icons.Grid, Localization.Get("chipApp"),
                Icons.Wifi, Localization.Get("chipNetwork"),
                Icons.Mic, Localization.Get("chipMic")));
            // IsCancel lets Escape click Cancel, which calls Close. Before work starts, working is
            // false, so the close goes through.
            Button cancel = Theme.Button(Localization.Get("cancel"), "sec");
            cancel.IsCancel = true;
            cancel.Click += delegate { Close(); };
            Button install = Theme.Button(Localization.Get("install"), "pri");
            install.IsDefault = true;
            install.Click += delegate { BeginWork(); };
            Footer(null, cancel, install);
            // Focus is set after the new page has been handled, so Enter and the focus ring start
            // on the main button.
            FocusLater(install);
        }

        public void ShowRemove()
        {
            NewPage();
            Hero(true);
            StackPanel content = Column(84, 420);
            content.Children.Add(Theme.Eyebrow(Localization.Get("eyebrowUninstall"), Theme.Indigo));
            TextBlock t = Heading(Localization.Get("removeTitle"), 30);
            Gap(t, 14);
            content.Children.Add(t);
            TextBlock p = Theme.Para(Localization.Get("removeText"));
            Gap(p, 14);
            content.Children.Add(p);
            content.Children.Add(Chips(
                Icons.Grid, Localization.Get("chipTheApp"),
                Icons.Mic, Localization.Get("chipSounds"),
                Icons.Wifi, Localization.Get("chipPermission")));
            Button cancel = Theme.Button(Localization.Get("cancel"), "sec");
            cancel.IsCancel = true;
            cancel.Click += delegate { Close(); };
            Button remove = Theme.Button(Localization.Get("uninstall"), "pri");
            remove.IsDefault = true;
            remove.Click += delegate { BeginWork(); };
            Footer(null, cancel, remove);
            FocusLater(remove);
        }

        /// <summary>
        /// Queues the focus change at Input priority instead of calling Focus at once, so the
        /// element is focused after the dispatcher has processed the rest of the page change.
        /// </summary>
        private void FocusLater(UIElement e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(delegate { e.Focus(); }));
        }

        /// <summary>
        /// Builds the four steps for the current kind and marks the first one as running. Install
        /// starts the bar at 0%; uninstall has no percentage, so it starts the runner.
        /// </summary>
        public void ShowProgress()
        {
            NewPage();
            bool install = o.Kind == Kind.Install;
            if (install)
            {
                steps = new Step[]{
                    new Step(Localization.Get("stepExtract"), Icons.Box),
                    new Step(Localization.Get("stepNetwork"), Icons.Wifi),
                    new Step(Localization.Get("stepMic"), Icons.Mic),
                    new Step(Localization.Get("stepInstalled"), Icons.Spark)};
            }
            else
            {
                // The third uninstall label depends on deleteData, so the data question must be
                // answered before this runs. BeginWork's dialog does this before it calls Run.
                steps = new Step[]{
                    new Step(Localization.Get("unStepMic"), Icons.Mic),
                    new Step(Localization.Get("unStepNetwork"), Icons.Wifi),
                    deleteData
                        ? new Step(Localization.Get("unStepData"), Icons.Trash)
                        : new Step(Localization.Get("unStepCleanup"), Icons.Trash),
                    new Step(Localization.Get("unStepFiles"), Icons.Folder)};
            }
            // Only the first step starts as Working. CurrentStep finds it, which drives the "step
            // 1 of 4" label set just below.
            steps[0].State = StepState.Working;

            BuildProgressPage(install ? "installingTitle" : "removingTitle", install ? "installingText" : "removingText");
            Button cancel = Theme.Button(Localization.Get("cancel"), "sec");
            // Both buttons are shown but disabled, so the footer keeps its layout while nothing
            // can be pressed during the work.
            cancel.IsEnabled = false;
            Button next = Theme.Button(Localization.Get("next"), "sec");
            next.IsEnabled = false;
            Footer(Localization.Get("dontClose"), cancel, next);
            // The percentage is the same number that drives the retained bar,
            // so the text and the bar always agree.
            if (install) SetBarPercent(0); else SetBarBusy();
        }

        /// <summary>
        /// Builds the title, text, step card, an empty tail and the bar into a 640 px column at top
        /// 64. The step list and the bar fields are reassigned to the new elements each time.
        /// </summary>
        private void BuildProgressPage(string titleKey, string textKey)
        {
            StackPanel content = Column(64, 640);
            content.Children.Add(Heading(Localization.Get(titleKey), 24));
            TextBlock p = Theme.Para(Localization.Get(textKey));
            Gap(p, 12);
            content.Children.Add(p);

            Border card = new Border();
            Gap(card, 12);
            card.CornerRadius = new CornerRadius(16);
            card.Background = Theme.Rgba(10, 18, 40, 0.55);
            card.BorderBrush = Theme.White(0.08);
            card.BorderThickness = new Thickness(1);
            card.Padding = new Thickness(8, 6, 8, 6);
            // The card holds only this panel; RenderSteps fills it from steps.
            stepList = new StackPanel();
            card.Child = stepList;
            content.Children.Add(card);
            RenderSteps();

            // Warnings and the final result are added here, in place.
            StackPanel tail = new StackPanel();
            // The name is how Extra finds this panel later, to insert a notice between the step
            // card and the bar.
            tail.Name = "extra";
            content.Children.Add(tail);

            StackPanel barArea = new StackPanel();
            Gap(barArea, 16);
            // A 4 px track that clips its children, so the runner is hidden whenever it slides
            // past either end.
            barTrack = new Border();
            barTrack.Height = 4;
            barTrack.CornerRadius = new CornerRadius(2);
            barTrack.Background = Theme.White(0.08);
            barTrack.ClipToBounds = true;
            Grid barHost = new Grid();
            barFill = new Border();
            barFill.HorizontalAlignment = HorizontalAlignment.Left;
            barFill.CornerRadius = new CornerRadius(2);
            barFill.Background = Theme.IceGradient();
            barFill.Width = 0;
            barRunner = new Border();
            barRunner.HorizontalAlignment = HorizontalAlignment.Left;
            barRunner.CornerRadius = new CornerRadius(2);
            barRunner.Background = Theme.IceGradient();
            // The runner is 34% of the 640 px track (W − 80): 0.34 × 640 = 217.6.
            barRunner.Width = 217.6;
            barRunner.Visibility = Visibility.Hidden;
            // Starting at -230.4 (36% of 640) puts the runner fully left of the track, since it is
            // only 217.6 px wide.
            barRunner.RenderTransform = new TranslateTransform(-230.4, 0);
            barHost.Children.Add(barFill);
            barHost.Children.Add(barRunner);
            barTrack.Child = barHost;
            barArea.Children.Add(barTrack);

            DockPanel labels = new DockPanel();
            labels.Margin = new Thickness(0, 8, 0, 0);
            barLeft = Theme.Text("", 12, FontWeights.SemiBold, Theme.Text3);
            barRight = Theme.Text("", 12, FontWeights.SemiBold, Theme.Text3);
            DockPanel.SetDock(barRight, Dock.Right);
            labels.Children.Add(barRight);
            labels.Children.Add(barLeft);
            barArea.Children.Add(labels);
            content.Children.Add(barArea);
        }

        /// <summary>
        /// Looks one level into each StackPanel on the page for the panel named "extra". It returns
        /// null when the current page was not built by BuildProgressPage, so it is only called
        /// right after that method.
        /// </summary>
        private StackPanel Extra()
        {
            // A page is a StackPanel of: title + the text + the step card + tail.
            foreach (object c in page.Children)
            {
                StackPanel col = c as StackPanel;
                if (col == null) continue;
                foreach (object e in col.Children)
                {
                    StackPanel tail = e as StackPanel;
                    if (tail != null && tail.Name == "extra") return tail;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds every row from the step states instead of patching rows, so each state change
        /// must be followed by this call to show up.
        /// </summary>
        private void RenderSteps()
        {
            stepList.Children.Clear();
            foreach (Step s in steps) stepList.Children.Add(StepRow(s));
        }

        /// <summary>
        /// Draws one step row: a 28 px ring with an icon, an optional note on the right, and a
        /// label trimmed with an ellipsis. State picks the ring, colours and icon; Done swaps in a
        /// check and Failed a cross.
        /// </summary>
        private static FrameworkElement StepRow(Step s)
        {
            Border row = new Border();
            row.CornerRadius = new CornerRadius(11);
            row.Padding = new Thickness(10, 6, 10, 6);
            if (s.State == StepState.Working) row.Background = Theme.White(0.04);

            DockPanel panel = new DockPanel();
            Grid mark = new Grid();
            mark.Width = 28;
            mark.Height = 28;
            mark.VerticalAlignment = VerticalAlignment.Center;
            Ellipse ring = new Ellipse();
            Brush color = Theme.Text3;
            string icon = s.Icon;
            Brush labelColor = Theme.Text3;
            switch (s.State)
            {
                case StepState.Waiting:
                    ring.Stroke = Theme.White(0.12);
                    ring.StrokeThickness = 1;
                    break;
                case StepState.Working:
                    ring.Stroke = Theme.Rgba(134, 217, 241, 0.35);
                    ring.StrokeThickness = 1;
                    color = Theme.Ice;
                    labelColor = Theme.Text1;
                    break;
                case StepState.Done:
                    ring.Fill = Theme.Ice;
                    color = Theme.Navy;
                    icon = Icons.Check;
                    labelColor = Theme.Text2;
                    break;
                case StepState.Failed:
                    ring.Fill = Theme.Rgba(255, 185, 197, 0.14);
                    ring.Stroke = Theme.Rgba(255, 185, 197, 0.35);
                    ring.StrokeThickness = 1;
                    color = Theme.Error;
                    icon = Icons.Cross;
                    labelColor = Theme.Error;
                    break;
            }
            mark.Children.Add(ring);
            // The check mark gets a thicker stroke (2.6) than the other icons (2) so it reads at
            // 14 px on the filled ring.
            Viewbox symbol = Theme.Icon(icon, 14, color, s.State == StepState.Done ? 2.6 : 2);
            mark.Children.Add(symbol);
            // Only the running step gets the spinner, laid over the ring in the same grid cell.
            if (s.State == StepState.Working) mark.Children.Add(Spinner());
            DockPanel.SetDock(mark, Dock.Left);
            panel.Children.Add(mark);

            TextBlock note = null;
            if (!string.IsNullOrEmpty(s.Note))
            {
                note = Theme.Text(s.Note, 11.5, FontWeights.SemiBold, Theme.Error);
                note.VerticalAlignment = VerticalAlignment.Center;
                note.Margin = new Thickness(12, 0, 0, 0);
                // The note is docked right before the label is added, so the label fills what is
                // left and is trimmed instead of pushing the note out.
                DockPanel.SetDock(note, Dock.Right);
                panel.Children.Add(note);
            }
            TextBlock label = Theme.Text(s.Label, 13.5, FontWeights.SemiBold, labelColor);
            label.TextWrapping = TextWrapping.NoWrap;
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(12, 0, 0, 0);
            panel.Children.Add(label);
            row.Child = panel;
            return row;
        }

        /// <summary>
        /// A 34 px spinner with a -3 margin, so it sits 3 px outside the 28 px ring on every side.
        /// It turns once per second unless Theme.Still is set.
        /// </summary>
        private static FrameworkElement Spinner()
        {
            Canvas canvas = new Canvas();
            canvas.Width = 34;
            canvas.Height = 34;
            canvas.Margin = new Thickness(-3);
            // Two quarter arcs of radius 16 around (17, 17): 17 − 16·cos 45° ≈ 5.69 and 17 + 11.31
            // = 28.31. One runs along the top and the other down the right side.
            canvas.Children.Add(Arc("M5.69,5.69 A16,16 0 0 1 28.31,5.69", Theme.Ice));
            canvas.Children.Add(Arc("M28.31,5.69 A16,16 0 0 1 28.31,28.31", Theme.Indigo));
            // The rotation centre (17, 17) is the centre of the 34 px canvas, so the arcs turn in
            // place.
            RotateTransform spin = new RotateTransform(0, 17, 17);
            canvas.RenderTransform = spin;
            if (!Theme.Still)
            {
                DoubleAnimation s = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1));
                s.RepeatBehavior = RepeatBehavior.Forever;
                spin.BeginAnimation(RotateTransform.AngleProperty, s);
            }
            return canvas;
        }

        /// <summary>
        /// Wraps a path-markup string in a 2 px stroked shape. Geometry.Parse throws on markup it
        /// cannot read.
        /// </summary>
        private static System.Windows.Shapes.Path Arc(string data, Brush color)
        {
            return new System.Windows.Shapes.Path { Data = Geometry.Parse(data), Stroke = color, StrokeThickness = 2 };
        }

        /// <summary>
        /// Returns the index of the first step in the Working state, or -1 when none is running,
        /// for example after all steps are Done or the running one Failed.
        /// </summary>
        private int CurrentStep()
        {
            for (int i = 0; i < steps.Length; i++) if (steps[i].State == StepState.Working) return i;
            return -1;
        }

        // One retained bar: a real percentage drives its width; without one it
        // becomes a runner. The same percentage appears in the number.
        private void SetBarPercent(int percent)
        {
            // Clamps to 0..100 and turns the bar into a fill of (W − 80) · percent / 100. For
            // example, 22 gives 640 × 0.22 = 140.8 px. The labels show the current step and the
            // percentage.
            percent = Math.Max(0, Math.Min(100, percent));
            // Stop the runner's clock as well as hiding the shape.
            ((TranslateTransform)barRunner.RenderTransform).BeginAnimation(TranslateTransform.XProperty, null);
            barRunner.Visibility = Visibility.Hidden;
            barFill.Visibility = Visibility.Visible;
            // W − 80 is 640, the full inner width of the 640 px column the bar sits in.
            double target = (W - 80) * percent / 100d;
            // Start from the current width, or from zero when there is none.
            double from = barPercent < 0 || double.IsNaN(barFill.Width) ? 0 : barFill.Width;
            barPercent = percent;
            if (Theme.Still)
            {
                barFill.Width = target;
            }
            else
            {
                // The animation holds its end value, so the next change starts
                // from the width currently shown.
                DoubleAnimation a = new DoubleAnimation(
                    from, target, TimeSpan.FromMilliseconds(400));
                a.EasingFunction = Theme.Out();
                // While this animation holds, reading barFill.Width returns the animated value,
                // which is why the line above can use it as the next start.
                a.FillBehavior = FillBehavior.HoldEnd;
                barFill.BeginAnimation(FrameworkElement.WidthProperty, a);
            }
            // After every step is Done there is no running step, and the left label reads
            // "completed".
            int current = CurrentStep();
            barLeft.Text = current >= 0 ? Localization.Format("stepOf", current + 1, steps.Length) : Localization.Get("completed");
            barRight.Text = percent + "%";
        }

        // No percentage known: a contained runner, no fake progress and no fake
        // step.
        private void SetBarBusy()
        {
            // Removing the width animation frees the fill, then the fill is hidden and barPercent
            // set to -1, so the next SetBarPercent grows from zero.
            barFill.BeginAnimation(FrameworkElement.WidthProperty, null);
            barFill.Visibility = Visibility.Hidden;
            barRunner.Visibility = Visibility.Visible;
            barPercent = -1;
            TranslateTransform slide = (TranslateTransform)barRunner.RenderTransform;
            if (Theme.Still)
            {
                // With motion off the runner rests in the middle: (640 − 217.6) / 2 = 211.2 px.
                slide.X = (W - 80 - 217.6) / 2;
            }
            else
            {
                DoubleAnimationUsingKeyFrames loop = new DoubleAnimationUsingKeyFrames();
                loop.Duration = TimeSpan.FromSeconds(1.6);
                loop.RepeatBehavior = RepeatBehavior.Forever;
                // Each 1.6 s cycle jumps the runner to -230.4, fully off the left end, then eases
                // it to 652.8 (102% of 640), fully past the right end. The clipping track hides
                // both ends.
                loop.KeyFrames.Add(new DiscreteDoubleKeyFrame(-230.4, KeyTime.FromPercent(0)));
                loop.KeyFrames.Add(new SplineDoubleKeyFrame(
                    652.8, KeyTime.FromPercent(1), new KeySpline(0.65, 0, 0.35, 1)));
                slide.BeginAnimation(TranslateTransform.XProperty, loop);
            }
            int current = CurrentStep();
            barLeft.Text = current >= 0 ? Localization.Format("stepOf", current + 1, steps.Length) : "";
            barRight.Text = Localization.Get("working");
        }

        /// <summary>
        /// Hides the track and clears both labels, used when the result page shows a notice instead
        /// of a finished bar.
        /// </summary>
        private void SetBarHidden()
        {
            barTrack.Visibility = Visibility.Hidden;
            barLeft.Text = "";
            barRight.Text = "";
        }

        // Moves to the step with this index: the previous ones are finished,
        // the current one runs, and the bar runs without a percentage.
        private void AdvanceTo(int index)
        {
            // Steps before index become Done unless they already Failed, so a warning or failure
            // mark is not painted over. Steps after index keep their state.
            for (int i = 0; i < steps.Length; i++)
            {
                if (i < index && steps[i].State != StepState.Failed) steps[i].State = StepState.Done;
                else if (i == index) steps[i].State = StepState.Working;
            }
            RenderSteps();
            SetBarBusy();
        }

        /// <summary>
        /// Rebuilds the progress page as a result: every step that has not failed becomes Done.
        /// With warnings, a notice replaces the bar; otherwise the bar is drawn full at 100%.
        /// </summary>
        private void ShowInstalled()
        {
            working = false;
            closeButton.IsEnabled = true;
            foreach (Step s in steps) if (s.State != StepState.Failed) s.State = StepState.Done;
            NewPage();
            BuildProgressPage("installedTitle", "installedText");
            if (warnings.Count > 0)
            {
                // All warning details collected from "warn" lines, one per line, in the order they
                // arrived.
                Border notice = Notice(String.Join(Environment.NewLine, warnings.ToArray()));
                Gap(notice, 12);
                Extra().Children.Add(notice);
                SetBarHidden();
            }
            else
            {
                // The new bar has no animation, so its width can be set directly to the full 640
                // px.
                barFill.Width = W - 80;
                barPercent = 100;
                barLeft.Text = Localization.Get("completed");
                barRight.Text = "100%";
            }

            Button next = Theme.Button(Localization.Get("next"), "pri");
            next.IsDefault = true;
            next.Click += delegate
            {
                // rebootNeeded is set by a "reboot" line or by SimReboot, and decides which
                // finishing page comes next.
                if (rebootNeeded) ShowRestart();
                else ShowReady();
            };
            Footer(null, next);
            FocusLater(next);
        }

        /// <summary>
        /// Marks the running step as Failed, rebuilds the page with the stop title for the kind,
        /// shows the reason in a notice and hides the bar. Close and copy are the only actions.
        /// </summary>
        private void ShowStopped(string reason)
        {
            working = false;
            closeButton.IsEnabled = true;
            // This has to happen before BuildProgressPage, because the rebuilt step card draws the
            // Failed state from steps.
            int at = CurrentStep();
            if (at >= 0) steps[at].State = StepState.Failed;

            bool install = o.Kind == Kind.Install;
            NewPage();
            BuildProgressPage(install ? "installStopTitle" : "removeStopTitle", install ? "installStopText" : "removeStopText");
            Border why = Notice(reason);
            Gap(why, 12);
            Extra().Children.Add(why);
            SetBarHidden();

            Button copy = Theme.Button(Localization.Get("copyDetails"), "sec");
            copy.Click += delegate
            {
                try
                {
                    // The clipboard gets the window title, the reason, a blank line and the log
                    // text. A failing clipboard call is ignored, and the button text then stays
                    // unchanged.
                    Clipboard.SetText(Title + Environment.NewLine + reason + Environment.NewLine + Environment.NewLine + Log.Text);
                    copy.Content = Localization.Get("copied");
                }
                catch { }
            };
            Button closeIt = Theme.Button(Localization.Get("closeButton"), "pri");
            closeIt.IsDefault = true;
            closeIt.Click += delegate { Close(); };
            Footer(null, copy, closeIt);
            FocusLater(closeIt);
        }

        /// <summary>
        /// The success page for an install that needs no restart. "Open app" starts checked, and
        /// Finish opens the app only if the box is still checked, then closes.
        /// </summary>
        public void ShowReady()
        {
            NewPage();
            Hero(false);
            StackPanel content = Column(84, 420);
            content.Children.Add(Badge(false));
            TextBlock t = Heading(Localization.Get("readyTitle"), 30);
            Gap(t, 14);
            content.Children.Add(t);
            TextBlock p = Theme.Para(Localization.Get("readyText"));
            Gap(p, 14);
            content.Children.Add(p);
            openApp = new CheckBox();
            openApp.Style = (Style)Theme.Styles["PadCheck"];
            openApp.FontFamily = Theme.Font;
            openApp.Content = Localization.Get("openApp");
            openApp.IsChecked = true;
            Gap(openApp, 20);
            openApp.HorizontalAlignment = HorizontalAlignment.Left;
            content.Children.Add(openApp);
            Button finish = Theme.Button(Localization.Get("finish"), "pri");
            finish.IsDefault = true;
            finish.Click += delegate
            {
                if (openApp.IsChecked == true) StartApp();
                Close();
            };
            Footer(null, finish);
            FocusLater(finish);
        }

        /// <summary>
        /// The success page when a restart is needed. "Later" is preselected, and Finish either
        /// restarts Windows at once or opens the app, then closes.
        /// </summary>
        public void ShowRestart()
        {
            NewPage();
            StackPanel content = Column(76, 640);
            content.Children.Add(Badge(false));
            TextBlock t = Heading(Localization.Get("readyTitle"), 30);
            Gap(t, 14);
            content.Children.Add(t);
            TextBlock p = Theme.Para(Localization.Get("rebootText"));
            // Cap the text to a readable measure.
            p.MaxWidth = 600;
            p.HorizontalAlignment = HorizontalAlignment.Left;
            Gap(p, 12);
            content.Children.Add(p);

            // Two equal columns keep both choices the same width regardless of their text length.
            UniformGrid choices = new UniformGrid();
            choices.Columns = 2;
            Gap(choices, 16);
            restartNow = Choice(Localization.Get("rebootNow"));
            RadioButton later = Choice(Localization.Get("rebootLater"));
            later.IsChecked = true;
            restartNow.Margin = new Thickness(0, 0, 5, 0);
            later.Margin = new Thickness(5, 0, 0, 0);
            choices.Children.Add(restartNow);
            choices.Children.Add(later);
            content.Children.Add(choices);
            Button finish = Theme.Button(Localization.Get("finish"), "pri");
            finish.IsDefault = true;
            finish.Click += delegate
            {
                if (restartNow.IsChecked == true) RestartWindows();
                else StartApp();
                Close();
            };
            Footer(null, finish);
            FocusLater(finish);
        }

        /// <summary>
        /// Makes a radio button in the shared "restart" group, so choosing one clears the other.
        /// </summary>
        private static RadioButton Choice(string text)
        {
            RadioButton b = new RadioButton();
            b.Style = (Style)Theme.Styles["PadChoice"];
            b.FontFamily = Theme.Font;
            b.GroupName = "restart";
            TextBlock t = Theme.Text(text, 13.5, FontWeights.SemiBold, null);
            // Clearing the foreground set by Theme.Text lets the text take the colour the radio
            // button's style gives its content.
            t.ClearValue(TextBlock.ForegroundProperty);
            b.Content = t;
            return b;
        }

        /// <summary>
        /// The last uninstall page. Its text depends on whether the user chose to delete their
        /// data.
        /// </summary>
        public void ShowRemoved()
        {
            NewPage();
            Hero(true);
            StackPanel content = Column(84, 420);
            content.Children.Add(Badge(true));
            TextBlock t = Heading(Localization.Get("removedTitle"), 30);
            Gap(t, 14);
            content.Children.Add(t);
            TextBlock p = Theme.Para(Localization.Get(deleteData ? "removedDeleted" : "removedKept"));
            Gap(p, 14);
            content.Children.Add(p);
            Button finish = Theme.Button(Localization.Get("finish"), "pri");
            finish.IsDefault = true;
            finish.Click += delegate { Close(); };
            Footer(null, finish);
            FocusLater(finish);
        }

        // The confirmation is drawn inside the window, with the page blurred
        // behind it. It never opens another window.
        public void Ask(string icon, string title, string text, string noText, string yesText, bool escapeIsYes, Action onYes, Action onNo)
        {
            // Shows a modal question inside the window: the scene blurs to radius 12 and is
            // disabled, a scrim fades in, and a panel scales from 96% to full size. Each answer
            // first closes the dialog, then runs its callback.
            overlay.Children.Clear();
            BlurEffect back = new BlurEffect();
            back.Radius = 0;
            // The blur is set on the scene, not the frame, so the backdrop artwork stays sharp and
            // only the page and title bar soften.
            scene.Effect = back;
            Theme.Animate(back, BlurEffect.RadiusProperty, 0, 12, 180, Theme.Out());

            Border scrim = new Border();
            scrim.Background = Theme.Rgba(1, 6, 15, 0.62);
            overlay.Children.Add(scrim);
            Theme.Animate(scrim, UIElement.OpacityProperty, 0, 1, 180, Theme.Out());

            Border panel = new Border();
            panel.Width = 420;
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            panel.VerticalAlignment = VerticalAlignment.Center;
            panel.CornerRadius = new CornerRadius(20);
            panel.Padding = new Thickness(Pad);
            panel.Background = new LinearGradientBrush(Color.FromArgb(245, 22, 32, 62), Color.FromArgb(245, 10, 16, 36), 90);
            panel.BorderBrush = Theme.White(0.12);
            panel.BorderThickness = new Thickness(1);
            panel.Effect = new DropShadowEffect { BlurRadius = 60, ShadowDepth = 24, Direction = 270, Opacity = 0.6, Color = Colors.Black };
            StackPanel stack = new StackPanel();
            Border badge = new Border();
            badge.Width = 38;
            badge.Height = 38;
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.CornerRadius = new CornerRadius(12);
            badge.Background = Theme.Rgba(165, 180, 252, 0.12);
            badge.BorderBrush = Theme.Rgba(165, 180, 252, 0.3);
            badge.BorderThickness = new Thickness(1);
            badge.Child = Theme.Icon(icon, 19, Theme.Indigo, 2f);
            stack.Children.Add(badge);
            TextBlock t = Theme.Text(title, 19, FontWeights.ExtraBold, Theme.Text1);
            Gap(t, 12);
            stack.Children.Add(t);
            TextBlock p = Theme.Para(text);
            Gap(p, 12);
            stack.Children.Add(p);
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            // The buttons keep their positions; Escape picks the answer the
            // caller names.
            row.HorizontalAlignment = HorizontalAlignment.Right;
            row.Margin = new Thickness(0, 20, 0, 0);
            // The "yes" answer is drawn as secondary and the "no" answer as primary. Enter always
            // picks no, while Escape picks whichever escapeIsYes names.
            Button yes = Theme.Button(yesText, "sec");
            Button no = Theme.Button(noText, "pri");
            no.Margin = new Thickness(10, 0, 0, 0);
            no.IsDefault = true;
            if (escapeIsYes) yes.IsCancel = true;
            else no.IsCancel = true;
            row.Children.Add(yes);
            row.Children.Add(no);
            stack.Children.Add(row);
            panel.Child = stack;

            ScaleTransform pop = new ScaleTransform(1, 1);
            panel.RenderTransformOrigin = new Point(0.5, 0.5);
            panel.RenderTransform = pop;
            overlay.Children.Add(panel);
            Theme.Animate(panel, UIElement.OpacityProperty, 0, 1, 220, Theme.Out());
            Theme.Animate(pop, ScaleTransform.ScaleXProperty, 0.96, 1, 220, Theme.Out());
            Theme.Animate(pop, ScaleTransform.ScaleYProperty, 0.96, 1, 220, Theme.Out());

            // The page behind the dialog no longer receives input.
            scene.IsEnabled = false;

            // CloseDialog runs before the callback, so a callback that opens another dialog or a
            // new page starts from a clear overlay and an enabled scene.
            yes.Click += delegate { CloseDialog(); onYes(); };
            no.Click += delegate { CloseDialog(); onNo(); };
            FocusLater(no);
        }

        /// <summary>
        /// Undoes Ask: empties the overlay, removes the blur and gives input back to the scene.
        /// </summary>
        private void CloseDialog()
        {
            overlay.Children.Clear();
            scene.Effect = null;
            scene.IsEnabled = true;
        }

        /// <summary>
        /// The Alt+F4 combination is marked handled only while working. At other times it closes
        /// the window as usual.
        /// </summary>
        private void OnKey(object sender, KeyEventArgs e)
        {
            // Alt+F4 does nothing while the work runs.
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Alt && working) e.Handled = true;
        }

        /// <summary>
        /// The close button's handler. It does nothing while working, though the button is also
        /// disabled then.
        /// </summary>
        private void CloseRequested()
        {
            if (working) return;
            Close();
        }

        /// <summary>
        /// Gate before the work. A running app in the install folder must be closed first; an
        /// uninstall also asks whether to delete data. Each path ends in Run or returns to this
        /// method.
        /// </summary>
        private void BeginWork()
        {
            if (AppIsOpen())
            {
                // Here "cancel" is the yes answer and "close app" the no answer, and Escape picks
                // yes. Escape or Cancel therefore just dismisses, while Enter closes the app and
                // tries again.
                Ask(Icons.Info,
                    Localization.Get("appOpenTitle"),
                    Localization.Get(o.Kind == Kind.Install ? "appOpenInstall" : "appOpenUninstall"),
                    Localization.Get("closeApp"), Localization.Get("cancel"),
                    true, delegate { }, delegate { CloseApp(); });
                return;
            }
            if (o.Kind == Kind.Uninstall)
            {
                // Escape and Enter both pick "no", keeping the data. Deleting needs an explicit
                // click on yes.
                Ask(Icons.Question,
                    Localization.Get("askDataTitle"), Localization.Get("askDataText"),
                    Localization.Get("no"), Localization.Get("yes"),
                    false, delegate { deleteData = true; Run(); }, delegate { deleteData = false; Run(); });
                return;
            }
            Run();
        }

        /// <summary>
        /// Ends the app's processes on a background thread, then calls BeginWork again on the UI
        /// thread. If a copy is still running, the dialog simply shows again.
        /// </summary>
        private void CloseApp()
        {
            scene.IsEnabled = false;
            // Clearing the screenshot flag lets the repeated AppIsOpen check look at the real
            // state instead of reporting "open" forever.
            if (ShotAppOpen) ShotAppOpen = false;
            // The folder and the preview flag are copied to locals on the UI thread before the
            // thread starts.
            string dir = o.InstDir;
            bool preview = o.Preview;
            // Ending the processes waits for them, so it runs off the UI thread.
            new Thread(delegate()
            {
                if (!preview) EndAppProcesses(dir);
                Dispatcher.BeginInvoke((Action)(delegate
                {
                    scene.IsEnabled = true;
                    BeginWork();
                }));
            }) { IsBackground = true }.Start();
        }

        // The app and its helpers end first, because Windows keeps files in
        // use. Only copies whose program file sits in the installation folder
        // are touched; a copy that cannot be ended is logged and the rest
        // continues.
        private static readonly string[] AppProcesses = { "IcePad", "audiohelper", "keyhelper", "nircmd", "LiveCaptureProbe" };

        /// <summary>
        /// Kills matching processes other than this one, then waits up to 5 seconds for each killed
        /// process to exit. Every Process object is disposed.
        /// </summary>
        private static void EndAppProcesses(string instDir)
        {
            int self = Process.GetCurrentProcess().Id;
            // The trailing backslash keeps a folder such as "C:\App" from matching files in
            // "C:\AppOther". With no folder known, only the main app name is eligible.
            string folder = String.IsNullOrEmpty(instDir) ? null : instDir.TrimEnd('\\') + "\\";
            List<Process> ended = new List<Process>();
            foreach (string name in AppProcesses)
            {
                Process[] found;
                try { found = Process.GetProcessesByName(name); } catch { continue; }
                foreach (Process p in found)
                {
                    bool ours;
                    try
                    {
                        string file = p.MainModule.FileName;
                        ours = folder == null ? name == "IcePad" : file.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
                    }
                    catch
                    {
                        ours = name == "IcePad"; // only our name counts when the path is unreadable
                    }
                    // Skips processes not judged to belong here and this setup process itself.
                    if (!ours || p.Id == self) { p.Dispose(); continue; }
                    try { p.Kill(); ended.Add(p); }
                    catch (Exception ex) { Log.Write("could not end " + name + " " + p.Id + ": " + ex.Message); p.Dispose(); }
                }
            }
            foreach (Process p in ended)
            {
                // The kills are issued first and the waits done afterwards, so the exits overlap
                // instead of adding up to 5 seconds per process.
                try { p.WaitForExit(5000); } catch { }
                p.Dispose();
            }
            Log.Write("ended " + ended.Count + " IcePad processes");
        }

        // A running IcePad in the same folder decides whether closing is needed.
        // Simulated screens do not query the machine.
        private bool AppIsOpen()
        {
            // Returns true if a process with the main app name runs from InstDir, or any such
            // process when InstDir is empty. A process whose path cannot be read counts as open; a
            // failing process listing counts as closed.
            if (ShotAppOpen) return true;
            if (o.Preview) return false;
            try
            {
                foreach (Process p in Process.GetProcessesByName("IcePad"))
                {
                    try
                    {
                        string file = p.MainModule.FileName;
                        if (String.IsNullOrEmpty(o.InstDir) || file.StartsWith(o.InstDir.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase)) return true;
                    }
                    catch
                    {
                        return true; // a running IcePad whose path cannot be read
                    }
                    finally { p.Dispose(); }
                }
            }
            catch { }
            return false;
        }

        // ------------------------------------------------------------------
        // Running the real installer or the real uninstall copy
        // ------------------------------------------------------------------

        private void Run()
        {
            // Switches to the progress page and starts the work. Preview hands the work to a
            // Simulation; otherwise the worker process and the polling timer are started here.
            working = true;
            closeButton.IsEnabled = false;
            ShowProgress();

            if (o.Preview)
            {
                simulation = new Simulation(this, o);
                simulation.Start();
                return;
            }

            try
            {
                string mine = AppDomain.CurrentDomain.BaseDirectory;
                progressFile = Path.Combine(mine, "progress.txt");
                // A leftover progress file from an earlier run is deleted, so its lines are not
                // read as this run's progress.
                if (File.Exists(progressFile)) File.Delete(progressFile);

                string program = o.Runner;
                // The path is quoted so that a folder with spaces reaches the worker as one
                // argument.
                string arguments = "/S --icepad-progress=\"" + progressFile + "\"";
                if (o.Kind == Kind.Uninstall)
                {
                    // The uninstaller lives inside the folder it removes, so a
                    // copy outside that folder runs instead.
                    string copy = Path.Combine(mine, "uninstall-copy.exe");
                    // The copy overwrites any earlier uninstall-copy.exe in the setup folder.
                    File.Copy(o.Runner, copy, true);
                    program = copy;
                    if (deleteData) arguments += " --icepad-delete-data";
                    // The install folder is passed with its trailing backslash removed, after
                    // "_?=".
                    arguments += " _?=" + o.InstDir.TrimEnd('\\');
                }

                ProcessStartInfo info = new ProcessStartInfo(program, arguments);
                // The unelevated setup starts the elevated final installer.
                info.UseShellExecute = true;
                Log.Write("run " + program + " " + arguments);
                process = Process.Start(info);
                // Set only after Process.Start returns, so a failure above still leaves Crashed
                // free to fall back to the classic installer.
                WorkStarted = true;

                // The install folder is measured so the first step has a real
                // percentage while the bundled archive is being written.
                if (o.Kind == Kind.Install) StartSizeWatch();

                // A DispatcherTimer runs Poll on the UI thread, so Poll can change the page
                // without marshalling.
                poll = new DispatcherTimer();
                poll.Interval = TimeSpan.FromMilliseconds(150);
                poll.Tick += delegate { Poll(); };
                poll.Start();
            }
            catch (Exception ex)
            {
                Log.Write("start failed " + ex);
                ShowStopped(Localization.Format("startFailed", ex.Message));
            }
        }

        // The bundled installation is known by size; the folder it is written
        // to gives the first step a real reading until the work ends.
        private void StartSizeWatch()
        {
            // Runs on a background thread, measuring the install folder every 400 ms until the
            // worker exits. It needs a positive expected size and a known folder. The result goes
            // to filesPercent.
            if (o.SizeKB <= 0 || String.IsNullOrEmpty(o.InstDir)) return;
            new Thread(delegate()
            {
                while (true)
                {
                    long size = FolderKB(o.InstDir);
                    // The baseline is the smallest size seen, so files removed early in the
                    // install lower the starting point instead of producing a negative growth.
                    if (minSizeKB < 0 || size < minSizeKB) minSizeKB = size;
                    long increase = o.SizeKB - minSizeKB;
                    // A percentage is reported only when at least half the expected size is still
                    // to come. For example, SizeKB 200000 with a baseline of 10000 gives an
                    // increase of 190000, and at 105000 KB it reads (95000·100)/190000 = 50. It is
                    // capped at 99.
                    filesPercent = increase > o.SizeKB / 2
                        ? (int)Math.Min(99, (size - minSizeKB) * 100 / increase)
                        : 0;
                    Thread.Sleep(400);
                    // process is set in Run before this thread starts, so the loop ends once the
                    // worker has exited.
                    if (process == null || process.HasExited) break;
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sums file sizes under dir, recursively, in whole KB. A missing folder or a failed
        /// listing returns the bytes counted so far, and unreadable files are skipped.
        /// </summary>
        private static long FolderKB(string dir)
        {
            long bytes = 0;
            try
            {
                if (!Directory.Exists(dir)) return 0;
                foreach (FileInfo f in new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    try { bytes += f.Length; } catch { }
                }
            }
            catch { }
            return bytes / 1024;
        }

        /// <summary>
        /// Runs every 150 ms. It applies new progress lines, raises the install bar from the folder
        /// reading during the first step, and on exit reads the last lines and reports the result.
        /// </summary>
        private void Poll()
        {
            ReadProgress();
            if (o.Kind == Kind.Install && steps[0].State == StepState.Working && filesPercent >= 0)
            {
                // Taking the maximum keeps the bar from moving backwards when the folder reading
                // dips.
                int percent = Math.Max(barPercent, filesPercent);
                if (percent != barPercent) SetBarPercent(percent);
            }
            if (process != null && process.HasExited)
            {
                poll.Stop();
                // A second read catches lines written between the first read and the exit.
                ReadProgress();
                int code = process.ExitCode;
                Log.Write("exit " + code);
                // Only exit code 0 counts as success. The "error" text, when present, replaces the
                // generic message that contains the code.
                bool ok = code == 0;
                string why = failure ?? Localization.Format(o.Kind == Kind.Install ? "installFailedCode" : "removeFailedCode", code);
                Finished(ok, why);
            }
        }

        /// <summary>
        /// Reads the whole progress file and passes only complete lines not yet handled to OnLine.
        /// Read errors are ignored and retried on the next tick.
        /// </summary>
        private void ReadProgress()
        {
            if (progressFile == null || !File.Exists(progressFile)) return;
            string text;
            try
            {
                // Sharing ReadWrite and Delete lets the worker keep writing to the file while it
                // is read here. The file is decoded as UTF-16 little-endian.
                using (FileStream stream = new FileStream(progressFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.Unicode))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch { return; }
            // The last piece after splitting is either empty, after a final CRLF, or a line still
            // being written, so it is never handled yet. For example, "step network\r\nstep mi"
            // handles only the first line and leaves linesRead at 1.
            string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            for (int i = linesRead; i < lines.Length - 1; i++) OnLine(lines[i]);
            // Max keeps the counter from moving back if a read returns fewer lines than before.
            linesRead = Math.Max(linesRead, lines.Length - 1);
        }

        // One line of the worker's progress file: word followed by a value.
        public void OnLine(string line)
        {
            // Reads one progress line as a word and an optional value split at the first space.
            // "step" moves the list, "warn" marks a step and records its detail, "error" stores
            // the failure text and "reboot" sets the flag. Unknown words and unknown step names
            // are ignored.
            if (line.Length == 0) return;
            Log.Write("line " + line);
            string word = line, value = "";
            int space = line.IndexOf(' ');
            if (space > 0) { word = line.Substring(0, space); value = line.Substring(space + 1); }
            bool install = o.Kind == Kind.Install;
            switch (word)
            {
                case "step":
                    {
                        int index = -1;
                        if (install)
                        {
                            // Install has no "step" name for the first step; reaching "network" at
                            // index 1 marks the first step Done.
                            index = value == "network" ? 1 : value == "mic" ? 2 : -1;
                        }
                        else
                        {
                            // The uninstall third step accepts "data" and "cleanup", matching
                            // either label ShowProgress chose.
                            index = value == "mic" ? 0 : value == "network" ? 1 : (value == "data" || value == "cleanup") ? 2 : value == "files" ? 3 : -1;
                        }
                        if (index < 0) break;
                        AdvanceTo(index);
                        break;
                    }
                case "warn":
                    {
                        // "warn <network|mic> <message>"
                        int space2 = value.IndexOf(' ');
                        string what = space2 > 0 ? value.Substring(0, space2) : value;
                        string detail = space2 > 0 ? value.Substring(space2 + 1) : "";
                        int step = what == "network" ? 1 : what == "mic" ? 2 : -1;
                        // Only install lists mark the row with a note; for uninstall the detail is
                        // still collected into warnings.
                        if (install && step >= 0) steps[step].Note = Localization.Get("warning");
                        if (detail.Length > 0) warnings.Add(detail);
                        RenderSteps();
                        break;
                    }
                case "error":
                    // A later "error" line replaces an earlier one.
                    failure = value;
                    break;
                case "reboot":
                    rebootNeeded = true;
                    break;
            }
        }

        /// <summary>
        /// Ends the work with a result. A failure shows the stopped page. Install success shows the
        /// installed page. Uninstall success marks every step Done, fills the bar and after 700 ms,
        /// or at once when Theme.Still is set, shows the removed page.
        /// </summary>
        public void Finished(bool ok, string reason)
        {
            if (finishedOk) return;
            if (!ok)
            {
                ShowStopped(reason);
                return;
            }
            finishedOk = true;
            if (o.Kind == Kind.Install)
            {
                ShowInstalled();
                return;
            }
            // Uninstall finishes with an "all done" moment first.
            working = false;
            closeButton.IsEnabled = true;
            // Unlike ShowInstalled, failed steps are also set to Done here, so the uninstall list
            // shows every step finished.
            foreach (Step s in steps) s.State = StepState.Done;
            RenderSteps();
            SetBarPercent(100);
            DispatcherTimer hold = new DispatcherTimer();
            hold.Interval = TimeSpan.FromMilliseconds(Theme.Still ? 0 : 700);
            // The timer stops itself on its first tick, so the removed page is shown only once.
            hold.Tick += delegate { hold.Stop(); ShowRemoved(); };
            hold.Start();
        }

        // Something went wrong in the app itself. Before the installer was
        // started, a failure falls back to the classic installer: the user
        // never loses their chance to install.
        public void Crashed(Exception ex)
        {
            // Handles an unexpected exception in this program. Before the worker was started,
            // outside preview, it hands over to the classic fallback and closes; otherwise it
            // shows the stopped page, if a progress page exists.
            Log.Write("crash " + ex);
            if (!WorkStarted && !o.Preview)
            {
                Fallback.Classic(o);
                // working is cleared before Close, so the Closing handler does not cancel the
                // close.
                working = false;
                Close();
                return;
            }
            if (steps != null) ShowStopped(Localization.Format("crashed", ex.Message));
        }

        // ------------------------------------------------------------------
        // Finishing actions
        // ------------------------------------------------------------------

        private void StartApp()
        {
            // Opens the installed app through explorer.exe with the quoted program path. Preview
            // or a missing program does nothing, and failures are only logged.
            if (o.Preview) return;
            try
            {
                string exe = Path.Combine(o.InstDir, "IcePad.exe");
                if (!File.Exists(exe)) return;
                // explorer.exe gives the app a normal desktop identity.
                Process.Start(new ProcessStartInfo(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"), "\"" + exe + "\""));
            }
            catch (Exception ex) { Log.Write("open app failed " + ex.Message); }
        }

        /// <summary>
        /// Restarts Windows at once with no delay. Preview skips it, and a failure is only logged.
        /// </summary>
        private void RestartWindows()
        {
            if (o.Preview) return;
            try
            {
                // Immediately, with no confirmation.
                Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { CreateNoWindow = true, UseShellExecute = false });
            }
            catch (Exception ex) { Log.Write("restart failed " + ex.Message); }
        }

        /// <summary>
        /// Removes the setup's own folder only when its name starts with "IcePadSetup-". A hidden
        /// command shell pings localhost four times, a wait of about three seconds, then deletes
        /// the folder tree after this process has exited.
        /// </summary>
        private void CleanUpTemp()
        {
            // The extracted copy removes itself a few seconds after this
            // process has gone.
            if (o.Preview || o.Shot != null) return;
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            if (!Path.GetFileName(dir).StartsWith("IcePadSetup-", StringComparison.OrdinalIgnoreCase)) return;
            try
            {
                Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe",
                    "/d /c ping -n 4 127.0.0.1 >nul & rd /s /q \"" + dir + "\"")
                { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden });
            }
            catch { }
        }

        // ------------------------------------------------------------------
        // Shots: a fixed screen for screenshots and tests.
        // ------------------------------------------------------------------

        public void ShotState(string screen)
        {
            // Puts the window into one named screen by calling the same methods a real run would
            // use. Unknown names do nothing.
            switch (screen)
            {
                case "welcome": ShowWelcome(); break;
                // Setting the flag before BeginWork makes AppIsOpen report the app as running, so
                // the close-app dialog appears.
                case "appopen": ShowWelcome(); ShotAppOpen = true; BeginWork(); break;
                case "extract": Run(); SetBarPercent(22); break;
                case "mic": Run(); AdvanceTo(2); break;
                case "warn":
                    Run();
                    AdvanceTo(3);
                    // Feeds a warning through OnLine, like a real progress line, so the step note
                    // and the notice on the installed page appear.
                    OnLine("warn mic " + PreviewWarning());
                    ShowInstalled();
                    break;
                case "installed": Run(); ShowInstalled(); break;
                case "failed": Run(); AdvanceTo(2); ShowStopped(PreviewWarning()); break;
                case "ready": ShowReady(); break;
                case "restart": ShowRestart(); break;
                case "unwelcome": ShowRemove(); break;
                case "undata": ShowRemove(); BeginWork(); break;
                case "unmic": deleteData = true; Run(); break;
                case "unfiles": deleteData = true; Run(); AdvanceTo(3); break;
                case "unfailed": deleteData = true; Run(); AdvanceTo(1); ShowStopped(PreviewFailure()); break;
                case "unkept": deleteData = false; ShowRemoved(); break;
                case "undeleted": deleteData = true; ShowRemoved(); break;
            }
        }

        /// <summary>
        /// Returns a sample warning in Portuguese or Spanish when the UI culture's language
        /// matches, and in English otherwise.
        /// </summary>
        public static string PreviewWarning()
        {
            switch (Localization.Culture.TwoLetterISOLanguageName)
            {
                case "pt": return "Não foi possível preparar o microfone. O IcePad mostra o estado. A informação de recuperação foi guardada.";
                case "es": return "No se pudo preparar el micrófono. IcePad mostrará el estado. La información de recuperación se conservó.";
            }
            return "Microphone setup is unavailable. IcePad will show its status. Recovery information was preserved.";
        }

        /// <summary>
        /// Returns a sample failure reason, chosen by language the same way as PreviewWarning.
        /// </summary>
        public static string PreviewFailure()
        {
            switch (Localization.Culture.TwoLetterISOLanguageName)
            {
                case "pt": return "O IcePad não conseguiu repor o microfone. A informação de recuperação foi guardada.";
                case "es": return "IcePad no pudo restaurar el micrófono. La información de recuperación se conservó.";
            }
            return "IcePad could not complete microphone cleanup. Recovery information was preserved.";
        }

        /// <summary>
        /// Public entry that moves the list to a step, for code outside this class.
        /// </summary>
        public void SimStep(int index)
        {
            AdvanceTo(index);
        }

        /// <summary>
        /// Public entry that sets the bar to a percentage, clamped to 0..100 by SetBarPercent.
        /// </summary>
        public void SimPercent(int percent)
        {
            SetBarPercent(percent);
        }

        /// <summary>
        /// Public entry that marks a restart as needed, so the Next button on the installed page
        /// leads to the restart page.
        /// </summary>
        public void SimReboot()
        {
            rebootNeeded = true;
        }

        /// <summary>
        /// True when these options describe an install rather than an uninstall.
        /// </summary>
        public bool Installing { get { return o.Kind == Kind.Install; } }
        /// <summary>
        /// The user's answer to the delete-data question, read only by outside callers.
        /// </summary>
        public bool DeleteData { get { return deleteData; } }
    }
}

/*
 * Holds the setup program's shared vocabulary: the two run kinds, the states a step passes
 * through, and the glyphs the window draws. Options.Parse fills a Kind from the command line, and
 * the icon strings are drawn as vector shapes.
 */
namespace IcePadSetup
{
    /// <summary>
    /// Options sets this from the kind flags, the preview word or the shot name, and falls back to
    /// Install when none says otherwise.
    /// </summary>
    enum Kind { Install, Uninstall }
    /// <summary>
    /// Each step moves through these states in this order, ending in Done or Failed.
    /// </summary>
    enum StepState { Waiting, Working, Done, Failed }

    /// <summary>
    /// Each constant is SVG-style path data on a 24-unit square, made of move, line, arc and close
    /// commands.
    /// </summary>
    static class Icons
    {
        public const string Grid = "M4 4h7v7H4zM13 4h7v7h-7zM4 13h7v7H4zM13 13h7v7h-7z";
        public const string Wifi = "M2 9a15 15 0 0 1 20 0M5.5 12.5a10 10 0 0 1 13 0M9 16a5 5 0 0 1 6 0M12 19.5h.01";
        public const string Mic = "M12 3a3 3 0 0 1 3 3v5a3 3 0 0 1-6 0V6a3 3 0 0 1 3-3zM6 11a6 6 0 0 0 12 0M12 17v4";
        public const string Box = "M21 8l-9-5-9 5v8l9 5 9-5zM3 8l9 5 9-5M12 13v8";
        public const string Spark = "M12 3v4M12 17v4M3 12h4M17 12h4M6 6l2.5 2.5M15.5 15.5L18 18M6 18l2.5-2.5M15.5 8.5L18 6";
        public const string Trash = "M4 7h16M9 7V4h6v3M6 7l1 13h10l1-13";
        public const string Folder = "M3 7a2 2 0 0 1 2-2h4l2 2h8a2 2 0 0 1 2 2v8a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z";
        public const string Check = "M5 12.5l4.5 4.5L19 7.5";
        public const string Cross = "M7 7l10 10M17 7L7 17";
        public const string Question = "M12 3a9 9 0 1 0 0 18a9 9 0 1 0 0-18M9.5 9.5a2.5 2.5 0 0 1 4.9.6c0 1.7-2.4 2-2.4 3.6M12 17h.01";
        public const string Info = "M12 3a9 9 0 1 0 0 18a9 9 0 1 0 0-18M12 11v5M12 8h.01";
        /// <summary>
        /// A single horizontal stroke through the middle.
        /// </summary>
        public const string Minimize = "M5 12h14";
        public const string Close = "M6 6l12 12M18 6L6 18";
    }
}

/*
 * Static properties give colours that switch between light and dark schemes, plus fixed fonts,
 * paddings and sizes. Each property is evaluated on every access, so a change in the system
 * colours shows up on the next read.
 */
using Eto.Drawing;
using Eto.Forms;


namespace TELSAZO.Palette.Utilities
{
    public static class ThemeManager
    {
        /// <summary>
        /// Compares the signed ARGB integers. White text on a black background gives -1 &gt;
        /// -16777216, which is true, so dark mode is reported.
        /// </summary>
        public static bool IsDarkMode => SystemColors.ControlText.ToArgb() > SystemColors.ControlBackground.ToArgb();

        // Background colours
        public static Color Background => IsDarkMode ? Colors.Black : Colors.White;

        // Text colours
        public static Color Text => IsDarkMode ? Colors.White : Colors.Black;
        public static Color SubtleText => IsDarkMode ? Colors.Gray : Colors.DarkGray;

        // Border and accent
        public static Color Border( bool focused ) =>
            focused ? Colors.DeepSkyBlue : (IsDarkMode ? Colors.DarkGray : Colors.LightGrey);

        public static Color Icon => IsDarkMode ? Colors.LightGrey : Colors.Gray;
        /// <summary>
        /// Both branches return Gray, so the placeholder colour is the same in either mode.
        /// </summary>
        public static Color Placeholder => IsDarkMode ? Colors.Gray : Colors.Gray;

        // Font settings
        public static Font DefaultFont => new Font( SystemFont.Default, 10f );
        /// <summary>
        /// The font properties build a new Font on every access.
        /// </summary>
        public static Font SmallFont => new Font( SystemFont.Default, 8f );
        public static Font HeaderFont => new Font( SystemFont.Bold, 12f );

        // Layout constants
        public static float CornerRadius => 8f;
        public static Padding ControlPadding => new Padding( 10,5 );
        public static Padding TightPadding => new Padding( 4,2 );

        public static int ControlHeight => 32;
        public static Size ClearButtonSize => new Size( 20,20 );
        public static Size IconSize => new Size( 20,20 );
    }
}

// Stand-in for MaterialDesignThemes' PaletteHelper and Theme (Material Design in XAML), which no package
// registry here serves: the light/dark switch. SetTheme writes the theme's brushes (paper, body text,
// primary and secondary) into the application's resources, where the views and the styles of
// MaterialDesign.xaml read them; GetTheme gives back the theme last set (light by default).
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public class Theme
    {
        /// <summary>The light and dark bases; their colours come with <see cref="Create"/>.</summary>
        public static readonly Theme Light = new Theme(false, default, default);
        public static readonly Theme Dark = new Theme(true, default, default);

        private Theme(bool isDark, Color primaryColor, Color secondaryColor)
        {
            IsDark = isDark;
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;
        }

        public bool IsDark { get; }

        public Color PrimaryColor { get; }

        public Color SecondaryColor { get; }

        /// <summary>
        /// A theme on the light or dark base of <paramref name="baseTheme"/> with the given primary and
        /// secondary colours.
        /// </summary>
        public static Theme Create(Theme baseTheme, Color primary, Color secondary)
        {
            return new Theme(baseTheme.IsDark, primary, secondary);
        }
    }

    public class PaletteHelper
    {
        private static Theme _current = Theme.Light;

        public Theme GetTheme()
        {
            return _current;
        }

        public void SetTheme(Theme theme)
        {
            _current = theme;
            var resources = Application.Current.Resources;
            resources["MaterialDesignPaper"] = Frozen(theme.IsDark ? Color.FromRgb(0x30, 0x30, 0x30) : Colors.White);
            resources["MaterialDesignBody"] = Frozen(theme.IsDark ? Color.FromArgb(0xDD, 0xFF, 0xFF, 0xFF) : Color.FromArgb(0xDD, 0x00, 0x00, 0x00));
            resources["PrimaryHueMidBrush"] = Frozen(theme.PrimaryColor);
            resources["PrimaryHueMidForegroundBrush"] = Frozen(Contrast(theme.PrimaryColor));
            resources["SecondaryHueMidBrush"] = Frozen(theme.SecondaryColor);
        }

        private static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Black or white, whichever reads better on <paramref name="background"/>.
        /// </summary>
        private static Color Contrast(Color background)
        {
            var luminance = 0.299 * background.R + 0.587 * background.G + 0.114 * background.B;
            return luminance > 150 ? Colors.Black : Colors.White;
        }
    }
}

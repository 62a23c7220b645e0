using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo
{
    public enum eScreenSizes
    {
        ExtraSmall,
        Small,
        Medium,
        Large,
        ExtraLarge
    }

    /// <summary>
    /// Markup extension giving a font size by the screen's width class, e.g.
    /// FontSize="{markups:OnScreenSize DefaultSize=16, Small=14, Medium=16, Large=18, ExtraLarge=20}".
    /// ProvideValue returns a boxed double and accepts a null service provider (code callers).
    /// </summary>
    public class OnScreenSize : IMarkupExtension
    {
        public string DefaultSize { get; set; }
        public string ExtraSmall { get; set; }
        public string Small { get; set; }
        public string Medium { get; set; }
        public string Large { get; set; }
        public string ExtraLarge { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            string size;
            switch (GetScreenSize())
            {
                case eScreenSizes.ExtraSmall: size = ExtraSmall ?? Small; break;
                case eScreenSizes.Small: size = Small; break;
                case eScreenSizes.Medium: size = Medium; break;
                case eScreenSizes.Large: size = Large; break;
                case eScreenSizes.ExtraLarge: size = ExtraLarge; break;
                default: size = null; break;
            }
            if (string.IsNullOrWhiteSpace(size))
            {
                size = DefaultSize;
            }
            return double.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 14d;
        }

        /// <summary>
        /// Width class from the screen width in device-independent units; null when the display is
        /// unknown, which selects DefaultSize.
        /// </summary>
        public static eScreenSizes? GetScreenSize()
        {
            var info = DeviceDisplay.MainDisplayInfo;
            if (info.Width <= 0 || info.Density <= 0)
            {
                return null;
            }
            double width = Math.Min(info.Width, info.Height > 0 ? info.Height : info.Width) / info.Density;
            if (width < 320) return eScreenSizes.ExtraSmall;
            if (width < 360) return eScreenSizes.Small;
            if (width < 400) return eScreenSizes.Medium;
            if (width < 600) return eScreenSizes.Large;
            return eScreenSizes.ExtraLarge;
        }
    }
}

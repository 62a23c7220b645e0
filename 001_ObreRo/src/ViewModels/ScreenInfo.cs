/*
 * Holds a screen's pixel width and height, fixed at construction, and a size category that can be
 * changed later.
 */
using Xamarin.Forms;
namespace ObreRo.ViewModels
{
    public class ScreenInfo
    {
        public ScreenInfo(int width, int height, eScreenSizes screenSize)
        {
            ScreenSize = screenSize;
            Width = width;
            Height = height;
        }

        public eScreenSizes ScreenSize { get; set; }
        public int Width { get; }
        public int Height { get; }
    }

}

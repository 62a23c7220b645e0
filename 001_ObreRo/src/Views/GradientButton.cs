/*
 * Xamarin.Forms button whose background is a fixed two-colour linear gradient, built once in the
 * constructor.
 */
using Xamarin.Forms;

namespace ObreRo.Views
{
  public  class GradientButton: Button
    {
        public GradientButton()
        {
            LinearGradientBrush myGradient = new LinearGradientBrush
            {
                GradientStops =
                {
                    new GradientStop { Offset = 0.0f, Color = Color.FromHex("#FF1493")},
                    new GradientStop { Offset = 1.0f, Color = Color.FromHex("#87CEEB")}
                },
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1,1)
            };
            base.Background = myGradient;
        }
    }
}

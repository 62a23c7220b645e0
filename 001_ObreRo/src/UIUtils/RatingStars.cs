/*
 * Shows a rating as one label of star characters, redrawn from the bindable Rating when it changes
 * and once when the view is built.
 */
using Xamarin.Forms;

namespace ObreRo.UIUtils
{
    /// <summary>
    /// Five stars for a rating given in half steps: Rating 9 shows four and a half stars.
    /// </summary>
    public class RatingStars : ContentView
    {
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(
            nameof(Rating), typeof(int), typeof(RatingStars), 0,
            propertyChanged: (bindable, oldValue, newValue) => ((RatingStars)bindable).UpdateStars());

        private readonly Label stars = new Label { TextColor = Color.FromHex("#FFC107"), FontSize = 18 };

        public RatingStars()
        {
            Content = stars;
            // Needed because the property-changed callback does not fire for the default 0, which
            // shows five empty stars.
            UpdateStars();
        }

        public int Rating
        {
            get => (int)GetValue(RatingProperty);
            set => SetValue(RatingProperty, value);
        }

        private void UpdateStars()
        {
            // Values outside 0..10 are clamped to that range.
            int halfSteps = System.Math.Max(0, System.Math.Min(10, Rating));
            // Rating 9 gives 4 filled stars, the half sign and (10−9)/2 = 0 empty ones; Rating 8
            // gives 4 filled and 1 empty.
            stars.Text = new string('★', halfSteps / 2) + (halfSteps % 2 == 1 ? "½" : "") + new string('☆', (10 - halfSteps) / 2);
        }
    }
}

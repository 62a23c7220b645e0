/*
 * Builds in code the row template for the stop list on StopPage. Each row has a header grid with a
 * pin, the stop name and the arrival time, then a passengers list that can be shown or hidden,
 * then a thin divider. Tapping anywhere on a row passes that row's bound item to
 * StopTapGesture_ItemTapped. The passengers list's visibility follows the item's IsVisible, and
 * the header arrow switches from down to up while the list is shown. Label styles are looked up by
 * key through FindStyle.
 */
using ObreRo.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Services;
using ObreRo.Utils;

namespace ObreRo.Views
{
    public partial class StopPage : ContentPage, IStopPageDelegate
    {
        private DataTemplate CreateStopItemTemplate()
        {
            // The factory lambda runs once per realized row, so each row gets its own gesture
            // recognizer, trigger and passengers layout.
            return new DataTemplate(() =>
            {
                var container = new StackLayout { Spacing = 0d };

                var tapGesture = new TapGestureRecognizer();
                // Binding "." makes the whole row item the tap parameter, so the handler can tell
                // which stop was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                tapGesture.Tapped += StopTapGesture_ItemTapped;
                container.GestureRecognizers.Add(tapGesture);

                // The columns are 40 units for the pin, the remaining width for the name, and 100
                // units shared by the arrival time and the arrow.
                var header = new Grid
                {
                    Padding = new Thickness(20d, 10d),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(40d) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(100d) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                var pinImage = new Image
                {
                    Source = ImageSource.FromFile("location_pin.png"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(pinImage, 0);
                header.Children.Add(pinImage);

                var nameLabel = new Label
                {
                    Margin = new Thickness(0d),
                    VerticalOptions = LayoutOptions.Center,
                    Style = FindStyle("DescriptionLabelStyleRegularS")
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Stop.Name"));
                header.Children.Add(nameLabel);

                var arrivalLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0d, 0d, 30d, 0d),
                    Style = FindStyle("CaptionLabelStyleLightLG")
                };
                Grid.SetColumn(arrivalLabel, 2);
                // The "t" format is the culture's short time pattern, so 14:05 may show as "14:05"
                // or "2:05 PM".
                arrivalLabel.SetBinding(Label.TextProperty, new Binding("Stop.StopArrivalTime", stringFormat: "{0:t}"));
                header.Children.Add(arrivalLabel);

                // The passengers layout is created before the arrow because the arrow's trigger
                // binds to it as its source.
                var passengersStack = new StackLayout { StyleId = "inner" };

                var arrowImage = new CachedImage
                {
                    Source = ImageSource.FromFile("down_arrow.png"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // The arrow sits in the same column as the arrival label; that label's 30-unit
                // right margin keeps its text clear of the arrow.
                Grid.SetColumn(arrowImage, 2);
                // While passengersStack is visible the source becomes up_arrow.png; otherwise it
                // falls back to down_arrow.png.
                var expandedTrigger = new DataTrigger(typeof(CachedImage))
                {
                    Binding = new Binding("IsVisible", source: passengersStack),
                    Value = "True"
                };
                expandedTrigger.Setters.Add(new Setter
                {
                    Property = CachedImage.SourceProperty,
                    Value = ImageSource.FromFile("up_arrow.png")
                });
                arrowImage.Triggers.Add(expandedTrigger);
                header.Children.Add(arrowImage);

                container.Children.Add(header);

                passengersStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));
                passengersStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Passengers"));
                // When the bound Passengers collection has no items, this label is shown instead
                // of rows.
                BindableLayout.SetEmptyView(passengersStack, new Label
                {
                    Text = "Passenger is not available",
                    Padding = new Thickness(0d, 0d, 0d, 15d),
                    HorizontalOptions = LayoutOptions.Center
                });
                BindableLayout.SetItemTemplate(passengersStack, CreatePassengerItemTemplate());
                container.Children.Add(passengersStack);

                container.Children.Add(new BoxView
                {
                    HeightRequest = 1d,
                    Color = Color.FromRgb(234, 234, 236)
                });

                return container;
            });
        }

        /// <summary>
        /// Page resources are checked before application resources, so a page key overrides an
        /// app-wide one. A missing key or a non-Style value gives null, which leaves the label with
        /// its default look.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var pageStyle))
            {
                return pageStyle as Style;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appStyle))
            {
                return appStyle as Style;
            }

            return null;
        }
    }
}

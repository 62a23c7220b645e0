/*
 * Builds, in code, the view for one stop item: a tappable card with the stop's name, its arrival
 * time and a compass button, followed by a nested list of the stop's passengers. Every value is
 * bound to the item's binding context, so one tree shape serves any stop. The stop item itself is
 * the parameter for both the page's tap handler and the bound TapOnRouteMapIcon command. Font
 * sizes come from OnScreenSize resolved in code. Font families are looked up in page resources
 * first, then in application resources.
 */
using System.Collections.Generic;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    public partial class OnDemandStartRoutePage : ContentPage, IStopPageDelegate
    {
        #region StopItemTemplate

        /// <summary>
        /// Creates a new, unbound tree on each call, so no elements are shared between items; the
        /// bindings only resolve once a binding context is set on the returned layout.
        /// </summary>
        private View CreateStopItemView()
        {
            StackLayout stopLayout = new StackLayout
            {
                Spacing = 0
            };

            TapGestureRecognizer stopTapGesture = new TapGestureRecognizer();
            // Binding "." makes the command parameter the whole stop item, so
            // StopTapGesture_ItemTapped can tell which stop was tapped.
            stopTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            stopTapGesture.Tapped += StopTapGesture_ItemTapped;
            stopLayout.GestureRecognizers.Add(stopTapGesture);

            Frame stopFrame = new Frame
            {
                CornerRadius = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromRgb(241, 241, 243),
                HeightRequest = 65,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false
            };

            // The first column is zero wide, so column 0 stays empty and the card in column 1
            // takes the full row width.
            Grid stopFrameGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The negative top and bottom margins let the card stretch past the outer frame's
            // padding inside its 65-unit height.
            Frame stopCardFrame = new Frame
            {
                CornerRadius = 10,
                BackgroundColor = Color.FromRgb(249, 251, 253),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, -15, 0, -18),
                HasShadow = false
            };
            Grid.SetColumn(stopCardFrame, 1);

            // The star column holds the stop name and time, and the fixed 50-unit column holds the
            // compass button.
            Grid stopCardGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                HeightRequest = 65
            };
            Grid.SetColumn(stopCardGrid, 1);

            StackLayout stopInfoLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, -5, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(stopInfoLayout, 0);

            Label stopNameLabel = new Label
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromRgb(1, 1, 1),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetColumn(stopNameLabel, 0);
            stopNameLabel.SetBinding(Label.TextProperty, "Stop.Name");
            // The sizes are strings, and OnScreenSize picks the one that matches the current
            // screen size category; for example, a screen classed Small gets 14.
            stopNameLabel.FontSize = GetScreenFontSize(new OnScreenSize
            {
                DefaultSize = "16",
                Small = "14",
                Medium = "16",
                Large = "17",
                ExtraLarge = "18"
            });
            stopNameLabel.FontFamily = GetFontFamily("MediumFont");
            stopInfoLayout.Children.Add(stopNameLabel);

            StackLayout arrivalTimeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            Image clockImage = new Image
            {
                Margin = new Thickness(0, 2, 0, 0),
                Source = "clock_time",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            arrivalTimeLayout.Children.Add(clockImage);

            Label arrivalTimeLabel = new Label
            {
                TextColor = Color.FromRgb(1, 1, 1),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // The "t" format gives the short time pattern of the current culture, so a value of
            // 14:30 shows as "14:30" or "2:30 PM".
            arrivalTimeLabel.SetBinding(Label.TextProperty, new Binding("Stop.StopArrivalTime", stringFormat: "{0:t}"));
            arrivalTimeLabel.FontSize = GetScreenFontSize(new OnScreenSize
            {
                DefaultSize = "14",
                Small = "12",
                Medium = "14",
                Large = "16",
                ExtraLarge = "18"
            });
            arrivalTimeLabel.FontFamily = GetFontFamily("RegularFont");
            arrivalTimeLayout.Children.Add(arrivalTimeLabel);

            stopInfoLayout.Children.Add(arrivalTimeLayout);
            stopCardGrid.Children.Add(stopInfoLayout);

            StackLayout routeMapLayout = new StackLayout
            {
                Margin = new Thickness(10, 0, 10, 10),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(routeMapLayout, 1);

            ImageButton routeMapButton = new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                Source = "compass",
                BackgroundColor = Color.Transparent
            };
            // The command is looked up by name on the stop item, not on the page, and it receives
            // the item itself as its parameter.
            routeMapButton.SetBinding(ImageButton.CommandProperty, "TapOnRouteMapIcon");
            routeMapButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            routeMapLayout.Children.Add(routeMapButton);

            stopCardGrid.Children.Add(routeMapLayout);
            stopCardFrame.Content = stopCardGrid;
            stopFrameGrid.Children.Add(stopCardFrame);
            stopFrame.Content = stopFrameGrid;
            stopLayout.Children.Add(stopFrame);

            StackLayout passengersLayout = new StackLayout
            {
                StyleId = "inner"
            };
            // Bound per item, so each stop's passenger list can be shown or hidden on its own.
            passengersLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            // Each entry of Passengers is rendered with CreatePassengerItemView, which the item
            // template below sets.
            passengersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Passengers");

            Frame emptyPassengersFrame = new Frame
            {
                CornerRadius = 5,
                BackgroundColor = Color.FromRgb(249, 251, 253),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(25, 5, 20, 0),
                HeightRequest = 20,
                HasShadow = false,
                Content = new Label
                {
                    Text = "Passenger is not available",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }
            };
            // This frame is shown in place of the rows when the bound Passengers collection has no
            // items.
            BindableLayout.SetEmptyView(passengersLayout, emptyPassengersFrame);
            BindableLayout.SetItemTemplate(passengersLayout, new DataTemplate(CreatePassengerItemView));

            stopLayout.Children.Add(passengersLayout);
            return stopLayout;
        }

        private static double GetScreenFontSize(OnScreenSize onScreenSize)
        {
            // Calls the markup extension directly with no service provider, outside XAML, and
            // unboxes its result as a double.
            return (double)((IMarkupExtension)onScreenSize).ProvideValue(null);
        }

        private string GetFontFamily(string key)
        {
            // A key found in the page's own resources wins over the application's; the null check
            // covers a page that has no resource dictionary.
            if (Resources != null && Resources.TryGetValue(key, out object font))
            {
                return (string)font;
            }

            // A key missing from the page falls back to the application resources.
            var value = Application.Current.Resources[key];
            // An OnPlatform<string> entry is converted to the value for the running platform; any
            // other entry is cast to string directly.
            return value is OnPlatform<string> onPlatform ? (string)onPlatform : (string)value;
        }

        #endregion StopItemTemplate
    }
}

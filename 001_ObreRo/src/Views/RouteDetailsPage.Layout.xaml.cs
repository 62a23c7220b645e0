/*
 * Builds the route details page entirely in code: page resources, view-model autowiring, a dated
 * title bar, a gradient header with a map link, a details card with start and end times and a trip
 * button, a scrollable stops sheet and a busy overlay. InitializeComponent calls the Create*
 * builders in order and stacks their results in a two-row grid. The builders store the controls
 * that other parts of the class use in the fields below. Shared helpers build data triggers,
 * gradients, screen-size dependent font sizes and typed application resources. Markup extensions
 * are invoked directly through a small IServiceProvider.
 */
using System;
using System.Windows.Input;
using ObreRo.Utils;
using ObreRo.ViewModels;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteDetailsPage : ContentPage, IStopPageDelegate
    {
        /// <summary>
        /// Each of these fields stays null until InitializeComponent has run the builder that
        /// assigns it.
        /// </summary>
        private Button translateButon;
        private Button btnTripStart;
        private Grid stopsSheet;
        private ScrollView scrollView;
        private StackLayout listView;

        /// <summary>
        /// Order matters: the page's own resource dictionary and view-model autowiring are set up
        /// before any child binds, and Content is assigned last, once the whole tree exists.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("DistanceConverter", new DistanceConverter());
            ViewModelLocator.SetAutowireViewModel(this, true);
            SetBinding(TitleProperty, new Binding("Title"));

            NavigationPage.SetTitleView(this, CreateTitleView());

            var topLayout = new StackLayout
            {
                Margin = new Thickness(0),
                HeightRequest = 200
            };
            Grid.SetRow(topLayout, 0);
            topLayout.Children.Add(CreateHeaderFrame());
            topLayout.Children.Add(CreateDetailsFrame());

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 200 },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            mainGrid.Children.Add(topLayout);
            mainGrid.Children.Add(CreateStopsSheet());
            mainGrid.Children.Add(CreateBusyOverlay());

            Content = mainGrid;
        }

        /// <summary>
        /// Title bar shown in the navigation bar: a calendar icon and the bound date, centred in a
        /// single star column.
        /// </summary>
        private View CreateTitleView()
        {
            var calendarImage = new Image
            {
                Source = "calendar_week.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var dateLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = FromResources<Color>("DescriptionLabelColor"),
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                FontFamily = FromResources<string>("RegularFont"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // The format gives the full weekday name, a two-digit day, the abbreviated month and a
            // four-digit year, using the current culture's names.
            dateLabel.SetBinding(Label.TextProperty, new Binding("DateTitle", stringFormat: "{0:dddd dd, MMM yyyy}"));

            // The -50 left margin pulls the icon and date leftward from the true centre of the
            // title area.
            var titleLayout = new StackLayout
            {
                Margin = new Thickness(-50, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { calendarImage, dateLabel }
            };
            Grid.SetColumn(titleLayout, 0);

            var titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };
            titleGrid.Children.Add(titleLayout);
            return titleGrid;
        }

        /// <summary>
        /// Header card: the bound route title above a "View on Map" link, on a left-to-right teal
        /// gradient, clipped to rounded corners.
        /// </summary>
        private View CreateHeaderFrame()
        {
            var routeTitleLabel = new Label
            {
                Margin = new Thickness(0, -10, 0, 0),
                TextColor = Color.White,
                FontFamily = FromResources<string>("BoldFont"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            routeTitleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            // The five sizes are the default and the small, medium, large and extra-large values
            // handed to ScreenSize in that order.
            routeTitleLabel.FontSize = ScreenSize(routeTitleLabel, Label.FontSizeProperty, "16", "15", "17", "18", "20");

            var mapImage = new Image
            {
                Source = "map_white.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            translateButon = new Button
            {
                Text = "View on Map",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontFamily = FromResources<string>("RegularFont")
            };
            translateButon.FontSize = ScreenSize(translateButon, Button.FontSizeProperty, "14", "12", "14", "15", "16");

            var navigateToMap = new NavigateToExtension { Name = "StopsMapPage" };
            // Prism's NavigateToExtension is evaluated in code rather than XAML, so it needs
            // ValueTargetProvider to name the button and its Command property as the target.
            translateButon.Command = ((IMarkupExtension<ICommand>)navigateToMap).ProvideValue(new ValueTargetProvider(translateButon, Button.CommandProperty));

            // The command parameter carries the StopsList value under the key "stopList".
            var stopListParameter = new NavigationParameter { Key = "stopList" };
            stopListParameter.SetBinding(NavigationParameter.ValueProperty, new Binding("StopsList"));
            translateButon.CommandParameter = stopListParameter;

            var mapLayout = new StackLayout
            {
                Margin = new Thickness(0, -10, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { mapImage, translateButon }
            };

            var headerLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { routeTitleLabel, mapLayout }
            };

            // Background is a brush rather than a colour, so CreateGradient's LinearGradientBrush
            // can be used here.
            return new Frame
            {
                CornerRadius = 10,
                HeightRequest = 60,
                Margin = new Thickness(0, 10, 0, 0),
                IsClippedToBounds = true,
                HasShadow = false,
                Background = CreateGradient("#18E8E6", "#51D0B3"),
                Content = headerLayout
            };
        }

        /// <summary>
        /// Details card: a grid of two star columns and rows of 30, 60 and 60, holding the start
        /// and end time columns and, in row 1, the trip button.
        /// </summary>
        private View CreateDetailsFrame()
        {
            var timesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 60 },
                    new RowDefinition { Height = 60 }
                }
            };

            timesGrid.Children.Add(CreateTimeColumn("Start time", "StartTime", 0, LayoutOptions.StartAndExpand));
            // The end time is aligned with EndAndExpand so that it sits at the far side of its
            // cell, while the start time sits at the near side.
            timesGrid.Children.Add(CreateTimeColumn("End time", "EndTime", 2, LayoutOptions.EndAndExpand));

            var tripButtonLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0),
                HeightRequest = 48,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                Children = { CreateTripButton() }
            };
            Grid.SetRow(tripButtonLayout, 1);
            // A span of 3 stretches the button row across the time columns so that the button is
            // centred under both.
            Grid.SetColumnSpan(tripButtonLayout, 3);
            timesGrid.Children.Add(tripButtonLayout);

            // The negative top margin makes this card overlap the bottom of the header frame above
            // it.
            return new Frame
            {
                CornerRadius = 5,
                Margin = new Thickness(0, -15, 0, 0),
                HeightRequest = 145,
                BackgroundColor = Color.FromHex("#F9FBFD"),
                IsClippedToBounds = true,
                HasShadow = false,
                Content = timesGrid
            };
        }

        /// <summary>
        /// Builds one caption plus clock-icon time pair. timePath names the view-model property
        /// bound to the time, and column and horizontalOptions place it in row 0 of the details
        /// grid.
        /// </summary>
        private View CreateTimeColumn(string caption, string timePath, int column, LayoutOptions horizontalOptions)
        {
            var captionLabel = new Label
            {
                Text = caption,
                Padding = new Thickness(0),
                TextColor = Color.FromHex("#B1B1B1"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = FromResources<string>("RegularFont")
            };
            captionLabel.FontSize = ScreenSize(captionLabel, Label.FontSizeProperty, "12", "12", "12", "14", "16");

            var clockImage = new Image
            {
                Margin = new Thickness(0, 2, 0, 0),
                Source = "clock_time",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var timeLabel = new Label
            {
                Padding = new Thickness(0),
                TextColor = Color.FromHex("#010101"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = FromResources<string>("RegularFont")
            };
            // "{0:t}" is the culture's short time pattern, so seconds are left out.
            timeLabel.SetBinding(Label.TextProperty, new Binding(timePath, stringFormat: "{0:t}"));
            timeLabel.FontSize = ScreenSize(timeLabel, Label.FontSizeProperty, "16", "14", "16", "18", "20");

            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { clockImage, timeLabel }
            };

            var columnLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, -15, 0, 0),
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = { captionLabel, timeLayout }
            };
            Grid.SetColumn(columnLayout, column);
            Grid.SetRow(columnLayout, 0);
            return columnLayout;
        }

        /// <summary>
        /// The trip button's text, colour, visibility and enabled state follow the view model
        /// through data triggers. Its click goes to btnTripStart_Clicked.
        /// </summary>
        private View CreateTripButton()
        {
            btnTripStart = new Button
            {
                Text = "Start Trip",
                CornerRadius = 10,
                TextColor = Color.White,
                TextTransform = TextTransform.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = FromResources<string>("RegularFont"),
                Margin = new Thickness(0, -15, 0, 0),
                WidthRequest = 320,
                HeightRequest = 48
            };
            btnTripStart.FontSize = ScreenSize(btnTripStart, Button.FontSizeProperty, "16", "14", "16", "18", "20");
            btnTripStart.Clicked += btnTripStart_Clicked;
            // While pressed, the button is scaled to 97% of its size as touch feedback.
            TouchEffect.SetPressedScale(btnTripStart, 0.97);

            // The CanStartTrip triggers show or hide the button, and the IsSupervisor triggers
            // enable or disable it.
            btnTripStart.Triggers.Add(CreateTrigger("CanStartTrip", "False", IsVisibleProperty, false));
            btnTripStart.Triggers.Add(CreateTrigger("CanStartTrip", "True", IsVisibleProperty, true));
            btnTripStart.Triggers.Add(CreateTrigger("IsSupervisor", "False", IsEnabledProperty, true));
            btnTripStart.Triggers.Add(CreateTrigger("IsSupervisor", "True", IsEnabledProperty, false));

            // While the HasTripStarted trigger is active, its two setters change the text to "End
            // Trip" and the background to a red gradient. When it stops applying, the button
            // returns to its set values.
            var tripStartedTrigger = CreateTrigger("HasTripStarted", "True", Button.TextProperty, "End Trip");
            tripStartedTrigger.Setters.Add(new Setter { Property = BackgroundProperty, Value = CreateGradient("#FF7C7C", "#F87777") });
            btnTripStart.Triggers.Add(tripStartedTrigger);

            var tripNotStartedTrigger = CreateTrigger("HasTripStarted", "false", Button.TextProperty, "Start Trip");
            tripNotStartedTrigger.Setters.Add(new Setter { Property = BackgroundProperty, Value = CreateGradient("#18E8E6", "#51D0B3") });
            btnTripStart.Triggers.Add(tripNotStartedTrigger);

            // Sets the teal gradient directly as the base background, so the button has it even
            // when no trigger applies.
            btnTripStart.Background = CreateGradient("#18E8E6", "#51D0B3");

            // The command parameter carries DriverRoute under the key "route".
            var routeParameter = new NavigationParameter { Key = "route" };
            routeParameter.SetBinding(NavigationParameter.ValueProperty, new Binding("DriverRoute"));
            btnTripStart.CommandParameter = routeParameter;

            return btnTripStart;
        }

        /// <summary>
        /// Stops sheet: a StackLayout filled by BindableLayout from StopsList, inside a scroll
        /// view, inside a grid that takes the pan gesture. BindableLayout creates one view per item
        /// through CreateStopView, with no virtualisation.
        /// </summary>
        private View CreateStopsSheet()
        {
            listView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            listView.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("StopsList"));
            BindableLayout.SetItemTemplate(listView, new DataTemplate(CreateStopView));

            scrollView = new ScrollView
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.FromHex("#F0F0F2"),
                Content = listView
            };
            Grid.SetRow(scrollView, 0);

            // The sheet goes in row 1 of the page grid, below the 200-unit header area, and fills
            // the remaining height.
            stopsSheet = new Grid
            {
                Margin = new Thickness(0, 15, 0, 0)
            };
            Grid.SetRow(stopsSheet, 1);

            var panGesture = new PanGestureRecognizer();
            // Pan events are handled on the outer grid, not on the scroll view, through
            // PanGestureRecognizer_PanUpdated.
            panGesture.PanUpdated += PanGestureRecognizer_PanUpdated;
            stopsSheet.GestureRecognizers.Add(panGesture);
            stopsSheet.Children.Add(scrollView);

            return stopsSheet;
        }

        /// <summary>
        /// A grey overlay with a spinner. The overlay and the spinner are both shown only while
        /// IsBusy is true, and the spinner also runs only then.
        /// </summary>
        private View CreateBusyOverlay()
        {
            var busyIndicator = new ActivityIndicator
            {
                Color = FromResources<Color>("CaptionLabelColorLG"),
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            busyIndicator.SetBinding(IsVisibleProperty, new Binding("IsBusy"));

            var busyOverlay = new StackLayout
            {
                BackgroundColor = FromResources<Color>("OverlayLightGreyColor"),
                Children = { busyIndicator }
            };
            busyOverlay.SetBinding(IsVisibleProperty, new Binding("IsBusy"));
            return busyOverlay;
        }

        /// <summary>
        /// Makes a Button DataTrigger that applies one setter while the bound path equals value.
        /// Callers can add more setters to the returned trigger.
        /// </summary>
        private static DataTrigger CreateTrigger(string path, string value, BindableProperty property, object setterValue)
        {
            var trigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding(path),
                Value = value
            };
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }

        /// <summary>
        /// With the default StartPoint of (0,0) and an EndPoint of (1,0), the gradient runs left to
        /// right. Because the first stop is at offset 0.1, the leftmost tenth is the plain start
        /// colour.
        /// </summary>
        private static LinearGradientBrush CreateGradient(string startColor, string endColor)
        {
            return new LinearGradientBrush
            {
                EndPoint = new Point(1, 0),
                GradientStops =
                {
                    new GradientStop { Color = Color.FromHex(startColor), Offset = 0.1f },
                    new GradientStop { Color = Color.FromHex(endColor), Offset = 1f }
                }
            };
        }

        /// <summary>
        /// Evaluates an OnScreenSize markup extension in code. The sizes are passed as strings, and
        /// the result is cast to double, so any other result type throws InvalidCastException.
        /// </summary>
        private static double ScreenSize(BindableObject target, BindableProperty property, string defaultSize, string small, string medium, string large, string extraLarge)
        {
            var size = new OnScreenSize
            {
                DefaultSize = defaultSize,
                Small = small,
                Medium = medium,
                Large = large,
                ExtraLarge = extraLarge
            };
            return (double)((IMarkupExtension)size).ProvideValue(new ValueTargetProvider(target, property));
        }

        private static T FromResources<T>(string key)
        {
            // Throws if the key is missing from the application resources or the value is not a T,
            // so every key used here must be defined there before this page is built.
            // Fonts are OnPlatform<string> resources; their value for this platform is used.
            var value = Application.Current.Resources[key];
            return value is OnPlatform<T> onPlatform ? (T)onPlatform : (T)value;
        }

        /// <summary>
        /// Minimal service provider for calling markup extensions from code. It answers only
        /// IProvideValueTarget requests, with itself, and returns null for any other service.
        /// </summary>
        private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
        {
            public ValueTargetProvider(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                // A markup extension that asks for any other service, such as a type resolver,
                // gets null here.
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}

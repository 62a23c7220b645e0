/*
 * Builds the dashboard page in code: a map frame, a driver row with a history button, a shift
 * start/end button, a route list and a hidden fuel-voucher grid, all inside a pull-to-refresh
 * scroll view. Bindings and data triggers on the view model's IsSupervisor and HasShiftStarted
 * values switch visibility, margins and the shift button's text and colour. The constructor builds
 * the tree first, then hands the shift button to the view model.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Forms;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPageView : ContentPage
    {
        private PullToRefreshLayout pullToRefresh;
        private Frame MainFrame;
        private Label driverPin;
        private Label driverName;
        private Button btnShiftStart;
        private StackLayout mainStack;

        public DashboardPageView()
        {
            // Creates btnShiftStart and turns on Prism autowiring, so it must run before the call
            // below.
            InitializeComponent();
            (BindingContext as ViewModels.HomePageViewModel)?.setStartEndButton(btnShiftStart);
        }

        private void InitializeComponent()
        {
            ViewModelLocator.SetAutowireViewModel(this, true);
            SetValue(iOSPage.UseSafeAreaProperty, true);
            Title = "Home";

            var vehicleLocationStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10, 10, 0),
                IsVisible = false,
                Children =
                {
                    new Label
                    {
                        Text = "Vehicle Location",
                        Style = AppResource<Style>("TitleLabelStyle"),
                        FontFamily = AppResource<string>("RegularFont")
                    }
                }
            };

            var todaySpan = new Span();
            todaySpan.SetBinding(Span.TextProperty, new Binding("Today", stringFormat: "{0:dd MMM yyyy}"));
            var todayLabel = new Label
            {
                Padding = new Thickness(10, 0, 10, 10),
                Style = AppResource<Style>("CaptionLabelStyleLight"),
                IsVisible = false,
                FontFamily = AppResource<string>("RegularFont"),
                FormattedText = new FormattedString { Spans = { new Span { Text = "Today, " }, todaySpan } }
            };

            var mapView = new ContentView { HeightRequest = 350 };
            mapView.SetBinding(ContentView.ContentProperty, "Map");
            var mapGrid = new Grid { HeightRequest = 350 };
            mapGrid.Children.Add(mapView);

            MainFrame = new Frame
            {
                Margin = new Thickness(0),
                Style = AppResource<Style>("BasicFrameStyle"),
                Content = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 0,
                    Children = { vehicleLocationStack, todayLabel, mapGrid }
                }
            };
            MainFrame.SetBinding(IsVisibleProperty, NegatedBinding("IsSupervisor"));

            var driverImage = new Image
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            driverImage.SetBinding(Image.SourceProperty, "DriverPic");
            var driverImageFrame = new Frame
            {
                HasShadow = false,
                IsClippedToBounds = true,
                WidthRequest = 50,
                CornerRadius = 25,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Content = driverImage
            };
            Grid.SetColumn(driverImageFrame, 0);

            driverPin = new Label
            {
                TextColor = Color.FromHex("#010101"),
                FontFamily = AppResource<string>("MediumFont")
            };
            driverPin.SetBinding(Label.TextProperty, "DriverName");
            driverName = new Label
            {
                TextColor = Color.FromHex("#010101"),
                FontFamily = AppResource<string>("RegularFont")
            };
            driverName.SetBinding(Label.TextProperty, "DriverId");
            var driverInfoStack = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0),
                Children = { driverPin, driverName }
            };
            Grid.SetColumn(driverInfoStack, 1);

            var historyButton = new Button
            {
                Text = "History",
                ImageSource = "history",
                Margin = new Thickness(0, -5, 0, 0),
                TextColor = Color.FromHex("#010101"),
                BackgroundColor = Color.Transparent,
                ContentLayout = (Button.ButtonContentLayout)new Button.ButtonContentTypeConverter().ConvertFromInvariantString("Left"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontFamily = AppResource<string>("MediumFont")
            };
            historyButton.Command = NavigateTo("HistoryPage", historyButton);
            historyButton.SetBinding(IsVisibleProperty, NegatedBinding("IsSupervisor"));
            var historyStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(10, 10, 10, 0),
                Children = { historyButton }
            };
            Grid.SetColumn(historyStack, 2);

            var driverGrid = new Grid
            {
                Padding = new Thickness(5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(100) }
                },
                Children = { driverImageFrame, driverInfoStack, historyStack }
            };

            var startTimeSpan = new Span();
            startTimeSpan.SetBinding(Span.TextProperty, new Binding("StartDateLocalTime", stringFormat: "{0:hh:mm tt}"));
            var shiftStartedLabel = new Label
            {
                Margin = new Thickness(20, 0, 0, 0),
                TextColor = AppResource<Color>("CaptionLabelColor"),
                FontFamily = AppResource<string>("RegularFont"),
                FormattedText = new FormattedString { Spans = { new Span { Text = "Started at " }, startTimeSpan } }
            };
            shiftStartedLabel.SetBinding(IsVisibleProperty, "HasShiftStarted");

            btnShiftStart = new Button
            {
                Text = "Start Shift",
                CornerRadius = 10,
                TextColor = Color.White,
                TextTransform = TextTransform.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = AppResource<string>("RegularFont"),
                Margin = new Thickness(0, -10, 0, 0),
                FontSize = 16,
                HeightRequest = 48,
                WidthRequest = 320
            };
            btnShiftStart.SetBinding(Button.CommandProperty, "StartShiftCommand");
            btnShiftStart.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("HasShiftStarted"),
                Value = "True",
                Setters =
                {
                    new Setter { Property = BackgroundProperty, Value = HorizontalGradient("#FF7C7C", "#F87777") },
                    new Setter { Property = Button.TextProperty, Value = "End Shift" }
                }
            });
            btnShiftStart.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("HasShiftStarted"),
                Value = "false",
                Setters =
                {
                    new Setter { Property = Button.TextProperty, Value = "Start Shift" },
                    new Setter { Property = BackgroundProperty, Value = HorizontalGradient("#18E8E6", "#51D0B3") }
                }
            });
            btnShiftStart.Background = HorizontalGradient("#18E8E6", "#51D0B3");

            var shiftButtonStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 13, 0, 0),
                HeightRequest = 48,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                Children = { btnShiftStart }
            };
            var separatorStack = new StackLayout
            {
                Margin = new Thickness(0, -10, 0, 0),
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#F3F3F3"),
                Children = { new Label { Text = " ", FontAttributes = FontAttributes.Bold } }
            };
            var shiftStack = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Children = { shiftStartedLabel, shiftButtonStack, separatorStack }
            };
            Grid.SetRow(shiftStack, 1);
            shiftStack.SetBinding(IsVisibleProperty, NegatedBinding("IsSupervisor"));

            mainStack = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(mainStack, 2);
            mainStack.SetBinding(BindableLayout.ItemsSourceProperty, "DriverRoutes");
            var routeTemplateLoader = new RouteItemTemplate { root = this };
            var routeTemplate = new DataTemplate(routeTemplateLoader.LoadDataTemplate);
            BindableLayout.SetItemTemplate(mainStack, routeTemplate);
            mainStack.Triggers.Add(SupervisorMarginTrigger(typeof(StackLayout), "True", new Thickness(0, -70, 0, 0)));
            mainStack.Triggers.Add(SupervisorMarginTrigger(typeof(StackLayout), "False", new Thickness(0, 10, 0, 0)));

            var routesGrid = new Grid
            {
                Padding = new Thickness(5),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(60) },
                    new RowDefinition { Height = new GridLength(70) },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { driverGrid, shiftStack, mainStack }
            };

            var routesFrame = new Frame
            {
                Margin = new Thickness(0, -30, 0, 0),
                Style = AppResource<Style>("BasicFrameStyle"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#F1F1F3"),
                Content = routesGrid
            };
            routesFrame.Triggers.Add(SupervisorMarginTrigger(typeof(Frame), "True", new Thickness(0)));
            routesFrame.Triggers.Add(SupervisorMarginTrigger(typeof(Frame), "False", new Thickness(0, -30, 0, 0)));

            var fuelVoucherTitle = new Label
            {
                Text = "Fuel Voucher",
                Padding = new Thickness(25, 0, 20, 0),
                Style = AppResource<Style>("TitleLabelStyle"),
                IsVisible = false,
                FontFamily = AppResource<string>("RegularFont")
            };

            var couponFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                IsClippedToBounds = true,
                Content = new CachedImage { Aspect = Aspect.Fill, Source = "coupon_bg" }
            };
            Grid.SetRowSpan(couponFrame, 3);
            Grid.SetColumnSpan(couponFrame, 2);

            var approvedButton = new Button
            {
                Text = "APPROVED",
                BackgroundColor = Color.White,
                CornerRadius = 5,
                HeightRequest = 40,
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 20, 0, 0),
                FontFamily = AppResource<string>("RegularFont")
            };
            Grid.SetRow(approvedButton, 0);
            approvedButton.SetBinding(Button.CommandProperty, "NavigateToFuelCommand");
            approvedButton.CommandParameter = "1";

            var voucherInfoStack = new StackLayout
            {
                Margin = new Thickness(30, 10),
                Children =
                {
                    new Label { Text = "FUEL VOUCHER", TextColor = Color.White },
                    new Label { Text = "RECEIVED", TextColor = Color.White },
                    new Label { Text = "#45678778", Margin = new Thickness(0, 10), TextColor = Color.White }
                }
            };
            Grid.SetRow(voucherInfoStack, 1);

            var voucherImageStack = new StackLayout
            {
                Children = { new Image { Source = "fuel_voucher" } }
            };
            Grid.SetRow(voucherImageStack, 1);
            Grid.SetColumn(voucherImageStack, 1);

            var addFuelButton = new Button
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Text = "ADD FUEL",
                WidthRequest = 100,
                FontFamily = AppResource<string>("RegularFont")
            };
            Grid.SetRow(addFuelButton, 2);
            Grid.SetColumn(addFuelButton, 0);
            addFuelButton.SetBinding(Button.CommandProperty, "NavigateToFuelCommand");
            addFuelButton.CommandParameter = "4";

            var unapprovedButton = new Button
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Text = "UN APPROVED",
                WidthRequest = 120,
                FontFamily = AppResource<string>("RegularFont")
            };
            Grid.SetRow(unapprovedButton, 2);
            Grid.SetColumn(unapprovedButton, 1);
            unapprovedButton.SetBinding(Button.CommandProperty, "NavigateToFuelCommand");
            unapprovedButton.CommandParameter = "2";

            var fuelGrid = new Grid
            {
                Margin = new Thickness(10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(70) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(70) }
                },
                RowSpacing = 10,
                IsVisible = false,
                Children = { couponFrame, approvedButton, voucherInfoStack, voucherImageStack, addFuelButton, unapprovedButton }
            };

            var contentStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#F9F9F9"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { MainFrame, routesFrame, fuelVoucherTitle, fuelGrid }
            };
            var scrollView = new ScrollView
            {
                BackgroundColor = Color.FromHex("#F9F9F9"),
                Content = contentStack
            };
            var outerStack = new StackLayout { Children = { scrollView } };

            pullToRefresh = new PullToRefreshLayout
            {
                IsPullToRefreshEnabled = true,
                RefreshColor = Color.FromHex("#696969"),
                Content = outerStack
            };
            pullToRefresh.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");
            pullToRefresh.SetBinding(PullToRefreshLayout.IsRefreshingProperty, "IsRefreshBusy");

            routeTemplateLoader.parentValues = new object[] { routeTemplate, mainStack, routesGrid, routesFrame, contentStack, scrollView, outerStack, pullToRefresh, this };

            Content = pullToRefresh;
        }

        private static T AppResource<T>(string key)
        {
            // Throws KeyNotFoundException if the key is absent from application resources, and an
            // invalid cast if the stored type differs from T.
            // Fonts are OnPlatform<string> resources; their value for this platform is used.
            var value = Application.Current.Resources[key];
            return value is OnPlatform<T> onPlatform ? (T)onPlatform : (T)value;
        }

        private static Binding NegatedBinding(string path)
        {
            // Inverts a boolean through the app's converter, so driver-only parts hide when
            // IsSupervisor is true.
            return new Binding(path, converter: AppResource<IValueConverter>("NegateBooleanConverter"));
        }

        private static DataTrigger SupervisorMarginTrigger(Type targetType, string value, Thickness margin)
        {
            // When IsSupervisor equals value, sets Margin; for example, "True" lifts the route
            // list by 70 to cover the hidden shift row.
            return new DataTrigger(targetType)
            {
                Binding = new Binding("IsSupervisor"),
                Value = value,
                Setters = { new Setter { Property = View.MarginProperty, Value = margin } }
            };
        }

        private static LinearGradientBrush HorizontalGradient(string startColor, string endColor)
        {
            // With the default start (0,0), EndPoint (1,0) runs the gradient left to right; the
            // first colour holds until 10% of the width.
            return new LinearGradientBrush
            {
                EndPoint = new Point(1, 0),
                GradientStops =
                {
                    new GradientStop(Color.FromHex(startColor), 0.1f),
                    new GradientStop(Color.FromHex(endColor), 1f)
                }
            };
        }

        private ICommand NavigateTo(string name, Element target)
        {
            var navigateTo = new NavigateToExtension { Name = name };
            var serviceProvider = new XamlServiceProvider();
            // Supplies the button and this page as the target's parents, as XAML parsing would.
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target, this }, Button.CommandProperty, null));
            return ((IMarkupExtension<ICommand>)navigateTo).ProvideValue(serviceProvider);
        }
    }
}

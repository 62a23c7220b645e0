/*
 * Builds the stop page in code: a title bar with a trip switch, a bound map, a pannable bottom
 * sheet with stop and passenger lists, and a busy overlay.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace ObreRo.Views
{
    public partial class StopPage : ContentPage, ViewModels.IStopPageDelegate
    {
        private Switch tripToggle;
        private ContentView mapView;
        /// <summary>
        /// Pan gestures on this grid are handled by PanGestureRecognizer_PanUpdated.
        /// </summary>
        private Grid bottomSheet;
        private StackLayout bottomsheetStack, slideFrame;
        private Frame mainframe;
        private Label lblStops, lblPassengers, timeLabel;
        private CollectionView stopsListView, passengersListView;
        private BoxView bottomView;

        private void InitializeComponent()
        {
            var resources = Application.Current.Resources;
            var negateBooleanConverter = (IValueConverter)resources["NegateBooleanConverter"];

            ViewModelLocator.SetAutowireViewModel(this, true);
            this.SetBinding(TitleProperty, "Title");

            // Title bar
            var titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 180 }
                }
            };

            var titleLabel = new Label
            {
                TextColor = (Color)resources["DescriptionLabelColor"],
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleGrid.Children.Add(titleLabel);

            var toggleStack = new StackLayout
            {
                Padding = new Thickness(0, 0, 20, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(toggleStack, 1);

            var tripEndLabel = new Label
            {
                Text = "Trip: End",
                TextColor = (Color)resources["DescriptionLabelColor"],
                VerticalOptions = LayoutOptions.Center
            };
            tripEndLabel.SetBinding(IsVisibleProperty, "IsSupervisor", converter: negateBooleanConverter);
            toggleStack.Children.Add(tripEndLabel);

            tripToggle = new Switch
            {
                Margin = new Thickness(5, 0, 0, 0),
                IsEnabled = true,
                VerticalOptions = LayoutOptions.Center
            };
            tripToggle.SetBinding(IsVisibleProperty, "IsSupervisor", converter: negateBooleanConverter);
            tripToggle.SetBinding(Switch.IsToggledProperty, "HasTripStarted");
            tripToggle.Toggled += tripToggle_Toggled;
            toggleStack.Children.Add(tripToggle);

            var tripStartLabel = new Label
            {
                Text = "Start",
                TextColor = (Color)resources["DescriptionLabelColor"],
                VerticalOptions = LayoutOptions.Center
            };
            tripStartLabel.SetBinding(IsVisibleProperty, "IsSupervisor", converter: negateBooleanConverter);
            toggleStack.Children.Add(tripStartLabel);

            titleGrid.Children.Add(toggleStack);
            NavigationPage.SetTitleView(this, titleGrid);

            // Page content
            var rootGrid = new Grid();

            var mapStack = new StackLayout
            {
                Margin = new Thickness(0),
                HeightRequest = 800
            };

            mapView = new ContentView
            {
                Padding = new Thickness(-200),
                HeightRequest = 800
            };
            mapView.SetDynamicResource(WidthRequestProperty, "ScreenWidth");
            mapView.SetBinding(ContentView.ContentProperty, "Map");
            mapView.SetBinding(IsVisibleProperty, "IsSupervisor", converter: negateBooleanConverter);
            mapStack.Children.Add(mapView);
            rootGrid.Children.Add(mapStack);

            // Bottom sheet
            bottomSheet = new Grid();
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += PanGestureRecognizer_PanUpdated;
            bottomSheet.GestureRecognizers.Add(panGesture);

            var scrollView = new ScrollView();

            var contentFrame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };
            contentFrame.SetBinding(Frame.CornerRadiusProperty, "CornerRadius");

            bottomsheetStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, 0, 0)
            };

            var handleBox = new BoxView
            {
                Margin = new Thickness(20, 16, 20, 5),
                BackgroundColor = Color.FromRgb(209, 214, 219),
                CornerRadius = 2,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 50
            };
            bottomsheetStack.Children.Add(handleBox);

            // Stops / passengers switcher
            var tabLayout = new AbsoluteLayout();

            var tabFrame = new Frame
            {
                HeightRequest = 50,
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = 10,
                BackgroundColor = Color.FromRgb(234, 234, 236),
                Margin = new Thickness(20, 0, 20, 20)
            };
            AbsoluteLayout.SetLayoutBounds(tabFrame, new Rectangle(0.3, 0, 370, 50));
            AbsoluteLayout.SetLayoutFlags(tabFrame, AbsoluteLayoutFlags.PositionProportional);

            var tabGrid = new Grid();

            slideFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0,
                WidthRequest = 200
            };

            mainframe = new Frame
            {
                HeightRequest = 33,
                HasShadow = false,
                BorderColor = Color.FromRgb(217, 217, 217),
                Padding = new Thickness(0),
                CornerRadius = 10,
                BackgroundColor = Color.FromRgb(242, 242, 242),
                Margin = new Thickness(2)
            };

            var innerFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(3, 5, 3, 0),
                CornerRadius = 10,
                HeightRequest = 20,
                BackgroundColor = Color.FromRgb(224, 224, 224)
            };
            mainframe.Content = innerFrame;
            slideFrame.Children.Add(mainframe);
            tabGrid.Children.Add(slideFrame);

            lblStops = new Label
            {
                Style = (Style)resources["DescriptionLabelStyleRegularS"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = "STOPS"
            };
            Grid.SetColumn(lblStops, 0);
            tabGrid.Children.Add(lblStops);

            var stopsTapArea = new BoxView();
            Grid.SetColumn(stopsTapArea, 0);
            var stopsTap = new TapGestureRecognizer();
            stopsTap.Tapped += StopsTapped;
            stopsTapArea.GestureRecognizers.Add(stopsTap);
            tabGrid.Children.Add(stopsTapArea);

            lblPassengers = new Label
            {
                Style = (Style)resources["DescriptionLabelStyleS"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = "PASSENGERS"
            };
            Grid.SetColumn(lblPassengers, 1);
            tabGrid.Children.Add(lblPassengers);

            var passengersTapArea = new BoxView();
            Grid.SetColumn(passengersTapArea, 1);
            var passengersTap = new TapGestureRecognizer();
            passengersTap.Tapped += PassengersTapped;
            passengersTapArea.GestureRecognizers.Add(passengersTap);
            tabGrid.Children.Add(passengersTapArea);

            tabFrame.Content = tabGrid;
            tabLayout.Children.Add(tabFrame);
            bottomsheetStack.Children.Add(tabLayout);

            // Trip time window
            timeLabel = new Label
            {
                Margin = new Thickness(30, 0, 0, 10),
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)resources["CaptionLabelStyleMediumS"]
            };
            var timeText = new FormattedString();
            var startSpan = new Span();
            startSpan.SetBinding(Span.TextProperty, "StartTime", stringFormat: "{0:t}");
            timeText.Spans.Add(startSpan);
            timeText.Spans.Add(new Span { Text = " - " });
            var endSpan = new Span();
            endSpan.SetBinding(Span.TextProperty, "EndTime", stringFormat: "{0:t}");
            timeText.Spans.Add(endSpan);
            timeLabel.FormattedText = timeText;
            bottomsheetStack.Children.Add(timeLabel);

            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = Color.FromRgb(234, 234, 236)
            };
            separator.SetDynamicResource(WidthRequestProperty, "ScreenWidth");
            bottomsheetStack.Children.Add(separator);

            // Lists
            var listsLayout = new RelativeLayout
            {
                Margin = new Thickness(0, 0, 0, 5)
            };

            stopsListView = new CollectionView
            {
                Margin = new Thickness(0, 0, 0, 10),
                SelectionMode = SelectionMode.None,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            stopsListView.SetBinding(ItemsView.ItemsSourceProperty, "StopsList");
            stopsListView.ItemTemplate = CreateStopItemTemplate();
            listsLayout.Children.Add(stopsListView, (Constraint)null);

            passengersListView = new CollectionView
            {
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                EmptyView = "Passengers not available"
            };
            passengersListView.SetBinding(ItemsView.ItemsSourceProperty, "PassengersList");
            passengersListView.ItemTemplate = CreatePassengerItemTemplate();
            listsLayout.Children.Add(passengersListView, (Constraint)null);

            bottomsheetStack.Children.Add(listsLayout);

            bottomView = new BoxView();
            bottomsheetStack.Children.Add(bottomView);

            contentFrame.Content = bottomsheetStack;
            scrollView.Content = contentFrame;
            bottomSheet.Children.Add(scrollView);
            rootGrid.Children.Add(bottomSheet);

            // Busy overlay
            var busyStack = new StackLayout
            {
                BackgroundColor = (Color)resources["OverlayLightGreyColor"]
            };
            busyStack.SetBinding(IsVisibleProperty, "IsBusy");

            var busyIndicator = new ActivityIndicator
            {
                Color = (Color)resources["CaptionLabelColorLG"],
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            busyStack.Children.Add(busyIndicator);
            rootGrid.Children.Add(busyStack);

            Content = rootGrid;
        }
    }
}

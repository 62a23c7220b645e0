/*
 * Builds, in code, the expandable card shown for one route stop. Its header holds the stop name,
 * the arrival time, a compass button and the arrival and skip actions, and its body lists
 * passengers. Every control reads its state through bindings relative to the item's binding
 * context, so one view tree serves any stop object that exposes the paths used here. Data triggers
 * on ArrivalStatus and HasSkipped swap button text, visibility, enablement, background and a
 * status label as those values change. Taps go back through bound commands that each receive the
 * whole item. Two static helpers build the triggers and resolve per-screen font sizes the way XAML
 * markup would.
 */
using System;
using ObreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using ToolkitExpander = Xamarin.CommunityToolkit.UI.Views.Expander;

namespace ObreRo.Views {
    
    
    public partial class RouteDetailsPage : global::Xamarin.Forms.ContentPage, ObreRo.ViewModels.IStopPageDelegate {

        /// <summary>
        /// Assembles the tree from the inside out: each child is configured and added to its
        /// parent, and only then is the finished header grid set as the expander's Header and the
        /// passenger list set as its Content. Because no binding context is set here, every binding
        /// path resolves against whatever context the returned expander inherits.
        /// </summary>
        private ToolkitExpander CreateStopView() {
            var expander = new ToolkitExpander { StyleId = "Expander" };
            // Expansion state follows the item's IsExpanable value rather than being held by the
            // control alone, so changing that value opens or closes the card from the view model
            // side.
            expander.SetBinding(ToolkitExpander.IsExpandedProperty, "IsExpanable");
            expander.Tapped += Expander_Tapped;

            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The zero-width first column and the two 2-unit rows frame the card. The frame goes
            // in column 1, row 1, so it takes the full width and sits between 2-unit gaps above
            // and below.
            var stopGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength(0) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = new GridLength(2) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(2) }
                },
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var stopFrame = new Frame {
                CornerRadius = 10f,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(15, 0, 20, 0),
                Padding = new Thickness(0),
                HasShadow = false
            };
            Grid.SetColumn(stopFrame, 1);
            Grid.SetRow(stopFrame, 1);
            // The two triggers pick the frame background from IsCurrentStop, giving the current
            // stop a different colour from the others. Trigger values are strings, just as they
            // would be written in XAML.
            stopFrame.Triggers.Add(CreateDataTrigger(typeof(Frame), "IsCurrentStop", "False",
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#F9F9F9") }));
            stopFrame.Triggers.Add(CreateDataTrigger(typeof(Frame), "IsCurrentStop", "True",
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#E8FAFA") }));

            // Single-cell grid wrapping the card's vertical stack; it becomes the frame's content
            // near the end of this method.
            var cardGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star } },
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(cardGrid, 1);

            var cardLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(cardLayout, 0);
            Grid.SetColumn(cardLayout, 0);
            Grid.SetColumnSpan(cardLayout, 3);

            var infoLayout = new StackLayout {
                Margin = new Thickness(10, 20, 10, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(infoLayout, 0);
            Grid.SetColumn(infoLayout, 0);
            Grid.SetColumnSpan(infoLayout, 3);

            var stopDetailsLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Name label limited to one line and bound to Stop.Name, so long names stay on a
            // single line.
            var stopNameLabel = new Label {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#010101")
            };
            Grid.SetColumn(stopNameLabel, 0);
            stopNameLabel.SetBinding(Label.TextProperty, "Stop.Name");
            // Arguments run default, small, medium, large, extra large; for example a screen in
            // the medium bucket gets 15 here while the default is 16.
            stopNameLabel.FontSize = GetScreenFontSize(stopNameLabel, Label.FontSizeProperty, "16", "16", "15", "16", "18");
            stopNameLabel.FontFamily = (string)FindResource("MediumFont");
            stopDetailsLayout.Children.Add(stopNameLabel);

            var arrivalTimeLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            arrivalTimeLayout.Children.Add(new Image {
                Margin = new Thickness(10, 1, 0, 0),
                Source = "clock_time",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            var arrivalTimeLabel = new Label {
                TextColor = Color.FromHex("#010101"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // The "{0:t}" format applies the standard short time pattern to the bound value, so a
            // DateTime of 14:05 shows as "2:05 PM" under en-US and as "14:05" under a 24-hour
            // culture.
            arrivalTimeLabel.SetBinding(Label.TextProperty, new Binding("Stop.StopArrivalTime", stringFormat: "{0:t}"));
            arrivalTimeLabel.FontSize = GetScreenFontSize(arrivalTimeLabel, Label.FontSizeProperty, "14", "12", "14", "16", "18");
            arrivalTimeLabel.FontFamily = (string)FindResource("RegularFont");
            arrivalTimeLayout.Children.Add(arrivalTimeLabel);
            stopDetailsLayout.Children.Add(arrivalTimeLayout);
            infoLayout.Children.Add(stopDetailsLayout);

            var directionLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The compass block is shown or hidden as a unit by IsDirectionCompas, so the button
            // never shows on its own.
            directionLayout.SetBinding(VisualElement.IsVisibleProperty, "IsDirectionCompas");

            var compassButton = new ImageButton {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                Source = "compass"
            };
            compassButton.SetBinding(ImageButton.CommandProperty, "TapOnRouteMapIcon");
            // The "." path passes the binding context itself as the command parameter, so the
            // handler receives the stop item whose button was tapped. The arrival and skip buttons
            // use the same pattern.
            compassButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            compassButton.BackgroundColor = Color.Transparent;
            directionLayout.Children.Add(compassButton);
            infoLayout.Children.Add(directionLayout);
            cardLayout.Children.Add(infoLayout);

            // Row holding the status text and the two action buttons; IsActionEnable hides it as a
            // whole, whatever the triggers inside it set.
            var actionLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 10),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(actionLayout, 0);
            Grid.SetColumnSpan(actionLayout, 3);
            actionLayout.SetBinding(VisualElement.IsVisibleProperty, "IsActionEnable");

            // Starts with empty text, so nothing shows until one of its triggers matches.
            var statusLabel = new Label {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = "",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#FFA500")
            };
            statusLabel.FontSize = GetScreenFontSize(statusLabel, Label.FontSizeProperty, "15", "13", "14", "15", "16");
            statusLabel.FontFamily = (string)FindResource("MediumFont");
            // ArrivalStatus 2 and 3 give departed and arrived-at-destination text, and HasSkipped
            // True gives skipped text. In each state the buttons below are hidden, so the label
            // takes their place.
            statusLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "ArrivalStatus", "2",
                new Setter { Property = Label.TextProperty, Value = "Status: Departed" },
                new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#4CD2B8") }));
            statusLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "ArrivalStatus", "3",
                new Setter { Property = Label.TextProperty, Value = "Status: Arrived at destination" },
                new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#4CD2B8") }));
            statusLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "HasSkipped", "True",
                new Setter { Property = Label.TextProperty, Value = "Status: Skipped" },
                new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#ffa500") }));
            actionLayout.Children.Add(statusLabel);

            // One button steps through the stop's states via triggers. At ArrivalStatus 0 it reads
            // "Arrived", at 1 it reads "Depart" with a different gradient, and at 2 or 3 it is
            // hidden.
            var arrivalButton = new Button {
                Text = "Arrived",
                CornerRadius = 10,
                TextColor = Color.White,
                TextTransform = TextTransform.None,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            arrivalButton.FontFamily = (string)FindResource("RegularFont");
            // Negative left and top margins pull the button up and left by 5 units to line up with
            // the skip button's own -5 top margin.
            arrivalButton.Margin = new Thickness(-5, -5, 0, 0);
            arrivalButton.FontSize = GetScreenFontSize(arrivalButton, Button.FontSizeProperty, "16", "14", "16", "18", "20");
            arrivalButton.HeightRequest = 48;
            arrivalButton.SetBinding(Button.CommandProperty, "TapOnRouteArrivedIcon");
            arrivalButton.SetBinding(Button.CommandParameterProperty, ".");
            arrivalButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "1",
                new Setter { Property = Button.TextProperty, Value = "Depart" },
                new Setter { Property = VisualElement.IsEnabledProperty, Value = true },
                new Setter { Property = VisualElement.BackgroundProperty, Value = CreateGradient("#FF7C7C", "#F87777") }));
            arrivalButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "0",
                new Setter { Property = Button.TextProperty, Value = "Arrived" },
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                new Setter { Property = VisualElement.IsEnabledProperty, Value = true },
                new Setter { Property = VisualElement.BackgroundProperty, Value = CreateGradient("#18E8E6", "#51D0B3") }));
            arrivalButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "2",
                new Setter { Property = Button.TextProperty, Value = "Departed" },
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                new Setter { Property = Button.TextColorProperty, Value = Color.White }));
            arrivalButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "3",
                new Setter { Property = Button.TextProperty, Value = "Departed" },
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                new Setter { Property = Button.TextColorProperty, Value = Color.White }));
            arrivalButton.Triggers.Add(CreateDataTrigger(typeof(Button), "HasSkipped", "True",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            // Starting background equals the gradient the ArrivalStatus 0 trigger sets, so the
            // button has that look whenever no trigger matches.
            arrivalButton.Background = CreateGradient("#18E8E6", "#51D0B3");
            actionLayout.Children.Add(arrivalButton);

            // The skip button is shown only while the item is not skipped and ArrivalStatus is
            // none of 1, 2 or 3, which in practice means status 0.
            var skipButton = new Button {
                Text = "Skip",
                CornerRadius = 10,
                TextColor = Color.FromHex("#63676A"),
                TextTransform = TextTransform.None,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            skipButton.FontFamily = (string)FindResource("RegularFont");
            skipButton.Margin = new Thickness(0, -5, 0, 0);
            skipButton.BackgroundColor = Color.FromHex("#EFEFEF");
            skipButton.FontSize = GetScreenFontSize(skipButton, Button.FontSizeProperty, "16", "14", "16", "18", "20");
            skipButton.HeightRequest = 48;
            skipButton.SetBinding(Button.CommandProperty, "TapOnRouteSkipIcon");
            skipButton.SetBinding(Button.CommandParameterProperty, ".");
            // When HasSkipped is True the button is hidden and disabled, and its text and
            // background change as well.
            skipButton.Triggers.Add(CreateDataTrigger(typeof(Button), "HasSkipped", "True",
                new Setter { Property = Button.TextProperty, Value = "Skiped" },
                new Setter { Property = VisualElement.IsEnabledProperty, Value = false },
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                new Setter { Property = Button.TextColorProperty, Value = Color.White },
                new Setter { Property = VisualElement.BackgroundProperty, Value = CreateGradient("#FF7C7C", "#F87777") }));
            // Restores the normal skip look and enablement when HasSkipped matches this trigger's
            // value.
            skipButton.Triggers.Add(CreateDataTrigger(typeof(Button), "HasSkipped", "false",
                new Setter { Property = Button.TextProperty, Value = "Skip" },
                new Setter { Property = VisualElement.IsEnabledProperty, Value = true },
                new Setter { Property = VisualElement.BackgroundProperty, Value = CreateGradient("#EFEFEF", "#EFEFEF") }));
            // Once the stop moves past status 0 the skip option is hidden, leaving the arrival
            // button or the status label.
            skipButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "1",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            skipButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "2",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            skipButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ArrivalStatus", "3",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            actionLayout.Children.Add(skipButton);
            cardLayout.Children.Add(actionLayout);

            // Links the finished pieces inward-out: card stack into card grid, grid into frame,
            // frame into stop grid, and stop grid into the header.
            cardGrid.Children.Add(cardLayout);
            stopFrame.Content = cardGrid;
            stopGrid.Children.Add(stopFrame);
            headerGrid.Children.Add(stopGrid);
            expander.Header = headerGrid;

            // Body revealed when the card expands; its 20-unit side margins inset the passenger
            // list from the card edges.
            var contentLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(20, 0, 20, 0)
            };

            var passengersFrame = new Frame {
                CornerRadius = 10f,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.FromHex("#F9FBFD"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var passengersLayout = new StackLayout {
                Margin = new Thickness(0),
                WidthRequest = 320
            };
            // Passenger rows come from the item's Passengers collection. BindableLayout creates
            // one child per element, using the template set below.
            passengersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Passengers");

            var emptyFrame = new Frame {
                CornerRadius = 0f,
                WidthRequest = 320,
                BackgroundColor = Color.FromHex("#F9FBFD"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0),
                HeightRequest = 40,
                Padding = new Thickness(0),
                HasShadow = false
            };

            var emptyLabel = new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            emptyLabel.SetBinding(Label.TextProperty, "EmpityDataText");
            emptyLabel.FontFamily = (string)FindResource("RegularFont");
            emptyFrame.Content = emptyLabel;

            // The empty view is shown when Passengers holds no items, so the frame displays the
            // item's EmpityDataText in place of rows.
            BindableLayout.SetEmptyView(passengersLayout, emptyFrame);
            BindableLayout.SetItemTemplate(passengersLayout, CreatePassengerItemTemplate());

            passengersFrame.Content = passengersLayout;
            contentLayout.Children.Add(passengersFrame);
            expander.Content = contentLayout;

            return expander;
        }

        /// <summary>
        /// Wraps one DataTrigger. The trigger fires when the value at path on the target's binding
        /// context matches value, and applies the setters in the order given. With no setters it
        /// still matches but changes nothing.
        /// </summary>
        private static DataTrigger CreateDataTrigger(Type targetType, string path, string value, params Setter[] setters) {
            var trigger = new DataTrigger(targetType) {
                Binding = new Binding(path),
                Value = value
            };
            foreach (var setter in setters)
                trigger.Setters.Add(setter);
            return trigger;
        }

        /// <summary>
        /// Resolves a font size from five per-screen-size strings by building an OnScreenSize
        /// markup extension and evaluating it directly, as the XAML parser would for an attribute
        /// value.
        /// </summary>
        private static double GetScreenFontSize(BindableObject target, BindableProperty property, string defaultSize, string small, string medium, string large, string extraLarge) {
            var extension = new OnScreenSize {
                DefaultSize = defaultSize,
                Small = small,
                Medium = medium,
                Large = large,
                ExtraLarge = extraLarge
            };
            // The service provider gives the extension an IProvideValueTarget naming the target
            // object and property, so it knows which property the size is for.
            var serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target }, property, null));
            // The result is cast to double. Callers depend on this cast and assign it straight to
            // FontSize.
            return (double)((IMarkupExtension)extension).ProvideValue(serviceProvider);
        }
    }
}

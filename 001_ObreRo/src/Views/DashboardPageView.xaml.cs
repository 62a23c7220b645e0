/*
 * Builds the visual tree for one route card on the dashboard and returns its root Frame.
 * LoadDataTemplate creates every element first and registers two named labels in a fresh name
 * scope. It then configures the card from top to bottom: a tappable Frame coloured by Status, a
 * header with the fleet number and status, the route name, the start and end times, and a "Manage
 * Route" button whose visibility follows the route type and training mode. Data reaches the card
 * only through bindings against its binding context (FleetNo, Status, DriverRoute, IsTraningMode).
 * Resource lookups and navigation commands all go through ProvideValue, which needs parentValues
 * set beforehand so lookups can climb past the card to the objects around it.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation.Xaml;
using Prism.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace ObreRo.Views
{
    public partial class DashboardPageView : ContentPage
    {
        private sealed partial class RouteItemTemplate
        {
            internal DashboardPageView root;
            /// <summary>
            /// Objects outside the card, appended after the card's own chain in every ProvideValue
            /// lookup. It must be assigned before LoadDataTemplate runs, because a null array would
            /// make Concat throw.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call returns a new, independent Frame with its own name scope, so two cards
            /// never share element instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new Frame();
                // The scope is attached to the frame, so names registered below resolve only
                // within this card.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(frame, nameScope);

                var cardLayout = new StackLayout();
                var detailsLayout = new StackLayout();

                var headerLayout = new StackLayout();
                var busImage = new Image();
                var fleetLabel = new Label();
                var statusLabel = new Label();

                var routeLayout = new StackLayout();
                var tripsImage = new Image();
                var routeNameLabel = new Label();
                var arrowImage = new Image();

                var firstSeparator = new StackLayout();
                var messageLabel = new Label();

                var timesLayout = new StackLayout();
                var startLayout = new StackLayout();
                var startCaptionLabel = new Label();
                var startValueLayout = new StackLayout();
                var startClockImage = new Image();
                var startTimeLabel = new Label();
                var endLayout = new StackLayout();
                var endCaptionLabel = new Label();
                var endValueLayout = new StackLayout();
                var endClockImage = new Image();
                var endTimeLabel = new Label();

                var secondSeparator = new StackLayout();
                var messageLabel1 = new Label();

                var buttonLayout = new StackLayout();
                var shadeImage = new Image();
                var manageButton = new Button();

                // Both labels are registered before any of their properties are set. StyleId is
                // filled in only when it is still unset, so an identifier that already exists is
                // kept.
                nameScope.RegisterName("MessageLbl", messageLabel);
                if (messageLabel.StyleId == null)
                {
                    messageLabel.StyleId = "MessageLbl";
                }
                nameScope.RegisterName("MessageLbl1", messageLabel1);
                if (messageLabel1.StyleId == null)
                {
                    messageLabel1.StyleId = "MessageLbl1";
                }

                // Card
                frame.BackgroundColor = Color.Transparent;
                frame.Margin = new Thickness(1);
                // The style comes from the "BasicFrameStyle" resource through ProvideValue. Here
                // the lookup chain starts at the frame itself and then continues into
                // parentValues.
                frame.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "BasicFrameStyle" }, VisualElement.StyleProperty, nameScope, frame);

                var tapGesture = new TapGestureRecognizer();
                // Tapping anywhere on the card navigates to "RouteDetailsPage". The gesture and
                // the frame are passed as the target and its parent so the extension resolves in
                // the card's context.
                tapGesture.Command = (ICommand)ProvideValue(new NavigateToExtension { Name = "RouteDetailsPage" }, TapGestureRecognizer.CommandProperty, nameScope, tapGesture, frame);
                // The parameter carries the current DriverRoute under the key "route". Its binding
                // resolves against the card's binding context, so each card sends its own route.
                var tapParameter = new NavigationParameter { Key = "route" };
                tapParameter.SetBinding(Parameter.ValueProperty, new Binding("DriverRoute"));
                tapGesture.CommandParameter = tapParameter;
                frame.GestureRecognizers.Add(tapGesture);

                // The background follows Status by exact string match: "" gives light grey, "In
                // progress" gives pale teal, and "completed" (lower case) gives pale green. A
                // status such as "Completed" matches none of the three triggers.
                var emptyStatusTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("Status"), Value = "" };
                emptyStatusTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#F9F9F9") });
                frame.Triggers.Add(emptyStatusTrigger);

                var inProgressTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("Status"), Value = "In progress" };
                inProgressTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#E8FAFA") });
                frame.Triggers.Add(inProgressTrigger);

                var completedTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("Status"), Value = "completed" };
                completedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#e8faed") });
                frame.Triggers.Add(completedTrigger);

                // Thickness order is left, top, right, bottom, so this means 15 at each side, 20
                // above and 10 below.
                cardLayout.Padding = new Thickness(15, 20, 15, 10);
                cardLayout.BackgroundColor = Color.Transparent;

                detailsLayout.Orientation = StackOrientation.Vertical;

                // Fleet number and status
                headerLayout.Orientation = StackOrientation.Horizontal;

                busImage.Margin = new Thickness(0, 2, 0, 0);
                busImage.Source = "dutyBus";
                busImage.VerticalOptions = LayoutOptions.Center;
                busImage.HorizontalOptions = LayoutOptions.Start;
                headerLayout.Children.Add(busImage);

                fleetLabel.SetBinding(Label.TextProperty, new Binding("FleetNo"));
                fleetLabel.FontSize = 16d;
                fleetLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "MediumFont" }, Label.FontFamilyProperty, nameScope, fleetLabel, frame);
                fleetLabel.Padding = new Thickness(0, 0, 0, 0);
                fleetLabel.TextColor = Color.FromHex("#010101");
                fleetLabel.VerticalOptions = LayoutOptions.Center;
                // StartAndExpand lets the fleet label take the spare width, which pushes the
                // status label to the right edge of the header.
                fleetLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                headerLayout.Children.Add(fleetLabel);

                statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
                statusLabel.Padding = new Thickness(0);
                statusLabel.HorizontalOptions = LayoutOptions.End;
                // The style is applied before the explicit "RegularFont" family. That family is a
                // local value, so it takes precedence over any font family the style sets.
                statusLabel.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "LabelButtonStyle" }, VisualElement.StyleProperty, nameScope, statusLabel, frame);
                statusLabel.VerticalOptions = LayoutOptions.Center;
                statusLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Label.FontFamilyProperty, nameScope, statusLabel, frame);
                headerLayout.Children.Add(statusLabel);
                detailsLayout.Children.Add(headerLayout);

                // Route name
                routeLayout.Orientation = StackOrientation.Horizontal;

                // The negative left margin shifts the icon 5 units left into the card's padding.
                tripsImage.Margin = new Thickness(-5, 0, 0, 0);
                tripsImage.Source = "mytrips_ico";
                tripsImage.VerticalOptions = LayoutOptions.Center;
                tripsImage.WidthRequest = 25d;
                tripsImage.HeightRequest = 25d;
                tripsImage.HorizontalOptions = LayoutOptions.Start;
                routeLayout.Children.Add(tripsImage);

                // The dotted path reads Name from the bound DriverRoute object, and the label
                // updates when either that object or its Name changes and notifies.
                routeNameLabel.SetBinding(Label.TextProperty, new Binding("DriverRoute.Name"));
                routeNameLabel.Padding = new Thickness(0, 0, 0, 0);
                routeNameLabel.TextColor = Color.FromHex("#34DDCE");
                routeNameLabel.VerticalOptions = LayoutOptions.Center;
                routeNameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                routeNameLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Label.FontFamilyProperty, nameScope, routeNameLabel, frame);
                routeLayout.Children.Add(routeNameLabel);

                arrowImage.Margin = new Thickness(5, 0, 0, 0);
                arrowImage.Source = "arrow";
                arrowImage.VerticalOptions = LayoutOptions.Center;
                // EndAndExpand on the arrow, paired with StartAndExpand on the name label, keeps
                // the arrow at the right end of the row.
                arrowImage.HorizontalOptions = LayoutOptions.EndAndExpand;
                routeLayout.Children.Add(arrowImage);
                detailsLayout.Children.Add(routeLayout);

                // A StackLayout 1 unit high with a background colour draws a horizontal rule 10
                // units below the route row. Its only child is the bold single-space label
                // registered as "MessageLbl".
                firstSeparator.Margin = new Thickness(0, 10, 0, 0);
                firstSeparator.HeightRequest = 1d;
                firstSeparator.BackgroundColor = Color.FromHex("#F3F3F3");
                messageLabel.Text = " ";
                messageLabel.FontAttributes = FontAttributes.Bold;
                firstSeparator.Children.Add(messageLabel);
                detailsLayout.Children.Add(firstSeparator);

                // Start and end times
                timesLayout.Orientation = StackOrientation.Horizontal;

                // StartAndExpand here and EndAndExpand on endLayout place the start and end
                // columns at opposite sides of the times row.
                startLayout.Orientation = StackOrientation.Vertical;
                startLayout.HorizontalOptions = LayoutOptions.StartAndExpand;

                startCaptionLabel.Text = "Start time";
                startCaptionLabel.Padding = new Thickness(0, 0, 0, 0);
                startCaptionLabel.TextColor = Color.FromHex("#B1B1B1");
                startCaptionLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                startCaptionLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                startCaptionLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Label.FontFamilyProperty, nameScope, startCaptionLabel, frame);
                startLayout.Children.Add(startCaptionLabel);

                startValueLayout.Orientation = StackOrientation.Horizontal;

                startClockImage.Margin = new Thickness(0, 2, 0, 0);
                startClockImage.Source = "clock_time";
                startClockImage.VerticalOptions = LayoutOptions.Center;
                startClockImage.HorizontalOptions = LayoutOptions.StartAndExpand;
                startValueLayout.Children.Add(startClockImage);

                // For a DateTime value, "{0:t}" uses the current culture's short time pattern. For
                // example, 14:05 shows as "2:05 PM" under en-US and as "14:05" under en-GB.
                startTimeLabel.SetBinding(Label.TextProperty, new Binding("DriverRoute.RouteStartTime", stringFormat: "{0:t}"));
                startTimeLabel.Padding = new Thickness(0, 0, 0, 0);
                startTimeLabel.TextColor = Color.FromHex("#010101");
                startTimeLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                startTimeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                startTimeLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Label.FontFamilyProperty, nameScope, startTimeLabel, frame);
                startValueLayout.Children.Add(startTimeLabel);
                startLayout.Children.Add(startValueLayout);
                timesLayout.Children.Add(startLayout);

                endLayout.Orientation = StackOrientation.Vertical;
                endLayout.HorizontalOptions = LayoutOptions.EndAndExpand;

                endCaptionLabel.Text = "End time";
                endCaptionLabel.Padding = new Thickness(0, 0, 0, 0);
                endCaptionLabel.TextColor = Color.FromHex("#B1B1B1");
                endCaptionLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                endCaptionLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                endCaptionLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Label.FontFamilyProperty, nameScope, endCaptionLabel, frame);
                endLayout.Children.Add(endCaptionLabel);

                endValueLayout.Orientation = StackOrientation.Horizontal;

                endClockImage.Margin = new Thickness(0, 2, 0, 0);
                endClockImage.Source = "clock_time";
                endClockImage.VerticalOptions = LayoutOptions.Center;
                endClockImage.HorizontalOptions = LayoutOptions.StartAndExpand;
                endValueLayout.Children.Add(endClockImage);

                // Uses the same short-time format as the start time, so both columns always follow
                // the same culture.
                endTimeLabel.SetBinding(Label.TextProperty, new Binding("DriverRoute.RouteEndTime", stringFormat: "{0:t}"));
                endTimeLabel.Padding = new Thickness(0, 0, 0, 0);
                endTimeLabel.TextColor = Color.FromHex("#010101");
                endTimeLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                endTimeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                endTimeLabel.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Label.FontFamilyProperty, nameScope, endTimeLabel, frame);
                endValueLayout.Children.Add(endTimeLabel);
                endLayout.Children.Add(endValueLayout);
                timesLayout.Children.Add(endLayout);
                detailsLayout.Children.Add(timesLayout);

                // This second rule matches the first one and separates the times from the button
                // area. It holds the label registered as "MessageLbl1".
                secondSeparator.Margin = new Thickness(0, 10, 0, 0);
                secondSeparator.HeightRequest = 1d;
                secondSeparator.BackgroundColor = Color.FromHex("#F3F3F3");
                messageLabel1.Text = " ";
                messageLabel1.FontAttributes = FontAttributes.Bold;
                secondSeparator.Children.Add(messageLabel1);
                detailsLayout.Children.Add(secondSeparator);
                cardLayout.Children.Add(detailsLayout);

                // Manage route button
                buttonLayout.Orientation = StackOrientation.Vertical;
                buttonLayout.HorizontalOptions = LayoutOptions.Center;
                // The button area has a fixed height of 50 and sits 25 units below the details.
                // The button inside it is then pulled upward by its own negative margin.
                buttonLayout.Margin = new Thickness(0, 25, 0, 0);
                buttonLayout.HeightRequest = 50d;
                buttonLayout.BackgroundColor = Color.Transparent;
                buttonLayout.VerticalOptions = LayoutOptions.End;

                // Visibility of the button area follows DriverRoute.Type, matched against the
                // strings given: "3" hides it, while "1", "2" and "4" show it. Any other type
                // leaves IsVisible at its current value.
                var type3Trigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("DriverRoute.Type"), Value = "3" };
                type3Trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                buttonLayout.Triggers.Add(type3Trigger);

                var type1Trigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("DriverRoute.Type"), Value = "1" };
                type1Trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                buttonLayout.Triggers.Add(type1Trigger);

                var type2Trigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("DriverRoute.Type"), Value = "2" };
                type2Trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                buttonLayout.Triggers.Add(type2Trigger);

                var type4Trigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("DriverRoute.Type"), Value = "4" };
                type4Trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                buttonLayout.Triggers.Add(type4Trigger);

                // One more trigger sets IsVisible to false when IsTraningMode matches "False". The
                // property name is bound exactly as written.
                var trainingModeTrigger = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("IsTraningMode"), Value = "False" };
                trainingModeTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                buttonLayout.Triggers.Add(trainingModeTrigger);

                // The shade image is added first and fills the container's width. The button added
                // after it is drawn over the image.
                shadeImage.Source = "ButtonShade.png";
                shadeImage.Margin = new Thickness(0, 0, 0, 0);
                shadeImage.HorizontalOptions = LayoutOptions.Fill;
                shadeImage.Aspect = Aspect.AspectFill;
                buttonLayout.Children.Add(shadeImage);

                manageButton.Text = "Manage Route";
                manageButton.CornerRadius = 10;
                manageButton.TextColor = Color.White;
                manageButton.TextTransform = TextTransform.None;
                manageButton.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The chain passed here is button, buttonLayout, cardLayout, frame. The font
                // lookup therefore starts at the button and climbs through its containers before
                // reaching parentValues.
                manageButton.FontFamily = (string)ProvideValue(new StaticResourceExtension { Key = "RegularFont" }, Button.FontFamilyProperty, nameScope, manageButton, buttonLayout, cardLayout, frame);
                // A top margin of -75 moves the button 75 units upward, so within the 50-high
                // container it overlaps the shade image and the space above it.
                manageButton.Margin = new Thickness(0, -75, 0, 0);
                manageButton.FontSize = 16d;
                manageButton.HeightRequest = 48d;
                // Opens "ManagePassangerPage" (the name is used as written). The parameter built
                // below has the same "route" key and binding as the card tap.
                manageButton.Command = (ICommand)ProvideValue(new NavigateToExtension { Name = "ManagePassangerPage" }, Button.CommandProperty, nameScope, manageButton, buttonLayout, cardLayout, frame);

                // StartPoint keeps its default of (0,0), so an EndPoint of (1,0) runs the gradient
                // horizontally from left to right. With stops at 0.1 and 1, the leftmost tenth is
                // solid first colour and the rest blends into the second.
                var gradient = new LinearGradientBrush { EndPoint = new Point(1, 0) };
                gradient.GradientStops.Add(new GradientStop(Color.FromHex("#18E8E6"), 0.1f));
                gradient.GradientStops.Add(new GradientStop(Color.FromHex("#51D0B3"), 1f));
                manageButton.Background = gradient;

                // This parameter is a separate object from tapParameter, so each command holds its
                // own instance bound to DriverRoute.
                var manageParameter = new NavigationParameter { Key = "route" };
                manageParameter.SetBinding(Parameter.ValueProperty, new Binding("DriverRoute"));
                manageButton.CommandParameter = manageParameter;
                buttonLayout.Children.Add(manageButton);
                cardLayout.Children.Add(buttonLayout);

                // Content is assigned only after cardLayout is fully built. The frame is returned
                // as object, and the caller treats it as the template's root.
                frame.Content = cardLayout;
                return frame;
            }

            /// <summary>
            /// Runs a markup extension outside XAML. The target and its containers, nearest first,
            /// are followed by parentValues to form one parent chain, which a
            /// SimpleValueTargetProvider wraps together with the property and name scope.
            /// StaticResourceExtension looks for its key through these parents, so this order
            /// decides which dictionary wins when a key is defined at more than one level.
            /// </summary>
            private object ProvideValue(IMarkupExtension extension, BindableProperty property, INameScope nameScope, params object[] targetAndParents)
            {
                var valueTarget = new SimpleValueTargetProvider(targetAndParents.Concat(parentValues).ToArray(), property, nameScope);
                var serviceProvider = new XamlServiceProvider();
                // The same provider is registered under both service types, so an extension asking
                // for either interface receives the same chain and name scope.
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                // The result is untyped, and each caller casts it. A resource of a different type
                // than the cast expects fails at runtime at that cast.
                return extension.ProvideValue(serviceProvider);
            }
        }
    }
}

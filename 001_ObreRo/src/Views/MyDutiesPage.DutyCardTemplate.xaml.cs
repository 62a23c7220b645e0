/*
 * Builds the view tree for one duty card in code and returns its root, wiring each control to
 * properties of the card's bound item through bindings and data triggers. Values from markup
 * extensions (static resources, screen-size font sizes and a navigation command) are resolved by
 * the ProvideValue helper at the bottom. ProvideValue describes each target by its chain of
 * parents, ending at the page. For that chain to be complete, every element is attached to its
 * container before any extension value is resolved for it. Each call creates a fresh name scope
 * and a new, unattached root.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace ObreRo.Views
{
	public partial class MyDutiesPage : ContentPage
	{
		/// <summary>
		/// Returns a new card root on every call, so each card gets its own controls, triggers and
		/// name scope. The bound item is not set here; every binding path below resolves against
		/// whatever BindingContext the root receives, which its children inherit.
		/// </summary>
		private View LoadDataTemplate ()
		{
			// A new scope per call means the name registered near the end, MessageLbl1, lives in a
			// separate scope for each card rather than one shared across cards.
			INameScope nameScope = new NameScope ();

			var rootLayout = new StackLayout ();
			// The scope is attached to the root so names registered in it can be looked up from
			// anywhere in this card's tree, and it is also handed to every ProvideValue call.
			NameScope.SetNameScope (rootLayout, nameScope);
			rootLayout.Orientation = StackOrientation.Vertical;

			var outerFrame = new Frame ();
			rootLayout.Children.Add (outerFrame);
			outerFrame.BackgroundColor = Color.White;
			outerFrame.Margin = new Thickness (0.0);
			// The style is resolved after outerFrame has been added to rootLayout, so the parent
			// chain passed along is outerFrame, rootLayout, then the page. Margin and Padding are
			// set directly on the frame, and local values take precedence over the style's setters
			// whatever order they are assigned in.
			outerFrame.Style = (Style)ProvideValue (new StaticResourceExtension { Key = "BasicFrameStyle" }, outerFrame, rootLayout, VisualElement.StyleProperty, nameScope);
			outerFrame.Padding = new Thickness (0.0);

			var cardLayout = new StackLayout ();
			outerFrame.Content = cardLayout;
			cardLayout.Orientation = StackOrientation.Vertical;

			var headerLayout = new StackLayout ();
			cardLayout.Children.Add (headerLayout);
			headerLayout.Orientation = StackOrientation.Horizontal;
			headerLayout.VerticalOptions = LayoutOptions.Center;

			var fleetLayout = new StackLayout ();
			headerLayout.Children.Add (fleetLayout);
			fleetLayout.Orientation = StackOrientation.Horizontal;
			fleetLayout.Margin = new Thickness (25.0, 10.0, 0.0, 0.0);

			var busImage = new Image ();
			fleetLayout.Children.Add (busImage);
			busImage.Margin = new Thickness (0.0, 2.0, 0.0, 0.0);
			// This is the default image; the trigger below swaps it only while IsFleetAvailable
			// matches "False", and the default returns once the condition stops matching.
			busImage.Source = ImageSource.FromFile ("dutyBus");
			busImage.VerticalOptions = LayoutOptions.Center;
			busImage.HorizontalOptions = LayoutOptions.Start;
			var greyBusTrigger = new DataTrigger (typeof(Image)) { Binding = new Binding ("IsFleetAvailable"), Value = "False" };
			greyBusTrigger.Setters.Add (new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile ("greybusicon") });
			busImage.Triggers.Add (greyBusTrigger);

			var fleetLabel = new Label ();
			fleetLayout.Children.Add (fleetLabel);
			// The dotted path reads FleetNumber from the DriverRoute object on the bound item, and
			// the binding follows changes along that path.
			fleetLabel.SetBinding (Label.TextProperty, new Binding ("DriverRoute.FleetNumber"));
			// The parent chain for this lookup is fleetLayout, headerLayout, cardLayout,
			// outerFrame, rootLayout, then the page. That walk works only because each of those
			// containers was attached to its own parent earlier in the method. The result is cast
			// to double, so the extension must produce a number here.
			fleetLabel.FontSize = (double)ProvideValue (new OnScreenSize { DefaultSize = "16", Small = "14", Medium = "16", Large = "18", ExtraLarge = "20" }, fleetLabel, fleetLayout, Label.FontSizeProperty, nameScope);
			fleetLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "MediumFont" }, fleetLabel, fleetLayout, Label.FontFamilyProperty, nameScope);
			fleetLabel.Padding = new Thickness (0.0, 0.0, 0.0, 0.0);
			fleetLabel.TextColor = Color.FromHex ("#010101");
			fleetLabel.VerticalOptions = LayoutOptions.Center;
			fleetLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			// Two triggers share the same condition: one greys the text colour, the other replaces
			// the bound fleet number with fixed text. Both apply together while the condition
			// holds, and both revert when it stops holding.
			var fleetGrayTrigger = new DataTrigger (typeof(Label)) { Binding = new Binding ("IsFleetAvailable"), Value = "False" };
			fleetGrayTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
			fleetLabel.Triggers.Add (fleetGrayTrigger);
			var noVehicleTrigger = new DataTrigger (typeof(Label)) { Binding = new Binding ("IsFleetAvailable"), Value = "False" };
			noVehicleTrigger.Setters.Add (new Setter { Property = Label.TextProperty, Value = "No vehicle assigned" });
			fleetLabel.Triggers.Add (noVehicleTrigger);
			// Restores the text color while IsFleetAvailable is true.
			var fleetAvailableTrigger = new DataTrigger (typeof(Label)) { Binding = new Binding ("IsFleetAvailable"), Value = "True" };
			// The colour it sets is the same one assigned locally above, so the label looks the
			// same whether or not this trigger is active.
			fleetAvailableTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.FromHex ("#010101") });
			fleetLabel.Triggers.Add (fleetAvailableTrigger);

			var statusLabel = new Label ();
			fleetLayout.Children.Add (statusLabel);
			// Status is bound here as text, and the route frame's trigger further down compares
			// the same property against "completed".
			statusLabel.SetBinding (Label.TextProperty, new Binding ("Status"));
			statusLabel.Padding = new Thickness (0.0);
			statusLabel.HorizontalOptions = LayoutOptions.End;
			statusLabel.Style = (Style)ProvideValue (new StaticResourceExtension { Key = "LabelButtonStyle" }, statusLabel, fleetLayout, VisualElement.StyleProperty, nameScope);
			statusLabel.VerticalOptions = LayoutOptions.Center;
			statusLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "RegularFont" }, statusLabel, fleetLayout, Label.FontFamilyProperty, nameScope);

			var infoButton = new ImageButton ();
			headerLayout.Children.Add (infoButton);
			infoButton.Source = "infocircle";
			infoButton.Margin = new Thickness (0.0, 12.0, 0.0, 0.0);
			infoButton.BackgroundColor = Color.Transparent;
			// Taps go to the page's InfocircleTapped handler. The subscription is made once per
			// card instance.
			infoButton.Clicked += InfocircleTapped;
			// The info button is visible by default and hides only while IsFleetAvailable is true.
			var infoHiddenTrigger = new DataTrigger (typeof(ImageButton)) { Binding = new Binding ("IsFleetAvailable"), Value = "True" };
			infoHiddenTrigger.Setters.Add (new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			infoButton.Triggers.Add (infoHiddenTrigger);

			var routeFrame = new Frame ();
			cardLayout.Children.Add (routeFrame);
			routeFrame.Margin = new Thickness (0.0, 5.0, 0.0, 0.0);
			routeFrame.BackgroundColor = Color.White;
			routeFrame.Style = (Style)ProvideValue (new StaticResourceExtension { Key = "BasicFrameStyle" }, routeFrame, cardLayout, VisualElement.StyleProperty, nameScope);
			routeFrame.Padding = new Thickness (0.0);

			// The tap recognizer sits on routeFrame. Its command comes from Prism's
			// NavigateToExtension, with the target page name "RouteDetailsPage".
			var tapGestureRecognizer = new TapGestureRecognizer ();
			var navigateTo = new NavigateToExtension ();
			navigateTo.SetValue (NavigateToExtension.NameProperty, "RouteDetailsPage");
			// The extension is resolved with routeFrame's chain of parents plus the page, the same
			// way as the resources.
			tapGestureRecognizer.Command = (ICommand)ProvideValue (navigateTo, tapGestureRecognizer, routeFrame, TapGestureRecognizer.CommandProperty, nameScope);
			// The navigation parameter carries the item's DriverRoute under the key
			// "routeSchedual". Code that reads this parameter on the target side has to use that
			// exact key spelling.
			var routeParameter = new NavigationParameter { Key = "routeSchedual" };
			routeParameter.SetBinding (Prism.Xaml.Parameter.ValueProperty, new Binding ("DriverRoute"));
			// The parameter object is created once for this card, and its bound Value is what the
			// tap passes along when it fires.
			tapGestureRecognizer.CommandParameter = routeParameter;
			routeFrame.GestureRecognizers.Add (tapGestureRecognizer);

			// The background change applies only while Status equals exactly "completed". Any
			// other value leaves the White set above.
			var completedTrigger = new DataTrigger (typeof(Frame)) { Binding = new Binding ("Status"), Value = "completed" };
			completedTrigger.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#e8faed") });
			routeFrame.Triggers.Add (completedTrigger);
			var canStartTrigger = new DataTrigger (typeof(Frame)) { Binding = new Binding ("DriverRoute.CanStartTrip"), Value = "True" };
			// These two triggers switch InputTransparent from DriverRoute.CanStartTrip. While the
			// value matches "False", the frame ignores input, so its tap recognizer does not
			// navigate. While it matches "True", input is accepted again.
			canStartTrigger.Setters.Add (new Setter { Property = VisualElement.InputTransparentProperty, Value = false });
			routeFrame.Triggers.Add (canStartTrigger);
			var cannotStartTrigger = new DataTrigger (typeof(Frame)) { Binding = new Binding ("DriverRoute.CanStartTrip"), Value = "False" };
			cannotStartTrigger.Setters.Add (new Setter { Property = VisualElement.InputTransparentProperty, Value = true });
			routeFrame.Triggers.Add (cannotStartTrigger);

			var routeLayout = new StackLayout ();
			routeFrame.Content = routeLayout;
			routeLayout.Padding = new Thickness (5.0, 0.0, 0.0, 0.0);
			routeLayout.Orientation = StackOrientation.Vertical;
			routeLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			routeLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

			var routeRow = new StackLayout ();
			routeLayout.Children.Add (routeRow);
			routeRow.Orientation = StackOrientation.Horizontal;
			routeRow.HorizontalOptions = LayoutOptions.FillAndExpand;
			routeRow.VerticalOptions = LayoutOptions.FillAndExpand;

			var statusImageLayout = new StackLayout ();
			routeRow.Children.Add (statusImageLayout);
			statusImageLayout.Orientation = StackOrientation.Horizontal;
			statusImageLayout.HorizontalOptions = LayoutOptions.Start;

			var tripStatusImage = new Image ();
			statusImageLayout.Children.Add (tripStatusImage);
			tripStatusImage.Margin = new Thickness (10.0, 10.0, 0.0, 0.0);
			// This default source is the same one the TripStatus "1" trigger sets. A TripStatus
			// that matches none of "1", "2" or "3" therefore also shows this image.
			tripStatusImage.Source = ImageSource.FromFile ("notstartedroute");
			tripStatusImage.WidthRequest = 30.0;
			tripStatusImage.HeightRequest = 100.0;
			tripStatusImage.Aspect = Aspect.AspectFit;
			tripStatusImage.VerticalOptions = LayoutOptions.StartAndExpand;
			tripStatusImage.HorizontalOptions = LayoutOptions.StartAndExpand;
			var notStartedTrigger = new DataTrigger (typeof(Image)) { Binding = new Binding ("TripStatus"), Value = "1" };
			notStartedTrigger.Setters.Add (new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile ("notstartedroute") });
			tripStatusImage.Triggers.Add (notStartedTrigger);
			var startedTrigger = new DataTrigger (typeof(Image)) { Binding = new Binding ("TripStatus"), Value = "2" };
			startedTrigger.Setters.Add (new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile ("routestarted") });
			tripStatusImage.Triggers.Add (startedTrigger);
			var routeCompletedTrigger = new DataTrigger (typeof(Image)) { Binding = new Binding ("TripStatus"), Value = "3" };
			routeCompletedTrigger.Setters.Add (new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile ("routecompleted") });
			tripStatusImage.Triggers.Add (routeCompletedTrigger);

			var detailsLayout = new StackLayout ();
			routeRow.Children.Add (detailsLayout);
			detailsLayout.Orientation = StackOrientation.Vertical;
			detailsLayout.VerticalOptions = LayoutOptions.StartAndExpand;
			detailsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

			var detailsColumn = new StackLayout ();
			detailsLayout.Children.Add (detailsColumn);
			detailsColumn.Orientation = StackOrientation.Vertical;
			// The negative left margin shifts the whole text column 5 units left, toward the
			// status image beside it.
			detailsColumn.Margin = new Thickness (-5.0, 0.0, 0.0, 0.0);

			var startTimeLayout = new StackLayout ();
			detailsColumn.Children.Add (startTimeLayout);
			startTimeLayout.Orientation = StackOrientation.Vertical;
			startTimeLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
			startTimeLayout.VerticalOptions = LayoutOptions.StartAndExpand;

			var startTimeTitleLabel = new Label ();
			startTimeLayout.Children.Add (startTimeTitleLabel);
			startTimeTitleLabel.Text = "Start time";
			startTimeTitleLabel.Padding = new Thickness (0.0, 0.0, 0.0, 0.0);
			startTimeTitleLabel.TextColor = Color.FromHex ("#b1b1b1");
			startTimeTitleLabel.VerticalOptions = LayoutOptions.StartAndExpand;
			startTimeTitleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			startTimeTitleLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "RegularFont" }, startTimeTitleLabel, startTimeLayout, Label.FontFamilyProperty, nameScope);
			startTimeTitleLabel.FontSize = (double)ProvideValue (new OnScreenSize { DefaultSize = "12", Small = "11", Medium = "12", Large = "13", ExtraLarge = "14" }, startTimeTitleLabel, startTimeLayout, Label.FontSizeProperty, nameScope);

			var startTimeRow = new StackLayout ();
			startTimeLayout.Children.Add (startTimeRow);
			startTimeRow.Orientation = StackOrientation.Horizontal;
			startTimeRow.HorizontalOptions = LayoutOptions.StartAndExpand;
			// The negative top margin of -8 pulls the time row up under its "Start time" title.
			// The end time row below uses the same offset.
			startTimeRow.Margin = new Thickness (0.0, -8.0, 0.0, 0.0);

			var startClockImage = new Image ();
			startTimeRow.Children.Add (startClockImage);
			startClockImage.Margin = new Thickness (0.0, 2.0, 0.0, 0.0);
			startClockImage.Source = ImageSource.FromFile ("clock_time");
			startClockImage.VerticalOptions = LayoutOptions.Center;
			startClockImage.WidthRequest = 12.0;
			startClockImage.HeightRequest = 12.0;
			startClockImage.HorizontalOptions = LayoutOptions.StartAndExpand;

			var startTimeLabel = new Label ();
			startTimeRow.Children.Add (startTimeLabel);
			// In the format string, the text after the colon (including its leading space) is a
			// custom DateTime pattern. Under an English culture, a time of 14:05 renders as "
			// 02:05 PM" followed by the two-digit day, a comma, the short month name and the
			// four-digit year. A null or non-date value does not go through this pattern.
			startTimeLabel.SetBinding (Label.TextProperty, new Binding ("DriverRoute.RouteStartTime", stringFormat: "{0: hh:mm tt dd, MMM yyyy}"));
			startTimeLabel.Padding = new Thickness (0.0, 0.0, 0.0, 0.0);
			startTimeLabel.TextColor = Color.FromHex ("#010101");
			startTimeLabel.VerticalOptions = LayoutOptions.StartAndExpand;
			startTimeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			startTimeLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "MediumFont" }, startTimeLabel, startTimeRow, Label.FontFamilyProperty, nameScope);
			startTimeLabel.FontSize = (double)ProvideValue (new OnScreenSize { DefaultSize = "16", Small = "14", Medium = "16", Large = "18", ExtraLarge = "20" }, startTimeLabel, startTimeRow, Label.FontSizeProperty, nameScope);

			var routeNameLayout = new StackLayout ();
			detailsColumn.Children.Add (routeNameLayout);
			routeNameLayout.Orientation = StackOrientation.Horizontal;
			routeNameLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
			routeNameLayout.Margin = new Thickness (0.0, 8.0, 0.0, 0.0);

			var routeImage = new Image ();
			routeNameLayout.Children.Add (routeImage);
			// The negative left margin offsets the route icon 5 units left, in addition to the
			// column's own -5.
			routeImage.Margin = new Thickness (-5.0, 0.0, 0.0, 0.0);
			routeImage.Source = ImageSource.FromFile ("mytrips_ico");
			routeImage.VerticalOptions = LayoutOptions.Center;
			routeImage.WidthRequest = 25.0;
			routeImage.HeightRequest = 25.0;
			routeImage.HorizontalOptions = LayoutOptions.Start;

			var routeNameLabel = new Label ();
			routeNameLayout.Children.Add (routeNameLabel);
			routeNameLabel.SetBinding (Label.TextProperty, new Binding ("DriverRoute.RouteName"));
			routeNameLabel.TextColor = Color.FromHex ("#34ddce");
			routeNameLabel.VerticalOptions = LayoutOptions.Center;
			routeNameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			routeNameLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "MediumFont" }, routeNameLabel, routeNameLayout, Label.FontFamilyProperty, nameScope);
			routeNameLabel.FontSize = (double)ProvideValue (new OnScreenSize { DefaultSize = "16", Small = "14", Medium = "16", Large = "18", ExtraLarge = "20" }, routeNameLabel, routeNameLayout, Label.FontSizeProperty, nameScope);

			// EndAndExpand lets this block take up leftover vertical space in detailsColumn and
			// sit at the bottom of that space.
			var endTimeLayout = new StackLayout ();
			detailsColumn.Children.Add (endTimeLayout);
			endTimeLayout.Orientation = StackOrientation.Vertical;
			endTimeLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
			endTimeLayout.VerticalOptions = LayoutOptions.EndAndExpand;

			var endTimeTitleLabel = new Label ();
			endTimeLayout.Children.Add (endTimeTitleLabel);
			endTimeTitleLabel.Text = "End time";
			endTimeTitleLabel.Padding = new Thickness (0.0, 0.0, 0.0, 0.0);
			endTimeTitleLabel.TextColor = Color.FromHex ("#b1b1b1");
			endTimeTitleLabel.VerticalOptions = LayoutOptions.StartAndExpand;
			endTimeTitleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			endTimeTitleLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "RegularFont" }, endTimeTitleLabel, endTimeLayout, Label.FontFamilyProperty, nameScope);
			endTimeTitleLabel.FontSize = (double)ProvideValue (new OnScreenSize { DefaultSize = "12", Small = "11", Medium = "12", Large = "13", ExtraLarge = "14" }, endTimeTitleLabel, endTimeLayout, Label.FontSizeProperty, nameScope);

			var endTimeRow = new StackLayout ();
			endTimeLayout.Children.Add (endTimeRow);
			endTimeRow.Orientation = StackOrientation.Horizontal;
			endTimeRow.Margin = new Thickness (0.0, -8.0, 0.0, 0.0);

			var endClockImage = new Image ();
			endTimeRow.Children.Add (endClockImage);
			endClockImage.Margin = new Thickness (0.0, 2.0, 0.0, 0.0);
			endClockImage.Source = ImageSource.FromFile ("clock_time");
			endClockImage.VerticalOptions = LayoutOptions.Center;
			endClockImage.HorizontalOptions = LayoutOptions.StartAndExpand;
			endClockImage.WidthRequest = 12.0;
			endClockImage.HeightRequest = 12.0;

			var endTimeLabel = new Label ();
			endTimeRow.Children.Add (endTimeLabel);
			// This uses the same pattern as the start time, so both times show in one layout.
			endTimeLabel.SetBinding (Label.TextProperty, new Binding ("DriverRoute.RouteEndTime", stringFormat: "{0: hh:mm tt dd, MMM yyyy}"));
			endTimeLabel.Padding = new Thickness (0.0, 0.0, 0.0, 0.0);
			endTimeLabel.TextColor = Color.FromHex ("#010101");
			endTimeLabel.VerticalOptions = LayoutOptions.StartAndExpand;
			endTimeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			endTimeLabel.FontFamily = (string)ProvideValue (new StaticResourceExtension { Key = "MediumFont" }, endTimeLabel, endTimeRow, Label.FontFamilyProperty, nameScope);
			endTimeLabel.FontSize = (double)ProvideValue (new OnScreenSize { DefaultSize = "16", Small = "14", Medium = "16", Large = "18", ExtraLarge = "20" }, endTimeLabel, endTimeRow, Label.FontSizeProperty, nameScope);

			var separatorLayout = new StackLayout ();
			routeLayout.Children.Add (separatorLayout);
			separatorLayout.VerticalOptions = LayoutOptions.EndAndExpand;
			// The negative side margins of -15 stretch the 1-unit-high strip beyond routeLayout's
			// edges. Its background colour is what shows as the dividing line.
			separatorLayout.Margin = new Thickness (-15.0, 0.0, -15.0, 0.0);
			separatorLayout.HeightRequest = 1.0;
			separatorLayout.BackgroundColor = Color.FromHex ("#f3f3f3");

			var messageLabel = new Label ();
			// The name is registered in this card's own scope, and StyleId gets the same string.
			// The label sits inside the 1-unit-high strip.
			nameScope.RegisterName ("MessageLbl1", messageLabel);
			messageLabel.StyleId = "MessageLbl1";
			separatorLayout.Children.Add (messageLabel);
			// The text is a single space.
			messageLabel.Text = " ";
			messageLabel.FontAttributes = FontAttributes.Bold;

			// The root is returned without a parent. The caller has to attach it and supply its
			// BindingContext before the bindings and triggers show any item data.
			return rootLayout;
		}

		/// <summary>
		/// Resolves one markup extension value for a property of target. It builds the list of
		/// objects the extension may search: the target first, then parent and each ancestor
		/// reached through Parent, then the page itself. For fleetLabel that gives fleetLabel,
		/// fleetLayout, headerLayout, cardLayout, outerFrame, rootLayout, MyDutiesPage.
		/// </summary>
		private object ProvideValue (IMarkupExtension extension, object target, Element parent, BindableProperty property, INameScope nameScope)
		{
			var objectAndParents = new List<object> { target };
			// The walk stops when Parent is null. At build time that happens at rootLayout, since
			// the root has not been attached anywhere yet.
			for (var element = parent; element != null; element = element.Parent)
				objectAndParents.Add (element);
			// The page is appended explicitly because the unattached root's chain never reaches
			// it, so resources defined on the page would otherwise be missed by StaticResource
			// lookups.
			objectAndParents.Add (this);

			// The array order matters: extensions that search resources go from the nearest object
			// outward. The target property and the card's name scope travel with the same
			// provider.
			var valueTargetProvider = new SimpleValueTargetProvider (objectAndParents.ToArray (), property, nameScope);
			var serviceProvider = new XamlServiceProvider ();
			// One provider object is registered under both service types. This way, the extension
			// can ask either for the target and property or for name lookups in the card's scope.
			serviceProvider.Add (typeof(IProvideValueTarget), valueTargetProvider);
			serviceProvider.Add (typeof(IReferenceProvider), valueTargetProvider);
			// The returned object is uncast here; each caller casts it to the type its property
			// expects.
			return extension.ProvideValue (serviceProvider);
		}
	}
}

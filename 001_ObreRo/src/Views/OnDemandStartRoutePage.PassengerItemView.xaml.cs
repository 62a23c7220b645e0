/*
 * Builds one passenger row for the on-demand route page entirely in code and returns it as a swipe
 * view: swiping right reveals present and drop-off actions, swiping left reveals an absent action.
 * Every command, text and image is bound by path against whatever binding context the returned
 * view is given, and each tap passes that context itself as the command parameter. Which parts are
 * visible or enabled is driven by data triggers on the context's AttendanceAction value, compared
 * against the strings "0" to "3". The static helpers assemble those triggers and setters, while
 * FindStyle and ScreenFontSize resolve shared styles and per-screen-size font sizes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using Xamarin.Essentials;
using ObreRo.ViewModels;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Internals;
using Prism.Navigation;

namespace ObreRo.Views
{
    public partial class OnDemandStartRoutePage : ContentPage ,IStopPageDelegate
    {
        private View CreatePassengerItemView()
        {
            // The same colour is set on each swipe item and on its inner layouts, so the action
            // area reads as one solid block.
            var presentColor = Color.FromHex("#51D0B3");
            var absentColor = Color.FromHex("#FF7C7C");

            var swipeView = new SwipeView { BackgroundColor = Color.Transparent };
            // A data trigger matches a single value, so two triggers are needed. Together they
            // disable the whole row for AttendanceAction "2" and "3", which blocks swiping in both
            // directions in those states.
            swipeView.Triggers.Add(AttendanceTrigger(typeof(SwipeView), "2", EnabledSetter(false)));
            swipeView.Triggers.Add(AttendanceTrigger(typeof(SwipeView), "3", EnabledSetter(false)));

            // Swipe to the right: mark present / drop off
            var presentItem = new SwipeItemView { BackgroundColor = presentColor };
            var presentLayout = new StackLayout
            {
                Margin = new Thickness(10),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = presentColor
            };
            // A tap anywhere on the revealed panel fires the same TapOnPresent command as the
            // small button inside it.
            var presentTap = new TapGestureRecognizer();
            presentTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapOnPresent");
            // The "." path binds the row's own binding context as the parameter, so the command
            // handler knows which passenger was acted on.
            presentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            presentLayout.GestureRecognizers.Add(presentTap);

            var presentButtons = new StackLayout
            {
                Margin = new Thickness(10),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = presentColor
            };
            var presentButton = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = "presentIcon"
            };
            presentButton.SetBinding(ImageButton.CommandProperty, "TapOnPresent");
            presentButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            presentButton.BackgroundColor = Color.Transparent;
            // Once AttendanceAction is "1", the mark-present button is hidden and the drop-off pin
            // below takes its place.
            presentButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1", VisibleSetter(false)));
            presentButtons.Children.Add(presentButton);

            // The pin starts hidden and is shown only by the trigger for "1". When no trigger
            // matches, the local IsVisible value of false applies again.
            var dropOffButton = new ImageButton
            {
                WidthRequest = 40,
                IsVisible = false,
                HeightRequest = 40,
                Source = "map_pin",
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            dropOffButton.SetBinding(ImageButton.CommandProperty, "TapOnDropOff");
            dropOffButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            dropOffButton.BackgroundColor = Color.Transparent;
            dropOffButton.Margin = new Thickness(0, 0);
            dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1", VisibleSetter(true)));
            // This trigger for "0" sets the same value as the local default. As traced, "1" shows
            // the pin and every other value leaves it hidden.
            dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "0", VisibleSetter(false)));
            presentButtons.Children.Add(dropOffButton);
            presentLayout.Children.Add(presentButtons);

            // The triggers live on a Style applied to the label. As a result, the "Present"
            // caption shows for "0" and any value without a trigger, and hides for "1".
            var presentLabelStyle = new Style(typeof(Label));
            presentLabelStyle.Triggers.Add(AttendanceTrigger(typeof(Label), "1", VisibleSetter(false)));
            presentLabelStyle.Triggers.Add(AttendanceTrigger(typeof(Label), "0", VisibleSetter(true)));
            var presentLabel = new Label
            {
                Text = "Present",
                Margin = new Thickness(0, -10, 0, 0),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Style = presentLabelStyle
            };
            presentLayout.Children.Add(presentLabel);

            presentItem.Content = presentLayout;
            swipeView.LeftItems = new SwipeItems { presentItem };

            // Swipe to the left: mark absent
            var absentItem = new SwipeItemView { BackgroundColor = absentColor };
            // With AttendanceAction "1", the absent action is both hidden and disabled, so an
            // already-present passenger cannot be swiped to absent.
            absentItem.Triggers.Add(AttendanceTrigger(typeof(SwipeItemView), "1", VisibleSetter(false), EnabledSetter(false)));
            var absentLayout = new StackLayout
            {
                Margin = new Thickness(10),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = absentColor
            };
            // Like the present panel, tapping anywhere on the absent panel and tapping its button
            // both invoke TapOnDelete with the row context.
            var absentTap = new TapGestureRecognizer();
            absentTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapOnDelete");
            absentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            absentLayout.GestureRecognizers.Add(absentTap);

            var absentButtons = new StackLayout
            {
                Margin = new Thickness(10),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = absentColor
            };
            var absentButton = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = "absentIcon",
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            absentButton.SetBinding(ImageButton.CommandProperty, "TapOnDelete");
            absentButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            absentButton.BackgroundColor = Color.Transparent;
            absentButton.Margin = new Thickness(0, 0);
            absentButtons.Children.Add(absentButton);
            absentLayout.Children.Add(absentButtons);

            var absentLabel = new Label
            {
                Text = "Absent",
                Margin = new Thickness(0, -10, 0, 0),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            absentLayout.Children.Add(absentLabel);

            absentItem.Content = absentLayout;
            swipeView.RightItems = new SwipeItems { absentItem };

            // Passenger card
            var outerFrame = new Frame
            {
                CornerRadius = 0,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#F1F1F3"),
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false
            };
            // The first column has zero width, so the card placed in column 1 takes all the width
            // through the star column.
            var outerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The negative top and bottom margins let the card extend vertically beyond the outer
            // frame's content area.
            var cardFrame = new Frame
            {
                CornerRadius = 10,
                BackgroundColor = Color.FromHex("#F9FBFD"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, -20, 0, -18),
                HasShadow = false
            };
            Grid.SetColumn(cardFrame, 1);
            // There are four columns: a 50-wide photo, star-sized details, a 20-wide spacer that
            // the details also span into, and a 60-wide status icon. A single row is fixed at 100
            // high.
            var cardGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(100) } },
                Margin = new Thickness(-10, -10, 0, -10),
                ColumnSpacing = 15,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = new GridLength(60) }
                }
            };

            // The loading placeholder shows until the bound image URL resolves. The circle
            // transformation then crops the square 50 by 50 image to a disc.
            var passengerImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(0, -25, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LoadingPlaceholder = ImageSource.FromFile("loading.png")
            };
            Grid.SetColumn(passengerImage, 0);
            passengerImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageURL");
            passengerImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation());
            cardGrid.Children.Add(passengerImage);

            var detailsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, -15, 0, 0)
            };
            Grid.SetColumn(detailsLayout, 1);
            Grid.SetColumnSpan(detailsLayout, 2);

            var nameLabel = new Label
            {
                TextColor = Color.FromHex("#010101"),
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, "Passenger.Name");
            // The five sizes map to the default, small, medium, large and extra-large screen
            // categories handled by ScreenFontSize.
            nameLabel.FontSize = ScreenFontSize(nameLabel, "16", "14", "16", "18", "20");
            detailsLayout.Children.Add(nameLabel);

            var idLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var idCaptionLabel = new Label();
            // FindStyle checks the page resources before the application resources, so a
            // page-level style with this key overrides the app-wide one.
            idCaptionLabel.Style = FindStyle("CaptionLabelStyleMediumS");
            idCaptionLabel.Text = "ID: ";
            idCaptionLabel.FontSize = ScreenFontSize(idCaptionLabel, "12", "12", "12", "14", "16");
            idLayout.Children.Add(idCaptionLabel);

            var idLabel = new Label();
            idLabel.Style = FindStyle("CaptionLabelStyleMediumS");
            idLabel.SetBinding(Label.TextProperty, "Passenger.PassengerId");
            idLabel.FontSize = ScreenFontSize(idLabel, "12", "12", "12", "14", "16");
            idLayout.Children.Add(idLabel);
            detailsLayout.Children.Add(idLayout);
            cardGrid.Children.Add(detailsLayout);

            // The status icon has no source of its own. For "0" or any unmatched value it stays
            // empty, and for "1", "2" and "3" it shows the present, location-pin and absent icons.
            var statusImage = new Image
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 25, 5, 0)
            };
            Grid.SetColumn(statusImage, 3);
            statusImage.Triggers.Add(AttendanceTrigger(typeof(Image), "1", IconSetter("markPresentIcon")));
            statusImage.Triggers.Add(AttendanceTrigger(typeof(Image), "2", IconSetter("location_pin")));
            statusImage.Triggers.Add(AttendanceTrigger(typeof(Image), "3", IconSetter("markAbsentIcon")));
            cardGrid.Children.Add(statusImage);

            cardFrame.Content = cardGrid;
            outerGrid.Children.Add(cardFrame);
            outerFrame.Content = outerGrid;

            var contentLayout = new StackLayout();
            contentLayout.Children.Add(outerFrame);
            swipeView.Content = contentLayout;

            return swipeView;
        }

        /// <summary>
        /// This is the shared trigger factory for the row. The setters apply while the bound
        /// AttendanceAction equals the given string and revert once it differs.
        /// </summary>
        private static DataTrigger AttendanceTrigger(Type targetType, string value, params Setter[] setters)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("AttendanceAction"),
                Value = value
            };
            // The params array lets one trigger carry several setters, as the absent item does
            // with visibility and enabled state.
            foreach (var setter in setters)
                trigger.Setters.Add(setter);
            return trigger;
        }

        private static Setter VisibleSetter(bool isVisible)
        {
            return new Setter { Property = VisualElement.IsVisibleProperty, Value = isVisible };
        }

        private static Setter EnabledSetter(bool isEnabled)
        {
            return new Setter { Property = VisualElement.IsEnabledProperty, Value = isEnabled };
        }

        private static Setter IconSetter(string file)
        {
            // A new file image source is created on each call, so each trigger gets its own
            // instance.
            return new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile(file) };
        }

        private Style FindStyle(string key)
        {
            // Resources is checked for null first, so a page without a resource dictionary falls
            // straight through to the application resources. A key found there but not mapped to a
            // Style throws on the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            // The ResourceDictionary indexer throws KeyNotFoundException when the key is absent
            // from the application resources as well.
            return (Style)Application.Current.Resources[key];
        }

        private double ScreenFontSize(Label label, string defaultSize, string small, string medium, string large, string extraLarge)
        {
            // The sizes are kept as strings, as in XAML markup. The extension chooses one by
            // screen category and converts it for the target property.
            var screenSize = new OnScreenSize
            {
                DefaultSize = defaultSize,
                Small = small,
                Medium = medium,
                Large = large,
                ExtraLarge = extraLarge
            };
            var services = new XamlServiceProvider();
            // The markup extension is being called outside XAML parsing, so it is handed a
            // provider describing its target. That target is the label's FontSize property, with
            // the label followed by the page as the object chain, which lets the extension convert
            // the chosen string to a font size.
            services.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { label, this }, Label.FontSizeProperty, new NameScope()));
            // The result is cast straight to double, on the assumption that the extension converts
            // the chosen string to a numeric font size for FontSizeProperty.
            return (double)((IMarkupExtension)screenSize).ProvideValue(services);
        }
    }
}

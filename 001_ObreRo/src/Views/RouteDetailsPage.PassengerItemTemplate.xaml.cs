/*
 * Builds, in code, the row template for a passenger list: a swipeable card with a photo, name, ID,
 * a guardians button and a status icon, plus one swipe action on each side. Every command, image
 * and text binds by path to the row's binding context, so each item must expose those members.
 * Nearly all per-state looks come from data triggers made by AttendanceTrigger, which watches the
 * item's AttendanceAction string and applies setters while it equals one fixed value. FindResource
 * and ScreenSize supply fonts and sizes while the tree is built, so the page or application
 * resources must already be loaded.
 */
using System;
using ObreRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views {
    public partial class RouteDetailsPage : ContentPage, IStopPageDelegate {
        /// <summary>
        /// Returns a template, not a view: the lambda runs once for each row the list creates, so
        /// every row gets its own controls, triggers and setters, and nothing is shared between
        /// rows.
        /// </summary>
        private DataTemplate CreatePassengerItemTemplate() {
            return new DataTemplate(() => {
                // The swipe view is the template's root. It is disabled while AttendanceAction is
                // "2" or "3", which blocks both swipe actions for those rows.
                var swipeView = new SwipeView { BackgroundColor = Color.Transparent };
                // DataTrigger setters apply only while the bound value matches and revert when it
                // stops matching, so a row whose AttendanceAction changes updates in place.
                swipeView.Triggers.Add(AttendanceTrigger(typeof(SwipeView), "2",
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));
                swipeView.Triggers.Add(AttendanceTrigger(typeof(SwipeView), "3",
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));

                // Swipe to the right: present / drop off
                var presentItem = new SwipeItemView {
                    BackgroundColor = Color.FromHex("#51D0B3"),
                    WidthRequest = 100
                };
                // The whole coloured panel takes a tap, not just the small icon, so tapping
                // anywhere on the revealed action runs the command.
                var presentLayout = new StackLayout {
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Vertical,
                    WidthRequest = 100,
                    BackgroundColor = Color.FromHex("#51D0B3")
                };
                var presentTap = new TapGestureRecognizer();
                // No Source is given, so the path resolves against the row's item, which must
                // provide a TapOnPresent command.
                presentTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapOnPresent");
                // The "." path passes the item itself as the command parameter, so a command can
                // tell which passenger was tapped.
                presentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                presentLayout.GestureRecognizers.Add(presentTap);

                // The two icons share this row. Triggers show at most one of them for each
                // AttendanceAction value.
                var presentIcons = new StackLayout {
                    Margin = new Thickness(0, 25, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.FromHex("#51D0B3")
                };
                var presentButton = new ImageButton {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = "presentIcon",
                    BackgroundColor = Color.Transparent
                };
                // The button repeats the panel's tap binding, so a tap on the icon itself also
                // runs TapOnPresent.
                presentButton.SetBinding(ImageButton.CommandProperty, "TapOnPresent");
                presentButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                // While AttendanceAction is "1" this icon hides and the drop-off icon below takes
                // its place.
                presentButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                presentIcons.Children.Add(presentButton);

                // Starts hidden and only the "1" trigger shows it, so for "0", "2", "3" or any
                // other value it stays hidden.
                var dropOffButton = new ImageButton {
                    WidthRequest = 20,
                    IsVisible = false,
                    HeightRequest = 20,
                    Source = "map_pin",
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0)
                };
                // The icon sits on the panel that also runs TapOnPresent. Which command a tap on
                // it runs depends on how the platform routes the tap.
                dropOffButton.SetBinding(ImageButton.CommandProperty, "TapOnDropOff");
                dropOffButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
                // Under "0" it gets the same value as its default, so the visible result equals
                // the no-match case.
                dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "0",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                presentIcons.Children.Add(dropOffButton);
                presentLayout.Children.Add(presentIcons);

                // If "RegularFont" is not found, FindResource returns null, the cast gives null
                // and the label falls back to the default font.
                var presentLabel = new Label {
                    Text = "Present",
                    Margin = new Thickness(0, -5, 0, 0),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = (string)FindResource("RegularFont")
                };
                // The triggers live in an explicit Style set on this one label, so an implicit
                // Label style from resources no longer applies to it.
                var presentLabelStyle = new Style(typeof(Label));
                // Opposite of the drop-off icon: the "Present" caption hides under "1" and is
                // forced visible under "0".
                presentLabelStyle.Triggers.Add(AttendanceTrigger(typeof(Label), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                presentLabelStyle.Triggers.Add(AttendanceTrigger(typeof(Label), "0",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
                presentLabel.Style = presentLabelStyle;
                presentLayout.Children.Add(presentLabel);

                // Per the comment above, swiping right reveals LeftItems, which here is just the
                // one present/drop-off panel.
                presentItem.Content = presentLayout;
                var leftItems = new SwipeItems();
                leftItems.Add(presentItem);
                swipeView.LeftItems = leftItems;

                // Swipe to the left: absent
                var absentItem = new SwipeItemView {
                    BackgroundColor = Color.FromHex("#FF7C7C"),
                    WidthRequest = 100
                };
                // Under "1" the absent action is hidden and disabled, so a row showing the
                // drop-off icon offers no absent swipe. Under "2" and "3" the whole swipe view is
                // already disabled.
                absentItem.Triggers.Add(AttendanceTrigger(typeof(SwipeItemView), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));
                // Same layout as the present panel, so both actions show the same size and icon
                // position.
                var absentLayout = new StackLayout {
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.FromHex("#FF7C7C"),
                    WidthRequest = 100
                };
                // Both the panel tap and the icon button below run TapOnDelete with the item as
                // parameter, just as the present side does.
                var absentTap = new TapGestureRecognizer();
                absentTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapOnDelete");
                absentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                absentLayout.GestureRecognizers.Add(absentTap);

                var absentIcons = new StackLayout {
                    Margin = new Thickness(0, 25, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.FromHex("#FF7C7C")
                };
                // Unlike the present side, this icon has no triggers and shows in every state in
                // which the item is visible.
                var absentButton = new ImageButton {
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Source = "absentIcon",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0)
                };
                absentButton.SetBinding(ImageButton.CommandProperty, "TapOnDelete");
                absentButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                absentIcons.Children.Add(absentButton);
                absentLayout.Children.Add(absentIcons);

                var absentLabel = new Label {
                    Text = "Absent",
                    Margin = new Thickness(0, -5, 0, 0),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = (string)FindResource("RegularFont")
                };
                absentLayout.Children.Add(absentLabel);

                // Swiping left reveals RightItems, which holds only this absent panel.
                absentItem.Content = absentLayout;
                var rightItems = new SwipeItems();
                rightItems.Add(absentItem);
                swipeView.RightItems = rightItems;

                // Card
                var rootLayout = new StackLayout {
                    Spacing = 1,
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.FromHex("#F9FBFD"),
                    Margin = new Thickness(-10, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Rounded outer frame with a fixed height request of 80 and width request of 320.
                // The card grid inside asks for a row height of 100.
                var outerFrame = new Frame {
                    CornerRadius = 10,
                    Padding = new Thickness(0),
                    Margin = new Thickness(5, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#F9FBFD"),
                    HeightRequest = 80,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HasShadow = false,
                    WidthRequest = 320
                };
                // Two columns (a fixed 0-width column, then the rest) and two rows (the card, then
                // a 1-unit line for the bottom separator).
                var outerGrid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = 0 },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = 1 }
                    },
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 320,
                    BackgroundColor = Color.Transparent
                };
                // Added to column 0, whose width is declared as 0.
                var pinImage = new Image {
                    Source = "location_pin.png",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The column must be set before the child is added. Grid.SetRow is not called, so
                // the image takes row 0.
                Grid.SetColumn(pinImage, 0);
                outerGrid.Children.Add(pinImage);

                // This frame holds the card contents in the star-sized column of the top row.
                var cardFrame = new Frame {
                    CornerRadius = 10,
                    BackgroundColor = Color.FromHex("#F9FBFD"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0),
                    HasShadow = false,
                    WidthRequest = 320
                };
                Grid.SetColumn(cardFrame, 1);
                Grid.SetRow(cardFrame, 0);

                // One row of height 100 and four columns: photo (50), info (star), separator (20)
                // and actions (60), with 15 units of spacing between them.
                var cardGrid = new Grid {
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = 100 }
                    },
                    Margin = new Thickness(10, 0, 0, 0),
                    ColumnSpacing = 15,
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = 50 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 20 },
                        new ColumnDefinition { Width = 60 }
                    }
                };
                Grid.SetRow(cardGrid, 0);
                // Makes the card background transparent under "1", "2" or "3". For any other value
                // the grid keeps its default background.
                cardGrid.Triggers.Add(AttendanceTrigger(typeof(Grid), "1",
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }));
                cardGrid.Triggers.Add(AttendanceTrigger(typeof(Grid), "2",
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }));
                cardGrid.Triggers.Add(AttendanceTrigger(typeof(Grid), "3",
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }));

                // CachedImage (FFImageLoading) shows loading.png while the bound image loads. The
                // negative top margin moves the photo upward inside its 100-tall row.
                var photo = new FFImageLoading.Forms.CachedImage {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Margin = new Thickness(0, -25, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    LoadingPlaceholder = ImageSource.FromFile("loading.png")
                };
                Grid.SetColumn(photo, 0);
                // ImageURL comes from the row item, so each card loads its own photo.
                photo.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageURL");
                // The circle transformation is applied to the loaded image, giving a round avatar
                // inside the 50×50 box.
                photo.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation());
                cardGrid.Children.Add(photo);

                var infoLayout = new StackLayout {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, -15, 0, 0)
                };
                // The info stack starts at column 1 and spans 3 columns, so long names may extend
                // under the separator and action columns.
                Grid.SetColumn(infoLayout, 1);
                Grid.SetColumnSpan(infoLayout, 3);

                var nameLabel = new Label {
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.FromHex("#010101"),
                    FontAttributes = FontAttributes.Bold
                };
                // Name comes from the nested Passenger object on the item. MaxLines 2 with word
                // wrap caps it at two lines.
                nameLabel.SetBinding(Label.TextProperty, "Passenger.Name");
                Grid.SetColumnSpan(nameLabel, 3);
                // Argument order is small, default, medium, large, extra large. Here: Small 16,
                // DefaultSize 16, Medium 15, Large 16, ExtraLarge 18.
                nameLabel.FontSize = ScreenSize(nameLabel, "16", "16", "15", "16", "18");
                nameLabel.FontFamily = (string)FindResource("MediumFont");
                infoLayout.Children.Add(nameLabel);

                // Horizontal pair: the fixed "ID: " caption followed by the bound passenger ID.
                var idLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, -8, 0, 0)
                };
                // A missing style key casts to a null Style, which leaves the label unstyled.
                var idCaption = new Label {
                    Style = (Style)FindResource("CaptionLabelStyleMediumS"),
                    Text = "ID: "
                };
                // The font size is set after the style, so this local value overrides any FontSize
                // the style sets. Both ID labels use the same size set.
                idCaption.FontSize = ScreenSize(idCaption, "12", "12", "12", "14", "16");
                idLayout.Children.Add(idCaption);

                var idLabel = new Label {
                    Style = (Style)FindResource("CaptionLabelStyleMediumS")
                };
                // Shows Passenger.PassengerId from the item next to the caption.
                idLabel.SetBinding(Label.TextProperty, "Passenger.PassengerId");
                idLabel.FontSize = ScreenSize(idLabel, "12", "12", "12", "14", "16");
                idLayout.Children.Add(idLabel);
                infoLayout.Children.Add(idLayout);
                cardGrid.Children.Add(infoLayout);

                // A 1-unit-wide vertical line in the 20-wide column 2, between the info and the
                // actions.
                var separator = new BoxView {
                    Margin = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 1,
                    Color = Color.FromHex("#7F9090")
                };
                Grid.SetColumn(separator, 2);
                // Hidden for each of "0" to "3". It is visible only when AttendanceAction holds
                // some other value or none.
                separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "0",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "2",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "3",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                cardGrid.Children.Add(separator);

                // Holds the guardians button and the status icon in the last column, pushed to the
                // right.
                var actionsLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Spacing = 10
                };
                Grid.SetColumn(actionsLayout, 3);
                Grid.SetColumnSpan(actionsLayout, 2);

                // Always visible. Its command is TapOnGuardians, with the row item as parameter.
                var guardiansButton = new ImageButton {
                    WidthRequest = 20,
                    IsVisible = true,
                    HeightRequest = 20,
                    Source = "user_ico",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, -15, 0, 0)
                };
                guardiansButton.SetBinding(ImageButton.CommandProperty, "TapOnGuardians");
                guardiansButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                actionsLayout.Children.Add(guardiansButton);

                // No Source is set here, so the image stays empty unless one of the triggers below
                // matches.
                var statusImage = new Image {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(-5, -15, 10, 0)
                };
                // Under "1" the status icon is markPresentIcon at its natural size.
                statusImage.Triggers.Add(AttendanceTrigger(typeof(Image), "1",
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("markPresentIcon") }));
                // Under "2" the icon becomes a 30×30 location pin with a larger negative top
                // margin. Width, height and margin return to their unset values once the value
                // changes.
                statusImage.Triggers.Add(AttendanceTrigger(typeof(Image), "2",
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("location_pin") },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, -30, 10, 0) }));
                // Under "3" the icon is markAbsentIcon. Other values leave the image blank.
                statusImage.Triggers.Add(AttendanceTrigger(typeof(Image), "3",
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("markAbsentIcon") }));
                actionsLayout.Children.Add(statusImage);
                cardGrid.Children.Add(actionsLayout);

                cardFrame.Content = cardGrid;
                outerGrid.Children.Add(cardFrame);

                // A thin line in row 1 of the outer grid, spanning both columns, under each card.
                var bottomLine = new BoxView {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HeightRequest = 1,
                    Color = Color.FromHex("#F3F3F3"),
                    WidthRequest = 320
                };
                Grid.SetRow(bottomLine, 1);
                Grid.SetColumnSpan(bottomLine, 2);
                outerGrid.Children.Add(bottomLine);

                // Nesting order: swipe view, root stack, outer frame, outer grid, then the card
                // frame with the card grid beside the pin and above the line.
                outerFrame.Content = outerGrid;
                rootLayout.Children.Add(outerFrame);
                swipeView.Content = rootLayout;
                return swipeView;
            });
        }

        /// <summary>
        /// Builds a DataTrigger for the given control type that binds to the item's
        /// AttendanceAction and fires when it equals value. For example, ("1", IsVisible=false)
        /// hides the control only while AttendanceAction is "1".
        /// </summary>
        private static DataTrigger AttendanceTrigger(Type targetType, string value, params Setter[] setters) {
            // The binding has no Source, so it reads AttendanceAction from the control's inherited
            // binding context, which is the row item.
            var trigger = new DataTrigger(targetType) {
                Binding = new Binding("AttendanceAction"),
                Value = value
            };
            // Accepts any number of setters. Zero setters gives a trigger that changes nothing.
            foreach (var setter in setters)
                trigger.Setters.Add(setter);
            return trigger;
        }

        /// <summary>
        /// Looks the key up in the page's own resources first, then in the application's. Returns
        /// null when neither has it.
        /// </summary>
        private object FindResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // An application-level OnPlatform<string> resolves to the string for the running
            // platform. Page-level values are returned as they are, without this step.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value is OnPlatform<string> font ? (string)font : value;
            return null;
        }

        /// <summary>
        /// Evaluates the OnScreenSize extension by hand, much as XAML would, giving it the label
        /// and its FontSize property as the target.
        /// </summary>
        private static double ScreenSize(Label target, string small, string defaultSize, string medium, string large, string extraLarge) {
            var extension = new OnScreenSize {
                DefaultSize = defaultSize,
                Small = small,
                Medium = medium,
                Large = large,
                ExtraLarge = extraLarge
            };
            // ProvideValue's result is cast to double, so anything that is not a boxed double
            // throws InvalidCastException here.
            return (double)((IMarkupExtension)extension).ProvideValue(new ValueTarget(target, Label.FontSizeProperty));
        }

        /// <summary>
        /// Minimal service provider that markup extensions query for their target object and
        /// property.
        /// </summary>
        private sealed class ValueTarget : IServiceProvider, IProvideValueTarget {
            public ValueTarget(object targetObject, object targetProperty) {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            /// <summary>
            /// Returns itself for IProvideValueTarget and null for any other requested service. An
            /// extension that needs other services gets null.
            /// </summary>
            public object GetService(Type serviceType) {
                return serviceType == typeof(IProvideValueTarget) ? this : null;
            }
        }
    }
}

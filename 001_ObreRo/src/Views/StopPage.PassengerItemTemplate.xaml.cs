/*
 * Builds, in code, the item template for the StopPage passenger list, where each row is a
 * SwipeView with swipe buttons, a round photo, passenger details and a status column. Every
 * state-dependent look of the row comes from DataTriggers that compare the item's
 * "AttendanceAction" string with "0" to "3" and switch visibility, enablement, background colour
 * and status text. Commands and their parameter bind to the row's item, so the item handles
 * presses. Styles and colours are fetched through FindResource, which checks the page's resources
 * before the application's.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using ObreRo.ViewModels;

namespace ObreRo.Views
{
    public partial class StopPage : ContentPage, IStopPageDelegate
    {
        /// <summary>
        /// One PassengerItemTemplate instance is created per call and serves every row;
        /// DataTemplate calls LoadDataTemplate each time the list needs a new row view. The page is
        /// passed in only so that FindResource can search its resources.
        /// </summary>
        private DataTemplate CreatePassengerItemTemplate() => new DataTemplate(new PassengerItemTemplate(this).LoadDataTemplate);

        /// <summary>
        /// Holds no state besides the owner, so building one row does not affect another; each
        /// LoadDataTemplate call returns a fresh, unshared view tree.
        /// </summary>
        private sealed class PassengerItemTemplate
        {
            /// <summary>
            /// Only read by FindResource; a null owner makes lookups fall through to the
            /// application resources.
            /// </summary>
            readonly VisualElement owner;

            public PassengerItemTemplate(VisualElement owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Returns the root SwipeView for one row. Its binding context is the list item, which
            /// every Binding and AttendanceAction trigger below resolves against.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView
                {
                    BackgroundColor = Color.Transparent
                };
                // For "2" (Dropped) and "3" (Absent) the whole row is disabled, so neither swipe
                // menu can be used. When the value changes back, the trigger's setters are undone
                // and the row becomes enabled again.
                swipeView.Triggers.Add(AttendanceTrigger(typeof(SwipeView), "2",
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));
                swipeView.Triggers.Add(AttendanceTrigger(typeof(SwipeView), "3",
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));

                // Right swipe: mark present / drop off
                var presentButton = new ImageButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("Check"),
                    BackgroundColor = Color.Transparent
                };
                // The command is looked up on the row's item, not on the page; the "." binding
                // below passes the item itself as the parameter.
                presentButton.SetBinding(ImageButton.CommandProperty, new Binding("TapOnPresent"));
                presentButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                // The present button is visible by default and hides for "1" (Present), so a
                // passenger already marked present cannot be marked again.
                presentButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                    new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnPresent") }));
                presentButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "0",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                    new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnPresent") }));

                // Starts hidden and only appears through the "1" trigger below, so the right menu
                // shows either the present button or the drop-off button, never both, for "0" and
                // "1".
                var dropOffButton = new ImageButton
                {
                    WidthRequest = 40,
                    IsVisible = false,
                    HeightRequest = 40,
                    Source = ImageSource.FromFile("map_pin"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0)
                };
                dropOffButton.SetBinding(ImageButton.CommandProperty, new Binding("TapOnDropOff"));
                dropOffButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                    new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnDropOff") }));
                dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "0",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                    new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnDropOff") }));

                // Both right-hand buttons share one horizontal layout inside a single
                // SwipeItemView, so the menu swaps its content through triggers instead of
                // swapping swipe items.
                var rightLayout = new StackLayout
                {
                    Margin = new Thickness(10),
                    Orientation = StackOrientation.Horizontal
                };
                rightLayout.Children.Add(presentButton);
                rightLayout.Children.Add(dropOffButton);

                var rightItems = new SwipeItems();
                rightItems.Add(new SwipeItemView { Content = rightLayout });
                swipeView.RightItems = rightItems;

                // Left swipe: delete
                var deleteButton = new ImageButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Source = ImageSource.FromFile("Cross"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0)
                };
                deleteButton.SetBinding(ImageButton.CommandProperty, new Binding("TapOnDelete"));
                deleteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                var leftLayout = new StackLayout
                {
                    Margin = new Thickness(10),
                    Orientation = StackOrientation.Horizontal
                };
                leftLayout.Children.Add(deleteButton);

                // The delete menu is hidden and disabled while the item is "1" (Present); for "0"
                // it is available, and for "2" and "3" the row-level trigger has already disabled
                // swiping.
                var deleteItem = new SwipeItemView { Content = leftLayout };
                deleteItem.Triggers.Add(AttendanceTrigger(typeof(SwipeItemView), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));

                var leftItems = new SwipeItems();
                leftItems.Add(deleteItem);
                swipeView.LeftItems = leftItems;

                // Row content
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 50 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 80 }
                    },
                    Padding = new Thickness(20, 10),
                    ColumnSpacing = 10
                };
                // The background tint marks the state: a resource colour for "1", fixed light
                // colours for "2" and "3", and no tint for "0" or any other value. If the resource
                // key is in neither dictionary, the setter applies null.
                grid.Triggers.Add(AttendanceTrigger(typeof(Grid), "1",
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("HomePageFrameBackgroundColor") }));
                grid.Triggers.Add(AttendanceTrigger(typeof(Grid), "2",
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#faf9e8") }));
                grid.Triggers.Add(AttendanceTrigger(typeof(Grid), "3",
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FFEEF2") }));

                // CircleTransformation crops the downloaded image to a circle while the frame
                // below clips to rounded corners; loading.png shows until the URL from ImageURL
                // has loaded.
                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("loading.png")
                };
                Grid.SetColumn(photo, 0);
                photo.SetBinding(CachedImage.SourceProperty, new Binding("ImageURL"));
                photo.Transformations.Add(new CircleTransformation());

                var photoFrame = new Frame
                {
                    HasShadow = false,
                    IsClippedToBounds = true,
                    WidthRequest = 50,
                    CornerRadius = 20,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    Content = photo
                };
                Grid.SetColumn(photoFrame, 0);
                grid.Children.Add(photoFrame);

                var detailsLayout = new StackLayout
                {
                    Spacing = 0
                };
                // The details span the two star columns, 1 and 2, taking all width left between
                // the 50-wide photo column and the 80-wide status column.
                Grid.SetColumn(detailsLayout, 1);
                Grid.SetColumnSpan(detailsLayout, 2);

                // FindResource returns null for a missing key, so the cast leaves the label with
                // no style; a resource under that key that is not a Style throws
                // InvalidCastException here.
                var passengerIdLabel = new Label
                {
                    Style = (Style)FindResource("CaptionLabelStyleMediumS")
                };
                passengerIdLabel.SetBinding(Label.TextProperty, new Binding("Passenger.PassengerId"));
                detailsLayout.Children.Add(passengerIdLabel);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Passenger.Name"));
                nameLabel.Style = (Style)FindResource("TitleLabelStyleRegularBoldM");
                detailsLayout.Children.Add(nameLabel);

                var tagLayout = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };
                tagLayout.Children.Add(new Image
                {
                    Margin = new Thickness(-5, 0, 0, 0),
                    Source = ImageSource.FromFile("location_pin.png"),
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                });

                var tagLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 2, 0, 0)
                };
                tagLabel.SetBinding(Label.TextProperty, new Binding("Passenger.IdTag"));
                tagLabel.Style = (Style)FindResource("DescriptionLabelStyleRegularSLG");
                // An explicitly set FontSize takes precedence over the size in the style assigned
                // just above, so tag text is always the platform's Small size.
                tagLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                tagLayout.Children.Add(tagLabel);
                detailsLayout.Children.Add(tagLayout);
                grid.Children.Add(detailsLayout);

                // Hidden only for "0"; for "1" to "3", and for any other value, the separator and
                // status text stay visible.
                var statusLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(statusLayout, 3);
                statusLayout.Triggers.Add(AttendanceTrigger(typeof(StackLayout), "0",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
                statusLayout.Triggers.Add(AttendanceTrigger(typeof(StackLayout), "1",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
                statusLayout.Triggers.Add(AttendanceTrigger(typeof(StackLayout), "2",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
                statusLayout.Triggers.Add(AttendanceTrigger(typeof(StackLayout), "3",
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));

                var separator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 1,
                    Color = Color.FromHex("#7F9090")
                };
                Grid.SetColumn(separator, 3);
                statusLayout.Children.Add(separator);

                // Text stays empty for "0" and for any unmatched value; each trigger swaps in the
                // status word, and it reverts to empty when the value changes.
                var statusLabel = new Label
                {
                    Text = "",
                    TextColor = Color.FromHex("#7F9090"),
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(statusLabel, 3);
                statusLabel.Triggers.Add(AttendanceTrigger(typeof(Label), "1",
                    new Setter { Property = Label.TextProperty, Value = "Present" }));
                statusLabel.Triggers.Add(AttendanceTrigger(typeof(Label), "2",
                    new Setter { Property = Label.TextProperty, Value = "Dropped" }));
                statusLabel.Triggers.Add(AttendanceTrigger(typeof(Label), "3",
                    new Setter { Property = Label.TextProperty, Value = "Absent" }));
                statusLayout.Children.Add(statusLabel);
                grid.Children.Add(statusLayout);

                // Wraps the grid with a 1-unit-high divider line beneath it, so every row carries
                // its own separator instead of relying on list separators.
                var rowLayout = new StackLayout
                {
                    Spacing = 3
                };
                rowLayout.Children.Add(grid);
                rowLayout.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    Color = Color.FromHex("#EAEAEC")
                });

                // The SwipeView's content is the visible row; the left and right items only appear
                // when the row is swiped.
                swipeView.Content = rowLayout;
                return swipeView;
            }

            /// <summary>
            /// Every trigger in this template binds to the same "AttendanceAction" property and
            /// matches one literal string. targetType must be the type of the element the trigger
            /// is added to, which is why each call passes it explicitly.
            /// </summary>
            static DataTrigger AttendanceTrigger(System.Type targetType, string value, params Setter[] setters)
            {
                var trigger = new DataTrigger(targetType)
                {
                    Binding = new Binding("AttendanceAction"),
                    Value = value
                };
                foreach (var setter in setters)
                    trigger.Setters.Add(setter);
                return trigger;
            }

            /// <summary>
            /// Looks in the owning page's resources first, so a page-level key with the same name
            /// overrides the application-wide one.
            /// </summary>
            object FindResource(string key)
            {
                object value;
                if (owner != null && owner.Resources != null && owner.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                // Reached when neither dictionary holds the key or when there is no current
                // Application; callers must accept null.
                return null;
            }
        }
    }
}

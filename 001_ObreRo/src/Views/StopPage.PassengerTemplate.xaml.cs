/*
 * Builds the passenger list row template for the stop page in code. Each row is a SwipeView: a
 * right swipe holds the present and drop-off buttons, a left swipe holds a delete button, and the
 * content is a grid showing photo, id, name, a separator and a status label. Most of the row's
 * look changes through DataTriggers made by AttendanceTrigger, keyed on the row's AttendanceAction
 * string ("0" to "3"). FindResource supplies styles and colors from the page's resources, falling
 * back to the application's. EnableOtherSwipeItem lets the page re-show the first swipe item on
 * each side of a row.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using ObreRo.Services;
using ObreRo.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    public partial class StopPage : ContentPage, IStopPageDelegate
    {
        /// <summary>
        /// Only the first item on each side is touched. The count check keeps an empty side from
        /// throwing an index error, and a side with no items is left as it is. On the left side
        /// that first item is the delete item, which a trigger hides while AttendanceAction is "1".
        /// </summary>
        public void EnableOtherSwipeItem(SwipeView swipeView)
        {
            if (swipeView.LeftItems.Count > 0 && swipeView.LeftItems[0] != null)
            {
                swipeView.LeftItems[0].IsVisible = true;
            }
            if (swipeView.RightItems.Count > 0 && swipeView.RightItems[0] != null)
            {
                swipeView.RightItems[0].IsVisible = true;
            }
        }

        /// <summary>
        /// The factory delegate runs once for each realized row, so every row gets its own
        /// controls, setters and triggers rather than sharing instances.
        /// </summary>
        private DataTemplate CreatePassengerTemplate()
        {
            return new DataTemplate(CreatePassengerView);
        }

        private object CreatePassengerView()
        {
            var swipeView = new SwipeView
            {
                BackgroundColor = Color.Transparent
            };
            // Swiping is disabled while AttendanceAction is "2" or "3", the states the status
            // label shows as Dropped and Absent. Those rows then offer no present, drop-off or
            // delete action.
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
                Source = "Check",
                BackgroundColor = Color.Transparent
            };
            // The command is resolved by path on the row's binding context, and "." passes that
            // same item as the parameter, so the handler knows which passenger was tapped.
            presentButton.SetBinding(ImageButton.CommandProperty, "TapOnPresent");
            presentButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            // Together with the drop-off triggers, this makes the right swipe show one action at a
            // time: present for "0", drop-off for "1". For other values the defaults apply
            // (present visible, drop-off hidden), but the swipe is disabled then anyway.
            presentButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnPresent") }));
            presentButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "0",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnPresent") }));

            // Starting hidden means drop-off appears only when its "1" trigger matches. Any value
            // without a matching trigger falls back to this default.
            var dropOffButton = new ImageButton
            {
                WidthRequest = 40,
                IsVisible = false,
                HeightRequest = 40,
                Source = "map_pin",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0)
            };
            dropOffButton.SetBinding(ImageButton.CommandProperty, "TapOnDropOff");
            dropOffButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "1",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnDropOff") }));
            dropOffButton.Triggers.Add(AttendanceTrigger(typeof(ImageButton), "0",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                new Setter { Property = ImageButton.CommandProperty, Value = new Binding("TapOnDropOff") }));

            var rightContent = new StackLayout
            {
                Margin = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            rightContent.Children.Add(presentButton);
            rightContent.Children.Add(dropOffButton);

            var rightItems = new SwipeItems();
            rightItems.Add(new SwipeItemView { Content = rightContent });
            swipeView.RightItems = rightItems;

            // Left swipe: delete
            var deleteItem = new SwipeItemView();
            // The delete item is hidden and disabled once a passenger is marked present ("1"), so
            // the left swipe has nothing to show for that state.
            deleteItem.Triggers.Add(AttendanceTrigger(typeof(SwipeItemView), "1",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));

            var deleteButton = new ImageButton
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Source = "Cross",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0)
            };
            deleteButton.SetBinding(ImageButton.CommandProperty, "TapOnDelete");
            deleteButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            var leftContent = new StackLayout
            {
                Margin = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            leftContent.Children.Add(deleteButton);
            deleteItem.Content = leftContent;

            var leftItems = new SwipeItems();
            leftItems.Add(deleteItem);
            swipeView.LeftItems = leftItems;

            // Row content
            var grid = new Grid
            {
                Padding = new Thickness(20, 0),
                RowSpacing = 0,
                ColumnSpacing = 15
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            // The `is Color` pattern skips the assignment when the key is missing or holds another
            // type, leaving the grid's default background.
            if (FindResource("HomePageFrameBackgroundColor") is Color frameColor)
            {
                grid.BackgroundColor = frameColor;
            }
            // Four columns: 50 for the photo, the remaining width for id and name, 20 for the
            // separator and 60 for the status text.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            // The "1" setter takes its value from FindResource, so it may be null if the key is
            // absent. States "2" and "3" use fixed tints, and "0" keeps the background set above.
            grid.Triggers.Add(AttendanceTrigger(typeof(Grid), "1",
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("HomePageFrameBackgroundColor") }));
            grid.Triggers.Add(AttendanceTrigger(typeof(Grid), "2",
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#faf9e8") }));
            grid.Triggers.Add(AttendanceTrigger(typeof(Grid), "3",
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FFEEF2") }));

            // FFImageLoading's CachedImage shows the placeholder until ImageURL loads. The circle
            // transformation then crops the loaded image to a round avatar.
            var photo = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LoadingPlaceholder = "loading.png"
            };
            Grid.SetColumn(photo, 0);
            photo.SetBinding(CachedImage.SourceProperty, "ImageURL");
            photo.Transformations.Add(new CircleTransformation());
            grid.Children.Add(photo);

            var passengerInfo = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(passengerInfo, 1);
            // The `as` cast yields null if the style is missing or not a Style, which leaves the
            // label with its default look.
            var passengerIdLabel = new Label
            {
                Style = FindResource("CaptionLabelStyleMediumS") as Style
            };
            passengerIdLabel.SetBinding(Label.TextProperty, "Passenger.PassengerId");
            passengerInfo.Children.Add(passengerIdLabel);
            var passengerNameLabel = new Label();
            passengerNameLabel.SetBinding(Label.TextProperty, "Passenger.Name");
            passengerInfo.Children.Add(passengerNameLabel);
            grid.Children.Add(passengerInfo);

            var separator = new BoxView
            {
                Margin = new Thickness(0, 10),
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 1,
                Color = Color.FromHex("#7F9090")
            };
            Grid.SetColumn(separator, 2);
            // The separator appears for every recorded state (1–3) and is hidden for "0". Any
            // other value keeps BoxView's default visibility.
            separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "0",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "1",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "2",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            separator.Triggers.Add(AttendanceTrigger(typeof(BoxView), "3",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            grid.Children.Add(separator);

            // The empty text stays for "0" and for unmatched values. Only states 1–3 set a status
            // word.
            var statusLabel = new Label
            {
                Text = "",
                TextColor = Color.FromHex("#7F9090"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(statusLabel, 3);
            statusLabel.Triggers.Add(AttendanceTrigger(typeof(Label), "1",
                new Setter { Property = Label.TextProperty, Value = "Present" }));
            statusLabel.Triggers.Add(AttendanceTrigger(typeof(Label), "2",
                new Setter { Property = Label.TextProperty, Value = "Dropped" }));
            statusLabel.Triggers.Add(AttendanceTrigger(typeof(Label), "3",
                new Setter { Property = Label.TextProperty, Value = "Absent" }));
            grid.Children.Add(statusLabel);

            // The grid is wrapped in a StackLayout, and that wrapper becomes the SwipeView
            // content.
            var container = new StackLayout();
            container.Children.Add(grid);
            swipeView.Content = container;

            return swipeView;
        }

        /// <summary>
        /// Creates a trigger bound to AttendanceAction on the row's context that fires when the
        /// bound value equals the given string. While it matches, its setters apply; when the value
        /// changes away, the property reverts. The params array lets one call attach several
        /// setters, for example visibility and command together.
        /// </summary>
        private static DataTrigger AttendanceTrigger(Type targetType, string value, params Setter[] setters)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("AttendanceAction"),
                Value = value
            };
            foreach (var setter in setters)
            {
                trigger.Setters.Add(setter);
            }
            return trigger;
        }

        /// <summary>
        /// Page resources are searched first, so a key defined on the page shadows the same key in
        /// Application.Current. If neither holds the key, the result is null, and each caller above
        /// handles that with a type test, an `as` cast or a nullable setter value.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}

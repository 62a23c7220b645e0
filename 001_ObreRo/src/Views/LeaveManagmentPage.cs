/*
 * Builds, in code, the card shown for one leave entry: a grid with a header, leave type, status
 * and comment sections, wrapped in two nested frames. LoadDataTemplate puts the tree together from
 * small static factories that share the divider styling, the screen-sized font and the font family
 * lookup. Text comes from bindings to StartEndDate, LeaveTypeValue, StatusValue, Comment and
 * Status on the bound item. Fonts and the outer frame style are read from Application.Current when
 * the tree is built, so the application resources must be loaded before this runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    public partial class LeaveManagmentPage : ContentPage
    {
        private sealed partial class MyLeaveTemplate
        {
            /// <summary>
            /// Each call builds a new, independent visual tree and returns its outermost frame, so
            /// template instances never share controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // All rows size to their content. Children go into rows 0, 1, 3 and 4, and nothing
                // is placed in row 2.
                var tableTitles = new Grid { Margin = new Thickness(0, 0, 0, 0), StyleId = "TableTitles" };
                tableTitles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                tableTitles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                tableTitles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                tableTitles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Row 0: title with dates and clock icon
                var titleLabel = CreateLabel("MediumFont", Color.FromHex("#010101"));
                titleLabel.Text = "Vacation";
                var datesLabel = CreateLabel("RegularFont", Color.FromHex("#666666"));
                datesLabel.SetBinding(Label.TextProperty, "StartEndDate");
                var titleStack = CreateStack(StackOrientation.Vertical, new Thickness(0, 0, 0, 0));
                titleStack.Children.Add(titleLabel);
                titleStack.Children.Add(datesLabel);

                // The fixed 12 by 8 size with AspectFit keeps the icon small. End alignment and
                // the right margin of 10 push it to the far side of the header row.
                var clockImage = new Image
                {
                    Source = ImageSource.FromFile("clock_time"),
                    Margin = new Thickness(0, 0, 10, 0),
                    WidthRequest = 12,
                    HeightRequest = 8,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End
                };
                var headerRow = CreateStack(StackOrientation.Horizontal, new Thickness(0, 0, 0, 0));
                headerRow.Children.Add(titleStack);
                headerRow.Children.Add(clockImage);

                var headerDivider = CreateDivider();
                Grid.SetColumnSpan(headerDivider, 4);
                var header = CreateStack(StackOrientation.Vertical, new Thickness(0, 0, 0, 0));
                header.Children.Add(headerRow);
                header.Children.Add(headerDivider);
                // The title, dates and divider are stacked first, and then that whole stack goes
                // into the grid as one child of row 0.
                Grid.SetRow(header, 0);
                tableTitles.Children.Add(header);

                // Row 1: leave type
                var leaveTypeTitle = CreateLabel("RegularFont", Color.FromHex("#666666"));
                leaveTypeTitle.Text = "Leave Type :";
                var leaveTypeValue = CreateLabel("RegularFont", Color.FromHex("#666666"));
                leaveTypeValue.SetBinding(Label.TextProperty, "LeaveTypeValue");
                leaveTypeValue.HorizontalOptions = LayoutOptions.StartAndExpand;
                var leaveTypeRow = CreateStack(StackOrientation.Horizontal, new Thickness(0, 0, 0, 0));
                leaveTypeRow.Children.Add(leaveTypeTitle);
                leaveTypeRow.Children.Add(leaveTypeValue);
                // The vertical margin of 5 above and below separates this section from its
                // neighbours. The status and comment sections repeat the same layout.
                var leaveTypeSection = CreateStack(StackOrientation.Vertical, new Thickness(0, 5, 0, 5));
                leaveTypeSection.Children.Add(leaveTypeRow);
                leaveTypeSection.Children.Add(CreateDivider());
                Grid.SetRow(leaveTypeSection, 1);
                tableTitles.Children.Add(leaveTypeSection);

                // Row 3: status
                var statusTitle = CreateLabel("RegularFont", Color.FromHex("#666666"));
                statusTitle.Text = "Status: ";
                var statusValue = CreateLabel("RegularFont", Color.FromHex("#666666"));
                statusValue.SetBinding(Label.TextProperty, "StatusValue");
                statusValue.HorizontalOptions = LayoutOptions.StartAndExpand;
                // Each trigger recolors the status text when the item's Status binding equals that
                // string. If no value matches, the label keeps the #666666 color set by
                // CreateLabel.
                statusValue.Triggers.Add(CreateStatusTrigger("0", "#F5BD4F"));
                statusValue.Triggers.Add(CreateStatusTrigger("1", "#ED6A5F"));
                statusValue.Triggers.Add(CreateStatusTrigger("2", "#057BFE"));
                statusValue.Triggers.Add(CreateStatusTrigger("3", "#61C454"));
                var statusRow = CreateStack(StackOrientation.Horizontal, new Thickness(0, 0, 0, 0));
                statusRow.Children.Add(statusTitle);
                statusRow.Children.Add(statusValue);
                var statusSection = CreateStack(StackOrientation.Vertical, new Thickness(0, 5, 0, 5));
                statusSection.Children.Add(statusRow);
                statusSection.Children.Add(CreateDivider());
                Grid.SetRow(statusSection, 3);
                tableTitles.Children.Add(statusSection);

                // Row 4: comment
                var commentTitle = CreateLabel("RegularFont", Color.FromHex("#666666"));
                commentTitle.Text = "Comment :";
                var commentValue = CreateLabel("RegularFont", Color.FromHex("#666666"));
                commentValue.SetBinding(Label.TextProperty, "Comment");
                commentValue.HorizontalOptions = LayoutOptions.StartAndExpand;
                var commentRow = CreateStack(StackOrientation.Horizontal, new Thickness(0, 0, 0, 0));
                commentRow.Children.Add(commentTitle);
                commentRow.Children.Add(commentValue);
                var commentSection = CreateStack(StackOrientation.Vertical, new Thickness(0, 5, 0, 5));
                commentSection.Children.Add(commentRow);
                // This section gets no divider, so it closes the card without a rule below it.
                Grid.SetRow(commentSection, 4);
                tableTitles.Children.Add(commentSection);

                // Padding of 15, 25, 15 and 10 insets the grid inside the white card, with extra
                // space above the header.
                var content = new StackLayout
                {
                    Padding = new Thickness(15, 25, 15, 10),
                    BackgroundColor = Color.Transparent
                };
                content.Children.Add(tableTitles);

                // The inner frame draws the visible card: a white body, corners rounded to 10 and
                // a light gray border. Its zero padding leaves all the spacing to the content
                // stack.
                var innerFrame = new Frame
                {
                    BackgroundColor = Color.White,
                    CornerRadius = 10f,
                    Margin = new Thickness(15, 5, 15, 5),
                    Padding = new Thickness(0),
                    HasShadow = false,
                    BorderColor = Color.LightGray,
                    Content = content
                };

                // If the BasicFrameStyle resource is missing or is not a Style, the as-cast gives
                // null and the frame keeps its default look.
                var outerFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(1),
                    Style = FindResource("BasicFrameStyle") as Style,
                    Content = innerFrame
                };

                // The tree gets its own name scope, so a lookup by name for TableTitles on the
                // returned frame finds the grid within this instance.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(outerFrame, nameScope);
                nameScope.RegisterName("TableTitles", tableTitles);

                return outerFrame;
            }

            /// <summary>
            /// Zero padding and FillAndExpand make each stack take the full width, with spacing set
            /// only through the given margin.
            /// </summary>
            private static StackLayout CreateStack(StackOrientation orientation, Thickness margin)
            {
                return new StackLayout
                {
                    Orientation = orientation,
                    Padding = new Thickness(0),
                    Margin = margin,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
            }

            /// <summary>
            /// A 1-unit-high gray bar with a top margin of 5 acts as the rule under a row.
            /// </summary>
            private static BoxView CreateDivider()
            {
                return new BoxView
                {
                    HeightRequest = 1,
                    Margin = new Thickness(0, 5, 0, 0),
                    BackgroundColor = Color.LightGray
                };
            }

            /// <summary>
            /// If the font key is missing or does not resolve to a string, FontFamily is null and
            /// the platform default font is used. Word wrapping lets long bound values grow the
            /// row, since the grid rows size to their content.
            /// </summary>
            private static Label CreateLabel(string fontKey, Color textColor)
            {
                return new Label
                {
                    TextColor = textColor,
                    FontFamily = FindResource(fontKey) as string,
                    FontSize = ScreenFontSize(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Start
                };
            }

            /// <summary>
            /// ProvideValue is called with a null service provider, and its result is unboxed to
            /// double. If it returns anything other than a boxed double, the cast throws
            /// InvalidCastException.
            /// </summary>
            private static double ScreenFontSize()
            {
                var size = new OnScreenSize
                {
                    DefaultSize = "16",
                    Small = "14",
                    Medium = "15",
                    Large = "16",
                    ExtraLarge = "17"
                };
                return (double)((IMarkupExtension)size).ProvideValue(null);
            }

            private static DataTrigger CreateStatusTrigger(string status, string hexColor)
            {
                // Typed for Label, so the trigger can only be attached to labels. It watches the
                // bound item's Status property rather than the displayed StatusValue.
                var trigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Status"),
                    Value = status
                };
                trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(hexColor) });
                return trigger;
            }

            private static object FindResource(string key)
            {
                object value = null;
                // If there is no current application or no resource dictionary, the lookup is
                // skipped and value stays null. A missing key also leaves it null.
                Application.Current?.Resources?.TryGetValue(key, out value);
                // Fonts are OnPlatform<string> resources; their value for this platform is used.
                return value is OnPlatform<string> font ? (string)font : value;
            }
        }
    }
}

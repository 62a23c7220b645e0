/*
 * Builds, in code, the view for one leave record row: a framed four-column grid whose first cell
 * shows a coloured dot and a type label, and whose other three cells bind to Utilized, Available
 * and Allocated. LoadDataTemplate puts the tree together and returns the Frame, using ValueLabel,
 * TypeTrigger and ScreenFontSize as helpers. The dot colour and label text are not bound directly
 * but switched by data triggers on the item's Type value. Font sizes come from running an
 * OnScreenSize markup extension by hand, with FontSizeTarget telling it which label and property
 * it serves.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ObreRo.Views
{
    public partial class LeaveManagmentPage : ContentPage
    {
        private sealed partial class LeaveRecordTemplate
        {
            /// <summary>
            /// One grey shared by the type label and every value label, so the row's text colours
            /// stay the same.
            /// </summary>
            private static readonly Color TextGray = Color.FromHex("#666666");

            internal object LoadDataTemplate()
            {
                // The default colour equals the one the "3" trigger sets, so a Type outside "1" to
                // "4" draws the same dot as type 3, while its label stays "Balance".
                var typeDot = new BoxView
                {
                    WidthRequest = 8,
                    HeightRequest = 8,
                    CornerRadius = 4,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.FromHex("#057BFE")
                };
                // Each trigger sets BackgroundColor only while the bound Type equals its string
                // and drops back to the default colour when it stops matching.
                typeDot.Triggers.Add(TypeTrigger(typeof(BoxView), "1", VisualElement.BackgroundColorProperty, Color.FromHex("#F5BD4F")));
                typeDot.Triggers.Add(TypeTrigger(typeof(BoxView), "2", VisualElement.BackgroundColorProperty, Color.FromHex("#ED6A5F")));
                typeDot.Triggers.Add(TypeTrigger(typeof(BoxView), "3", VisualElement.BackgroundColorProperty, Color.FromHex("#057BFE")));
                typeDot.Triggers.Add(TypeTrigger(typeof(BoxView), "4", VisualElement.BackgroundColorProperty, Color.FromHex("#61C454")));

                var dotHolder = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };
                dotHolder.Children.Add(typeDot);

                // "Balance" is the text shown when no trigger below matches the item's Type.
                var typeLabel = new Label
                {
                    Text = "Balance",
                    TextColor = TextGray,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                typeLabel.SetDynamicResource(Label.FontFamilyProperty, "RegularFont");
                // The size is worked out only after the label exists, because the extension is
                // given this label as its target object.
                typeLabel.FontSize = ScreenFontSize(typeLabel);
                typeLabel.Triggers.Add(TypeTrigger(typeof(Label), "1", Label.TextProperty, "Sick"));
                typeLabel.Triggers.Add(TypeTrigger(typeof(Label), "2", Label.TextProperty, "Casual"));
                typeLabel.Triggers.Add(TypeTrigger(typeof(Label), "3", Label.TextProperty, "Annual"));
                typeLabel.Triggers.Add(TypeTrigger(typeof(Label), "4", Label.TextProperty, "Vacation"));

                var typeCell = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                // The dot and label sit together in column 0 of the title grid.
                Grid.SetColumn(typeCell, 0);
                typeCell.Children.Add(dotHolder);
                typeCell.Children.Add(typeLabel);

                var tableTitles = new Grid
                {
                    StyleId = "TableTitles",
                    Margin = new Thickness(0, 0, 0, 0)
                };
                tableTitles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Four star columns of .25 each split the width evenly, so each column gets a
                // quarter whatever the row width.
                tableTitles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                tableTitles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                tableTitles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                tableTitles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                tableTitles.Children.Add(typeCell);
                tableTitles.Children.Add(ValueLabel(1, "Utilized"));
                tableTitles.Children.Add(ValueLabel(2, "Available"));
                tableTitles.Children.Add(ValueLabel(3, "Allocated"));

                var separator = new BoxView
                {
                    HeightRequest = 1,
                    Margin = new Thickness(-20, 5, -20, -5.7),
                    BackgroundColor = Color.LightGray
                };
                Grid.SetColumnSpan(separator, 4);

                var rowLayout = new StackLayout
                {
                    Padding = new Thickness(0, 5, 5, 5),
                    BackgroundColor = Color.Transparent
                };
                rowLayout.Children.Add(tableTitles);
                rowLayout.Children.Add(separator);

                var rowFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(1),
                    Content = rowLayout
                };
                // The style is looked up as a dynamic resource, so the frame follows later changes
                // to BasicFrameStyle.
                rowFrame.SetDynamicResource(VisualElement.StyleProperty, "BasicFrameStyle");
                return rowFrame;
            }

            /// <summary>
            /// Makes a right-aligned value label, places it in the given grid column, and binds its
            /// text to path on the row's binding context.
            /// </summary>
            private static Label ValueLabel(int column, string path)
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = TextGray,
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, path);
                label.SetDynamicResource(Label.FontFamilyProperty, "RegularFont");
                label.FontSize = ScreenFontSize(label);
                return label;
            }

            /// <summary>
            /// The trigger's Binding path "Type" resolves against the element's binding context,
            /// and the setter is applied only while that value equals value.
            /// </summary>
            private static DataTrigger TypeTrigger(Type targetType, string value, BindableProperty property, object setterValue)
            {
                var trigger = new DataTrigger(targetType)
                {
                    Binding = new Binding("Type"),
                    Value = value
                };
                trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
                return trigger;
            }

            /// <summary>
            /// Every label asks for the same size set; the result is cast straight to double, so
            /// the extension has to hand back a double for FontSizeProperty.
            /// </summary>
            private static double ScreenFontSize(Label target)
            {
                var size = new OnScreenSize
                {
                    DefaultSize = "16",
                    Small = "14",
                    Medium = "15",
                    Large = "16",
                    ExtraLarge = "17"
                };
                // ProvideValue is called through the interface because no XAML parser runs here to
                // supply a service provider.
                return (double)((IMarkupExtension)size).ProvideValue(new FontSizeTarget(target));
            }

            /// <summary>
            /// A bare service provider that tells the extension the target object and that the
            /// property being set is Label.FontSizeProperty.
            /// </summary>
            private sealed class FontSizeTarget : IServiceProvider, IProvideValueTarget
            {
                public FontSizeTarget(object target)
                {
                    TargetObject = target;
                }

                public object TargetObject { get; }

                public object TargetProperty => Label.FontSizeProperty;

                public object GetService(Type serviceType)
                {
                    // It answers only a request for IProvideValueTarget, with itself; any other
                    // service comes back null.
                    return serviceType == typeof(IProvideValueTarget) ? this : null;
                }
            }
        }
    }
}

/*
 * Builds the duties page in code. It has a calendar frame shown only when the bound IsSupervisor
 * is false, then a message label, a start and end time summary, a DWAC button, and a list bound to
 * DriverRoutes that shows a label when the list is empty. FromResources reads application
 * resources. ScreenSize evaluates an OnScreenSize markup extension directly, using a small service
 * provider that reports the target object and property.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Microcharts;
using System.Net.Http;
using XamForms.Controls;
using System.Globalization;
using System.Collections.Generic;
using ObreRo.ViewModels;
using Xamarin.Essentials;
using System.Net;
using Newtonsoft.Json;
using Prism.Services;
using Prism.Navigation;
using ObreRo.Views;
using ObreRo.Utils;

namespace ObreRo.Views
{
    public partial class MyDutiesPage : ContentPage
    {
        private Frame MainFrame;
        private XamForms.Controls.Calendar calendar;
        private StackLayout mainStack;

        private DateTime _key;
        private Boolean isMessageVisbile = false;
        private void InitializeComponent()
        {
            SetValue(Prism.Mvvm.ViewModelLocator.AutowireViewModelProperty, true);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "Duties";

            var rootStack = new StackLayout();
            var scrollView = new ScrollView
            {
                BackgroundColor = Color.FromHex("#F9F9F9")
            };
            var contentStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#F9F9F9"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Calendar frame, hidden for supervisors
            MainFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Style = FromResources<Style>("BasicFrameStyle")
            };
            MainFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSupervisor", converter: FromResources<IValueConverter>("NegateBooleanConverter")));

            var calendarOuterStack = new StackLayout
            {
                Padding = new Thickness(5),
                Spacing = 0
            };
            var calendarGrid = new Grid
            {
                HeightRequest = 350
            };
            var calendarStack = new StackLayout();

            calendar = new XamForms.Controls.Calendar
            {
                BackgroundColor = Color.FromHex("#F9FBFD"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                SelectedBackgroundColor = Color.FromHex("#51D0B3"),
                SelectedBorderWidth = 0,
                DatesBackgroundColor = Color.FromHex("#F9FBFD"),
                Padding = new Thickness(0),
                BorderWidth = 0,
                DisabledBorderWidth = 0,
                DisableDatesLimitToMaxMinRange = true,
                DatesBackgroundColorOutsideMonth = Color.Transparent,
                TitleRightArrowTextColor = Color.FromHex("#B1B1B1"),
                TitleLeftArrowTextColor = Color.FromHex("#B1B1B1"),
                SelectedTextColor = Color.FromHex("#F9FBFD"),
                TitleLabelTextColor = Color.FromHex("#262336")
            };
            calendar.LeftArrowClicked += Left_Arrow_Clicked;
            calendar.RightArrowClicked += Right_Arrow_Clicked;
            calendar.DateClicked += CurrentDate;
            calendar.TitleLabelFontFamily = FromResources<string>("RegularFont");
            calendar.TitleLabelFontSize = ScreenSize(calendar, XamForms.Controls.Calendar.TitleLabelFontSizeProperty, "18", "16", "18", "20", "22");

            calendarStack.Children.Add(calendar);
            calendarGrid.Children.Add(calendarStack);
            calendarOuterStack.Children.Add(calendarGrid);
            MainFrame.Content = calendarOuterStack;
            contentStack.Children.Add(MainFrame);

            // Duties frame
            var dutiesFrame = new Frame
            {
                Margin = new Thickness(5, 0, 5, 0),
                Style = FromResources<Style>("BasicFrameStyle"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#F9FBFD")
            };
            var dutiesGrid = new Grid
            {
                Padding = new Thickness(5),
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star } }
            };
            var dutiesStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var messageLabel = new Label
            {
                Padding = new Thickness(20, 0, 10, 0),
                FontFamily = FromResources<string>("RegularFont"),
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.FromHex("#010101")
            };
            messageLabel.SetBinding(Label.TextProperty, "Message");
            var messageTitleSpan = new Span
            {
                TextColor = Color.Gray
            };
            messageTitleSpan.SetBinding(Span.TextProperty, "MessageTitle");
            var messageSpan = new Span
            {
                TextColor = Color.FromHex("#010101")
            };
            messageSpan.SetBinding(Span.TextProperty, "Message");
            var formattedMessage = new FormattedString();
            formattedMessage.Spans.Add(messageTitleSpan);
            formattedMessage.Spans.Add(messageSpan);
            messageLabel.FormattedText = formattedMessage;
            dutiesStack.Children.Add(messageLabel);

            // Start and end time summary
            var timesFrame = new Frame
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(0),
                HasShadow = false,
                Style = FromResources<Style>("BasicFrameStyle"),
                HeightRequest = 56
            };
            var timesOuterStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var timesStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 5, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var startStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var startCaptionLabel = new Label
            {
                Text = "Start time & Date ",
                Padding = new Thickness(0, 0, 0, 0),
                TextColor = Color.FromHex("#B1B1B1"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = FromResources<string>("RegularFont"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            startCaptionLabel.FontSize = ScreenSize(startCaptionLabel, Label.FontSizeProperty, "12", "11", "12", "13", "14");
            startStack.Children.Add(startCaptionLabel);
            var startTimeLabel = new Label
            {
                Padding = new Thickness(0, 0, 0, 0),
                TextColor = Color.FromHex("#010101"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = FromResources<string>("RegularFont"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            startTimeLabel.SetBinding(Label.TextProperty, "RouteStartTimeItem");
            startTimeLabel.FontSize = ScreenSize(startTimeLabel, Label.FontSizeProperty, "14", "12", "13", "14", "15");
            startStack.Children.Add(startTimeLabel);
            timesStack.Children.Add(startStack);

            var endStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var endCaptionLabel = new Label
            {
                Text = "End time & Date",
                Padding = new Thickness(0, 0, 0, 0),
                TextColor = Color.FromHex("#B1B1B1"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = FromResources<string>("RegularFont"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            endCaptionLabel.FontSize = ScreenSize(endCaptionLabel, Label.FontSizeProperty, "12", "11", "12", "13", "14");
            endStack.Children.Add(endCaptionLabel);
            var endTimeLabel = new Label
            {
                Padding = new Thickness(0, 0, 0, 0),
                TextColor = Color.FromHex("#010101"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = FromResources<string>("RegularFont"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            endTimeLabel.SetBinding(Label.TextProperty, "RouteEndTimeItem");
            endTimeLabel.FontSize = ScreenSize(endTimeLabel, Label.FontSizeProperty, "14", "12", "13", "14", "15");
            endStack.Children.Add(endTimeLabel);
            timesStack.Children.Add(endStack);

            timesOuterStack.Children.Add(timesStack);
            timesFrame.Content = timesOuterStack;
            dutiesStack.Children.Add(timesFrame);

            // DWAC button
            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 5, 0, 0)
            };
            var dwacButton = new Button
            {
                Text = "DWAC",
                CornerRadius = 10,
                TextColor = Color.White,
                TextTransform = TextTransform.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = "WorkSansRegular",
                Margin = new Thickness(0, 0, 0, 0),
                WidthRequest = 180,
                HeightRequest = 48
            };
            dwacButton.FontSize = ScreenSize(dwacButton, Button.FontSizeProperty, "16", "14", "16", "18", "20");
            dwacButton.Clicked += SurveyTapped;
            var buttonBrush = new LinearGradientBrush
            {
                EndPoint = new Point(1, 0)
            };
            buttonBrush.GradientStops.Add(new GradientStop(Color.FromHex("#18E8E6"), 0.1f));
            buttonBrush.GradientStops.Add(new GradientStop(Color.FromHex("#51D0B3"), 1f));
            dwacButton.Background = buttonBrush;
            buttonStack.Children.Add(dwacButton);
            dutiesStack.Children.Add(buttonStack);

            // Duty routes list
            mainStack = new StackLayout
            {
                Margin = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(mainStack, 0);
            mainStack.SetBinding(BindableLayout.ItemsSourceProperty, "DriverRoutes");
            var emptyLabel = new Label
            {
                Text = "No duties data found for selected date",
                Padding = new Thickness(0, 10, 0, 15),
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = FromResources<string>("RegularFont")
            };
            BindableLayout.SetEmptyView(mainStack, emptyLabel);
            BindableLayout.SetItemTemplate(mainStack, new DataTemplate(LoadDataTemplate));
            dutiesStack.Children.Add(mainStack);

            dutiesGrid.Children.Add(dutiesStack);
            dutiesFrame.Content = dutiesGrid;
            contentStack.Children.Add(dutiesFrame);

            scrollView.Content = contentStack;
            rootStack.Children.Add(scrollView);
            Content = rootStack;
        }

        /// <summary>
        /// An OnPlatform&lt;T&gt; resource is converted to this platform's value. Any other
        /// resource is cast directly, so a value of another type throws.
        /// </summary>
        private static T FromResources<T>(string key)
        {
            // Fonts are OnPlatform<string> resources; their value for this platform is used.
            var value = Application.Current.Resources[key];
            return value is OnPlatform<T> onPlatform ? (T)onPlatform : (T)value;
        }

        /// <summary>
        /// The five strings are assigned in order: default, small, medium, large, extra large. The
        /// result is unboxed as double, so a non-double value throws.
        /// </summary>
        private static double ScreenSize(BindableObject target, BindableProperty property, string defaultSize, string small, string medium, string large, string extraLarge)
        {
            var onScreenSize = new OnScreenSize
            {
                DefaultSize = defaultSize,
                Small = small,
                Medium = medium,
                Large = large,
                ExtraLarge = extraLarge
            };
            return (double)((Xamarin.Forms.Xaml.IMarkupExtension)onScreenSize).ProvideValue(new ValueTargetProvider(target, property));
        }

        /// <summary>
        /// Answers only IProvideValueTarget requests, with itself. Every other service type gets
        /// null.
        /// </summary>
        private class ValueTargetProvider : IServiceProvider, Xamarin.Forms.Xaml.IProvideValueTarget
        {
            public ValueTargetProvider(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(Xamarin.Forms.Xaml.IProvideValueTarget) ? this : null;
            }
        }


        /// <summary>
        /// Each set of Value1 raises PropertyChanged for the name Value1.
        /// </summary>
        private int value;
        public int Value1
        {
            get { return value; }
            set
            {
                this.value = value;
                OnPropertyChanged();
            }
        }
    }
}

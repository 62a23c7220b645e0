/*
 * Builds the leave page in code: a segmented control bound to SelectedIndex, a leave balance card
 * and a hidden my-leaves list, both filled from bound collections with empty-view labels, inside a
 * scroll view above a gradient booking button.
 */
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using Segmented = SegmentedControl.FormsPlugin.Abstractions;

namespace ObreRo.Views
{
    public partial class LeaveManagmentPage : ContentPage
    {
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            SetValue(ViewModelLocator.AutowireViewModelProperty, true);

            var pageStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var scroll = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand };

            mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            segContainer = new StackLayout { Margin = new Thickness(15, 15, 15, 5) };
            SegmentSelection = new Segmented.SegmentedControl { BackgroundColor = Color.FromHex("#4CD2B8") };
            SegmentSelection.SetBinding(Segmented.SegmentedControl.SelectedSegmentProperty, "SelectedIndex");
            SegmentSelection.SetValue(Segmented.SegmentedControl.SelectedTextColorProperty, Color.FromHex("#4CD2B8"));
            SegmentSelection.SetValue(Segmented.SegmentedControl.TintColorProperty, Color.White);
            SegmentSelection.ValueChanged += Handle_ValueChanged;
            SegmentSelection.Children.Add(new Segmented.SegmentedControlOption { Text = "Leave Planner" });
            SegmentSelection.Children.Add(new Segmented.SegmentedControlOption { Text = "My leaves" });
            SegContent = new StackLayout();
            segContainer.Children.Add(SegmentSelection);
            segContainer.Children.Add(SegContent);
            mainStack.Children.Add(segContainer);

            LeavesData = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 10,
                Margin = new Thickness(15, 5, 15, 5),
                Padding = new Thickness(0),
                HasShadow = false,
                BorderColor = Color.LightGray,
                IsClippedToBounds = true
            };
            var leavesBody = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Margin = new Thickness(5, 15, 5, 0)
            };
            var leavesContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0)
            };

            var balanceGrid = new Grid
            {
                Margin = new Thickness(0, 0, 5, 0),
                Padding = new Thickness(0),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) }
                }
            };

            Label CreateHeader(string text, int column, TextAlignment alignment)
            {
                var header = new Label
                {
                    Text = text,
                    TextColor = Color.FromHex("#666666"),
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = alignment
                };
                Grid.SetColumn(header, column);
                header.FontFamily = (string)ProvideMarkupValue(new StaticResourceExtension { Key = "MediumFont" }, header, Label.FontFamilyProperty);
                header.FontSize = (double)ProvideMarkupValue(new OnScreenSize
                {
                    DefaultSize = "16",
                    Small = "14",
                    Medium = "15",
                    Large = "16",
                    ExtraLarge = "17"
                }, header, Label.FontSizeProperty);
                return header;
            }

            balanceGrid.Children.Add(CreateHeader("Balance", 0, TextAlignment.Start));
            balanceGrid.Children.Add(CreateHeader("Used", 1, TextAlignment.End));
            balanceGrid.Children.Add(CreateHeader("Available", 2, TextAlignment.End));
            balanceGrid.Children.Add(CreateHeader("Allowance", 3, TextAlignment.End));
            leavesContent.Children.Add(balanceGrid);

            var line = new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(-20, 15, -20, 0),
                BackgroundColor = Color.LightGray
            };
            Grid.SetRow(line, 1);
            Grid.SetColumnSpan(line, 4);
            leavesContent.Children.Add(line);

            var leaveRecords = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            leaveRecords.SetBinding(BindableLayout.ItemsSourceProperty, "LeaveRecords");
            var noLeavesData = new Label
            {
                Text = "No leaves data found",
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            noLeavesData.FontFamily = (string)ProvideMarkupValue(new StaticResourceExtension { Key = "RegularFont" }, noLeavesData, Label.FontFamilyProperty);
            BindableLayout.SetEmptyView(leaveRecords, noLeavesData);

            var leaveRecordTemplate = new DataTemplate();
            var leaveRecordLoader = new LeaveRecordTemplate
            {
                parentValues = new object[] { leaveRecordTemplate, leaveRecords, leavesContent, leavesBody, LeavesData, mainStack, scroll, pageStack, this },
                root = this
            };
            ((IDataTemplate)leaveRecordTemplate).LoadTemplate = leaveRecordLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(leaveRecords, leaveRecordTemplate);

            leavesContent.Children.Add(leaveRecords);
            leavesBody.Children.Add(leavesContent);
            LeavesData.Content = leavesBody;
            mainStack.Children.Add(LeavesData);

            MyLeavesList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var myLeaves = new StackLayout
            {
                Margin = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            myLeaves.SetBinding(BindableLayout.ItemsSourceProperty, "MyLeaves");
            var noLeavesFound = new Label
            {
                Text = "you have no leaves record yet",
                Padding = new Thickness(0, 10, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            noLeavesFound.FontFamily = (string)ProvideMarkupValue(new StaticResourceExtension { Key = "RegularFont" }, noLeavesFound, Label.FontFamilyProperty);
            var noLeavesFrame = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 5,
                Margin = new Thickness(15, 5, 15, 5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = noLeavesFound
            };
            BindableLayout.SetEmptyView(myLeaves, noLeavesFrame);

            var myLeaveTemplate = new DataTemplate();
            var myLeaveLoader = new MyLeaveTemplate
            {
                parentValues = new object[] { myLeaveTemplate, myLeaves, MyLeavesList, mainStack, scroll, pageStack, this },
                root = this
            };
            ((IDataTemplate)myLeaveTemplate).LoadTemplate = myLeaveLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(myLeaves, myLeaveTemplate);

            MyLeavesList.Children.Add(myLeaves);
            mainStack.Children.Add(MyLeavesList);
            scroll.Content = mainStack;
            pageStack.Children.Add(scroll);

            var bottomFrame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0),
                Margin = new Thickness(30, 10, 30, 0),
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 75,
                BackgroundColor = Color.FromHex("#F9FBFD")
            };
            buttonStack.Children.Add(new Image
            {
                Source = "ButtonShade.png",
                Margin = new Thickness(0, 25, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill
            });

            var bookTimeOffButton = new Button
            {
                Text = "Book time off",
                CornerRadius = 10,
                TextColor = Color.White,
                TextTransform = TextTransform.None,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            bookTimeOffButton.FontFamily = (string)ProvideMarkupValue(new StaticResourceExtension { Key = "RegularFont" }, bookTimeOffButton, Button.FontFamilyProperty);
            bookTimeOffButton.FontSize = (double)ProvideMarkupValue(new OnScreenSize
            {
                DefaultSize = "16",
                Small = "14",
                Medium = "16",
                Large = "18",
                ExtraLarge = "20"
            }, bookTimeOffButton, Button.FontSizeProperty);
            bookTimeOffButton.Command = (ICommand)ProvideMarkupValue(new NavigateToExtension { Name = "AddNewLeavePage" }, bookTimeOffButton, Button.CommandProperty);
            bookTimeOffButton.Margin = new Thickness(0, -80, 0, 0);
            bookTimeOffButton.SetValue(TouchEffect.PressedScaleProperty, 0.97);
            bookTimeOffButton.HeightRequest = 48;

            var shade = new LinearGradientBrush { EndPoint = new Point(1, 0) };
            shade.GradientStops.Add(new GradientStop(Color.FromHex("#18E8E6"), 0.1f));
            shade.GradientStops.Add(new GradientStop(Color.FromHex("#51D0B3"), 1f));
            bookTimeOffButton.Background = shade;

            buttonStack.Children.Add(bookTimeOffButton);
            bottomFrame.Content = buttonStack;
            pageStack.Children.Add(bottomFrame);

            RegisterName(nameScope, "mainStack", mainStack);
            RegisterName(nameScope, "segContainer", segContainer);
            RegisterName(nameScope, "SegmentSelection", SegmentSelection);
            RegisterName(nameScope, "SegContent", SegContent);
            RegisterName(nameScope, "LeavesData", LeavesData);
            RegisterName(nameScope, "MyLeavesList", MyLeavesList);

            Content = pageStack;
        }

        private static void RegisterName(INameScope scope, string name, Element element)
        {
            scope.RegisterName(name, element);
            // An existing StyleId is kept; only an unset one takes the registered name.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        private object ProvideMarkupValue(IMarkupExtension extension, object target, BindableProperty property)
        {
            var services = new XamlServiceProvider();
            // Passing the target and this page as the parent chain lets resource lookups walk from
            // the element up to the page.
            services.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target, this }, property, NameScope.GetNameScope(this)));
            return extension.ProvideValue(services);
        }
    }
}

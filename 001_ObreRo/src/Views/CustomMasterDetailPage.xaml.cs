/*
 * Builds the app's side menu in code and sends an SOS through a three-step HTTP exchange when the
 * SOS tile is tapped. The profile header, quick tiles and menu rows bind to the view model that
 * Prism attaches, and every tap except SOS invokes its OnNavigateCommand with a navigation path or
 * "LOGOUT". The SOS handler first stores the device position in App.DriverLat/App.DriverLng and a
 * fresh App.OBSId. It then posts a header, a line and a status to the OnlineSubmit service, each
 * only after the previous one returned "S". Each accepted post is echoed to the monitoring socket,
 * and the driver sees a toast unless the status post was accepted.
 */
using Prism.Mvvm;
using Prism.Navigation;
using ObreRo.MessageModels;
using ObreRo.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [Obsolete]
    public partial class CustomMasterDetailPage : MasterDetailPage, IMasterDetailPageOptions
    {
        /// <summary>
        /// Profile labels built in InitializeComponent and bound to DriverPin, DriverName and
        /// DriverPhone on the view model.
        /// </summary>
        private Label driverPin;
        private Label driverName;
        private Label driverPhone;
        /// <summary>
        /// Caption of the SOS tile; it is null until InitializeComponent assigns it.
        /// </summary>
        private Label LabelSOS;

        [Obsolete]
        public CustomMasterDetailPage()
        {
            // Calls the class's own InitializeComponent, which builds Master in code, so it must
            // run before LabelSOS is used on the next line.
            InitializeComponent();

            LabelSOS.Text = "SOS";
        }

        // Prism closes the menu after it replaces the Detail page.
        public bool IsPresentedAfterNavigation => false;

        // Host of the SOS OnlineSubmit service (port 7176) and of its monitoring socket (port 1001).
        private static readonly string IP_ADDRESS = Environment.GetEnvironmentVariable("OBRERO_SOS_HOST") ?? "127.0.0.1";
        /// <summary>
        /// The socket shares the HTTP service's host, so one environment variable redirects both.
        /// </summary>
        private static readonly string SOCKET_IP_ADDRESS = IP_ADDRESS;
        /// <summary>
        /// Sent as ManOrderNoIn of the SOS line post.
        /// </summary>
        private const string WIP_SOS = "SOS";

        /// <summary>
        /// Sends one text message to the monitoring socket and prints the service's answer.
        /// </summary>
        private static async Task SendSocketMessage(string message)
        {
            // A new connection is opened for each message and disposed after one reply, so nothing
            // is kept between calls. Exceptions are not caught here; every caller wraps the call
            // in its own try/catch.
            using (var socket = new ClientWebSocket())
            {
                await socket.ConnectAsync(new Uri("ws://" + SOCKET_IP_ADDRESS + ":1001"), CancellationToken.None);
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None);
                var buffer = new byte[4096];
                // Only one ReceiveAsync is made, so at most the first 4096 bytes of the reply,
                // from a single frame, are printed.
                var received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                Console.WriteLine(Encoding.UTF8.GetString(buffer, 0, received.Count));
            }
        }

        /// <summary>
        /// Stores the position in the App statics that the SOS posts read. A null position writes 0
        /// for both values. An exception leaves the earlier values in place.
        /// </summary>
        private static async Task GetCurrentLocation()
        {
            try
            {
                var position = await GetDeviceCurrentLocation.GetDeviceCurrentLocationAsync();
                App.DriverLat = position?.Latitude ?? 0;
                App.DriverLng = position?.Longitude ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Pattern with a literal 'T' and no fraction or offset, used for the header's
        /// CompletionDate. The invariant culture keeps digits and separators the same whatever the
        /// device locale is.
        /// </summary>
        private static string DateTimeStringFormatCSO(DateTime dateTime) => dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Same fields separated by a space, used for the line's StartDate and EndDate.
        /// </summary>
        private static string DateTimeStringFormat(DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Turning on AutowireViewModel lets Prism's ViewModelLocator set the page's
        /// BindingContext, which every binding below relies on. Only Master is assigned here. The
        /// quick-action row is hidden when DriverRole is "1" and shown when it is "2"; any other
        /// value leaves its default visibility. The Forms menu item spans two rows and shares row 2
        /// with QR Code. The Reconciliation and Logout rows pass no visibility binding, so they
        /// stay visible. GetResource needs Application.Current and its resources to be loaded
        /// before this runs.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);

            var pageBackground = Color.FromHex("#F9FBFD");
            var darkText = Color.FromHex("#010101");

            driverPin = new Label
            {
                TextColor = darkText,
                FontSize = 14,
                FontFamily = GetResource<string>("RegularFont")
            };
            driverPin.SetBinding(Label.TextProperty, "DriverPin");

            driverName = new Label
            {
                TextColor = darkText,
                FontSize = 18,
                FontFamily = GetResource<string>("MediumFont")
            };
            driverName.SetBinding(Label.TextProperty, "DriverName");

            driverPhone = new Label
            {
                TextColor = Color.FromHex("#B1B1B1"),
                FontSize = 14,
                FontFamily = GetResource<string>("RegularFont")
            };
            driverPhone.SetBinding(Label.TextProperty, "DriverPhone");

            var driverInfo = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0),
                Children = { driverPin, driverName, driverPhone }
            };
            Grid.SetColumn(driverInfo, 0);

            var driverPicture = new Image
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 100,
                HeightRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            driverPicture.SetBinding(Image.SourceProperty, "DriverPic");

            var pictureFrame = new Frame
            {
                HasShadow = false,
                IsClippedToBounds = true,
                WidthRequest = 100,
                CornerRadius = 50,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Content = driverPicture
            };
            Grid.SetColumn(pictureFrame, 1);

            var profileGrid = new Grid
            {
                BackgroundColor = pageBackground,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 100 }
                },
                Children = { driverInfo, pictureFrame }
            };

            LabelSOS = new Label
            {
                TextColor = Color.White,
                Margin = new Thickness(0),
                Text = "SOS",
                FontSize = ScreenFontSize(),
                FontFamily = GetResource<string>("MediumFont")
            };

            var sosGradient = new LinearGradientBrush { EndPoint = new Point(1, 0) };
            sosGradient.GradientStops.Add(new GradientStop { Color = Color.FromHex("#FF7C7C"), Offset = 0.1f });
            sosGradient.GradientStops.Add(new GradientStop { Color = Color.FromHex("#F87777"), Offset = 1f });

            var sosFrame = new Frame
            {
                CornerRadius = 5,
                Padding = new Thickness(0),
                WidthRequest = 80,
                Background = sosGradient,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = { new Image { Source = "sos_ico" }, LabelSOS }
                }
            };
            var sosTap = new TapGestureRecognizer();
            sosTap.Tapped += TapGestureRecognizerSOS_Tapped;
            sosFrame.GestureRecognizers.Add(sosTap);

            var quickActions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 80,
                Children =
                {
                    sosFrame,
                    CreateQuickTile("message_ico", "Messages", "NavigationPage/TabbedPage1"),
                    CreateQuickTile("question_circle_ico", "Forms", "NavigationPage/SurveyPage")
                }
            };
            Grid.SetColumnSpan(quickActions, 2);
            Grid.SetRow(quickActions, 0);
            Grid.SetColumn(quickActions, 0);

            var hideForRole = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("DriverRole"), Value = "1" };
            hideForRole.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            quickActions.Triggers.Add(hideForRole);

            var showForRole = new DataTrigger(typeof(StackLayout)) { Binding = new Binding("DriverRole"), Value = "2" };
            showForRole.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            quickActions.Triggers.Add(showForRole);

            var menuGrid = new Grid
            {
                Margin = new Thickness(20, -20, 0, 0),
                RowSpacing = 15,
                ColumnSpacing = 15,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 13 },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            for (int i = 0; i < 7; i++)
            {
                menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            menuGrid.Children.Add(quickActions);
            menuGrid.Children.Add(CreateMenuItem(1, "homeIcon", "Home", "NavigationPage/MyTabbedPage", "ShowHome"));
            var surveyItem = CreateMenuItem(2, "sideMenuSurvey", "Forms", "NavigationPage/SurveyPage", "ShowSurvey");
            Grid.SetRowSpan(surveyItem, 2);
            menuGrid.Children.Add(surveyItem);
            menuGrid.Children.Add(CreateMenuItem(2, "qrcodeIcon", "QR Code", "NavigationPage/QRCodePage", "ShowQRCode"));
            menuGrid.Children.Add(CreateMenuItem(3, "fuelIcon", "Fuel", "NavigationPage/FuelListPage", "ShowFule"));
            menuGrid.Children.Add(CreateMenuItem(4, "sideMenuSurvey", "Reconciliation", "NavigationPage/AidReconciliationPage", null));
            menuGrid.Children.Add(CreateMenuItem(5, "logoutIcon", "Logout", "LOGOUT", null));

            var menuContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { menuGrid }
            };
            Grid.SetRow(menuContainer, 1);

            var headerGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = 150 } },
                BackgroundColor = pageBackground,
                Margin = new Thickness(0, 10, 10, 10),
                Children = { profileGrid, menuContainer }
            };

            var versionLabel = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, -10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("VersionLabelStyle"),
                Padding = new Thickness(50, 0, 50, 10),
                FontFamily = GetResource<string>("RegularFont")
            };
            versionLabel.SetBinding(Label.TextProperty, "VersionStr");

            Master = new ContentPage
            {
                Title = " ",
                IconImageSource = "menu_ico.png",
                BackgroundColor = pageBackground,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { headerGrid, versionLabel }
                }
            };
        }

        /// <summary>
        /// Builds an 80-wide grey tile whose tap runs OnNavigateCommand with commandParameter, for
        /// example "NavigationPage/SurveyPage" for Forms.
        /// </summary>
        private Frame CreateQuickTile(string icon, string text, string commandParameter)
        {
            var tile = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#F3F3F3"),
                WidthRequest = 80,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        new Image { Source = icon },
                        new Label
                        {
                            Margin = new Thickness(0),
                            Text = text,
                            FontSize = ScreenFontSize(),
                            FontFamily = GetResource<string>("MediumFont")
                        }
                    }
                }
            };

            // The command binding resolves through the BindingContext the tile inherits from the
            // page, so it has no target until the view model is attached.
            var tap = new TapGestureRecognizer { CommandParameter = commandParameter };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "OnNavigateCommand");
            tile.GestureRecognizers.Add(tap);

            return tile;
        }

        /// <summary>
        /// Places one menu row at the given grid row across both columns. When visibleBinding is
        /// null, no IsVisible binding is set and the row stays visible.
        /// </summary>
        private StackLayout CreateMenuItem(int row, string icon, string text, string commandParameter, string visibleBinding)
        {
            var item = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 35
            };
            Grid.SetColumnSpan(item, 2);
            Grid.SetRow(item, row);
            if (visibleBinding != null)
            {
                item.SetBinding(VisualElement.IsVisibleProperty, visibleBinding);
            }

            item.Children.Add(new Image { Source = icon, Aspect = Aspect.AspectFit });

            var label = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(8, 0, 0, 0),
                Style = GetResource<Style>("MenuLabelStyle"),
                Text = text,
                TextColor = Color.FromHex("#010101"),
                FontSize = 15,
                FontFamily = GetResource<string>("RegularFont")
            };

            // The tap is attached to the label only, so tapping the icon does not navigate.
            var tap = new TapGestureRecognizer { CommandParameter = commandParameter };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "OnNavigateCommand");
            label.GestureRecognizers.Add(tap);

            item.Children.Add(label);
            return item;
        }

        /// <summary>
        /// OnScreenSize picks one of the string sizes by the device's screen-size category. Phones
        /// of the Medium category get 11, for example. The provided value is unboxed as a double.
        /// </summary>
        private static double ScreenFontSize()
        {
            var size = new OnScreenSize
            {
                DefaultSize = "9",
                Small = "9",
                Medium = "11",
                Large = "13",
                ExtraLarge = "15"
            };
            return (double)((IMarkupExtension)size).ProvideValue(null);
        }

        /// <summary>
        /// Reads a resource from the application dictionary by key; the dictionary indexer throws
        /// KeyNotFoundException when the key is absent.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            // Fonts are OnPlatform<string> resources; their value for this platform is used.
            var value = Application.Current.Resources[key];
            // OnPlatform<T> converts implicitly to its value for the running platform. Any other
            // resource is cast directly, which throws InvalidCastException if its type is not T.
            return value is OnPlatform<T> onPlatform ? (T)onPlatform : (T)value;
        }

        /// <summary>
        /// Runs the full SOS exchange on the UI thread as an async void handler. Every step is
        /// wrapped in try/catch that logs to the console, so no exception leaves the handler, and
        /// the loading dialog is always hidden at the end.
        /// </summary>
        private async void TapGestureRecognizerSOS_Tapped(object sender, EventArgs e)
        {
            App.UserDialog.ShowLoading("");
            
            // Yields for 100 ms before the location lookup starts.
            await Task.Delay(100);

            // Awaited first, so the header and status posts carry this lookup's coordinates.
            await GetCurrentLocation();
            // Set once the service accepts the SOS status; otherwise the driver is told it failed.
            bool sosSent = false;
            try
            {
                Guid obsId;
                // This random Guid is used only as the argument to GetSequence when the line's
                // query number is built.
                obsId = Guid.NewGuid();

                PostHeaderMessage headerModel = new PostHeaderMessage();
                HeaderResult resultheader = new HeaderResult();
                SequenceGuidProvider sequenceGuidProvider = new SequenceGuidProvider();

                List<PostHeaderMessage> listpostheader = new List<PostHeaderMessage>();

                // The same App.OBSId is put into the header, line and status posts.
                App.OBSId = sequenceGuidProvider.NewGuid().ToString();
                headerModel.ObsId = App.OBSId;
                headerModel.BranchCode = "002";
                headerModel.DriverPin = App.UserName;
                // Uses local device time, not UTC.
                headerModel.CompletionDate = DateTimeStringFormatCSO(DateTime.Now).ToString();
                headerModel.Latitude = App.DriverLat;
                headerModel.Longitude = App.DriverLng;
                headerModel.JobId = "SOS";
                headerModel.JobStatus = "A";

                listpostheader.Add(headerModel);

                // The service wrapper carries apiname and a single InputParams object, so only the
                // list's one element is sent.
                PostHeaderMessageModel headerMessageModel = new PostHeaderMessageModel();

                headerMessageModel.apiname = "OnlineSubmit_PostHeader";
                headerMessageModel.InputParams = listpostheader[0];

                string postHeaderMessage = JSONSerialization.Serialize(headerMessageModel);

                // A new request object is created for each post, because each HttpWebRequest is
                // sent only once.
                var request = WebRequest.Create("http://" + IP_ADDRESS + ":7176/api/OnlineSubmitController/OnlineSubmit_PostHeader");
                request.ContentType = "application/json";
                request.Method = "POST";

                try
                {
                    // The body is written and the stream closed before GetResponseAsync, so the
                    // request is complete when the response is awaited.
                    using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
                    {
                        streamWriter.Write(postHeaderMessage);
                        streamWriter.Flush();
                        streamWriter.Close();
                        // HttpWebRequest throws WebException on a non-success status code. That
                        // exception is caught at 625, and sosSent stays false.
                        var httpResponse = (HttpWebResponse)await request.GetResponseAsync();
                        try
                        {
                            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                resultheader = JSONSerialization.Deserialize<HeaderResult>(result);

                                // Only the first result is read; an empty Results list throws and
                                // is logged at 615.
                                var header = resultheader.Results[0];

                                // Any ReturnStatus other than "S" ends the chain here without a
                                // line or status post.
                                if (header.ReturnStatus == "S")
                                {
                                    try
                                    {
                                        PostHeaderApiInfoMessage postApiInfo = new PostHeaderApiInfoMessage();
                                        postApiInfo.ApiName = "OnlineSubmit_PostHeader";
                                        postApiInfo.InputParams = headerModel;
                                        postApiInfo.RawJson = headerMessageModel;
                                        postApiInfo.OutputParams = resultheader;

                                        FactoryMessageModel<PostHeaderApiInfoMessage> socketApiModel = new FactoryMessageModel<PostHeaderApiInfoMessage>();
                                        // The socket messages use ActionType 3, 4 and 5 for
                                        // header, line and status, in that order.
                                        socketApiModel.ActionType = 3;
                                        socketApiModel.MessageRawJson = JSONSerialization.Serialize(postApiInfo);

                                        string socketApiMessage = JSONSerialization.Serialize(socketApiModel);

                                        // This failure is caught just below, so a socket error
                                        // does not stop the line post.
                                        await SendSocketMessage(socketApiMessage);
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex);
                                    }

                                    try
                                    {
                                        Guid obsIdLine;

                                        List<PostLineMessage> listpostline = new List<PostLineMessage>();
                                        PostLineMessage lineModel = new PostLineMessage();
                                        PostLineResult lineResult = new PostLineResult();
                                        PostLineMessageModel lineMessageModel = new PostLineMessageModel();

                                        SequenceGuidProvider sequenceGuidProviderLine = new SequenceGuidProvider();

                                        obsIdLine = sequenceGuidProviderLine.NewGuid();

                                        lineModel.ObsId = App.OBSId;
                                        // Built as branch-user-(sequence + 1). With BranchCode
                                        // "002", user "u1" and GetSequence returning 4, the result
                                        // is "002-u1-5".
                                        lineModel.HhtQueryNo = headerModel.BranchCode + "-" + App.UserName + "-" + (sequenceGuidProviderLine.GetSequence(obsId) + 1);
                                        // StartDate and EndDate take two separate readings of the
                                        // clock a moment apart.
                                        lineModel.StartDate = DateTimeStringFormat(DateTime.Now).ToString();
                                        lineModel.EndDate = DateTimeStringFormat(DateTime.Now).ToString();
                                        lineModel.WfStatus = "Submitted";
                                        lineModel.ManOrderNoIn = WIP_SOS;

                                        listpostline.Add(lineModel);

                                        lineMessageModel.apiname = "OnlineSubmit_PostLine";
                                        lineMessageModel.InputParams = listpostline[0];

                                        string postLineMessage = JSONSerialization.Serialize(lineMessageModel);

                                        var lineRequest = WebRequest.Create("http://" + IP_ADDRESS + ":7176/api/OnlineSubmitController/OnlineSubmit_PostLine");
                                        lineRequest.ContentType = "application/json";
                                        lineRequest.Method = "POST";

                                        using (var lineStreamWriter = new StreamWriter(await lineRequest.GetRequestStreamAsync()))
                                        {
                                            lineStreamWriter.Write(postLineMessage);
                                            lineStreamWriter.Flush();
                                            lineStreamWriter.Close();
                                            var lineHttpResponse = (HttpWebResponse)await lineRequest.GetResponseAsync();
                                            try
                                            {
                                                using (var lineStreamReader = new StreamReader(lineHttpResponse.GetResponseStream()))
                                                {
                                                    var lineResponse = lineStreamReader.ReadToEnd();
                                                    lineResult = JSONSerialization.Deserialize<PostLineResult>(lineResponse);

                                                    var line = lineResult.Results[0];

                                                    // As with the header, only "S" lets the status post
                                                    // go ahead.
                                                    if (line.ReturnStatus == "S")
                                                    {
                                                        try
                                                        {
                                                            PostLineApiInfoMessage postApiLineInfo = new PostLineApiInfoMessage();
                                                            postApiLineInfo.ApiName = "OnlineSubmit_PostLine";
                                                            postApiLineInfo.InputParams = lineModel;
                                                            postApiLineInfo.RawJson = lineMessageModel;
                                                            postApiLineInfo.OutputParams = lineResult;

                                                            FactoryMessageModel<PostLineApiInfoMessage> socketApiLineModel = new FactoryMessageModel<PostLineApiInfoMessage>();
                                                            socketApiLineModel.ActionType = 4;
                                                            socketApiLineModel.MessageRawJson = JSONSerialization.Serialize(postApiLineInfo);
                                                            string socketApiLineMessage = JSONSerialization.Serialize(socketApiLineModel);

                                                            // Socket errors are logged just below and do not
                                                            // block the status post.
                                                            await SendSocketMessage(socketApiLineMessage);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Console.WriteLine(ex);
                                                        }

                                                        Guid obsIdStatus;
                                                        PostStatusMessage statusModel = new PostStatusMessage();
                                                        PostStatusResult statusResult = new PostStatusResult();

                                                        List<PostStatusMessage> listpoststatus = new List<PostStatusMessage>();
                                                        PostStatusMessageModel statusMessageModel = new PostStatusMessageModel();

                                                        SequenceGuidProvider sequenceGuidProviderStatus = new SequenceGuidProvider();

                                                        obsIdStatus = sequenceGuidProviderStatus.NewGuid();

                                                        statusModel.ObsId = App.OBSId;
                                                        // The status refers to the query number the service
                                                        // returned (HhtQueryNoOut), not the one built
                                                        // locally for the line.
                                                        statusModel.HhtQueryNoIn = line.HhtQueryNoOut;
                                                        statusModel.ModeofQuery = "SOS";
                                                        statusModel.Longitude = App.DriverLng;
                                                        statusModel.Latitude = App.DriverLat;

                                                        listpoststatus.Add(statusModel);

                                                        statusMessageModel.apiname = "OnlineSubmit_PostStatus";
                                                        statusMessageModel.InputParams = listpoststatus[0];

                                                        string postStatusMessage = JSONSerialization.Serialize(statusMessageModel);

                                                        var statusRequest = WebRequest.Create("http://" + IP_ADDRESS + ":7176/api/OnlineSubmitController/OnlineSubmit_PostStatus");
                                                        statusRequest.ContentType = "application/json";
                                                        statusRequest.Method = "POST";

                                                        using (var statusStreamWriter = new StreamWriter(await statusRequest.GetRequestStreamAsync()))
                                                        {
                                                            statusStreamWriter.Write(postStatusMessage);
                                                            statusStreamWriter.Flush();
                                                            statusStreamWriter.Close();
                                                            var statusHttpResponse = (HttpWebResponse)await statusRequest.GetResponseAsync();
                                                            try
                                                            {
                                                                using (var statusStreamReader = new StreamReader(statusHttpResponse.GetResponseStream()))
                                                                {
                                                                    var statusResponse = statusStreamReader.ReadToEnd();
                                                                    statusResult = JSONSerialization.Deserialize<PostStatusResult>(statusResponse);

                                                                    var status = statusResult.Results[0];

                                                                    if (status.ReturnStatus == "S")
                                                                    {
                                                                        // Set before the socket echo, so a socket failure
                                                                        // after an accepted status still counts as sent.
                                                                        sosSent = true;
                                                                        try
                                                                        {
                                                                            PostStatusApiInfoMessage postApiStatusInfo = new PostStatusApiInfoMessage();
                                                                            postApiStatusInfo.ApiName = "OnlineSubmit_PostStatus";
                                                                            postApiStatusInfo.InputParams = statusModel;
                                                                            postApiStatusInfo.RawJson = statusMessageModel;
                                                                            postApiStatusInfo.OutputParams = statusResult;

                                                                            FactoryMessageModel<PostStatusApiInfoMessage> socketApiStatusModel = new FactoryMessageModel<PostStatusApiInfoMessage>();
                                                                            socketApiStatusModel.ActionType = 5;
                                                                            socketApiStatusModel.MessageRawJson = JSONSerialization.Serialize(postApiStatusInfo);
                                                                            string socketApiStatusMessage = JSONSerialization.Serialize(socketApiStatusModel);

                                                                            await SendSocketMessage(socketApiStatusMessage);
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            Console.WriteLine(ex);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Console.WriteLine(ex);
                                                            }
                                                            finally
                                                            {
                                                                // Each response is disposed in its finally block,
                                                                // even when reading or parsing it throws.
                                                                if (statusHttpResponse != null) ((IDisposable)statusHttpResponse).Dispose();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(ex);
                                            }
                                            finally
                                            {
                                                if (lineHttpResponse != null) ((IDisposable)lineHttpResponse).Dispose();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                        finally
                        {
                            if (httpResponse != null) ((IDisposable)httpResponse).Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // The loading shown when the tile was tapped closes once the posts are done.
            App.UserDialog.HideLoading();
            // A toast is shown only on failure; a successful SOS shows no message.
            if (!sosSent) ToastUtil.Show("Unable to send the SOS. Please try again");
        }
    }
}

/*
 * Builds the main tab bar, picking its tabs from a stored context preference and the first stored
 * driver record's role, then selects the starting tab given to the constructor. It also listens
 * for a message from the duties summary page that switches to the second tab.
 */
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTabbedPage : TabbedPage
    {
        public MyTabbedPage() : this(0) { }

        public MyTabbedPage(int currentPage = 0)
        {
            InitializeComponent();
            MessagingCenter.Unsubscribe<DutiesSummaryPage>(this, "TabSelectionMessage");
            MessagingCenter.Subscribe<DutiesSummaryPage>(this, "TabSelectionMessage", sender =>
            {
                // Runs the switch on the main thread, since CurrentPage is UI state and the
                // sender's thread is unknown here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentPage = Children[1];
                });
            });
            // Null when no driver record is stored, which leads to the three-tab layout.
            var userInfoData = DbManager.Instance.FirstOrDefault<DratabexDriver>();

            // The "S" context overrides any driver role and shows only the dashboard.
            if (Preferences.Get("ContextName", "") == "S")
            {
                Children.Add(new DashboardPageView());
                Children[0].Icon = "home_icon.png";
            }
            else if (userInfoData != null && userInfoData.DriverRole == 1)
            {
                Children.Add(new DutiesSummaryPage());
                Children[0].Icon = "home_icon.png";
                Children.Add(new MyDutiesPage());
                Children[1].Icon = "duty.png";
            }
            else
            {
                Children.Add(new DashboardPageView());
                Children[0].Icon = "home_icon.png";
                Children.Add(new MyDutiesPage());
                Children.Add(new SearchRoutePage());
                Children[1].Icon = "duty.png";
                Children[2].Icon = "searchTab.png";
            }

            // currentPage must index an added tab: only 0 in the "S" context, 0–1 for role 1, 0–2
            // otherwise; any other value throws ArgumentOutOfRangeException.
            CurrentPage = Children[currentPage];

            Title = " ";
            // Attached after the initial selection, so that selection does not fire this handler.
            this.CurrentPageChanged += (sender, e) =>
            {
                var iLivePage = (this.Children.IndexOf(this.CurrentPage));
                if (iLivePage == 0)
                {
                    Title = " ";
                }
                else
                {
                    Title = " ";
                }
            };
        }
    }
}

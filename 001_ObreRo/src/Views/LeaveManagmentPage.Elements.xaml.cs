using Acr.UserDialogs;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Xamarin.CommunityToolkit.UI.Views.Options;
using ObreRo.ViewModels;
namespace ObreRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeaveManagmentPage : ContentPage
    {
        // The elements that the hand-written InitializeComponent (LeaveManagmentPage.Layout.xaml.cs) builds and names.
        private StackLayout mainStack;
        private StackLayout segContainer;
        private StackLayout SegContent;
        private SegmentedControl.FormsPlugin.Abstractions.SegmentedControl SegmentSelection;
        private Frame LeavesData;
        private StackLayout MyLeavesList;

        // Row templates (bodies in LeaveManagmentPage.LeaveRecordTemplate.xaml.cs and LeaveManagmentPage.cs); InitializeComponent hands them their parents.
        private sealed partial class LeaveRecordTemplate
        {
            /// <summary>
            /// InitializeComponent sets these before the template builds rows. root is the page
            /// that owns the template.
            /// </summary>
            internal object[] parentValues;
            internal LeaveManagmentPage root;
        }

        private sealed partial class MyLeaveTemplate
        {
            /// <summary>
            /// This is the same pair as in LeaveRecordTemplate, and it is set the same way.
            /// </summary>
            internal object[] parentValues;
            internal LeaveManagmentPage root;
        }
    }
}

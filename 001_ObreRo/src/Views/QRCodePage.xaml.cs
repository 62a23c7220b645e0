/*
 * Code-behind that only loads the page's XAML; it sets no binding context itself.
 */
using ObreRo.ViewModels;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
    public partial class QRCodePage : ContentPage
    {
        public QRCodePage()
        {
            InitializeComponent();
        }
    }
}

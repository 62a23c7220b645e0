/*
 * Code-behind for a XAML page compiled at build time, whose constructor builds its markup-defined
 * controls.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
		public HomePage()
		{
			InitializeComponent();
		}

		void RefreshView_Refreshing(object sender, EventArgs e)
		{

		}
	}
}

/*
 * Contact page bound to a MyDataViewModel that shows the navigation bar except on Windows Phone
 * and, on Android only, sets the model's IsRefreshing to false whenever the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie
{	
	public partial class MyDataContactView : xframe.View.ContentPageBase
	{
		public MyDataContactView ()
		{
			InitializeComponent ();

			Device.OnPlatform (
				iOS: () => {
					NavigationPage.SetHasNavigationBar (this, true);
				},
				Android: () => {
					NavigationPage.SetHasNavigationBar (this, true);
				},
				WinPhone: () => {
					NavigationPage.SetHasNavigationBar (this, false);
				}
			);	
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			if (Device.OS == TargetPlatform.Android) {
				ViewModel.IsRefreshing = false;
			}
		}

		private MyDataViewModel ViewModel
		{
			get { return BindingContext as MyDataViewModel; }
		}
	}
}

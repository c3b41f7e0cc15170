/*
 * Contract data page that takes its MyContractViewModel from whatever BindingContext the parent
 * assigns, and shows the navigation bar on iOS and Android but hides it on Windows Phone.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie
{	
	public partial class MyContractDataView : xframe.View.ContentPageBase
	{
		public MyContractDataView ()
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

			// Only Android clears the refresh flag each time the page appears.
			if (Device.OS == TargetPlatform.Android) {
				ViewModel.IsRefreshing = false;
			}
		}

		private MyContractViewModel ViewModel
		{
			get { return BindingContext as MyContractViewModel; }
		}
	}
}

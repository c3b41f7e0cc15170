/*
 * Address page bound to a MyDataViewModel: it derives its tab icon from the model's asset folder,
 * forwards the Postfach switch to the model and clears the refresh flag on Android when shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Energie;

using xframe.View;
namespace Energie
{	
	public partial class MyDataAddressView : ContentPageBase
	{
	
		public MyDataAddressView()
		{
			InitializeComponent();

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

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// The folder is a plain prefix, so an AssetFolder of Icons/ yields Icons/mail.png.
			Icon = string.Format ("{0}mail.png", ViewModel.AssetFolder);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();

			if (Device.OS == TargetPlatform.Android) {
				ViewModel.IsRefreshing = false;
			}
		}

		private void TogglePostfach(object sender, ToggledEventArgs e)
		{
			ViewModel.IsPostfach = e.Value;
		}

		protected MyDataViewModel ViewModel
		{
			get { return BindingContext as MyDataViewModel; }
		}
	}
}

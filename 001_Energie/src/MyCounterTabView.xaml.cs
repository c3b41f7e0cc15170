/*
 * Tabbed page that creates one MyCounterViewModel and gives that single instance to its meter
 * data, readings and transfer tabs, so a contract chosen in one tab is seen by the others. The
 * navigation bar is hidden only on Windows Phone.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie
{	
	public partial class MyCounterTabView : TabbedPage
	{
		public MyCounterTabView ()
		{
			InitializeComponent ();
			BindingContext = new MyCounterViewModel ();

			Children.Add(new MyCounterDataView { Title = "Zählerdaten", Icon = "counter.png", BindingContext = ViewModel});
			Children.Add(new MyCounterReadingView { Title = "Zählerstände", Icon = "list.png", BindingContext = ViewModel});
			Children.Add(new MyCounterTransferView { Title = "Übermitteln", Icon = "upload.png", BindingContext = ViewModel});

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

			CurrentPageChanged += (sender, e) => {
				// On each tab switch the title becomes Vertrag plus the selected contract's id, or
				// Vertrag with a trailing space when none is selected.
				Title = "Vertrag " + (ViewModel.SelectedContract != null ? ViewModel.SelectedContract.id : "");
			};
		}


		protected MyCounterViewModel ViewModel
		{
			get { 
				if (BindingContext == null) {
					BindingContext = new MyCounterViewModel ();
				} 
				return BindingContext as MyCounterViewModel; 
			}
		}
	}
}

/*
 * Tabbed page that creates one MyContractViewModel and hands that same instance to its data,
 * status and consumption tabs, so all three bind to shared state. The navigation bar is hidden
 * only on Windows Phone, and the page title follows the selected tab.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie
{	
	public partial class MyContractTabView : TabbedPage
	{
		public MyContractTabView ()
		{
			InitializeComponent ();

			BindingContext = new MyContractViewModel ();
			Children.Add(new MyContractDataView { Title = "Vertragsdaten", Icon = "mail.png", BindingContext = ViewModel});
			Children.Add(new MyContractStatusView { Title = "Vertragsstatus", Icon = "info.png", BindingContext = ViewModel});
			Children.Add(new MyContractConsumptionView { Title = "Verbrauchsübersicht", Icon = "pie.png", BindingContext = ViewModel});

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

			// Copies the active tab's title, so selecting the second tab shows Vertragsstatus.
			CurrentPageChanged += (object sender, EventArgs e) => { Title = CurrentPage.Title; };
		}

		protected MyContractViewModel ViewModel {
			get { 
				if (BindingContext == null) {
					BindingContext = new MyContractViewModel ();
				}
				return BindingContext as MyContractViewModel;
			}
		}
	}
}

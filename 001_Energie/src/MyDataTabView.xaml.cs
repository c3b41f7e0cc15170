using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie
{
	/// <summary>
	/// Zeigt neben persönlichen Daten des Vereinsmitglieds auch dessen
	/// Adresse, Kontaktdaten und Bankdaten an.
	/// </summary>
	public partial class MyDataTabView : TabbedPage
	{
		/// <summary>
		/// Zeigt neben persönlichen Daten des Vereinsmitglieds auch dessen
		/// Adresse, Kontaktdaten und Bankdaten an.
		/// </summary>
		public MyDataTabView ()
		{
			InitializeComponent ();

			// display tab page for my address
			Children.Add (new MyDataAddressView { Title = "Rechnungsadresse", BindingContext = ViewModel});

			// display tab page for my contact information
			Children.Add (new MyDataContactView { Title = "Kontaktdaten", Icon = "call.png", BindingContext = ViewModel});

			// display tab page for my bank account
			Children.Add (new MyDataAccountView { Title = "Bankdaten", Icon = "euro.png", BindingContext = ViewModel });

			// Only WinPhone hides the navigation bar.
			Device.OnPlatform(
					iOS: () =>  NavigationPage.SetHasNavigationBar(this, true),
					WinPhone: () =>  NavigationPage.SetHasNavigationBar(this, false), 
					Android: () =>  NavigationPage.SetHasNavigationBar(this, true) 
			);

			// On every tab switch, the page title follows the selected tab and all editing flags
			// are reset, so no tab is left in edit mode.
			CurrentPageChanged += (sender, e) => 
			{
				Title = this.CurrentPage.Title ;
				ViewModel.IsEditingAddress	= false;
				ViewModel.IsEditingFestnetz	= false;
				ViewModel.IsEditingMobil	= false;
				ViewModel.IsEditingEMail	= false;
				ViewModel.IsEditingFax		= false;
				ViewModel.IsEditingAccount	= false;
			};
		}

		/// <summary>
		/// Liefert das ViewModel.
		/// </summary>
		protected MyDataViewModel ViewModel
		{
			get
			{
				// The first access creates the model, so all three tabs added in the constructor
				// get this same instance.
				if (BindingContext == null) 
				{
					BindingContext = new MyDataViewModel ();
				}
				return BindingContext as MyDataViewModel;
			}
		}
	}
}

/*
 * Sets up the contact request page and binds it to a ContactViewModel that is created on first
 * access. It shows the navigation bar on Android and iOS and hides it on Windows Phone. On Android
 * it also clears the view model's refresh flag each time the page appears.
 */
namespace Energie
{
    using Model;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using xframe.View;

    public partial class ContactView 
    {
        public ContactView()
        {
            this.InitializeComponent();

            // Reading ViewModel creates a new ContactViewModel when XAML has not set a context,
            // and the result is then assigned back as the binding context.
            this.BindingContext = this.ViewModel;

            Device.OnPlatform(
                Android: () => { NavigationPage.SetHasNavigationBar(this, true); },
                iOS: () => { NavigationPage.SetHasNavigationBar(this, true); },
                WinPhone: () => { NavigationPage.SetHasNavigationBar(this, false); });
        }

        #region Properties

        protected ContactViewModel ViewModel
        {
            get
            {
                // A view model is created lazily on the first read only; later reads return the
                // existing context through an as-cast.
                if (this.BindingContext == null)
                {
                    this.BindingContext = new ContactViewModel();
                }
                return this.BindingContext as ContactViewModel;
            }
        }

        #endregion

        #region Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only Android resets IsRefreshing on appearance, so a refresh indicator left running
            // is stopped there; other platforms keep the flag as it was.
            if (Device.OS == TargetPlatform.Android)
            {
                this.ViewModel.IsRefreshing = false;
            }
        }

        #endregion
    }
}

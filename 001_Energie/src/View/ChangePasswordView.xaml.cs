using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie.View
{
    /// <summary>
    /// Change password view.
    /// </summary>
    public partial class ChangePasswordView : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Energie.View.ChangePasswordView"/> class.
        /// </summary>
        public ChangePasswordView ()
        {

            this.InitializeComponent();


            // Only the current platform's action runs, so iOS and Android show the navigation bar
            // and Windows Phone hides it.
            Device.OnPlatform(
                iOS: () =>
                {
                    NavigationPage.SetHasNavigationBar(this, true);
                },
                Android: () =>
                {
                    NavigationPage.SetHasNavigationBar(this, true);
                },
                WinPhone: ()=> {
                    NavigationPage.SetHasNavigationBar(this, false);
                }
            );


        }

        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only Android clears IsRefreshing on each appearance; other platforms keep the
            // current value. The view model must already be bound here.
            if (Device.OS == TargetPlatform.Android)
            {
                ViewModel.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        private ChangePasswordViewModel ViewModel
        {
            // Null when BindingContext is not a ChangePasswordViewModel.
            get { return BindingContext as ChangePasswordViewModel; }
        }



    }
}

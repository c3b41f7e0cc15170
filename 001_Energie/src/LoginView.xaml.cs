/*
 * Code-behind for the login page: it sets navigation bar visibility per platform, writes the two
 * switch toggles into the bound LoginViewModel, and on Android clears IsRefreshing each time the
 * page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xframe.Navigation;

namespace Energie {
    [RegisterViewModel(typeof(LoginViewModel))]
    public partial class LoginView : ContentPage {
        public LoginView () {
            InitializeComponent ();
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            // Device.OnPlatform runs only the delegate for the current platform, so the bar is
            // shown on iOS and Android and hidden on Windows Phone.
            Device.OnPlatform (
                iOS: () => NavigationPage.SetHasNavigationBar (this, true),
                Android: () => NavigationPage.SetHasNavigationBar (this, true),
                WinPhone: () => NavigationPage.SetHasNavigationBar (this, false));
#pragma warning restore CS0618 // Typ oder Element ist veraltet
        }

        void Handle_ShowPassword (object sender, Xamarin.Forms.ToggledEventArgs e) {
            this.ViewModel.ShowPassword = e.Value;
        }

        void Handle_SavePassword (object sender, Xamarin.Forms.ToggledEventArgs e) {
            this.ViewModel.SavePassword = e.Value;
        }

        protected override void OnAppearing () {
            base.OnAppearing ();

            // Only Android resets the refresh flag whenever the page becomes visible.
            if (Device.OS == TargetPlatform.Android) {
                ViewModel.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Cast of BindingContext, so it is null when the context is not a LoginViewModel.
        /// </summary>
        LoginViewModel ViewModel {
            get { return BindingContext as LoginViewModel; }
        }
    }
}

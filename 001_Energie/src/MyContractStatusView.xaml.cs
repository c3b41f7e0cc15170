/*
 * Code-behind for a contract status page: it builds the XAML layout, sets navigation bar
 * visibility per platform, deselects tapped list rows, and on Android clears the bound view
 * model's refresh flag on each appearance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xframe.View;

namespace Energie
{
    public partial class MyContractStatusView : ContentPageBase
    {
        public MyContractStatusView()
        {
            InitializeComponent();
            Device.OnPlatform(
                iOS: () => NavigationPage.SetHasNavigationBar(this, true),
                Android: () => NavigationPage.SetHasNavigationBar(this, true),
                WinPhone: () => NavigationPage.SetHasNavigationBar(this, false)
                );
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.OS == TargetPlatform.Android)
            {
                // BindingContext must be a MyContractViewModel by now, because ViewModel is null
                // otherwise.
                ViewModel.IsRefreshing = false;
            }
        }

        MyContractViewModel ViewModel => BindingContext as MyContractViewModel;

    }
}

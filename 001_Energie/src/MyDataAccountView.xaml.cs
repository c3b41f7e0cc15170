/*
 * Code-behind for an account data page: it builds the XAML layout, sets navigation bar visibility
 * per platform, copies a switch's state into the bound MyDataViewModel, and on Android clears its
 * refresh flag on each appearance.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using xframe.View;

namespace Energie
{
    public partial class MyDataAccountView : ContentPageBase
    {        
        public MyDataAccountView()
        {
            InitializeComponent();
            Device.OnPlatform(
                iOS: () => NavigationPage.SetHasNavigationBar(this, true),
                Android: () => NavigationPage.SetHasNavigationBar(this, true),
                WinPhone: () => NavigationPage.SetHasNavigationBar(this, false)
                );
        }

        void ToggleEinzugsermaechtigung(object sender, ToggledEventArgs e)
        {
            // The switch state reaches the view model only through this handler; e.Value is the
            // new on/off state.
            ViewModel.HasEinzugsermaechtigung = e.Value;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.OS == TargetPlatform.Android)
            {
                // BindingContext must be a MyDataViewModel here, because ViewModel is null
                // otherwise.
                ViewModel.IsRefreshing = false;
            }
        }

        protected MyDataViewModel ViewModel => BindingContext as MyDataViewModel;

        void OnDatePicked(Object sender, EventArgs e)
        {
            datePicker.Focus();
        }


    }
}

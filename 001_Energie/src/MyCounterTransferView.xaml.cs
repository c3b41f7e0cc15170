/*
 * Code-behind for a counter transfer page: it builds the XAML layout, sets navigation bar
 * visibility per platform, and on each appearance resets the Android refresh flag and focuses the
 * xZaehlerstand input.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Energie
{
    public partial class MyCounterTransferView : ContentPage
    {
        public MyCounterTransferView()
        {
            InitializeComponent();

            Device.OnPlatform(
                iOS: () => NavigationPage.SetHasNavigationBar(this, true),
                Android: () => NavigationPage.SetHasNavigationBar(this, true),
                WinPhone: () => NavigationPage.SetHasNavigationBar(this, false)
                );
        }

        void OnDatePicked(Object sender, EventArgs e)
        {
            // Calling Focus on a DatePicker opens its picker dialog.
            datePicker.Focus();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On Android, reset the refresh flag whenever the page reappears; skipped if
            // BindingContext isn't a MyCounterViewModel.
            if (Device.OS == TargetPlatform.Android && ViewModel != null)
            {
                ViewModel.IsRefreshing = false;
            }

            // This runs on every appearance, so the input regains focus when the user returns to
            // the page; other platforms get no call.
            Device.OnPlatform(Android: () => xZaehlerstand.Focus(), iOS: () => xZaehlerstand.Focus());
        }

        MyCounterViewModel ViewModel => BindingContext as MyCounterViewModel;
    }
}

/*
 * Code-behind of the counter data page, which lists the channels of the selected counter in
 * kanalLayout. Whenever a MyCounterViewModel becomes the binding context, the page subscribes to
 * its SelectedContractChanged event and rebuilds the list, and every later event triggers the same
 * rebuild.
 */
using System;

using xframe;
using xframe.View;
using Xamarin.Forms;

namespace Energie
{
    public partial class MyCounterDataView : ContentPageBase
    {
        public MyCounterDataView()
        {
            InitializeComponent();

            Device.OnPlatform(iOS: () =>
            {
                NavigationPage.SetHasNavigationBar(this, true);
            },
            Android: () =>
            {
                NavigationPage.SetHasNavigationBar(this, true);
            },
            WinPhone: () =>
            {
                NavigationPage.SetHasNavigationBar(this, false);
            },
            Default: null);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = this.BindingContext as MyCounterViewModel;
            if (vm != null)
            {
                // Subscribed on each assignment of a MyCounterViewModel, so later contract changes
                // rebuild the channel list.
                vm.SelectedContractChanged += OnSelectedContractChanged;

                this.SetupKanalStackLayout();
            }
        }

        private void OnSelectedContractChanged(object sender, EventArgs e)
        {
            this.SetupKanalStackLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.OS == TargetPlatform.Android)
            {
                ViewModel.IsRefreshing = false;
            }
        }

        public MyCounterViewModel ViewModel {
            get {
                return this.BindingContext as MyCounterViewModel;
            }
        }

        /// <summary>
        /// Rebuilds the channel list from scratch: one label per entry in the selected counter's
        /// kanaele, followed by a separator line.
        /// </summary>
        private void SetupKanalStackLayout()
        {
            // HINT: bereits angelegte Views löschen, da wir die Layouts neu anlegen
            this.kanalLayout.Children.Clear();
            
            // Returning here leaves the layout empty, without the separator.
            if (this.ViewModel.SelectedCounter == null) 
                return;

            foreach (var kanal in this.ViewModel.SelectedCounter.kanaele)
            {
                // Shows each channel's kanal text in the platform's medium font size.
                this.kanalLayout.Children.Add(new Label(){ FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Text = kanal.kanal});
            }

            // Trennlinie fügen
            this.kanalLayout.Children.Add( new BoxView() {
                Color = Color.Silver,  HeightRequest = 0.5
            });
        }
    }
}

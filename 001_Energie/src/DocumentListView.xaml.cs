/*
 * Code-behind of the document list page, which uses a DocumentListViewModel and creates one when
 * no binding context exists. The page reloads that model each time it appears. On a row tap it
 * opens the tapped DokumentDto's PdfDocument: on iOS and Android in a pushed StandplanView, on
 * Windows Phone by loading the model and passing the local file to the platform PDF viewer.
 */
using Plugin.Toasts;
using System;
using xframe;
using xframe.Model;
using xframe.View;
using Xamarin.Forms;

namespace Energie
{
    public partial class DocumentListView : ContentPageBase
    {
        public DocumentListView()
        {
            InitializeComponent();
            // The ViewModel getter creates the view model when BindingContext is null, so this
            // assignment stores that new instance.
            this.BindingContext = ViewModel;

            // The navigation bar is shown on iOS and Android and hidden on Windows Phone.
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

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Device.OS == TargetPlatform.Android)
            {
                // On Android only, clears any leftover refresh state before reloading.
                ViewModel.IsRefreshing = false;
            }

            // LoadModel runs on every appearance, including the return from a pushed document
            // page.
            await this.ViewModel.LoadModel();
        }

        protected DocumentListViewModel ViewModel
        {
            get
            {
                if (this.BindingContext == null)
                {
                    this.BindingContext = new DocumentListViewModel();
                }
                // Returns null if BindingContext holds some other type.
                return (this.BindingContext as DocumentListViewModel);
            }
        }
        void OnItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e == null) return; // has been set to null, do not 'process' tapped event
            // The tap turns the refresh indicator on, and each open action turns it off again.
            ViewModel.IsRefreshing = true;
            ((ListView)sender).SelectedItem = null;

            Document document = (e.Item as DokumentDto).PdfDocument;
            StandplanViewModel vm = new StandplanViewModel()
            {
                Title = "Dokument",
                Document = document
            };


            Action openAction = async () =>
            {
                ViewModel.IsRefreshing = false;
                StandplanView view = new StandplanView() { BindingContext = vm };

                await this.Navigation.PushAsync(view);
            };

            // Only this branch awaits LoadModel before it uses vm.Document.LocalFile. Both actions
            // are async lambdas typed as Action, so OnItemTapped returns before either one
            // completes.
            Action openPdfAction = async () =>
            {
                await vm.LoadModel();

                ViewModel.IsRefreshing = false;

                await Xamarin.Forms.DependencyService.Get<xframe.IPlatformService>().OpenPDF(vm.Document.LocalFile);
            };

            // Öffne die Seite auf der jeweiligen Plattform
            Device.OnPlatform(openAction, openAction, openPdfAction)();
        }
    }
}

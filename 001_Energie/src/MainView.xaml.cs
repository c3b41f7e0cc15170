/*
 * Hosts the master-detail shell of the app. It builds the MasterView, listens to selections in its
 * list and swaps the Detail pane for a new navigation page of the chosen entry. The logout and
 * refresh entries run MainViewModel commands instead of navigating. When the binding context
 * changes, it marks the view model of the first detail page as selected. On Windows Phone it also
 * uses the view model's SwapImage as the master icon.
 */
namespace Energie
{
    using Model;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using System;
    using System.Linq;

    /// <summary>
    /// Entry-Point der Applikation
    /// </summary>
    public partial class MainView
    {
        #region Constructors

        public MainView()
        {
            this.InitializeComponent();

            var masterView = new MasterView();
            // The handler is attached before the master is assigned, so every selection in the
            // menu list reaches OnItemSelected.
            masterView.ListView.ItemSelected += OnItemSelected;
            this.Master = masterView;

            StateObject.Instance.ShowLogin = false;
        }

        #endregion

        #region Properties

        public MainViewModel ViewModel => this.BindingContext as MainViewModel;

        #endregion

        #region Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detail must already be set, for example from XAML, before the context changes; the
            // bottom page of its stack is the initial detail page.
            var initialView = this.Detail.Navigation.NavigationStack.FirstOrDefault();
            if (initialView != null)
            {
                this.ViewModel.SelectedViewModel = initialView.BindingContext as ViewModelBase;
            }

            if (Device.OS == TargetPlatform.WinPhone)
            {
                this.Master.Icon = (FileImageSource)this.ViewModel.SwapImage;
            }
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var detailViewItem = e.SelectedItem as DetailViewItem;
            if (detailViewItem == null)
            {
                return;
            }
            var masterView = this.Master as MasterView;    
            // Logout returns right after the command, without clearing the selection or closing
            // the menu.
            if (detailViewItem.TargetType == typeof(LogoutView))
            {
                this.ViewModel.LogoutCommand.Execute(true);
                return;
            }
            if (detailViewItem.TargetType == typeof(RefreshView))
            {
                // Clearing the selection lets the same entry be tapped again. The ItemSelected
                // event this raises carries a null item, which the guard above ignores.
                masterView.ListView.SelectedItem = null;
                this.IsPresented = false;
                this.ViewModel.RefreshCommand.Execute(true);
                return;
            }

            // TargetType needs a parameterless constructor, must derive from Page, and must have a
            // ViewModelBase as its binding context.
            var view = Activator.CreateInstance(detailViewItem.TargetType) as Page;
            this.ViewModel.SelectedViewModel = (ViewModelBase)view.BindingContext;

            // Each selection builds a fresh page in a new NavigationPage, so the previous detail
            // stack is dropped.
            this.Detail = new NavigationPage(view);
            masterView.ListView.SelectedItem = null;
            this.IsPresented = false;
        }

        #endregion
    }
}

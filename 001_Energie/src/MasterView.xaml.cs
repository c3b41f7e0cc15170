/*
 * Builds the side menu from a MainViewModel whenever the binding context is set. It formats the
 * customer number label from the stored credentials. It then fills the list with seven entries,
 * each with a title, an icon path under AssetFolder and a target page type. MainView reads the
 * target type when an entry is selected. OnAppearing is overridden with an empty body and does not
 * call the base method.
 */
namespace Energie
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using xframe.View;

    /// <summary>
    /// Die Master-Page der einzelnen Detail-Views
    /// </summary>
    public partial class MasterView
    {
        #region Constructors

        public MasterView()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the XAML-named list so MainView can subscribe to ItemSelected and reset the
        /// selection.
        /// </summary>
        public ListView ListView => this.listView;

        public MainViewModel ViewModel => this.BindingContext as MainViewModel;

        #endregion

        #region Methods

        protected override void OnAppearing()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // If the context is cleared or is not a MainViewModel, the method returns and the list
            // keeps its previous items.
            if (this.ViewModel == null)
            {
                return;
            }
            // For example, a UserAccount of "12345" gives "Kundennummer: 12345". Without
            // credentials or an account, only the bare label is shown.
            if (this.ViewModel.App.Credentials != null && this.ViewModel.App.Credentials.UserAccount != null)
            {
                this.ViewModel.FormattedKundennummer = "Kundennummer: " + this.ViewModel.App.Credentials.UserAccount;
            }
            else
            {
                this.ViewModel.FormattedKundennummer = "Kundennummer:";
            }
            // The list is rebuilt on every context change. File names are appended directly to
            // AssetFolder, so any path separator must already be part of it. RefreshView and
            // LogoutView are handled as commands in MainView, not as pages.
            var objects = new System.Collections.Generic.List<DetailViewItem>
            {
                new DetailViewItem { Title = "Meine Daten", IconSource = $"{this.ViewModel.AssetFolder}contacts.png", TargetType = typeof(MyDataTabView) },
                new DetailViewItem { Title = "Meine Verträge", IconSource = $"{this.ViewModel.AssetFolder}todo.png", TargetType = typeof(MyContractTabView) },
                new DetailViewItem { Title = "Meine Zähler", IconSource = $"{this.ViewModel.AssetFolder}counter.png", TargetType = typeof(MyCounterTabView) },
                new DetailViewItem { Title = "Dokumente", IconSource = $"{this.ViewModel.AssetFolder}document.png", TargetType = typeof(DocumentListView) },
                new DetailViewItem { Title = "Kontaktanfrage", IconSource = $"{this.ViewModel.AssetFolder}chat.png", TargetType = typeof(ContactView) },
                new DetailViewItem { Title = "Daten aktualisieren", IconSource = $"{this.ViewModel.AssetFolder}refresh.png", TargetType = typeof(RefreshView) },
                new DetailViewItem { Title = "Abmelden", IconSource = $"{this.ViewModel.AssetFolder}exit.png", TargetType = typeof(LogoutView) }
            };
            this.listView.ItemsSource = objects;
        }

        #endregion
    }
}

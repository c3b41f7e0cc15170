/*
 * Starts the app: sets theme values from config, builds the API credentials from config values and
 * the saved user state, then chooses the first page. When the saved state asks for login, a login
 * view model is wrapped in a navigation frame and its model is loaded; otherwise the main view is
 * shown, bound to a new main view model.
 */
using System.Reflection;
using System.Threading.Tasks;
using xframe;
using xframe.ViewModel;
using Xamarin.Forms;
using Energie;
using xframe.Navigation;
using Energie.Model;

namespace GalraVel
{
    public partial class App : XApp
    {
        public App ()
        {
            Id = AppId.GalraVel;

            Theme.AppOwner = TryGetConfigValue ("app-owner", "");
            Theme.AppTitle = TryGetConfigValue ("app-title", "");
            Theme.PageBackgroundColor = Color.White;
            Theme.ListHeaderBackgroundColor = Color.FromHex ("#F3F5F3");

            InitializeComponent ();

            // If "versorger-id" is absent, its empty default makes int.Parse throw a
            // FormatException, so construction fails.
            Credentials = new EnergieCredentials () {
                Url = TryGetConfigValue ("api-url", ""),
                VersorgerId = int.Parse (TryGetConfigValue ("versorger-id", "")),
                AuthenticatorUsername = TryGetConfigValue ("authenticator-username", ""),
                AuthenticatorPassword = TryGetConfigValue ("authenticator-password", ""),
                UserAccount = StateObject.Instance.UserAccount,
                UserPassword = StateObject.Instance.UserPassword,
            };

            if (StateObject.Instance.ShowLogin) {
                RootViewModel = new LoginViewModel ();
                var navFrame = new NavigationFrame (RootViewModel, null);
                MainPage = navFrame.Root;
                // The continuation does nothing; it only runs after loading, on the UI
                // synchronization context.
                RootViewModel.LoadModel ().ContinueWith (t => { }, TaskScheduler.FromCurrentSynchronizationContext ());
            }
            else {
                var mainView = new MainView ();
                mainView.BindingContext = RootViewModel = new MainViewModel ();
                MainPage = mainView;
            }
        }

        public App(string x) : this() {
        }

        protected override void OnStart ()
        {
            base.OnStart ();
        }

        protected override void OnSleep ()
        {
            base.OnSleep ();
        }

        protected override void OnResume ()
        {
            base.OnResume ();
        }

		/// <summary>
		/// Returns the assembly that holds the Resources type.
		/// </summary>
		public override Assembly SpecificAssembly
		{
			get { return typeof(Resources).GetTypeInfo().Assembly; }
		}
    }
}

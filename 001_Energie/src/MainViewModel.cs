/*
 * Backs the main view. It exposes a formatted customer number, a swap image path, and refresh and
 * logout commands. Refresh calls Login again to reload contracts, meters, consumptions and
 * readings into StateObject.Instance, showing progress on whichever SelectedViewModel is set. It
 * does nothing when there is no internet or no SelectedViewModel. Logout clears local data and
 * rebuilds the login screen as the new root page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using xframe;
using xframe.Navigation;
using xframe.ViewModel;
using Xamarin.Forms;
using Energie.View;
using Energie.Model;
using Newtonsoft.Json;

namespace Energie
{
	public class MainViewModel : ViewModelBase, IViewModel
	{
		#region static member
        #endregion

        #region fields

        private string _FormattedKundennummer;

        private ICommand _RefreshCommand;
        private ICommand _LogoutCommand;

		#endregion

		#region construction
		/// <summary>
		/// Set only by the one-argument constructor. The parameterless constructor, which the login
		/// flow uses, leaves it null.
		/// </summary>
		public AnschlussnutzerDto LoginData { get; private set; }

		public MainViewModel(AnschlussnutzerDto anschlussnutzer)
        {
            LoginData = anschlussnutzer;
        }

		public MainViewModel()
		{
		}
		#endregion

		#region properties

		public string FormattedKundennummer
		{
			get
			{
				return _FormattedKundennummer;
			}

			set
			{
                _FormattedKundennummer = value;
                OnPropertyChanged("FormattedKundennummer");
			}
		}

		public string SwapImage
		{
			get
			{
				// The AssetFolder value is joined with the file name as is; for example "img/"
				// gives "img/swap.png".
				return string.Format("{0}swap.png", AssetFolder);
			}

		}
		#endregion

		#region methods overriding IViewModel

		public Task<bool> LoadModel()
		{
			return Task.FromResult(false);
		}

		public bool LoadModelAsync()
		{
			return false;
		}

		#endregion

		#region commands

		public ICommand RefreshCommand
		{
			get
			{
				// Created once and cached; a plain Command with no can-execute check.
				return _RefreshCommand ?? (_RefreshCommand = new Command(OnRefreshCommand));
			}
		}

		public ICommand LogoutCommand
		{
			get
			{
				return _LogoutCommand ?? (_LogoutCommand = new Command(OnLogoutCommand));
			}
		}
		#endregion


		#region subViewModel

		/// <summary>
		/// Receives refresh progress through ActivityTitle and IsRefreshing; while it is null,
		/// refresh does nothing.
		/// </summary>
		public ViewModelBase SelectedViewModel
		{
			get;
			set;
		}
		#endregion

		private async void OnRefreshCommand(object obj)
        {
            if (!IsInternetReachable)
            {
                return;
            }
            if (SelectedViewModel != null)
            {
                SelectedViewModel.ActivityTitle = Translate("ONE_MOMENT_PLEASE");
                SelectedViewModel.IsRefreshing = true;
                using (var svc = new AnschlussnutzerService(App.Credentials))
                {
                    try
                    {
                        // Same Login and contract loading chain as the login flow. It does not
                        // update the stored account or credentials; only
                        // StateObject.Instance.Vertraege is replaced.
                        await svc.Login().ContinueWith(async t =>
                        {
                            var anschlussnutzer = t.Result;
                            
                            if (anschlussnutzer != null)
                            {
                                using (var vertragsService = new VertragService(App.Credentials))
                                {
                                    // rufe vertrag(e) ab, speicher in liste
                                    var data = await vertragsService.GetVertrag(anschlussnutzer.KundenNummer);
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        List<VertragsDto> vertragsDto = JsonConvert.DeserializeObject<List<VertragsDto>>(data);
                                        using (var ablesungsService = new AblesungsService(App.Credentials))
                                        {
                                            foreach (var contract in vertragsDto)
                                            {
                                                contract.Zaehler = await vertragsService.GetZaehler(contract.vertragsnummer);
                                                contract.Verbraeuche = await vertragsService.GetVerbraeuche(contract.vertragsnummer);
                                                contract.Ablesungen = await ablesungsService.GetAblesungen(contract.vertragsnummer);
                                            }
                                        }
                                        StateObject.Instance.Vertraege = vertragsDto;
                                    }
                                }
                            }

							Device.BeginInvokeOnMainThread(async () =>
							{
								if (anschlussnutzer != null)
								{
                                    // SelectedViewModel is read again here on the main thread, so
                                    // a view model set during loading is the one that receives the
                                    // final state.
                                    SelectedViewModel.ActivityTitle = "Erfolgreich aktualisiert";
                                    await Task.Delay(1000);

                                    SelectedViewModel.IsRefreshing = false;
								}
								else
								{
                                    await Toast(Plugin.Toasts.ToastNotificationType.Error, App.Theme.AppTitle, "Kundennummer oder Password falsch");
                                    SelectedViewModel.IsRefreshing = false;
								}
							});
                        }).Unwrap();
                    }
                    catch (Exception)
                    {
                        SelectedViewModel.IsRefreshing = false;
                        await Toast(Plugin.Toasts.ToastNotificationType.Error, App.Theme.AppTitle, "Leider konnten wir Ihre Daten nicht laden.");
                    }
                }
            }
		}

		/// <summary>
		/// Clears local data and flags the login screen before creating the new LoginViewModel. Its
		/// constructor reads StateObject.Instance.SavePassword and App.Credentials, so it sees the
		/// state as ClearDatabase left it.
		/// </summary>
		private void OnLogoutCommand(object obj)
		{
			StateObject.Instance.ClearDatabase();
			StateObject.Instance.ShowLogin = true;
			App.RootViewModel = new LoginViewModel();
			// The NavigationFrame wraps the new root view model, and its Root page replaces the
			// app's main page.
			var frame = new NavigationFrame(App.RootViewModel, null);
			App.MainPage = frame.Root;
		}
    }
}

/*
 * Backs the login screen. The customer number and password setters write straight into
 * App.Credentials, and LoginCommand runs the login flow. On success the flow copies the account
 * and credentials into StateObject.Instance and loads contracts with their meters, consumptions
 * and readings. It then switches App.MainPage on the main thread to either a password change page
 * or the main view. A failed login shows an error toast, and IsRefreshing is cleared on success,
 * on failure and on a caught exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using xframe;
using xframe.ViewModel;
using Xamarin.Forms;
using Energie.View;
using Newtonsoft.Json;
using Energie.Model;

namespace Energie
{
	public class LoginViewModel : ViewModelBase, IViewModel
	{
		#region fields

		private string _CustomerNumber;
        private string _Password;
        private bool _ShowPassword;
        private bool _SavePassword;
        private ICommand _LoginCommand;

        #endregion

        #region construction

        /// <summary>
        /// SavePassword is set before Password because it decides whether the stored password is
        /// prefilled. When it is false, the empty string assigned through the setter also clears
        /// App.Credentials.UserPassword.
        /// </summary>
        public LoginViewModel()
        {
            SavePassword = StateObject.Instance.SavePassword;
            ShowPassword = false;
            CustomerNumber = App.Credentials.UserAccount;
            Password = SavePassword ? App.Credentials.UserPassword : "";
        }

        #endregion

        #region properties

        /// <summary>
        /// Writes through to App.Credentials before raising the change, so the login uses the
        /// latest input with no separate copy step.
        /// </summary>
        public string CustomerNumber
        {
            get { return _CustomerNumber; }
            set
            {
				App.Credentials.UserAccount = value;
                _CustomerNumber = value;
                OnPropertyChanged("CustomerNumber");
            }
        }

        public string Password
        {
            get { return _Password; }
            set
            {
				App.Credentials.UserPassword = value;
                _Password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Only a view flag; it is not stored.
        /// </summary>
        public bool ShowPassword
        {
            get { return _ShowPassword; }
            set
            {
                _ShowPassword = value;
                OnPropertyChanged("ShowPassword");
            }
        }

        /// <summary>
        /// Copied into StateObject.Instance only after a successful login.
        /// </summary>
        public bool SavePassword
        {
            get { return _SavePassword; }
            set
            {
                _SavePassword = value;
                OnPropertyChanged("SavePassword");
            }
        }

		#endregion

		#region methods overriding IViewModel

		/// <summary>
		/// Both IViewModel members report false and load nothing.
		/// </summary>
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

		public ICommand LoginCommand
		{
            // Created once and cached; the can-execute callback always returns true.
            get { return _LoginCommand ?? (_LoginCommand = new RelayCommand(OnLoginCommand, OnCanExecuteLoginCommand, this)); }
        }

        private bool OnCanExecuteLoginCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// The handler is async void, so the try block below only covers what is awaited inside it.
        /// </summary>
        private async void OnLoginCommand(object obj)
        {
			IsRefreshing = true;

			using (var svc = new AnschlussnutzerService(App.Credentials))
            {
				try
				{
					// ContinueWith with an async lambda yields a Task of Task. Unwrap makes the
					// await cover the whole lambda, including contract loading, so exceptions from
					// it reach the catch below.
					await svc.Login().ContinueWith(async t =>
                        {
                            // Login catches its own exceptions and returns null, so t.Result gives
                            // null on failure instead of throwing.
                            var anschlussnutzer = t.Result;

                            if (anschlussnutzer != null)
                            {
                                // The account and credentials are saved before the contracts load,
                                // so an exception during loading still leaves them recorded.
                                StateObject.Instance.Anschlussnutzer = anschlussnutzer;
                                StateObject.Instance.UserAccount = App.Credentials.UserAccount;
                                StateObject.Instance.UserPassword = App.Credentials.UserPassword;
                                StateObject.Instance.SavePassword = SavePassword;

								using (var vertragsService = new VertragService(App.Credentials))
                                {
                                    // rufe vertrag(e) ab, speicher in liste
                                    var data = await vertragsService.GetVertrag(anschlussnutzer.KundenNummer);
                                    // A null or empty response skips contract loading and leaves
                                    // the earlier StateObject.Instance.Vertraege as it was.
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        List<VertragsDto> vertragsDto = JsonConvert.DeserializeObject<List<VertragsDto>>(data);
                                        using (var ablesungsService = new AblesungsService(App.Credentials))
                                        {
                                            // Three requests per contract, awaited one after
                                            // another; for example 2 contracts mean 6 sequential
                                            // calls after the contract list.
                                            foreach (var contract in vertragsDto)
                                            {
                                                contract.Zaehler = await vertragsService.GetZaehler(contract.vertragsnummer);
                                                contract.Verbraeuche = await vertragsService.GetVerbraeuche(contract.vertragsnummer);
                                                contract.Ablesungen = await ablesungsService.GetAblesungen(contract.vertragsnummer);
                                            }
                                        }
                                        // Assigned only after every contract has been filled in,
                                        // so the state does not receive a partly loaded list.
                                        StateObject.Instance.Vertraege = vertragsDto;
                                    }
                                }
                            }

                            // Page and property changes are posted to the main thread because the
                            // continuation is not bound to it.
                            Device.BeginInvokeOnMainThread(async () =>
				                  	   {
					 						if (anschlussnutzer != null)
					                        {
												ActivityTitle = "Erfolgreich angemeldet";
					                            // Keeps the success title visible for one second
					                            // before navigating away.
					                            await Task.Delay(1000);

					                            IsRefreshing = false;

												// A missing PasswortGeaendert value opens the
												// password change page first, wrapped in a
												// NavigationPage.
												if (!anschlussnutzer.PasswortGeaendert.HasValue)
					                            {
													App.MainPage = new NavigationPage(new ChangePasswordView { BindingContext = new ChangePasswordViewModel() });
                                                } else {
													App.MainPage = new MainView {
                                                        BindingContext = new MainViewModel()
                                                    };
                                                }
					                        }
					                        else
					                        {
												// Reached whenever Login returned null: wrong
												// credentials, a non-OK status, a swallowed
												// exception or no internet.
												await Toast(Plugin.Toasts.ToastNotificationType.Error, App.Theme.AppTitle, "Kundennummer oder Password falsch");
					                            IsRefreshing = false;
					                        }
				                  	   });
                        }).Unwrap();
				}
				catch (Exception)
				{
					IsRefreshing = false;
					await Toast(Plugin.Toasts.ToastNotificationType.Error, App.Theme.AppTitle, "Leider konnten wir Ihre Daten nicht laden.");
				}
            }
        }
		#endregion
	}
}

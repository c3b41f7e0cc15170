/*
 * Backs the password-change page with two bound fields for the new password and its repetition, a
 * fixed prompt text and a lazily created command. When run, the command checks that the password
 * is non-empty and equal to its repetition, then calls
 * AnschlussnutzerService.AktualisierePasswort. On success it copies the credentials' password into
 * the shared StateObject and replaces the app's main page. A failed change or failed validation is
 * reported by toast instead.
 */
using System;
using System.Threading.Tasks;

using Energie.Model;

using System.Windows.Input;

using Xamarin.Forms;
using xframe.ViewModel;
using xframe.Model;
using xframe;
using Plugin.Toasts;

namespace Energie
{
    public class ChangePasswordViewModel : ViewModelBase
    {
        #region fields

        #region properties

        private string _Password;
        /// <summary>
        /// Each setter raises OnPropertyChanged even when the value is unchanged, so bound views
        /// refresh on every assignment.
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                OnPropertyChanged("Password");
            }
        }

        private string _RepeatedPassword;
        public string RepeatedPassword
        {
            get { return _RepeatedPassword; }
            set
            {
                _RepeatedPassword = value;
                OnPropertyChanged("RepeatedPassword");
            }
        }

        public string ChangePasswordText
        {
            get { return "Sie haben sich zum ersten Mal angemeldet, bitte ändern Sie Ihr Passwort."; }
        }

        #endregion

        #region commands

        private ICommand _ChangePasswordCommand;
        public ICommand ChangePasswordCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance.
                return _ChangePasswordCommand ?? (_ChangePasswordCommand = new Command(OnChangePassword));
            }
        }

        #endregion

        #endregion

        #region Methods

        #region commands

        private async void OnChangePassword(object obj)
        {
            // string.Equals compares ordinally and case-sensitively. A null RepeatedPassword with
            // a non-empty Password fails here and ends in the mismatch branch.
            if (!string.IsNullOrEmpty(Password) && Password.Equals(RepeatedPassword))
            {
                // refresh auslösen
                IsRefreshing = true;
                // The service is disposed when the block ends, after the success or failure
                // handling has finished.
                using (var svc = new AnschlussnutzerService(this.App.Credentials))
                {
                    
                    var changed = await svc.AktualisierePasswort(Password);
                    if (changed) 
                    {
                        // Copies the value held by App.Credentials, not the Password field, into
                        // the shared StateObject.
                        StateObject.Instance.UserPassword = this.App.Credentials.UserPassword;
                        this.ActivityTitle = "Ihr Passwort wurde geändert.";

                        // Keeps the refresh indicator and the confirmation title visible for one
                        // second before the page is swapped.
                        await Task.Delay(1000);

                        IsRefreshing = false;
                        // Replacing MainPage drops this page entirely instead of navigating back
                        // from it.
                        this.App.MainPage = new MainView() { BindingContext = new MainViewModel() };
                    }
                    else
                    {
                        // refresh ausblenden
                        IsRefreshing = false;

                        // Refreshing is cleared before the toast, so the indicator is gone while
                        // the warning shows.
                        await Toast(ToastNotificationType.Warning, this.App.Theme.AppTitle, "Das Passwort konnte nicht geändert werden.");
                    }
                }
            }
            else if (string.IsNullOrEmpty(Password))
            {
                // fehlermeldung anzeigen, kein password angegeben
                await Toast(ToastNotificationType.Error, this.App.Theme.AppTitle, "Bitte geben Sie ein Passwort ein.");
            }
            else
            {
                // fehlermeldung anzeigen, password stimmen nicht überein
                await Toast(ToastNotificationType.Error, this.App.Theme.AppTitle, "Die Passwörter stimmen nicht überein.");
            }
        }

        #endregion

        #endregion
    }
}

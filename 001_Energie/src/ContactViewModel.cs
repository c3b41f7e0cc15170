/*
 * Backs a contact form in which the user picks a subject from an action sheet, types a message and
 * sends both through AnschlussnutzerService. The subject picker does not draw the sheet itself. It
 * publishes an ActionSheetMessage through MessagingCenter and takes the chosen button text back in
 * the message's OnCompleted callback. Sending checks that both fields are filled and sets
 * IsRefreshing around the service call. Both fields are cleared only after a successful send, so a
 * failed request keeps the user's input.
 */
using System;
using Plugin.Toasts;
using xframe.ViewModel;
using System.Windows.Input;
using Xamarin.Forms;
using xframe;
using System.Threading.Tasks;


namespace Energie
{
    public class ContactViewModel : ViewModelBase, IViewModel
    {
        public ContactViewModel() : base()
        {

        }

        public Task<bool> LoadModel()
        {
            throw new NotImplementedException();
        }

        public bool LoadModelAsync()
        {
            throw new NotImplementedException();
        }

        private string _Betreff;
        /// <summary>
        /// Every set raises PropertyChanged, even when the value is unchanged, so a bound view
        /// always refreshes after the picker writes a choice.
        /// </summary>
        public string Betreff
        {
            get
            {
                return _Betreff;
            }
            set
            {
                _Betreff = value;
                OnPropertyChanged("Betreff");
            }
        }

        private string _Message;
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                OnPropertyChanged("Message");
            }
        }

        private ICommand _BetreffCommand;
        public ICommand BetreffCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _BetreffCommand ?? (_BetreffCommand = new Command(OnBetreffCommand));
            }
        }


        void OnBetreffCommand(object obj)
        {
            var title = "Grund:";
            var m = new ActionSheetMessage 
            { 
                Title = title,
                Buttons = {"Sonstiges", "Abschlagsänderung", "Frage zur Abrechnung", "Frage zum Bearbeitungstand"
                }                
            };

            // The callback receives the chosen button text. A null result or the "Abbrechen" text
            // leaves Betreff as it was. The assignment goes through BeginInvokeOnMainThread
            // because Betreff raises PropertyChanged for bound views.
            m.OnCompleted += (result) =>{
                if (result != null && !result.Equals("Abbrechen")) 
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        Betreff = result;  
                    });
                                                                
                }
            };
            // Sent with Application.Current as the sender under "ShowActionSheet". A subscriber
            // must display the sheet and raise OnCompleted; if none is subscribed, nothing is
            // shown and Betreff never changes.
            MessagingCenter.Send(Application.Current, "ShowActionSheet", m);
        }

        private ICommand _SendenCommand;
        public ICommand SendenCommand
        {
            get
            {
                // Like BetreffCommand, this command is built once and cached. RelayCommand also
                // gets this view model as its third argument.
                return _SendenCommand ?? (_SendenCommand = new RelayCommand(OnSendenCommand, CanExecuteSendenCommand, this));
            }
        }

        async void OnSendenCommand(object obj)
        {
            // Both fields must be non-null and non-empty; text made only of whitespace still
            // passes. If either check fails, the else branch only shows a warning toast and no
            // request is made.
            if (Message != null && Message.Length > 0 && Betreff != null && Betreff.Length > 0)
            {
                this.IsRefreshing = true;

                // The service instance is disposed as soon as the send call and its toast have
                // finished.
                using (var svc = new AnschlussnutzerService(App.Credentials))
                {
                    var success = await svc.SendeKontaktanfrage(App.Credentials.UserAccount, Betreff, Message);
                    if (success == true)
                    {
                        await Toast(ToastNotificationType.Success, 
                                    App.Theme.AppTitle, 
                                    "Wir haben Ihre Anfrage empfangen. Vielen Dank.");
                        // Resetting both fields after success empties the form for the next
                        // request.
                        Betreff = string.Empty;
                        Message = string.Empty;
                    }
                    else
                    {
                        await Toast(ToastNotificationType.Warning, 
                                    App.Theme.AppTitle, 
                                    "Fehler");
                    }
                }

                // Reached after both the success toast and the failure toast, so the refresh
                // indicator is turned off in either case.
                this.IsRefreshing = false;
            }
            else
            {
                await Toast(ToastNotificationType.Warning, 
                            App.Theme.AppTitle, 
                            "Bitte füllen Sie alle Felder aus");
            }
        }

        protected bool CanExecuteSendenCommand(object arg)
        {
            return true;
        }
    }
}

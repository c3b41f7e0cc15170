/*
 * Binds the billing address, the phone, mobile, e-mail and fax numbers and the bank account of
 * StateObject.Instance.Anschlussnutzer to editable fields. EditCommand and CancelCommand switch a
 * part's IsEditing flag by reflection on the property name. Because turning a flag off reloads the
 * stored data, cancelling throws away unsaved input. The three save commands each send their part
 * to a service and store the answer in the shared state. Each then goes through Save, which sets
 * IsRefreshing while it waits and shows a toast afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Energie.Extensions;
using Energie.Model;
using Plugin.Toasts;
using Xamarin.Forms;

namespace Energie
{
    /// <summary>
    /// Rechnungsadresse, Kontaktdaten und Bankdaten des angemeldeten Kunden. Jeder Teil
    /// ("Address", "Festnetz", "Mobil", "EMail", "Fax", "Account") hat sein IsEditing-Flag;
    /// wird es false, zeigen die Felder wieder die gespeicherten Daten.
    /// </summary>
    public class MyDataViewModel : ViewModelBase
    {
        bool _IsEditingAddress, _IsEditingFestnetz, _IsEditingMobil, _IsEditingEMail, _IsEditingFax, _IsEditingAccount;
        bool _IsPostfach, _HasEinzugsermaechtigung;
        string _Anrede, _Titel, _Vorname, _Nachname, _Strasse, _Hausnummer, _Zusatz, _Postfach, _Plz, _Ort, _Land;
        string _Festnetz, _Mobil, _EMail, _Fax, _Iban, _Bic, _Kontoinhaber;
        DateTime _GueltigVon;
        ICommand _EditCommand, _CancelCommand, _SaveAddressCommand, _SaveContactCommand, _SaveAccountCommand;

        /// <summary>
        /// Setting every flag to false once fills all the fields from the stored customer at
        /// construction, through the same setters that a cancel uses.
        /// </summary>
        public MyDataViewModel()
        {
            foreach (var part in new[] { "Address", "Festnetz", "Mobil", "EMail", "Fax", "Account" })
            {
                SetEditing(part, false);
            }
        }

        /// <summary>
        /// Kunde is read anew on each access, so after SaveContactCommand replaces
        /// StateObject.Instance.Anschlussnutzer, later reloads see the new customer.
        /// </summary>
        AnschlussnutzerDto Kunde => StateObject.Instance.Anschlussnutzer;

        /// <summary>
        /// Set assigns the field and raises PropertyChanged on every call, even when the value has
        /// not changed. CallerMemberName supplies the calling property's name, so Set must be
        /// called from that property's own setter.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        /// <summary>
        /// SetEditing looks up the public property "IsEditing" + part, so the part name must match
        /// exactly, case included. An unknown name makes GetProperty return null, and the SetValue
        /// call then throws NullReferenceException.
        /// </summary>
        void SetEditing(string part, bool value) => GetType().GetProperty("IsEditing" + part).SetValue(this, value);

        #region editing flags

        public bool IsEditingAddress
        {
            get { return _IsEditingAddress; }
            set
            {
                Set(ref _IsEditingAddress, value);
                if (!value)
                {
                    // The values are read through null-conditionals, so with no customer or no
                    // current address every field becomes null and IsPostfach becomes false.
                    var r = Kunde?.AktuelleRechnungsadresse;
                    var a = r?.Adresse;
                    Anrede = r?.Anrede; Titel = r?.Titel; Vorname = r?.Vorname; Nachname = r?.Nachname;
                    // The stored house number is turned back into text for the entry field, and
                    // SaveAddressCommand parses it again.
                    Strasse = a?.Strasse; Hausnummer = a?.Hausnummer?.ToString(); Zusatz = a?.Zusatz;
                    Postfach = a?.Postfach; Plz = a?.Plz; Ort = a?.Ort; Land = a?.Land;
                    // A non-empty Postfach selects the post-box layout, and setting IsPostfach
                    // also raises IsStrasse.
                    IsPostfach = !string.IsNullOrEmpty(Postfach);
                }
            }
        }

        public bool IsEditingFestnetz
        {
            get { return _IsEditingFestnetz; }
            set { Set(ref _IsEditingFestnetz, value); if (!value) Festnetz = Kunde?.Festnetz; }
        }

        public bool IsEditingMobil
        {
            get { return _IsEditingMobil; }
            set { Set(ref _IsEditingMobil, value); if (!value) Mobil = Kunde?.Mobil; }
        }

        public bool IsEditingEMail
        {
            get { return _IsEditingEMail; }
            set { Set(ref _IsEditingEMail, value); if (!value) EMail = Kunde?.Email; }
        }

        public bool IsEditingFax
        {
            get { return _IsEditingFax; }
            set { Set(ref _IsEditingFax, value); if (!value) Fax = Kunde?.Fax; }
        }

        public bool IsEditingAccount
        {
            get { return _IsEditingAccount; }
            set
            {
                Set(ref _IsEditingAccount, value);
                if (!value)
                {
                    // Bic and BankName both come from the bank entry of the current account, not
                    // from anything the user typed.
                    var b = Kunde?.AktuelleBankverbindung;
                    Iban = b?.Iban; Bic = b?.Bank?.bic; Kontoinhaber = b?.Kontoinhaber;
                    // A missing start date falls back to today. A stored date is converted with
                    // FromJavaTicksToLocalTime.
                    GueltigVon = b?.GueltigVon?.FromJavaTicksToLocalTime() ?? DateTime.Today;
                    HasEinzugsermaechtigung = b?.LastschrifteinzugErlaubt ?? false;
                    // BankName has no setter, so its change is raised here by hand once the
                    // account fields have been reloaded.
                    OnPropertyChanged("BankName");
                }
            }
        }

        #endregion

        #region Rechnungsadresse

        public string Anrede { get { return _Anrede; } set { Set(ref _Anrede, value); } }
        public string Titel { get { return _Titel; } set { Set(ref _Titel, value); } }
        public string Vorname { get { return _Vorname; } set { Set(ref _Vorname, value); } }
        public string Nachname { get { return _Nachname; } set { Set(ref _Nachname, value); } }
        public string Strasse { get { return _Strasse; } set { Set(ref _Strasse, value); } }
        public string Hausnummer { get { return _Hausnummer; } set { Set(ref _Hausnummer, value); } }
        public string Zusatz { get { return _Zusatz; } set { Set(ref _Zusatz, value); } }
        public string Postfach { get { return _Postfach; } set { Set(ref _Postfach, value); } }
        public string Plz { get { return _Plz; } set { Set(ref _Plz, value); } }
        public string Ort { get { return _Ort; } set { Set(ref _Ort, value); } }
        public string Land { get { return _Land; } set { Set(ref _Land, value); } }

        public bool IsPostfach
        {
            get { return _IsPostfach; }
            // IsStrasse is derived from IsPostfach, so its change has to be raised whenever
            // IsPostfach is set.
            set { Set(ref _IsPostfach, value); OnPropertyChanged("IsStrasse"); }
        }

        public bool IsStrasse => !IsPostfach;

        #endregion

        #region Kontaktdaten

        public string Festnetz { get { return _Festnetz; } set { Set(ref _Festnetz, value); } }
        public string Mobil { get { return _Mobil; } set { Set(ref _Mobil, value); } }
        public string EMail { get { return _EMail; } set { Set(ref _EMail, value); } }
        public string Fax { get { return _Fax; } set { Set(ref _Fax, value); } }

        #endregion

        #region Bankdaten

        public string Iban { get { return _Iban; } set { Set(ref _Iban, value); } }
        public string Bic { get { return _Bic; } set { Set(ref _Bic, value); } }
        public string Kontoinhaber { get { return _Kontoinhaber; } set { Set(ref _Kontoinhaber, value); } }
        public DateTime GueltigVon { get { return _GueltigVon; } set { Set(ref _GueltigVon, value); } }
        public bool HasEinzugsermaechtigung { get { return _HasEinzugsermaechtigung; } set { Set(ref _HasEinzugsermaechtigung, value); } }
        /// <summary>
        /// BankName always shows the bank of the stored current account, not of the IBAN being
        /// edited, and it changes only when the Account part is reloaded.
        /// </summary>
        public string BankName => Kunde?.AktuelleBankverbindung?.Bank?.name;

        #endregion

        #region commands

        /// <summary>
        /// CommandParameter names the part: "Address", "Festnetz", "Mobil", "EMail", "Fax" or "Account".
        /// </summary>
        public ICommand EditCommand => _EditCommand ?? (_EditCommand = new Command<string>(part => SetEditing(part, true)));

        /// <summary>
        /// Cancel takes the same path as leaving edit mode after a save, so the part's fields go
        /// back to the stored data.
        /// </summary>
        public ICommand CancelCommand => _CancelCommand ?? (_CancelCommand = new Command<string>(part => SetEditing(part, false)));

        /// <summary>
        /// Only the fields that fit the chosen layout are sent. With IsPostfach, street, house
        /// number and addition go as null; otherwise Postfach goes as null.
        /// </summary>
        public ICommand SaveAddressCommand => _SaveAddressCommand ?? (_SaveAddressCommand = new Command(async () => await Save("Address", async () =>
        {
            using (var svc = new RechnungsadresseService(App.Credentials))
            {
                // A house number that is not a whole number is sent as null rather than rejected;
                // for example, "12a" fails int.TryParse and gives null.
                var adressen = await svc.AktualisiereRechnungsadresse(new RechnungsadresseDto
                {
                    Anrede = Anrede, Titel = Titel, Vorname = Vorname, Nachname = Nachname,
                    Adresse = new AdresseDto
                    {
                        Strasse = IsPostfach ? null : Strasse,
                        Hausnummer = !IsPostfach && int.TryParse(Hausnummer, out var nr) ? nr : (int?)null,
                        Zusatz = IsPostfach ? null : Zusatz,
                        Postfach = IsPostfach ? Postfach : null,
                        Plz = Plz, Ort = Ort, Land = Land
                    }
                });
                // An empty or missing list counts as failure, and the returned text becomes the
                // error toast.
                if (adressen == null || adressen.Count == 0)
                {
                    return "Die Rechnungsadresse konnte nicht geändert werden.";
                }
                Kunde.Rechnungsadressen = adressen;
                // The address with the latest GueltigVon becomes current, and a missing date
                // counts as 0, so it sorts first. For example, dates 100, null and 250 select the
                // one at 250.
                Kunde.AktuelleRechnungsadresse = adressen.OrderBy(r => r.GueltigVon ?? 0).Last();
                // The customer is saved through the shared state before Save ends editing, so the
                // reload that follows already shows the new current address.
                StateObject.Instance.SaveAnschlussNutzer();
                return null;
            }
        })));

        /// <summary>
        /// Sends the one field named by the parameter under its JSON name ("festnetz", "mobil", "email", "fax").
        /// </summary>
        public ICommand SaveContactCommand => _SaveContactCommand ?? (_SaveContactCommand = new Command<string>(async part => await Save(part, async () =>
        {
            // part is both the property read by reflection and, lower-cased, the key sent. It must
            // therefore match one of the four string properties exactly; for example, "EMail"
            // reads EMail and is sent as "email".
            using (var svc = new AnschlussnutzerService(App.Credentials))
            {
                var wert = (string)GetType().GetProperty(part).GetValue(this);
                var kunde = await svc.AktualisiereStammdaten(new Dictionary<string, string> { { part.ToLowerInvariant(), wert } });
                if (kunde == null)
                {
                    return "Die Kontaktdaten konnten nicht geändert werden.";
                }
                // The answer replaces the whole shared customer, not one field. Because Kunde
                // reads the state object on each access, the reload after Save shows the server's
                // value.
                StateObject.Instance.Anschlussnutzer = kunde;
                return null;
            }
        })));

        public ICommand SaveAccountCommand => _SaveAccountCommand ?? (_SaveAccountCommand = new Command(async () => await Save("Account", async () =>
        {
            // App.Credentials is passed through an as-cast, so credentials of any other type reach
            // the service as null.
            using (var svc = new BankverbindungService(App.Credentials as EnergieCredentials))
            {
                // The IBAN and BIC are checked first. When the answer holds no bank account, its
                // pruefergebnis text is shown as the error and nothing is saved.
                var pruefung = await svc.PruefeBankverbindung(Iban, Bic);
                var konto = pruefung.bankverbindung;
                if (konto == null)
                {
                    return pruefung.pruefergebnis;
                }
                // The checked account is the base, and a missing IBAN in it is filled from the
                // input. Holder, start date and direct-debit flag always come from the form.
                konto.Iban = konto.Iban ?? Iban;
                konto.Kontoinhaber = Kontoinhaber;
                // Only the date part of GueltigVon is kept, so the account starts at local
                // midnight of the chosen day.
                konto.GueltigVon = GueltigVon.Date.FromLocalTimeToJavaTicks();
                konto.LastschrifteinzugErlaubt = HasEinzugsermaechtigung;
                var konten = await svc.AktualisiereBankverbindung(konto);
                if (konten == null || konten.Count == 0)
                {
                    return "Die Bankdaten konnten nicht geändert werden.";
                }
                Kunde.Bankverbindungen = konten;
                // As with addresses, the account with the latest GueltigVon becomes current, and a
                // missing date counts as 0.
                Kunde.AktuelleBankverbindung = konten.OrderBy(b => b.GueltigVon ?? 0).Last();
                StateObject.Instance.SaveAnschlussNutzer();
                return null;
            }
        })));

        /// <summary>
        /// Runs a save while busy; save returns null on success or the message to show. On success
        /// the part leaves edit mode and shows the kept data.
        /// </summary>
        async Task Save(string part, Func<Task<string>> save)
        {
            // The title and busy flag are set before the await, so bindings show the busy state
            // while the request runs.
            ActivityTitle = "Ihre Daten werden gespeichert.";
            IsRefreshing = true;
            var fehler = await save();
            IsRefreshing = false;
            if (fehler == null)
            {
                SetEditing(part, false);
            }
            // One toast covers both outcomes: the success text or the returned error, with the app
            // title as its title.
            await Toast(fehler == null ? ToastNotificationType.Success : ToastNotificationType.Error, App.Theme.AppTitle, fehler ?? "Ihre Daten wurden geändert.");
        }

        #endregion
    }
}

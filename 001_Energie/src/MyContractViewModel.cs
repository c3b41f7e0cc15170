/*
 * Holds the contract list from StateObject.Instance.Vertraege, tracks one selected contract and
 * exposes its status steps newest first. Assigning Contracts selects the first entry and raises
 * SelectedContractChanged. The select command sends an action sheet of contract numbers through
 * MessagingCenter and switches the selection on the main thread. Each new selection resets the
 * cached first-reading values, which AnfangsStand and AnfangsTag then compute lazily from the
 * earliest reading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Toasts;
using Xamarin.Forms;
using xframe;
using Energie.Extensions;
using xframe.ViewModel;
using Energie.Model;

namespace Energie
{
    public class MyContractViewModel : ViewModelBase, IViewModel
    {
        List<VertragsDto> _Contracts;
        VertragsDto _SelectedContract;
        ObservableCollection<VertragsSchrittDto> _VertragsSchritte;
        ICommand _SelectContractCommand;

        public event EventHandler SelectedContractChanged;

        public MyContractViewModel()
        {
            Contracts = StateObject.Instance.Vertraege;
            // SelectedContract is non-null here only when Contracts had at least one entry. This
            // rebuilds the same filtered, sorted step list that the SelectedContract setter
            // produced.
            if (SelectedContract != null)
            {
                VertragsSchritte = new ObservableCollection<VertragsSchrittDto>(SelectedContract.vertragsschritte.Where(s => !string.IsNullOrEmpty(s.StatusSchritt)).OrderByDescending(s => s.zeitpunkt));
            }
        }

        public Task<bool> LoadModel()
        {
            throw new NotImplementedException();
        }

        public bool LoadModelAsync()
        {
            throw new NotImplementedException();
        }

        public List<VertragsDto> Contracts
        {
            get { return _Contracts; }
            set
            {
                _Contracts = value;
                // A null or empty list leaves SelectedContract as it was and raises no event.
                if (Contracts != null && Contracts.Count > 0)
                {
                    SelectedContract = Contracts.First();
                    var handler = SelectedContractChanged;
                    // The event fires after the first contract is selected, so handlers already
                    // see it in SelectedContract.
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            }
        }

        public VertragsDto SelectedContract
        {
            get { return _SelectedContract; }
            set
            {
                _SelectedContract = value;
                // MinValue marks "not yet computed". Resetting both fields forces AnfangsStand and
                // AnfangsTag to recompute for the new contract.
                _AnfangsStand = double.MinValue;
                _AnfangsTag = long.MinValue;
                // Requires a non-null contract with non-null vertragsschritte. Steps without
                // StatusSchritt are dropped and the rest are sorted newest first by zeitpunkt.
                VertragsSchritte = new ObservableCollection<VertragsSchrittDto>(_SelectedContract.vertragsschritte.Where(s => !string.IsNullOrEmpty(s.StatusSchritt)).OrderByDescending(s => s.zeitpunkt));
                OnPropertyChanged("SelectedContract");
            }
        }
        public ObservableCollection<VertragsSchrittDto> VertragsSchritte
        {
            get { return _VertragsSchritte; }
            set
            {
                _VertragsSchritte = value;
                OnPropertyChanged("VertragsSchritte");
            }
        }



        public ICommand SelectContractCommand { get { return _SelectContractCommand ?? (_SelectContractCommand = new Command(OnSelectContractCommand)); } }
        /// <summary>
        /// Does nothing until Contracts has been assigned.
        /// </summary>
        void OnSelectContractCommand(object obj)
        {
            if (Contracts == null)
            {
                return;
            }
            // Each button label is a vertragsnummer, so the label the user picks identifies the
            // contract.
            var message = new ActionSheetMessage
            {
                Title = "Vertrag:",
                Buttons = Contracts.Select(s => s.vertragsnummer).ToList(),
            };

            message.OnCompleted += result =>
            {
                // A null result leaves the selection unchanged.
                if (result == null)
                {
                    return;
                }
                // The Abbrechen label is treated as cancel and also leaves the selection
                // unchanged.
                if (!result.Equals("Abbrechen"))
                {
                    // The selection change, its PropertyChanged notifications and the event are
                    // queued onto the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SelectedContract = Contracts.FirstOrDefault(c => c.vertragsnummer.Equals(result));
                        var handler = SelectedContractChanged;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                    });
                }
            };
            // The sheet is shown by whatever subscribes to ShowActionSheet on Application.Current,
            // and OnCompleted receives the chosen label.
            MessagingCenter.Send(Application.Current, "ShowActionSheet", message);
        }

        /// <summary>
        /// Cache fields for the earliest reading; MinValue means not computed for the current
        /// selection.
        /// </summary>
        double _AnfangsStand = double.MinValue;
        long _AnfangsTag = long.MinValue;
        public double AnfangsStand
        {
            get
            {
                // Computed once per selection, and 0 when there are no readings or the earliest
                // has no value. Example: a reading dated 200 with value 5.0 and one dated 100 with
                // value 3.5 give 3.5.
                if (_AnfangsStand == double.MinValue)
                {
                    _AnfangsStand = 0;
                    // SelectedContract must be set before this is read; otherwise the access
                    // throws.
                    if (SelectedContract.Ablesungen != null && SelectedContract.Ablesungen.Any())
                    {
                        AblesungsDto ersteAblesung = SelectedContract.Ablesungen.OrderBy(a => a.ablesedatum).FirstOrDefault();
                        double? ablesewert = ersteAblesung?.ablesewert;
                        if (ablesewert.HasValue)
                        {
                            _AnfangsStand = ablesewert.Value;
                        }
                    }
                }
                return _AnfangsStand;
            }
        }

        public long AnfangsTag
        {
            get
            {
                // Follows the same lazy pattern but returns the ablesedatum of the earliest
                // reading, or 0 when there is none.
                if (_AnfangsTag == long.MinValue)
                {
                    _AnfangsTag = 0;
                    if (SelectedContract.Ablesungen != null && SelectedContract.Ablesungen.Any())
                    {
                        AblesungsDto ersteAblesung = SelectedContract.Ablesungen.OrderBy(a => a.ablesedatum).FirstOrDefault();
                        long ? ablesedatum = ersteAblesung?.ablesedatum;
                        if (ablesedatum.HasValue)
                        {
                            _AnfangsTag = ablesedatum.Value;
                        }
                    }
                }
                return _AnfangsTag;
            }
        }
    }
}

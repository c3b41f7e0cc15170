/*
 * Drives a meter-reading entry screen. The user picks a contract and counter, enters a date and a
 * reading, may attach a photo, and sends it through AblesungsService. Assigning Contracts selects
 * the first contract. Choosing a contract on the action sheet also resets Counter, which selects
 * the first counter and toggles ZaehlwerkeVisible. OnSendData validates the typed reading, builds
 * one AblesungsDto, then takes one of two paths: without a photo the reading must pass the
 * plausibility check before it is sent, and with a photo it is sent directly and the image
 * follows. IsRefreshing brackets the whole send, and results are reported by two-second toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Energie.Extensions;
using Energie.Model;
using Plugin.Toasts;
using Xamarin.Forms;
using xframe;
using xframe.ViewModel;
using System.Threading.Tasks;
using XLabs.Platform.Services.Media;


namespace Energie
{

    public partial class MyCounterViewModel : ViewModelBase, IViewModel
    {
        List<VertragsDto> _Contracts;
        VertragsDto _SelectedContract;
        List<ZaehlerDto> _Counter;
        bool _ZaehlwerkeVisible;
        ImageSource _Meter;
        byte[] _PhotoBytes;
        long? _ImageCreationDate;
        string _CameraIcon;
        ZaehlerDto _SelectedCounter;
        DateTime _AbleseDatum;
        string _AbleseDatumFormatted;
        string _Zaehlerstand;
        bool _PhotoAvailable;
        /// <summary>
        /// Captured at construction, so it refers to the synchronization context of the thread that
        /// creates the view model.
        /// </summary>
        readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();

        public event EventHandler SelectedContractChanged;
        public MyCounterViewModel()
        {
            // Setting Contracts selects the first contract before the Counter and Title lines
            // below run. That setter does not assign Counter itself.
            Contracts = StateObject.Instance.Vertraege;

            Title = "Vertrag";
            // With a contract present, Counter is taken from its Zaehler list and Title becomes,
            // for id 42, "Vertrag 42".
            if (SelectedContract != null)
            {
                Counter = SelectedContract.Zaehler;
                Title += $" {SelectedContract.id}";
            }
            // The AbleseDatum setter also fills AbleseDatumFormatted.
            AbleseDatum = DateTime.Now;
            Zaehlerstand = string.Empty;

            // Meter starts as the placeholder meter.png from the asset folder; OnRemovePhoto
            // restores the same image.
            Meter = ImageSource.FromFile($"{AssetFolder}meter.png");

            CameraIcon = $"{AssetFolder}camera.png";
            // With PhotoAvailable false, OnSendData takes the plausibility-checked path.
            PhotoAvailable = false;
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
                // A null or empty list leaves the selection untouched and raises no event.
                // Otherwise the event fires after the first contract is selected.
                if (Contracts != null && Contracts.Count > 0)
                {
                    SelectedContract = Contracts.First();
                    var handler = SelectedContractChanged;
                    handler?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public VertragsDto SelectedContract
        {
            get
            {
                return _SelectedContract;
            }
            set
            {
                _SelectedContract = value;
                OnPropertyChanged("SelectedContract");
            }
        }

        public List<ZaehlerDto> Counter
        {
            get { return _Counter; }
            set
            {
                _Counter = value;
                // Selects the first counter, or null for an empty list. The list itself must be
                // non-null, since FirstOrDefault throws on null.
                SelectedCounter = Counter.FirstOrDefault();
            }
        }
        public bool ZaehlwerkeVisible
        {
            get { return _ZaehlwerkeVisible; }
            set
            {
                _ZaehlwerkeVisible = value;
                OnPropertyChanged("ZaehlwerkeVisible");
            }
        }

        public ImageSource Meter
        {
            get { return _Meter; }
            set
            {
                _Meter = value;
                OnPropertyChanged("Meter");
            }
        }

        public string CameraIcon
        {
            get { return _CameraIcon; }
            set
            {
                _CameraIcon = value;
                OnPropertyChanged("CameraIcon");
            }
        }

        public ZaehlerDto SelectedCounter
        {
            get { return _SelectedCounter; }
            set
            {
                _SelectedCounter = value;
                // Visibility follows whether a counter is selected, so an empty Zaehler list hides
                // the registers.
                ZaehlwerkeVisible = _SelectedCounter != null;
                OnPropertyChanged("SelectedCounter");
            }
        }

        public DateTime AbleseDatum
        {
            get
            {
                return _AbleseDatum;
            }
            set
            {
                _AbleseDatum = value;
                // Keeps the display string in step, using a two-digit day and month and a
                // four-digit year separated by literal dots.
                AbleseDatumFormatted = _AbleseDatum.ToString("dd.MM.yyyy");
                OnPropertyChanged("AbleseDatum");
            }
        }

        public string AbleseDatumFormatted
        {
            get { return _AbleseDatumFormatted; }
            set
            {
                _AbleseDatumFormatted = value;
                OnPropertyChanged("AbleseDatumFormatted");
            }
        }

        public string Zaehlerstand
        {
            get { return _Zaehlerstand; }
            set
            {
                _Zaehlerstand = value;
                OnPropertyChanged("Zaehlerstand");
            }
        }

        public bool PhotoAvailable
        {
            get { return _PhotoAvailable; }
            set
            {
                _PhotoAvailable = value;
                OnPropertyChanged("PhotoAvailable");
            }
        }


        ICommand _SelectContractCommand;
        public ICommand SelectContractCommand { get { return _SelectContractCommand ?? (_SelectContractCommand = new Command(OnSelectContract)); } }


        ICommand _RemovePhotoCommand;
        public ICommand RemovePhotoCommand { get { return _RemovePhotoCommand ?? (_RemovePhotoCommand = new Command(OnRemovePhoto)); } }
        /// <summary>
        /// Restores the placeholder and clears PhotoAvailable, so the next send goes through the
        /// plausibility check again. _PhotoBytes keeps its content.
        /// </summary>
        void OnRemovePhoto(object obj)
        {
            Meter = ImageSource.FromFile($"{AssetFolder}meter.png");
            PhotoAvailable = false;
        }



        ICommand _SendDataCommand;
        public ICommand SendDataCommand { get { return _SendDataCommand ?? (_SendDataCommand = new Command(OnSendData)); } }
        /// <summary>
        /// Sends the stored photo as Base64 together with its creation time and the selected
        /// contract number. Without photo bytes it returns false and makes no call; otherwise it
        /// returns the service's result.
        /// </summary>
        async Task<bool> SendImage()
        {
            var vtgNr = SelectedContract.vertragsnummer;

            if (_PhotoBytes == null)
            {
                return false; // kein Foto vorhanden
            }
            // A new service is created per call and disposed by the using block after the await
            // completes.
            using (var ablesungsService = new AblesungsService(App.Credentials))
            {
                var fotoData = Convert.ToBase64String(_PhotoBytes);
                return await ablesungsService.UebermittleBild(fotoData, _ImageCreationDate, vtgNr);
            }
        }

        /// <summary>
        /// Wraps the single reading in a one-element list, the shape UebermittleAblesung takes, and
        /// returns its success flag.
        /// </summary>
        async Task<bool> SendData(AblesungsDto ablesung)
        {
            var ablesungen = new List<AblesungsDto>
            {
                ablesung
            };

            using (var ablesungsService = new AblesungsService(App.Credentials))
            {
                return await ablesungsService.UebermittleAblesung(ablesungen);
            }
        }

        /// <summary>
        /// Asks the server whether the reading is plausible, using the same one-element list shape.
        /// </summary>
        async Task<bool> CheckData(AblesungsDto ablesung)
        {
            var ablesungen = new List<AblesungsDto>
            {
                ablesung
            };

            using (var ablesungsService = new AblesungsService(App.Credentials))
            {
                var result = await ablesungsService.PlausibilisiereAblesung(ablesungen);
                // plausibel is nullable; .Value throws when the reply leaves it unset, and
                // OnSendData's catch then shows the generic failure toast.
                return result.plausibel.Value;
            }
        }



        ICommand _TakePhotoCommand;
        public ICommand TakePhotoCommand { get { return _TakePhotoCommand ?? (_TakePhotoCommand = new Command(OnTakePhoto)); } }

        /// <summary>
        /// TakePhotoAsync is started without awaiting, so the command returns at once.
        /// </summary>
        void OnTakePhoto(object parameter)
        {
            TakePhotoAsync().DoNotAwait();
        }

        /// <summary>
        /// Uses the same action-sheet selection as the contract view, but also reloads Counter for
        /// the chosen contract, which reselects its first counter.
        /// </summary>
        void OnSelectContract(object obj)
        {
            if (Contracts == null)
            {
                return;
            }
            var message = new ActionSheetMessage
            {
                Title = "Vertrag:",
                Buttons = Contracts.Select(s => s.vertragsnummer).ToList(),
            };

            message.OnCompleted += result =>
            {
                if (result == null)
                {
                    return;
                }
                if (!result.Equals("Abbrechen"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SelectedContract = Contracts.FirstOrDefault(c => c.vertragsnummer.Equals(result));
                        Counter = SelectedContract.Zaehler;
                        var handler = SelectedContractChanged;
                        handler?.Invoke(this, EventArgs.Empty);
                    });
                }
            };
            MessagingCenter.Send(Application.Current, "ShowActionSheet", message);
        }


        async void OnSendData(object obj)
        {
            // Set first, then cleared on each return path below, including the catch.
            IsRefreshing = true;
            var notificator = DependencyService.Get<IToastNotificator>();
            try
            {
                if (string.IsNullOrEmpty(Zaehlerstand))
                {
                    await notificator.Notify(ToastNotificationType.Warning, App.Theme.AppTitle, "Bitte geben Sie den abgelesenen Zählerstand an.", TimeSpan.FromSeconds(2));
                    IsRefreshing = false;
                    return;
                }

                // Parses with the current culture, so under a German culture "123,5" yields 123.5.
                var ok = double.TryParse(Zaehlerstand, out var zaehlerstand);
                if (!ok)
                {
                    await notificator.Notify(ToastNotificationType.Warning, App.Theme.AppTitle, "Bitte geben Sie einen gültigen Zählerstand an.", TimeSpan.FromSeconds(2));
                    IsRefreshing = false;
                    return;
                }

                var ablesedatum = AbleseDatum.FromLocalTimeToJavaTicks();
                // Only the first channel of the selected counter becomes obiskanal. With no
                // counter selected, geraetenummer, id and obiskanal are all null.
                var ablesung = new AblesungsDto
                {
                    geraetenummer = SelectedCounter?.geraetenummer,
                    id = SelectedCounter?.id,
                    obiskanal = SelectedCounter?.kanaele[0].kanal,
                    vertragsId = SelectedContract.vertragsnummer,
                    ablesedatum = ablesedatum,
                    ablesewert = zaehlerstand,
                };
                // Without a photo the reading must first be judged plausible. An implausible
                // reading is not sent, and the user is asked for a photo instead.
                if (!PhotoAvailable)
                {
                    // erste Prüfung der Daten
                    var plausibel = await CheckData(ablesung);
                    // sendet die Daten
                    if (plausibel)
                    {
                        // Only a successful send is announced on this path.
                        var dataSent = await SendData(ablesung);
                        if (dataSent)
                        {
                            await notificator.Notify(ToastNotificationType.Success, App.Theme.AppTitle, "Wir haben Ihren Zählerstand empfangen.", TimeSpan.FromSeconds(2));
                        }
                    }
                    else
                    {
                        await notificator.Notify(ToastNotificationType.Error, App.Theme.AppTitle, "Der angegebene Zählerstand ist unplausibel, bitte schicken Sie uns ein Foto vom Zähler.", TimeSpan.FromSeconds(2));
                        IsRefreshing = false;
                        return;
                    }
                }
                else
                {
                    // With a photo the plausibility check is skipped. The reading is sent first,
                    // and the image only once the reading is accepted.
                    var dataSent = await SendData(ablesung);
                    if (dataSent)
                    {
                        await notificator.Notify(ToastNotificationType.Success, App.Theme.AppTitle, "Wir haben Ihren Zählerstand empfangen.", TimeSpan.FromSeconds(2));
                        // Bild schicken
                        var imageSent = await SendImage();
                        if (imageSent)
                        {
                            await notificator.Notify(ToastNotificationType.Success, App.Theme.AppTitle, "Das Zählerstandsbild wurde übermittelt.", TimeSpan.FromSeconds(2));
                        }
                        else
                        {
                            await notificator.Notify(ToastNotificationType.Error, App.Theme.AppTitle, "Das Zählerstandsbild konnte nicht übermittelt werden.", TimeSpan.FromSeconds(2));
                        }
                    }
                }
                IsRefreshing = false;

            }
            catch (Exception)
            {
                // Any exception from the steps above ends in this one generic toast, such as an
                // unset plausibel value or an empty kanaele list.
                await notificator.Notify(ToastNotificationType.Error, App.Theme.AppTitle, "Leider konnten wir Ihren Zählerstand nicht verarbeiten.", TimeSpan.FromSeconds(2));
                IsRefreshing = false;
                return;
            }
        }

        ICommand _PickerCommand;
        public ICommand PickerCommand { get { return _PickerCommand ?? (_PickerCommand = new Command(OnPickerCommand)); } }
        void OnPickerCommand(object obj)
        {
        }
        public string PickerIcon
        {
            get { return $"{AssetFolder}calendar.png"; }
        }
    }

}

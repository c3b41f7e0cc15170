/*
 * Tracks whether a car is parked and keeps the parking image path in step with that flag. The flag
 * starts true when stored latitude and longitude properties both exist, and a command toggles it.
 */
using System.Windows.Input;
using Xamarin.Forms;
using xframe.Model;

namespace xframe.ViewModel
{
    public class CarFinderViewModel : PageViewModel
    {
        private ICommand _ParkCarCommand;
        public ICommand ParkCarCommand
        {
            // The command is created on first read and flips the flag each time it runs.
            get { return _ParkCarCommand ?? (_ParkCarCommand = new Command(() => IsCarParked = !IsCarParked)); }
        }

        private bool _IsCarParked;

        public bool IsCarParked
        {
            get { return _IsCarParked; }
            set
            {
                _IsCarParked = value;
                // Setting the flag also sets the image; for example, with AssetFolder "img/" a
                // parked car shows "img/noparking.png".
                ParkingImage = _IsCarParked ? $"{AssetFolder}noparking.png" : $"{AssetFolder}parking.png";
                
                OnPropertyChanged("IsCarParked");
            }
        }

        private string _ParkingImage;

        public string ParkingImage
        {
            get { return _ParkingImage; }
            set
            {
                _ParkingImage = value;
                OnPropertyChanged("ParkingImage");
            }
        }

        public CarFinderViewModel()
        {
            ParkingImage = $"{AssetFolder}parking.png";

            // Both coordinates must be present; one alone leaves the car unparked.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("CarFinderLatitude") &&
                Xamarin.Forms.Application.Current.Properties.ContainsKey("CarFinderLongitude"))
            {
                IsCarParked = true;
            }
        }
    }
}

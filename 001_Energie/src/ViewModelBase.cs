/*
 * Supplies the shared base for view models: icon paths under AssetFolder, a two-second toast
 * helper, and an IsRefreshing flag that notifies only on real changes. On Android the constructor
 * starts instances already refreshing; other platforms get a translated wait title instead.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Plugin.Toasts;
using Xamarin.Forms;
using xframe;
using xframe.ViewModel;

namespace Energie
{
    public abstract class ViewModelBase : PageViewModel
    {
        bool _IsRefreshing;

        public ViewModelBase()
        {
            if (Device.OS == TargetPlatform.Android)
            {
                _IsRefreshing = true;
            }
            else
            {
                ActivityTitle = Translate("ONE_MOMENT_PLEASE");
            }
        }

        public string EditIcon
        {
            get { return $"{AssetFolder}edit.png"; }
        }


        public string CancelIcon
        {
            get { return $"{AssetFolder}cancel.png"; }
        }

        public string ApplyIcon
        {
            get { return $"{AssetFolder}apply.png"; }
        }
        public string ListIcon
        {
            get { return $"{AssetFolder}down.png"; }
        }

        public async Task<bool> Toast(ToastNotificationType type, string title, string message)
        {
            await DependencyService.Get<IToastNotificator>().Notify(type, title, message, TimeSpan.FromSeconds(2));
            // Returns true once the toast has been awaited; exceptions from Notify propagate to
            // the caller.
            return true;
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set
            {
                // Equal values are skipped, so repeated false assignments raise no extra
                // notification.
                if (_IsRefreshing != value)
                {
                    _IsRefreshing = value;
                    OnPropertyChanged("IsRefreshing");
                }
            }
        }
    }
}

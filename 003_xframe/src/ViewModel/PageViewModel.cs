/*
 * Base for page view models. It raises change notices for the title, loading flag and activity
 * text, and hands out commands for item taps, item selection and back navigation. It also exposes
 * the running XApp, its asset folder, translation and network state. Each command is created on
 * first read, cached, and calls a virtual hook that does nothing unless a subclass overrides it,
 * while the can-execute hooks return true. Pushed and Popped are empty hooks that subclasses
 * override to react to navigation.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using xframe.i18n;
using xframe.Model;
using xframe.Navigation;

namespace xframe.ViewModel
{
    public abstract class PageViewModel : NotifyPropertyChangedBase, INavigatingViewModel
    {
        private string _title;
        private ICommand _ItemTappedCommand;
        private Command _ItemSelectedCommand;
        private ICommand _BackCommand;
        private bool _isLoading; 

        public XApp App
        {
            // The as cast yields null when the current application is not an XApp.
            get { return Application.Current as XApp; }
        }

        public string AssetFolder
        {
            get { return App.AssetFolder; }
        }

        public PageViewModel()
        {
            ActivityTitle = "";
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Notifies only on a real change, so assigning the same title raises nothing.
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Navigation of the ModelViewModel to set directly if required.
        /// </summary>
        public IViewModelNavigation ViewModelNavigation { get; set; }

        public ICommand ItemTappedCommand
        {
            get
            {
                if (_ItemTappedCommand == null)
                {
                    // Created once and cached, so every binding that reads this property gets the
                    // same command.
                    _ItemTappedCommand = new Command(this.OnItemTapped);
                }
                return _ItemTappedCommand;
            }
        }

        protected virtual void OnItemTapped(object obj)
        {
        }

        public ICommand ItemSelectedCommand
        {
            get
            {
                if (_ItemSelectedCommand == null)
                {
                    _ItemSelectedCommand = new Command(this.OnItemSelected, this.OnItemSelectedCanExecute);
                }
                return _ItemSelectedCommand;
            }
        }

        protected virtual bool OnItemSelectedCanExecute(object arg)
        {
            return true;
        }

        public ICommand BackCommand
        {
            get { return _BackCommand ?? (_BackCommand = new Command(this.OnBackButtonPressed, this.OnBackButtonCanExecute)); }
        }

        protected virtual bool OnBackButtonCanExecute(object arg)
        {
            return true;
        }

        protected virtual void OnBackButtonPressed(object parameter)
        {
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // Like Title, this notifies only when the value actually changes.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        private string _ActivityTitle;

        public string ActivityTitle
        {
            get
            {
                return _ActivityTitle;
            }
            set
            {
                // Unlike Title and IsLoading, this raises a change even when the same value is
                // assigned.
                _ActivityTitle = value;
                OnPropertyChanged("ActivityTitle");
            }
        }

        protected virtual void OnItemSelected(object parameter)
        {
        }

        protected string Translate(string key)
        {
            // A new Helper is created for each lookup.
            return new Helper().Translate(key);
        }

        public bool IsInternetReachable
        {
            get
            {
                // Asks the IPlatformService registered with DependencyService on every read; the
                // result is not cached.
                return DependencyService.Get<IPlatformService>().IsInternetReachable();
            }
        }

        public virtual void Pushed()
        {
            
        }

        public virtual void Popped()
        {
            
        }
    }
}

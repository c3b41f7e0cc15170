/*
 * Holds the event list for the selected fair and keeps its local database rows in step with the
 * backend. LoadModel reads a per-fair version stored in a Property row and fetches everything when
 * that version is 0. It then loads the fair's events from the database into Events and requests
 * later changes in the background. Popped starts the same background request. ApplyUpdates writes
 * each received event and the highest version seen, and later requests send that version as the
 * last known one. SelectedFair must be set first, because the version key and the database query
 * both use its Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using xframe.i18n;
using xframe.Model;

namespace xframe.ViewModel
{
    public class EventViewModel : PageViewModel, IViewModel
    {
        public EventViewModel()
        {
            this.Title = "Programm";
        }

        private Fair _SelectedFair;

        public Fair SelectedFair
        {
            get
            {
                return _SelectedFair;
            }
            set
            {
                _SelectedFair = value;
                OnPropertyChanged("SelectedFair");
            }
        }

        private bool _IsRefreshing;

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set
            {
                _IsRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        } 

        private ObservableCollection<Event> _Events;

        public ObservableCollection<Event> Events
        {
            get { return _Events; }
            set
            {
                _Events = value;
                OnPropertyChanged("Events");
            }
        }

        private void ApplyUpdates(DtoEvents dto)
        {
            if (dto != null)
            {
                try
                {
                    // Events flagged Deleted == 1 are removed and all others are inserted or
                    // replaced. The stored value becomes this batch's highest version; for
                    // example, versions 3, 5 and 4 store "5". A batch with no positive version
                    // leaves the stored value unchanged.
                    var version = 0;
                    foreach (var info in dto.Events)
                    {
                        version = Math.Max(info.V, version);

                        if (info.Deleted == 1)
                            App.Connection.Delete(info);
                        else
                            App.Connection.InsertOrReplace(info);
                    }

                    if (version > 0)
                    {
                        var value = App.Connection.Table<Property>().Where(o => o.Name.Equals(VersionIdentifier)).SingleOrDefault();
                        if (value != null)
                        {
                            value.Value = version.ToString();
                            App.Connection.Update(value);
                        }
                        else
                        {
                            value = new Property {Name = VersionIdentifier, Value = version.ToString()};
                            App.Connection.Insert(value);
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        private string VersionIdentifier
        {
            get
            {
                // Gives one key per fair, for example "version_events#12" for fair 12; reading it
                // needs a non-null SelectedFair.
                return $"version_events#{SelectedFair.Id}";
            }
        }

        public async virtual Task<bool> LoadModel()
        {
            // A null Events list marks the first load, which shows the loading indicator; later
            // loads show the refresh indicator instead.
            var initial = Events == null;
            if (initial)
            {
                IsLoading = true;
            }
            else
            {
                IsRefreshing = true;
            }

            // If we have no data, we need to request a fresh set
            if (Version == 0)
            {
                await GetRemoteUpdates(0);
            }
            LoadFromDatabase();
            // When the full fetch above stored a version, this check passes too, so a background
            // request follows it.
            if (Version > 0)
            {
                GetRemoteUpdatesAsync(Version);
            }

            if (initial)
            {
                IsLoading = false;
            }
            else
            {
                IsRefreshing = false;
            }
            return true;

        }

        /// <summary>
        /// Starts nothing and reports false.
        /// </summary>
        public bool LoadModelAsync()
        {
            return false;
        }

        public override void Popped()
        {
            base.Popped();
            // Returning to this page requests the changes made since the stored version.
            GetRemoteUpdatesAsync(Version);
        }

        public bool GetRemoteUpdatesAsync(int lastKnownVersion)
        {
            // Without a selected fair nothing is requested and false is returned.
            if (SelectedFair == null)
            {
                return false;
            }
            using (var svc = new EventService())
            {
                Task<DtoEvents> request = svc.RequestData(SelectedFair.Id, lastKnownVersion);

                // The continuation writes the result on the main thread but does not rebuild
                // Events, so new rows appear on the next LoadFromDatabase.
                request.ContinueWith(
                    t => Device.BeginInvokeOnMainThread(() =>
                    {
                        var result = request.Result;
                        ApplyUpdates(result);
                    }));
            }

            return true;
        }

        public async Task<bool> GetRemoteUpdates(int lastKnownVersion)
        {
            if (SelectedFair == null)
            {
                return false;
            }
            using (var svc = new EventService())
            {
                var dto = await svc.RequestData(SelectedFair.Id, lastKnownVersion);
                ApplyUpdates(dto);
            }
            return true;
        }

        private void LoadFromDatabase()
        {
            // A new collection replaces the old one each time, raising one change for Events
            // instead of one per item.
            Events = new ObservableCollection<Event>();

            // Only the selected fair's events that are not marked deleted are listed, earliest
            // DateFrom first.
            foreach (var dateEvent in App.Connection.Table<Event>().Where(o => o.Deleted == 0 && o.IdFair == SelectedFair.Id).OrderBy(o => o.DateFrom).ToList<Event>())
            {
                Events.Add(dateEvent);
            }
        }

        public int Version
        {
            get
            {
                // A missing row for this fair's key yields 0, which makes LoadModel fetch
                // everything.
                var row = App.Connection.Table<Property>().Where(o => o.Name.Equals(VersionIdentifier)).FirstOrDefault();
                if (row == null)
                {
                    return 0;
                }
                return Int32.Parse(row.Value);
            }
        }
    }
}

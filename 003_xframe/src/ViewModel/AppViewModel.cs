/*
 * Keeps the app record in the local database in step with the backend and exposes it as App.Item.
 * LoadModel chooses between a blocking first fetch and a cached load followed by a background
 * update. Both fetch paths send the last stored version to AppService and pass the response to
 * ApplyUpdates, which writes the record and the new version. LoadFromDatabase then reads the
 * record back. The version lives in a Property row named version_app, which Version reads and
 * ApplyUpdates writes, so every load depends on what the previous update stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using xframe.Model;
using xframe.View;

namespace xframe.ViewModel
{
    public class AppViewModel : PageViewModel, IViewModel
    {
        public AppViewModel()
        {
        }

        public async Task<bool> LoadModel()
        {
            IsLoading = true;

            // If we have no data, we need to request a fresh set
            if (Version == 0)
            {
                // With no stored version, the full fetch is awaited first so that LoadFromDatabase
                // has a record to read.
                await GetRemoteUpdates(0);
                LoadFromDatabase();
            }
            else
            {
                // Cached data is shown at once; the update started next finishes later and reloads
                // App.Item on its own.
                LoadFromDatabase();
                GetRemoteUpdatesAsync(Version);
            }

            IsLoading = false;
            return true;
        }

        /// <summary>
        /// Only starts the background update and returns true without waiting for it.
        /// </summary>
        public bool LoadModelAsync()
        {
            GetRemoteUpdatesAsync(Version);
            return true;
        }

        public int Version
        {
            get
            {
                // A missing version_app row means nothing has been stored yet, so 0 is returned
                // and callers fall back to a full fetch.
                var row = App.Connection.Table<Property>().Where(o => o.Name.Equals("version_app")).FirstOrDefault();
                if (row == null)
                {
                    return 0;
                }

                return Int32.Parse(row.Value);
            }
        }

        public async Task<bool> GetRemoteUpdates(int lastKnownVersion)
        {
            using (var svc = new AppService())
            {
                DtoApp dto = await svc.RequestData(lastKnownVersion);
                ApplyUpdates(dto);
            }
            return true;
        }

        public void GetRemoteUpdatesAsync(int lastKnownVersion)
        {
            using (var svc = new AppService())
            {
                Task<DtoApp> request = svc.RequestData(lastKnownVersion);
                // The request is not awaited; the continuation moves to the main thread before it
                // touches the database and App.Item.
                request.ContinueWith(
                    t => Device.BeginInvokeOnMainThread(() =>
                    {
                        // A response that failed, is null or carries no app entry leaves the
                        // stored data and App.Item unchanged and sends no message.
                        if (request.Status != TaskStatus.RanToCompletion || request.Result == null || request.Result.App == null || request.Result.App.Count == 0)
                            return;

                        ApplyUpdates(request.Result);
                        LoadFromDatabase();
                        // Listeners subscribed to AppDataChanged learn that App.Item has just been
                        // reloaded.
                        MessagingCenter.Send(new Notification(), "AppDataChanged");
                    }));
            }
        }

        private void ApplyUpdates(DtoApp dto)
        {
            if (dto == null)
            {
                return;
            }
            try
            {
                // Only the first video's URL and title are copied; with no videos both fields are
                // written as empty strings.
                var url = string.Empty;
                var title = string.Empty;
                var videos = dto.Videos;
                if (videos != null && videos.Count > 0)
                {
                    url = videos.First().Url;
                    title = videos.First().Title;
                }
                App item = dto.App.FirstOrDefault();
                if (item != null)
                {
                    // Negative versions clamp to 0, which skips the version write below; for
                    // example, V = 7 stores "7" under version_app.
                    int version = Math.Max(item.V,0);
                    
                    item.VideoUrl = url;
                    item.VideoTitle = title;
                    App.Connection.InsertOrReplace(item);
                    
                    // Any exception in these steps stops the remaining ones and is not passed on
                    // to the caller.
                    if (version > 0)
                    {
                        var value = App.Connection.Table<Property>().Where(o => o.Name.Equals("version_app")).SingleOrDefault();
                        if (value != null)
                        {
                            value.Value = version.ToString();
                            App.Connection.Update(value);
                        }
                        else
                        {
                            value = new Property {Name = "version_app", Value = version.ToString()};
                            App.Connection.Insert(value);
                        }
                    }
                }
            }
            catch(Exception e)
            {

            }
        }

        private void LoadFromDatabase()
        {
            // SingleOrDefault yields null when the table has no row.
            App.Item = App.Connection.Table<App>().SingleOrDefault();
        }
    }
}

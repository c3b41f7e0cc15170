/*
 * Fetches news for one fair as a DtoNews through a GET request whose path holds the app id, the
 * fair id and the last known version.
 */
using System.Threading.Tasks;
using RestSharp.Portable;
using xframe.Model;
using xframe.ViewModel;

namespace xframe.Services {
    // Laden von Nachrichten aus der API
    // Datamodel: FairsNews (SQLite)
    public class NewsService : ServiceBase {
        public async Task<DtoNews> RequestData (int idFair, int lastKnownVersion) {
            // When offline it returns null rather than throwing, so callers must check for null.
            if (!IsInternetReachable) {
                // Kein Internet-Zugriff
                return null;
            }

            return await Helper.RequestData <DtoNews> (
                              string.Format ("https://www.app-backend.example/api/xframe/news/{0}/{1}/{2}", (int) App.Id, idFair, lastKnownVersion), Method.GET, null);
        }
    }
}

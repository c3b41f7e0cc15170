/*
 * Requests event changes for one fair from the backend, returning null instead of data when
 * offline or when the request throws.
 */
using System;
using System.Threading.Tasks;
using RestSharp.Portable;
using xframe.Model;

namespace xframe.ViewModel
{
    public class EventService : ServiceBase
    {
        public async Task<DtoEvents> RequestData(int fairId, int lastKnownVersion)
        {
            if (!IsInternetReachable)
            {
                return null;
            }

            try
            {
                // The path carries the app id, fair id, device id and last known version in that
                // order, and the request is a POST with no body.
                var url = string.Format("https://backend.example/api/xframe/events/{0}/{1}/{2}/{3}", (int)App.Id, fairId, App.DeviceId, lastKnownVersion);
                return await Helper.RequestData<DtoEvents>(url, Method.POST, null, null);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

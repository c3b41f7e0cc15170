/*
 * Fetches fairs changed since a given version with a GET whose query carries app id, device id, a
 * number chosen per platform by OnPlatform, and that version; null when offline or on failure.
 */
using System;
using System.Threading.Tasks;
using xframe.Model;
using xframe.Services;
using RestSharp.Portable;
using Newtonsoft.Json;

namespace xframe.ViewModel
{
	public class FairService : ServiceBase
	{
		public async Task<DtoFairs> RequestData (int lastKnownVersion)
		{
			if (!IsInternetReachable)
				return null;
			
			string url = string.Format (
				"https://backend.example/api/xframe/v2/fairs/{0}?Uid={1}&Platform={2}&Version={3}",
				(int)App.Id, 															
				App.DeviceId,
				Xamarin.Forms.Device.OnPlatform<int>(1, 2, 3),													
				lastKnownVersion); 															
			
			return await Helper.RequestData<DtoFairs> (url, RestSharp.Portable.Method.GET);
		}
	}
}

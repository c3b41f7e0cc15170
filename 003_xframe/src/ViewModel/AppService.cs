/*
 * Asks the backend for app data newer than a given version, with the app id, device id and that
 * version in a POST URL; yields null when offline or when the request fails.
 */
using System;
using System.Threading.Tasks;
using xframe.Model;
using xframe.Services;
using RestSharp.Portable;
using Newtonsoft.Json;

namespace xframe.ViewModel
{
	public class AppService : ServiceBase
	{

		public async Task<DtoApp> RequestData (int lastKnownVersion)
		{
			if (!IsInternetReachable)
				return null; 

			string url = string.Format ("https://backend.example/api/xframe/app/{0}/{1}/{2}", (int)App.Id, App.DeviceId, lastKnownVersion); 
			return await Helper.RequestData<DtoApp> (url, RestSharp.Portable.Method.POST);
		}

		public void RegisteredForRemoteNotifications ()
		{
			
		}
	}
}

/*
 * Registers a device for push notifications by sending one GET request. Its query string is built
 * from the app id, platform service data, the device token and the push settings. The call blocks
 * on the result, and both exceptions and non-success responses are ignored, so the caller gets no
 * signal whether registration worked.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace xframe.Services {
    public class ApnsService {
        public static void Register(AppId id, IPlatformService service, string deviceToken, string pushBadge = "enabled", string pushAlert = "enabled", string pushSound = "enabled") {
            // Device.OnPlatform picks its argument for iOS, Android or Windows Phone in that
            // order, so the platform code is 0, 3 or 2.
            var platform = Device.OnPlatform("0", "3", "2");

            using (var client = new HttpClient ()) {
                // Only the device name and model are escaped; the other values go into the URL as
                // they are.
                var apnsUrl = string.Format("https://app-backend.example/messe-framework/apns.php?{0}&{1}&{2}&{3}&{4}&{5}&{6}&{7}&{8}&{9}&{10}&{11}",
                    string.Format("task={0}", "register"),
                    string.Format("appid={0}", (int) id),
                    string.Format("appversion={0}", service.AppVersion),
                    string.Format("deviceuid={0}", service.DeviceId),
                    string.Format("devicetoken={0}", deviceToken),
                    string.Format("devicename={0}", Uri.EscapeDataString(service.DeviceName)),
                    string.Format("devicemodel={0}", Uri.EscapeDataString(service.DeviceModel)),
                    string.Format("deviceversion={0}", service.OSVersion),
                    string.Format("pushbadge={0}", pushBadge),
                    string.Format("pushalert={0}", pushAlert),
                    string.Format("pushsound={0}", pushSound),
                    string.Format("platform={0}", platform));

                try {
                    var response = client.GetAsync(apnsUrl).Result;

                    if (response.IsSuccessStatusCode) {
                        var result = response.Content.ReadAsStringAsync().Result;
                    }
                } catch (Exception) {
                }
            }
        }
    }
}

/*
 * Downloads one document as a PDF and writes its bytes to the document's local file through the
 * platform service. Get returns true only after the bytes are written. It returns false without a
 * network connection, on any status other than OK, or when anything throws, because the catch
 * block swallows all exceptions.
 */
using System;
using xframe;
using xframe.Model;
using xframe.ViewModel;
using System.Threading.Tasks;
using RestSharp.Portable;
using RestSharp.Portable.HttpClient;
using Xamarin.Forms;

namespace Energie
{
    public class DokumenteService : EnergieService
    {
        public DokumenteService(ICredentials credentials) : base(credentials)
        {
            
        }

        public async Task<bool> Get(Document document)
        {
            if (IsInternetReachable == false) 
            {
                return false;
            }

            try 
            {
                var platformService = DependencyService.Get<IPlatformService>();

                // The as-cast yields null for credentials of another type. The URL formatting then
                // throws, and the catch turns that into false.
                var credentials = Credentials as EnergieCredentials;
                // The remote id, supplier id, escaped account name and escaped password all travel
                // in the query string. int.Parse throws a FormatException for a non-numeric
                // RemoteFile, which also ends in false.
                var url = string.Format("{0}/dokumente/get?id={1}&versorgerId={2}&username={3}&passwort={4}", credentials.Url, int.Parse(document.RemoteFile), credentials.VersorgerId, Uri.EscapeDataString(credentials.UserAccount), Uri.EscapeDataString(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.GET);
                request.AddHeader("Accept", "application/pdf");

                var response = await client.Execute<object>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) 
                {
                    var bytes = response.RawBytes;
                    // StandplanViewModel later checks LocalFileExists to learn whether this write
                    // happened.
                    platformService.WriteAllBytes(document.LocalFile, bytes);

                    return true; 
                }
            }
            catch(Exception) 
            {
            }

            return false;
        }
    }
}

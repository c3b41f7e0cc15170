/*
 * Fetches contract data over REST with three GET calls. Each call builds its URL from the Url of
 * the EnergieCredentials passed to the base class, then creates a client and request through
 * base-class helpers. Every method returns null when offline, on any exception, or on a non-OK
 * status. GetVertrag returns the raw response body, while the other two return the deserialized
 * lists.
 */
namespace Energie
{
    using System;
    using System.Net;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    using RestSharp.Portable;

    using xframe.ViewModel;

    using Energie.Model;

    public class VertragService : EnergieService
    {
        public VertragService (xframe.ViewModel.ICredentials credentials) : base (credentials)
        {
        }

        public async Task<string> GetVertrag(string kundennummer)
        {
            // The method returns null before any request when the network is unreachable, so
            // callers cannot tell this case apart from a failed call.
            if(!this.IsInternetReachable)
                return null;

            try 
            {
                // If Credentials is not EnergieCredentials, the cast gives null. The next line
                // then throws, the empty catch swallows it, and the method returns null.
                var c = Credentials as EnergieCredentials;
                // With Url X and number 123, the request goes to
                // X/vertrag/get?anschlussnutzerId=123.
                var url = String.Format ("{0}/vertrag/get?anschlussnutzerId={1}", c.Url, kundennummer);

                var client = CreateClient (Credentials, new Uri(url));
                var request = CreateRequest (Method.GET);

                // The call is typed as a list of VertragsDto, but only the raw Content string is
                // handed back.
                var vertrag = await client.Execute<List<VertragsDto>>(request);

                // Any status other than 200 falls through to the null return.
                if(vertrag.StatusCode == HttpStatusCode.OK)    
                    return vertrag.Content;        
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<List<ZaehlerDto>> GetZaehler(string vertragsnummer)
        {
            if(!this.IsInternetReachable)
                return null;

            try 
            {
                var c = Credentials as EnergieCredentials;
                var url = String.Format ("{0}/vertrag/geraete?vertragId={1}", c.Url, vertragsnummer);

                var client = CreateClient (Credentials, new Uri(url));
                var request = CreateRequest (Method.GET);

                // Data is the device list deserialized from the response body.
                var zaehler = await client.Execute<List<ZaehlerDto>>(request);

                if(zaehler.StatusCode == HttpStatusCode.OK)
                    return zaehler.Data;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<List<VerbrauchDto>> GetVerbraeuche(string vertragsnummer)
        {
            if(!this.IsInternetReachable)
                return null;

            try 
            {
                var c = Credentials as EnergieCredentials;
                var url = String.Format ("{0}/vertrag/verbraeuche?vertragId={1}", c.Url, vertragsnummer);

                var client = CreateClient (Credentials, new Uri(url));
                var request = CreateRequest (Method.GET);

                // The vertragId query parameter is built in the same way as in GetZaehler. Data
                // holds the deserialized consumption entries.
                var verbraeuche = await client.Execute<List<VerbrauchDto>>(request);

                if(verbraeuche.StatusCode == HttpStatusCode.OK)
                    return verbraeuche.Data;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}

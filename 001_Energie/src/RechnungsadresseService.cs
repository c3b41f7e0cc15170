/*
 * Sends an updated billing address to the server and returns the billing-address list from the
 * response. The body is built as an anonymous object whose lowercase keys mirror
 * RechnungsadresseDto, serialized with null members left out, then parsed back before being
 * attached to the request. The method returns null without a network connection, on any status
 * other than OK, or when anything throws, because the catch block swallows every exception. A null
 * data.Adresse or credentials that are not EnergieCredentials land in that catch.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Energie.Extensions;
using Energie.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using xframe;

namespace Energie
{
    public class RechnungsadresseService : EnergieService
    {
        public RechnungsadresseService(xframe.ViewModel.ICredentials credentials) : base(credentials)
        {

        }

        public async Task<List<RechnungsadresseDto>> AktualisiereRechnungsadresse(RechnungsadresseDto data)
        {
            if (IsInternetReachable == false)
            {
                return null;
            }

            try
            {
                var credentials = Credentials as EnergieCredentials;
                // The supplier id and the escaped account name and password go into the query
                // string, as in DokumenteService.
                var url = string.Format("{0}/rechnungsadresse/aktualisiereRechnungsadresse?versorgerId={1}&username={2}&passwort={3}", credentials.Url, credentials.VersorgerId, Uri.EscapeDataString(credentials.UserAccount), Uri.EscapeDataString(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(RestSharp.Portable.Method.POST);

                // NullValueHandling.Ignore drops null members. For example, a null Zusatz produces
                // an address object with no "zusatz" key at all, rather than "zusatz": null.
                var content = JsonConvert.SerializeObject(new 
                {
                    adresse = new { 
                        strasse = data.Adresse.Strasse, 
                        hausnummer = data.Adresse.Hausnummer, 
                        zusatz = data.Adresse.Zusatz,
                        postfach = data.Adresse.Postfach,
                        plz = data.Adresse.Plz,
                        ort = data.Adresse.Ort,
                        land = data.Adresse.Land
                    },
                    anrede = data.Anrede,
                    vorname = data.Vorname,
                    nachname = data.Nachname,
                    titel = data.Titel
                }, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                // Parsing the string back hands AddBody a JSON object rather than a plain string.
                // Because of the first pass, that object no longer holds the null members.
                request.AddBody(JsonConvert.DeserializeObject(content));

                var response = await client.Execute<List<RechnungsadresseDto>>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Data;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

    }
}

/*
 * Wraps the account REST endpoints for documents, login, contact requests, master data updates and
 * password changes. Every method follows one pattern. It returns early when IsInternetReachable is
 * false, casts Credentials to EnergieCredentials to build a URL from Url, VersorgerId and escaped
 * query values, and creates the client and request through the EnergieService helpers. It then
 * accepts only one status code, 200 OK or 204 No Content depending on the endpoint. Any other
 * status, an offline device or a caught exception all give the same null or false, so callers can
 * only see success or no success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp.Portable;

namespace Energie
{
    public class AnschlussnutzerService : EnergieService
    {
        public AnschlussnutzerService(xframe.ViewModel.ICredentials credentials)
            : base(credentials)
        {

        }

        /// <summary>
        /// Uses Uri.EscapeDataString so reserved characters cannot break the query string, for
        /// example "a&amp;b" becomes "a%26b". Null is mapped to an empty string first, so the
        /// parameter is still sent, with no value.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// Sends a GET for the documents of the given id and returns the deserialized list only on
        /// 200 OK.
        /// </summary>
        public async Task<List<DokumentDto>> Dokumente(string anschlussnutzerId)
        {
            if (!IsInternetReachable)
            {
                return null;
            }
            try
            {
                // If Credentials is not an EnergieCredentials, the cast yields null, the next line
                // throws, and the catch turns that into a null result.
                var credentials = Credentials as EnergieCredentials;
                var url = string.Format("{0}/anschlussnutzer/dokumente?versorgerId={1}&anschlussnutzerId={2}",
                    credentials.Url,
                    credentials.VersorgerId,
                    EscapeQueryValue(anschlussnutzerId));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.GET);
                var response = await client.Execute<List<DokumentDto>>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Data;
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Sends the account and password held in Credentials as query parameters and returns the
        /// account record on 200 OK. The login and refresh flows both read a null result as wrong
        /// credentials.
        /// </summary>
        public async Task<AnschlussnutzerDto> Login()
        {
            if (!IsInternetReachable)
            {
                return null;
            }
            try
            {
                var credentials = Credentials as EnergieCredentials;
                var url = string.Format("{0}/anschlussnutzer/login?versorgerId={1}&user={2}&passwort={3}",
                    credentials.Url,
                    credentials.VersorgerId,
                    EscapeQueryValue(credentials.UserAccount),
                    EscapeQueryValue(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.GET);
                var response = await client.Execute<AnschlussnutzerDto>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Data;
                }
            }
            catch (System.Net.WebException)
            {

            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Posts a contact request and counts only 204 No Content as success. A callback is always
        /// marked as not requested, with an empty phone number.
        /// </summary>
        public async Task<bool> SendeKontaktanfrage(string anschlussnutzerId, string betreff, string message)
        {
            if (!IsInternetReachable)
            {
                return false;
            }
            try
            {
                var data = new Dictionary<string, string>
                {
                    { "anschlussnutzerId", anschlussnutzerId },
                    { "betreff", betreff },
                    { "kontaktanfrage", message },
                    { "rueckrufErbeten", "false" },
                    { "telefonnummer", "" }
                };

                // The dictionary is serialized here because it travels as a single string
                // parameter named "data", not through AddBody.
                var ser = JsonConvert.SerializeObject(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });

                var credentials = Credentials as EnergieCredentials;
                // This endpoint takes the account under the name username, while login uses user.
                var url = string.Format("{0}/anschlussnutzer/sendeKontaktanfrage?versorgerId={1}&username={2}&passwort={3}",
                    credentials.Url,
                    credentials.VersorgerId,
                    EscapeQueryValue(credentials.UserAccount),
                    EscapeQueryValue(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.POST);
                request.AddParameter("data", ser);
                var response = await client.Execute<object>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Sends the caller's key and value pairs as the request body and returns the updated
        /// account record on 200 OK.
        /// </summary>
        public async Task<AnschlussnutzerDto> AktualisiereStammdaten(Dictionary<string, string> data)
        {
            if (!IsInternetReachable)
            {
                return null;
            }
            try
            {
                var credentials = Credentials as EnergieCredentials;
                var url = string.Format("{0}/anschlussnutzer/aktualisiereStammdaten?versorgerId={1}&username={2}&passwort={3}",
                    credentials.Url,
                    credentials.VersorgerId,
                    EscapeQueryValue(credentials.UserAccount),
                    EscapeQueryValue(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.POST);
                request.AddBody(data);
                var response = await client.Execute<AnschlussnutzerDto>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Data;
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Sends the current password as passwortAlt and the new one as passwortNeu. Success is 204
        /// No Content.
        /// </summary>
        public async Task<bool> AktualisierePasswort(string password)
        {
            if (!IsInternetReachable)
            {
                return false;
            }
            try
            {
                var credentials = Credentials as EnergieCredentials;
                var url = string.Format("{0}/anschlussnutzer/aktualisierePasswort?versorgerId={1}&username={2}&passwortAlt={3}&passwortNeu={4}",
                    credentials.Url,
                    credentials.VersorgerId,
                    EscapeQueryValue(credentials.UserAccount),
                    EscapeQueryValue(credentials.UserPassword),
                    EscapeQueryValue(password));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.POST);
                // Uses the non-generic Execute because the response body is not read.
                var response = await client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    // Written only after the server has accepted the change, so later calls on the
                    // same credentials object authenticate with the new password.
                    credentials.UserPassword = password;
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }
    }
}

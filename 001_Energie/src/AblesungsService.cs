/*
 * Calls the /ablesung endpoints of a REST backend: it fetches zaehlerstaende for a contract id,
 * posts a list of AblesungsDto to plausibilisiereAblesung and to uebermittleAblesung, and posts a
 * base64 image to uebermittleZaehlerstandsbild. Each public method first checks
 * IsInternetReachable. It then builds a URL from the EnergieCredentials base Url plus escaped
 * query values, gets a client and request from the base class, and executes them. Every failure
 * path, including any thrown exception, ends in null or false, so callers cannot tell a network
 * problem from a rejected request.
 */
using Energie.Model;

using RestSharp.Portable;
using RestSharp.Portable.HttpClient;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using xframe.Services;
using xframe.ViewModel;

namespace Energie
{
    /// <summary>
    /// Transfer shape of one reading. The lowercase property names match the field names exchanged
    /// with the backend, and the two nullable values allow those fields to be absent.
    /// </summary>
    public class AblesungsDto
    {
        public string id { get; set; }
        /// <summary>
        /// PlausibilisiereAblesung and UebermittleAblesung read this only from the first list
        /// entry, to fill the vertragId query value.
        /// </summary>
        public string vertragsId { get; set; }
        public string geraetenummer { get; set; }
        public string obiskanal { get; set; }
        public double? ablesewert { get; set; }
        public long? ablesedatum { get; set; }
    }

    public class AblesungsService : EnergieService
    {
        public AblesungsService(xframe.ViewModel.ICredentials credentials)
            : base(credentials)
        { }

        /// <summary>
        /// Percent-encodes a value's ToString text for a query string. Null stays null and empty
        /// stays empty, and string.Format inserts both as empty text; for example "a b&amp;c"
        /// becomes "a%20b%26c".
        /// </summary>
        private static string Escape(object value)
        {
            var text = value == null ? null : value.ToString();
            return string.IsNullOrEmpty(text) ? text : Uri.EscapeDataString(text);
        }

        public async Task<List<AblesungsDto>> GetAblesungen(string vertragsnummer)
        {
            // Offline short-circuit: returns null without touching the network.
            if (!this.IsInternetReachable)
                return null;

            try
            {
                // If Credentials is not an EnergieCredentials, the cast yields null, the next line
                // throws, and the catch below turns that into a null result.
                var credentials = this.Credentials as EnergieCredentials;
                var url = string.Format("{0}/ablesung/zaehlerstaende?vertragId={1}", credentials.Url , Escape(vertragsnummer));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.GET);
                var response = await client.Execute<List<AblesungsDto>>(request);

                // Only 200 counts as success; any other status falls through to the null return.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Data;
                }
            }
            catch (Exception) { }
            // Reached on a non-200 status or after any swallowed exception.
            return null;
        }

        public async Task<AblesungPruefungsErgebnisDto> PlausibilisiereAblesung(List<AblesungsDto> ablesungen)
        {
            if (!this.IsInternetReachable)
                return null;

            try
            {
                // A null or empty list returns null before any URL is built, because the contract
                // id comes from element zero.
                if (ablesungen == null || !ablesungen.Any())
                    return null; 

                var credentials = this.Credentials as EnergieCredentials;
                // The query values are escaped but the base Url is inserted as is, so it must
                // already form a valid absolute URI prefix for new Uri to succeed.
                var url = string.Format("{0}/ablesung/plausibilisiereAblesung?versorgerId={1}&vertragId={2}&username={3}&passwort={4}", credentials.Url, Escape(credentials.VersorgerId),
                    Escape(ablesungen[0].vertragsId), Escape(credentials.UserAccount), Escape(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.POST);

                // The whole list is sent as the request body.
                request.AddBody(ablesungen);
                
                var response = await client.Execute<AblesungPruefungsErgebnisDto>(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Data;
                }
            }
            catch (Exception) { }
            return null;
        }

        public async Task<bool> UebermittleAblesung(List<AblesungsDto> ablesungen)
        {
            if (!this.IsInternetReachable)
                return false;

            try
            {
                if (ablesungen == null || !ablesungen.Any())
                    return false;

                var credentials = this.Credentials as EnergieCredentials;
                var url = string.Format("{0}/ablesung/uebermittleAblesung?versorgerId={1}&vertragId={2}&username={3}&passwort={4}", credentials.Url, Escape(credentials.VersorgerId),
                    Escape(ablesungen[0].vertragsId), Escape(credentials.UserAccount), Escape(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.POST);

                request.AddBody(ablesungen);

                // The response is typed to the check result, but only its status code is
                // inspected.
                var response = await client.Execute<AblesungPruefungsErgebnisDto>(request);

                // Submission succeeds only on 204 No Content; a 200 with a body counts as failure.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        public async Task<bool> UebermittleBild(string imageBase64, long? date, string vertragsNummer)
        {
            if (!this.IsInternetReachable)
                return false;

            try
            {
                if (string.IsNullOrEmpty(imageBase64))
                    return false;

                var credentials = this.Credentials as EnergieCredentials;
                var url = string.Format("{0}/ablesung/uebermittleZaehlerstandsbild?versorgerId={1}&vertragId={2}&username={3}&passwort={4}",
                    credentials.Url, Escape(credentials.VersorgerId), Escape(vertragsNummer), Escape(credentials.UserAccount), Escape(credentials.UserPassword));

                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.POST);

                // When date is null, date.Value throws and the catch makes the method return
                // false. Otherwise the body carries the date and the base64 text as one anonymous
                // JSON object.
                request.AddJsonBody(new { date = date.Value, imageBase64 = imageBase64 });

                var response = await client.Execute(request);

                // As with reading submission, only 204 means success.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}

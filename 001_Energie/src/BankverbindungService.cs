/*
 * Checks an IBAN/BIC pair and submits updated bank details over REST. Both calls go through a
 * service base that supplies Credentials, IsInternetReachable, CreateClient and CreateRequest.
 * Each call first tests reachability, then builds a URL from the credentials' base Url and
 * executes the request. PruefeBankverbindung always returns a result whose pruefergebnis holds
 * either the server's verdict or a readable message. AktualisiereBankverbindung reports every
 * failure as null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp.Portable;

namespace Energie
{
    public class BankverbindungService : EnergieService
    {
        public BankverbindungService(EnergieCredentials credentials) : base(credentials)
        {
        }

        public async Task<PruefeBankverbindungDto> PruefeBankverbindung(string iban, string bic)
        {
            // Starts as "Fehler", so a non-OK status skips the success branch and returns this
            // text at the end.
            var result = new PruefeBankverbindungDto {pruefergebnis = "Fehler"};
            if (!IsInternetReachable)
            {
                result.pruefergebnis = "Es besteht keine Internetverbindung";
                return result;
            }
            try
            {
                // Null iban or bic become empty strings because Uri.EscapeDataString throws on
                // null. For example, iban "DE12 34" is sent as DE12%2034.
                var url = Credentials.Url + $"/bankverbindung/pruefeBankverbindung?iban={Uri.EscapeDataString(iban ?? string.Empty)}&bic={Uri.EscapeDataString(bic ?? string.Empty)}";
                var client = CreateClient(Credentials, new Uri(url));
                var request = CreateRequest(Method.GET);
                var response = await client.Execute<PruefeBankverbindungDto>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var daten = response.Data;
                    // Only the IBANUngueltig code is replaced by a German sentence; any other
                    // verdict passes through unchanged.
                    if (daten.pruefergebnis == "IBANUngueltig")
                    {
                        daten.pruefergebnis = "Die angegebene IBAN ist ungültig.";
                    }
                    return daten;


                }
            }
            catch (Exception ex)
            {
                // Any exception becomes the message returned to the caller, including a null
                // response body when pruefergebnis is read above.
                result.pruefergebnis = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// Returns the server's list of bank connections. It returns null when offline, on a non-OK
        /// status or on any exception.
        /// </summary>
        public async Task<List<BankverbindungDto>> AktualisiereBankverbindung(BankverbindungDto bankverbindung)
        {
            if (!IsInternetReachable)
            {
                return null;
            }
            try
            {
                var credentials = Credentials as EnergieCredentials;
                var url = credentials.Url + $"/bankverbindung/aktualisiereBankverbindung?versorgerId={Uri.EscapeDataString($"{credentials.VersorgerId}")}&username={Uri.EscapeDataString(credentials.UserAccount ?? string.Empty)}&passwort={Uri.EscapeDataString(credentials.UserPassword ?? string.Empty)}";
                var client = CreateClient(Credentials, new Uri(url));
                // Copies only these six fields, so no other properties of the argument are sent.
                var data = new BankverbindungDto
                {
                    Bank = bankverbindung.Bank,
                    Kontonummer = bankverbindung.Kontonummer,
                    Iban = bankverbindung.Iban,
                    GueltigVon = bankverbindung.GueltigVon,
                    Kontoinhaber = bankverbindung.Kontoinhaber,
                    LastschrifteinzugErlaubt = bankverbindung.LastschrifteinzugErlaubt,
                };
                // Ignoring nulls and defaults drops unset fields from the JSON: a property left at
                // false, 0 or null is omitted rather than sent.
                var jsonData = JsonConvert.SerializeObject(data,new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                    
                });
                var request = CreateRequest(Method.POST);
                // Parsing the JSON back into a JSON.NET object hands AddBody a body that already
                // lacks the ignored members.
                request.AddBody(JsonConvert.DeserializeObject(jsonData));

                var response = await client.Execute<List<BankverbindungDto>>(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var daten = response.Data;
                    return daten;
                }
            }
            catch (Exception)
            {
                
            }
            return null;
        }
    }


    /// <summary>
    /// Response of the check call: a bank connection plus the verdict string that
    /// PruefeBankverbindung may rewrite.
    /// </summary>
    public class PruefeBankverbindungDto
    {
        public BankverbindungDto bankverbindung { get; set; }
        public string pruefergebnis { get; set; }
    }
}

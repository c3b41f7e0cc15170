/*
 * Holds the account record that AnschlussnutzerService returns from login and from a master data
 * update, with each JsonProperty attribute giving the camelCase key Newtonsoft.Json uses on the
 * wire. LoginViewModel stores the whole object in StateObject.Instance. The login and refresh
 * flows read KundenNummer to fetch contracts, and the login flow reads PasswortGeaendert to choose
 * the first page. Besides the full lists of addresses and bank details, the record carries a
 * single current entry of each and separate lists of future ones.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Energie
{
    public class AnschlussnutzerDto
    {
        [JsonProperty(PropertyName = "energieversorger")]
        public EnergieversorgerDto Energieversorger { get; set; }

        /// <summary>
        /// Plain int, so when the key is missing from the JSON the value stays 0 rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// The login and refresh flows pass this value to VertragService.GetVertrag as the key for
        /// loading contracts.
        /// </summary>
        [JsonProperty(PropertyName = "kundennummer")]
        public string KundenNummer { get; set; }

        [JsonProperty(PropertyName = "rechnungsadressen")]
        public List<RechnungsadresseDto> Rechnungsadressen { get; set; }

        [JsonProperty(PropertyName = "bankverbindungen")]
        public List<BankverbindungDto> Bankverbindungen { get; set; }

        [JsonProperty(PropertyName = "anrede")]
        public string Anrede { get; set; }

        [JsonProperty(PropertyName = "vorname")]
        public string Vorname { get; set; }

        [JsonProperty(PropertyName = "nachname")]
        public string Nachname { get; set; }

        [JsonProperty(PropertyName = "titel")]
        public string Titel { get; set; }

        [JsonProperty(PropertyName = "firma")]
        public string Firma { get; set; }

        [JsonProperty(PropertyName = "passwort")]
        public string Passwort { get; set; }

        [JsonProperty(PropertyName = "initialpasswort")]
        public string Initialpasswort { get; set; }

        [JsonProperty(PropertyName = "festnetz")]
        public string Festnetz { get; set; }

        [JsonProperty(PropertyName = "mobil")]
        public string Mobil { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "fax")]
        public string Fax { get; set; }

        [JsonProperty(PropertyName = "geburtsdatum")]
        public string Geburtsdatum { get; set; }

        [JsonProperty(PropertyName = "selbstzahler")]
        public string Selbstzahler { get; set; }

		/// <summary>
		/// Nullable; after login, a null value sends the user to ChangePasswordView instead of
		/// MainView.
		/// </summary>
		[JsonProperty(PropertyName = "passwortGeaendert")]
		public long? PasswortGeaendert { get; set; }

        /// <summary>
        /// Nullable like PasswortGeaendert, so an absent key stays null instead of becoming 0.
        /// </summary>
        [JsonProperty(PropertyName = "studentNachgewiesenBis")]
        public long? StudentNachgewiesenBis { get; set; }

        [JsonProperty(PropertyName = "vip")]
        public bool? Vip { get; set; }

        [JsonProperty(PropertyName = "geworbenDurch")]
        public string GeworbenDurch { get; set; }

		/// <summary>
		/// A separate single entry next to the Bankverbindungen list; this class does nothing to
		/// keep the two in step.
		/// </summary>
		[JsonProperty(PropertyName = "aktuelleBankverbindung")]
		public BankverbindungDto AktuelleBankverbindung { get; set; }

		[JsonProperty(PropertyName = "aktuelleRechnungsadresse")]
		public RechnungsadresseDto AktuelleRechnungsadresse { get; set; }

		/// <summary>
		/// Future entries arrive in their own lists, apart from Rechnungsadressen and
		/// AktuelleRechnungsadresse.
		/// </summary>
		[JsonProperty(PropertyName = "zukuenftigeRechnungsadressen")]
		public List<RechnungsadresseDto> ZukuenftigeRechnungsadressen { get; set; }

		[JsonProperty(PropertyName = "zukuenftigeBankverbindungen")]
		public List<BankverbindungDto> ZukuenftigeBankverbindungen { get; set; }
    }
}

/*
 * Describes one bank account connection for JSON exchange. It nests a BankDto and carries the
 * account's validity range and mandate fields.
 */
namespace Energie
{
    using Newtonsoft.Json;
    using SQLite.Net.Attributes;

    public class BankverbindungDto
    {
        [JsonProperty(PropertyName = "gueltigVon")]
        public long? GueltigVon { get; set; }

        [JsonProperty(PropertyName = "gueltigBis")]
        public long? GueltigBis { get; set; }

        [JsonProperty(PropertyName = "iban")]
        public string Iban { get; set; }

        [JsonProperty(PropertyName = "kontonummer")]
        public long? Kontonummer { get; set; }

        /// <summary>
        /// SQLite.Net's Ignore leaves the nested BankDto out of table mapping, while JsonProperty
        /// still reads and writes it in JSON.
        /// </summary>
        [Ignore]
        [JsonProperty(PropertyName = "bank")]
        public BankDto Bank { get; set; }

        [JsonProperty(PropertyName = "kontoinhaber")]
        public string Kontoinhaber { get; set; }

        [JsonProperty(PropertyName = "mandatsreferenz")]
        public string MandatsReferenz { get; set; }
        
        /// <summary>
        /// Unlike the nullable booleans below, the mandate confirmation is kept as a string.
        /// </summary>
        [JsonProperty(PropertyName = "mandatBestaetigt")]
        public string MandatBestaetigt { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "lastschrifteinzugErlaubt")]
        public bool? LastschrifteinzugErlaubt { get; set; }

        /// <summary>
        /// The JSON key is written "sepamandatAnfordern", with casing that differs from the
        /// property name.
        /// </summary>
        [JsonProperty(PropertyName= "sepamandatAnfordern")]
        public bool? SepaMandatAnfordern { get; set; }
    }
}

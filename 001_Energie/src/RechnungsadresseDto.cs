/*
 * Describes a billing address for JSON exchange. It nests an AdresseDto under the person or
 * company details and carries a validity range.
 */
namespace Energie
{
    using Newtonsoft.Json;

    public class RechnungsadresseDto
    {
        /// <summary>
        /// If the JSON has no "adresse" key, Newtonsoft leaves this null.
        /// </summary>
        [JsonProperty(PropertyName = "adresse")]
        public AdresseDto Adresse { get; set; }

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

        /// <summary>
        /// The validity bounds are nullable longs, so either end may be absent.
        /// </summary>
        [JsonProperty(PropertyName = "gueltigVon")]
        public long? GueltigVon { get; set; }

        [JsonProperty(PropertyName = "gueltigBis")]
        public long? GueltigBis { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
    }
}

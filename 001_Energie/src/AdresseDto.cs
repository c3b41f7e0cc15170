/*
 * Holds one address split into separate fields for JSON exchange. Two computed properties join
 * those fields into display lines, and both are kept out of serialization.
 */
namespace Energie
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an address where the single elements of an address are seperate values.
    /// </summary>
    public class AdresseDto
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "strasse")]
        public string Strasse { get; set; }

        /// <summary>
        /// The house number is nullable. A missing number shows up as empty text in
        /// StrasseHausnummer.
        /// </summary>
        [JsonProperty(PropertyName = "hausnummer")]
        public int? Hausnummer { get; set; }

        [JsonProperty(PropertyName = "zusatz")]
        public string Zusatz { get; set; }

        [JsonProperty(PropertyName = "postfach")]
        public string Postfach { get; set; }

        [JsonProperty(PropertyName = "plz")]
        public string Plz { get; set; }

        [JsonProperty(PropertyName = "ort")]
        public string Ort { get; set; }

        [JsonProperty(PropertyName = "land")]
        public string Land { get; set; }
        
        [JsonProperty(PropertyName = "laenge")]
        public double? Laenge { get; set; }
        
        [JsonProperty(PropertyName = "breite")]
        public double? Breite { get; set; }
        
        [JsonProperty(PropertyName = "lztKoordinatencheck")]
        public long? LztKoordinatencheck { get; set; }

        /// <summary>
        /// This value is derived from other properties, so JsonIgnore keeps it out of the JSON.
        /// </summary>
        [JsonIgnore]
        public string StrasseHausnummer
        {
            // No space is put between number and suffix: "Weg", 12 and "a" give "Weg 12a".
            // String.Format prints null as empty text, so an address with all three fields null
            // yields a single space.
            get { return string.Format("{0} {1}{2}", Strasse, Hausnummer, Zusatz); }
        }

        [JsonIgnore]
        public string PlzOrt
        {
            // When Plz and Ort are both null, this also returns a single space.
            get { return string.Format("{0} {1}", Plz, Ort); }
        }
    }
}

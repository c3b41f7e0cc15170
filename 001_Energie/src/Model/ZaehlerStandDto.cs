/*
 * Two data-only classes with settable properties and no logic; ZaehlpunktDto nests a
 * LieferstelleDto.
 */
namespace Energie.Model
{
    public class ZaehlerStandDto
    {
        /// <summary>
        /// Nullable, so an absent value stays null instead of zero; FromJavaTicksToLocalTime needs
        /// a non-null long.
        /// </summary>
        public long? ablesedatum { get; set; }
        public string id { get; set; }
        public string typ { get; set; }
        public string herkunft { get; set; }
        public string ablesegrund { get; set; }
        public string erfassungshinweis { get; set; }
    }

    public class ZaehlpunktDto
    {
        public int id { get; set; }
        public string netzbetreiberBdewCode { get; set; }
        public string zaehlpunktId { get; set; }
        public string versorgungsart { get; set; }
        public LieferstelleDto lieferstelle { get; set; }
    }
}

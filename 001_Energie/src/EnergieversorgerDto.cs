/*
 * Describes an energy supplier for JSON exchange. Property names serve directly as field names,
 * and nullable types let missing flags and minimum prices stay null.
 */
namespace Energie
{
    public class EnergieversorgerDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool? kontrahiert { get; set; }
        public string endkundenEmail { get; set; }
        public string hotline { get; set; }
        public string portalWebsite { get; set; }
        public string kundennummerBasis { get; set; }
        public string vertragsnummerBasis { get; set; }
        public bool? papierRechnung { get; set; }
        public bool? onlineRechnung { get; set; }
        public string netzentgelteStichtag { get; set; }
        public string gasgruppen { get; set; }

        public string gasmarktgebiete { get; set; }

        /// <summary>
        /// These minimum prices are nullable doubles, so a supplier without a value keeps null and
        /// not zero.
        /// </summary>
        public double? mindestApBruttoGas { get; set; }
        public double? mindestApBruttoStrom { get; set; }
    }
}

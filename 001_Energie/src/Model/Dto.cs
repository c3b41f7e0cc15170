/*
 * Plain data classes that Newtonsoft.Json fills from the server's JSON. Most property names are
 * lowercase to match the JSON keys. Nullable value types mark fields the server may omit, while
 * non-nullable ints and bools fall back to 0 or false when a key is missing. Timestamps stay as
 * raw nullable longs and are turned into local DateTime only by the display properties marked
 * [JsonIgnore], through the FromJavaTicksToLocalTime extension. VertragsDto is the root that nests
 * supplier, meter, step, document and history objects. VertragsSchrittDto also maps step codes to
 * customer-facing status texts.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Energie.Extensions;

namespace Energie.Model
{
    /// <summary>
    /// Result of a meter-reading check. plausibel stays null when the server sends no verdict, and
    /// details carries the deviation texts.
    /// </summary>
    public class AblesungPruefungsErgebnisDto
    {
        public Boolean? plausibel { get; set; }

        public PlausibilitaetsErgebnisDto details { get; set; }
    }

    public class HistorienDto
    {
        public string benutzer { get; set; }

        public string taskId { get; set; }

        public string text { get; set; }

        /// <summary>
        /// A raw timestamp with no formatting helper, unlike VertragsSchrittDto.zeitpunkt. id is a
        /// plain int and becomes 0 when absent.
        /// </summary>
        public long? zeitpunkt { get; set; }

        public int id { get; set; }
    }

    public class KanalDto
    {
        public string kanal { get; set; }

        public string id { get; set; }

        /// <summary>
        /// Kept as a string, so any numeric parsing is left to the consumer.
        /// </summary>
        public string wandlerfaktor { get; set; }

        public Boolean? abrechnungsrelevant { get; set; }
    }

    public class LieferstelleDto
    {
        public int id { get; set; }

        public AdresseDto adresse { get; set; }
    }

    public class MarktPartnerDto
    {
        public int id { get; set; }

        public string name { get; set; }

        public Boolean? kontrahiert { get; set; }

        public string endkundenEmail { get; set; }

        public string hotline { get; set; }

        public string portalWebsite { get; set; }

        public string kundennummerBasis { get; set; }

        public string vertragsnummerBasis { get; set; }

        public Boolean? papierRechnung { get; set; }

        public Boolean? onlineRechnung { get; set; }

        /// <summary>
        /// Kept as text exactly as received; no date conversion happens here.
        /// </summary>
        public string netzentgelteStichtag { get; set; }

        public string gasgruppen { get; set; }

        public string gasmarktgebiete { get; set; }

        /// <summary>
        /// Nullable per-fuel values, so a missing key stays null instead of becoming 0.
        /// </summary>
        public double? mindestApBruttoGas { get; set; }

        public double? mindestApBruttoStrom { get; set; }
    }

    public class MessgeraeteDto
    {
        public int id { get; set; }

        public string geraetenummer { get; set; }

        public string ablesewert { get; set; }

        /// <summary>
        /// Raw timestamp, like the other long? time fields in these classes.
        /// </summary>
        public long? ablesedatum { get; set; }
    }

    public class PlausibilitaetsErgebnisDto
    {
        /// <summary>
        /// All deviation and expected-range values are strings as sent by the server; this class
        /// does no parsing.
        /// </summary>
        public string abweichungVNB { get; set; }

        public string abweichungAN { get; set; }

        public string abweichungVJ { get; set; }

        public string allgemeinerFehler { get; set; }

        public string erwartetVon { get; set; }

        public string erwartetBis { get; set; }
    }

    public class TarifDto
    {
        public string name { get; set; }

        public string versorgungsart { get; set; }

        /// <summary>
        /// Nullable so that a missing price can be told apart from a price of zero.
        /// </summary>
        public double? grundpreis { get; set; }

        public string laufzeit { get; set; }

        public string kuendigungsfrist { get; set; }

        public string oekologischerAnteil { get; set; }

        public string preisbindungMonate { get; set; }

        /// <summary>
        /// Stays null when the JSON has no tarifzonen key.
        /// </summary>
        public List<TarifZoneDto> tarifzonen { get; set; }

        public int id { get; set; }

        public Boolean? studententarif { get; set; }
    }

    public class TarifZoneDto
    {
        public int id { get; set; }

        public string name { get; set; }

        public double? arbeitspreis { get; set; }

        /// <summary>
        /// Both bounds are nullable longs and are not checked against each other here.
        /// </summary>
        public long? vonStunde { get; set; }

        public long? bisStunde { get; set; }
    }

    public class VerbrauchDto
    {
        /// <summary>
        /// von and bis are raw timestamps bounding the consumption period; nothing here checks
        /// their order.
        /// </summary>
        public long? von { get; set; }

        public long? bis { get; set; }

        public double? verbrauch { get; set; }

        public double? prognoseverbrauch { get; set; }

        public ZaehlerStandDto zaehlerstand { get; set; }
    }

    public class VertragTarifDto
    {
        public long? von { get; set; }

        public long? bis { get; set; }

        public int id { get; set; }

        public TarifDto tarif { get; set; }
    }

    public class VertragsDto
    {
        /// <summary>
        /// This id is a string, while most other classes here use an int id.
        /// </summary>
        public string id { get; set; }

        public string vertragsnummer { get; set; }

        public string versorgungsart { get; set; }

        public string aufgabeNachAnmeldung { get; set; }

        public VertragsEnergieversorgerDto energieversorger { get; set; }

        public ZaehlpunktDto zaehlpunkt { get; set; }

        public string art { get; set; }

        public string kundenArt { get; set; }

        public Boolean? zd2 { get; set; }

        public long? lieferbeginn { get; set; }

        public long? lieferende { get; set; }

        public VertragsEnergieversorgerDto altversorger { get; set; }

        public string neuversorger { get; set; }

        public long? gewuenschterLieferbeginn { get; set; }

        public long? gewuenschtesLieferende { get; set; }

        public Boolean? kuendigungDurchAnschlussnutzer { get; set; }

        public string altversorgerLautAuftrag { get; set; }

        public string kundennummerAltversorgerLautAuftrag { get; set; }

        public double? prognoseverbrauch { get; set; }

        public string eingangskanal { get; set; }

        public VertriebsPartnerDto vertriebspartner { get; set; }

        public string vertriebspartnerKundennummer { get; set; }

        public long? auftragseingang { get; set; }

        public List<MessgeraeteDto> messgeraeteLautAuftrag { get; set; }

        public string kuendigungsgrund { get; set; }

        public string geraetenummer { get; set; }

        public string anlageDurch { get; set; }

        public string kundenspezifischerTurnus { get; set; }

        public string perZuordnungBestaetigt { get; set; }

        public List<VertragsSchrittDto> vertragsschritte { get; set; }

        /// <summary>
        /// Zaehler, Verbraeuche and Ablesungen are capitalized, unlike the other keys. Json.NET's
        /// default case-insensitive name matching still binds them to lowercase JSON keys.
        /// </summary>
        public List<ZaehlerDto> Zaehler { get; set; }

        public List<DokumentDto> dokumente { get; set; }

        public List<HistorienDto> historien { get; set; }

        public Boolean? manuellerAnmeldeprozess { get; set; }

        public Boolean? lieferbeginnZLIgnorieren { get; set; }

        /// <summary>
        /// Left untyped, so Json.NET stores whatever JSON token arrives, such as an object or an
        /// array.
        /// </summary>
        public Object rabatte { get; set; }

        public Boolean? zaehlerstandsinkassoAZS { get; set; }

        public Boolean? zaehlerstandsinkassoEZS { get; set; }

        public Boolean? zaehlerstandsinkassoTZS { get; set; }

        public Boolean? storniert { get; set; }

        public string kuendigungsgrundKunde { get; set; }

        public List<RechnungsadresseDto> zukuenftigeRechnungsadressen { get; set; }

        public List<BankverbindungDto> zukuenftigeBankverbindungen { get; set; }

        /// <summary>
        /// Non-nullable, so a missing key reads as 0 days.
        /// </summary>
        public int restlicheTage { get; set; }

        public VertragTarifDto aktuellerTarif { get; set; }

        public string nummerUndSparte { get; set; }

        public string aktuelleRechnungsadresse { get; set; }

        public string aktuelleBankverbindung { get; set; }

        public List<VerbrauchDto> Verbraeuche { get; set; }

        public List<AblesungsDto> Ablesungen { get; set; }

        /// <summary>
        /// Display-only value, and JsonIgnore keeps it out of serialized JSON such as the contract
        /// list that StateObject stores. It returns an empty string when lieferbeginn is null.
        /// Otherwise it gives the local date as two-digit day, two-digit month and four-digit year,
        /// separated by dots.
        /// </summary>
        [JsonIgnore]
        public string LieferBeginnFormattedDate
        {
            get
            {
                if (lieferbeginn.HasValue == false)
                {
                    return string.Empty;
                }

                var dt = lieferbeginn.Value.FromJavaTicksToLocalTime();
                return dt.ToString("dd.MM.yyyy");
            }
        }
    }

    public class VertragsEnergieversorgerDto
    {
        public string id { get; set; }

        public MarktPartnerDto marktpartner { get; set; }

        public string versorgungsart { get; set; }

        public string rolle { get; set; }

        public string bdewCode { get; set; }
    }

    public class VertragsSchrittDto
    {
        public long? zeitpunkt { get; set; }

        public string schritt { get; set; }

        public string zusatz { get; set; }

        public int id { get; set; }

        public string schrittMitDatum { get; set; }

        /// <summary>
        /// Same pattern as LieferBeginnFormattedDate, with the 24-hour time added as HH:mm after
        /// the date. It is empty when zeitpunkt is null.
        /// </summary>
        [JsonIgnore]
        public string FormattedZeitpunkt
        {
            get
            {
                if (zeitpunkt.HasValue == false)
                {
                    return string.Empty;
                }

                var dt = zeitpunkt.Value.FromJavaTicksToLocalTime();
                return dt.ToString("dd.MM.yyyy HH:mm");
            }
        }


        /// <summary>
        /// Compares schritt with each step constant in turn and returns the first match's text; a
        /// null or unknown code gives an empty string. This property has no JsonIgnore. Json.NET
        /// therefore writes it out when a step is serialized and skips it when reading, because it
        /// has no setter.
        /// </summary>
        public string StatusSchritt
        {
            get
            {
                // String == compares values ordinally, so the codes must match exactly, including
                // case.
                if (schritt == Constants.AUFTRAG_EINGEGANGEN)
                {
                    return "Wir haben Ihren Auftrag erhalten.";
                }
                if (schritt == Constants.AUFTRAG_PLAUSIBILISIERT)
                {
                    return "Wir prüfen Ihren Auftrag.";
                }
                if (schritt == Constants.WARTEN_AUF_VOLLMACHT)
                {
                    return "Wir warten auf Ihre Vollmacht.";
                }
                if (schritt == Constants.VOLLMACHT_ERHALTEN)
                {
                    return "Wir haben Ihre Vollmacht erhalten.";
                }
                if (schritt == Constants.VOLLMACHTSFRISTABGELAUFEN)
                {
                    return "Wir haben leider keine Vollmacht von Ihnen erhalten.";
                }
                if (schritt == Constants.AUFTRAGSBESTAETIGUNGERZEUGT)
                {
                    return "Wir bestätigen Ihren Auftrag schriftlich.";
                }
                if (schritt == Constants.KUENDIGUNGALTVERSORGERVERSENDET)
                {
                    return "Wir kündigen für Sie bei Ihrem Altversorger.";
                }
                if (schritt == Constants.ANTWORTAUFKUENDIGUNGEINGEGANGEN)
                {
                    return "Wir haben eine Antwort von Ihrem Altversorger bekommen.";
                }
                if (schritt == Constants.ABLEHNUNGKUENDIGUNGALTVERSORGERERHALTEN)
                {
                    return "Ihr Altversorger hat seine Zustimmung zum Wechsel NICHT gegeben.";
                }
                if (schritt == Constants.ZUSTIMMUNGKUENDIGUNGALTVERSORGERERHALTEN)
                {
                    return "Ihr Altversorger hat seine Zustimmung zum Wechsel gegeben.";
                }
                if (schritt == Constants.ANMELDUNGNETZBETREIBERVERSENDET)
                {
                    return "Wir melden Sie beim Netzbetreiber an.";
                }
                if (schritt == Constants.ANTWORTAUFANMELDUNGEINGEGANGEN)
                {
                    return "Wir haben eine Antwort erhalten.";
                }
                if (schritt == Constants.ZUSTIMMUNGANMELDUNGNETZBETREIBERERHALTEN)
                {
                    return "Ihr Netzbetreiber hat einem Wechsel zugestimmt.";
                }
                if (schritt == Constants.ABLEHNUNGANMELDUNGNETZBETREIBERERHALTEN)
                {
                    return "Ihr Netzbetreiber hat einem Wechsel NICHT zugestimmt.";
                }
                if (schritt == Constants.VERTRAGSBESTAETIGUNGERZEUGT)
                {
                    return "Wir erstellen Ihre Vertragsbestätigung.";
                }
                if (schritt == Constants.KUENDIGUNGDURCHANSCHLUSSNUTZER)
                {
                    return "Wir haben Ihre Kündigung erhalten.";
                }
                // These last two codes go through the translation helper instead of returning
                // fixed text.
                if (schritt == Constants.GEKUENDIGT)
                {
                    return Translate("YOU_ARE_NO_LONGER_CUSTOMER");
                }
                if (schritt == Constants.ABRECHNUNGSFAEHIGGEMACHT)
                {
                    return Translate("YOU_ARE_CUSTOMER");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// A new Helper is created on every call; the text comes from whatever that helper returns
        /// for the key.
        /// </summary>
        protected string Translate(string key)
        {
            return new xframe.i18n.Helper().Translate(key);
        }
    }

    public class VertriebsPartnerDto
    {
        public int id { get; set; }

        public string name { get; set; }

        public string kundennummerFeld { get; set; }

        public string identifikator { get; set; }

        public string vorgabeVorversorger { get; set; }

        public Boolean? kundennummerPflicht { get; set; }

        public Boolean? darfVertraegeEingeben { get; set; }

        public Boolean? staffelpreise { get; set; }

        /// <summary>
        /// Unlike the nullable flags around it, this one reads as false when the key is missing.
        /// </summary>
        public Boolean bietetAuchStandardtarifeAn { get; set; }

        /// <summary>
        /// Untyped like VertragsDto.rabatte and filled with the raw JSON token.
        /// </summary>
        public Object aktuelleRabattaktionen { get; set; }
    }

    public class ZaehlerDto
    {
        public string id { get; set; }

        public string geraetenummer { get; set; }

        public string zid { get; set; }

        /// <summary>
        /// Non-nullable digit counts, so both become 0 when the server omits them.
        /// </summary>
        public int vorkommastellen { get; set; }

        public int nachkommastellen { get; set; }

        /// <summary>
        /// Null when the JSON has no kanaele key.
        /// </summary>
        public List<KanalDto> kanaele { get; set; }
    }
}

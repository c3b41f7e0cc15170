/*
 * Central string constants: a few key names, one further key and a set of status names. They are
 * static readonly fields, not const, so dependent assemblies read the values at run time instead
 * of having them compiled in.
 */
namespace Energie
{
    public static class Constants
    {
        /// <summary>
        /// The value is loginDto, which differs from the field name; any code using this key sees
        /// that exact text.
        /// </summary>
        public static readonly string ANSCHLUSSNUTZER_DTO = "loginDto";

        /// <summary>
        /// Casing differs between these values, with SavePassword capitalised while user and
        /// password are lowercase. Any exact-match comparison must use the text as written.
        /// </summary>
        public static readonly string SHOW_LOGIN = "showLogin";
        public static readonly string SAVE_PASSWORD = "SavePassword";
        public static readonly string USER = "user";
        public static readonly string PASSWORD = "password";

        public static readonly string VERTRAG_DTO = "vertragDto";

        /// <summary>
        /// Each status value spells the words of its field name in PascalCase. String equality in
        /// C# is case-sensitive by default, so a value arriving with different casing would not
        /// match.
        /// </summary>
        public static readonly string AUFTRAG_EINGEGANGEN = "AuftragEingegangen";
        public static readonly string AUFTRAG_PLAUSIBILISIERT = "AuftragPlausibilisiert";
        public static readonly string WARTEN_AUF_VOLLMACHT = "WartenAufVollmacht";
        public static readonly string VOLLMACHT_ERHALTEN = "VollmachtErhalten";
        public static readonly string VOLLMACHTSFRISTABGELAUFEN = "VollmachtsfristAbgelaufen";
        public static readonly string AUFTRAGSBESTAETIGUNGERZEUGT = "AuftragsbestaetigungErzeugt";
        public static readonly string KUENDIGUNGALTVERSORGERVERSENDET = "KuendigungAltversorgerVersendet";
        public static readonly string ANTWORTAUFKUENDIGUNGEINGEGANGEN = "AntwortAufKuendigungEingegangen";
        public static readonly string ABLEHNUNGKUENDIGUNGALTVERSORGERERHALTEN = "AblehnungKuendigungAltversorgerErhalten";
        public static readonly string ZUSTIMMUNGKUENDIGUNGALTVERSORGERERHALTEN = "ZustimmungKuendigungAltversorgerErhalten";
        public static readonly string ANMELDUNGNETZBETREIBERVERSENDET = "AnmeldungNetzbetreiberVersendet";
        public static readonly string ANTWORTAUFANMELDUNGEINGEGANGEN = "AntwortAufAnmeldungEingegangen";
        public static readonly string ZUSTIMMUNGANMELDUNGNETZBETREIBERERHALTEN = "ZustimmungAnmeldungNetzbetreiberErhalten";
        public static readonly string ABLEHNUNGANMELDUNGNETZBETREIBERERHALTEN = "AblehnungAnmeldungNetzbetreiberErhalten";
        public static readonly string VERTRAGSBESTAETIGUNGERZEUGT = "VertragsbestaetigungErzeugt";
        public static readonly string ABRECHNUNGSFAEHIGGEMACHT = "AbrechnungsfaehigGemacht";
        public static readonly string KUENDIGUNGDURCHANSCHLUSSNUTZER = "KuendigungDurchAnschlussnutzer";
        public static readonly string GEKUENDIGT = "Gekuendigt";
    }
}

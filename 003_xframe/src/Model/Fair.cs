/*
 * Fair record stored with SQLite.Net and filled from JSON, where two columns take differently
 * named JSON keys. Besides the stored columns it offers computed, unstored views. Standplan and
 * Map build Document values naming a remote file and a local file name, and Map also resolves a
 * full local path through the platform service. FormattedDate renders the Date to DateTo range,
 * and ImageUrl and ThumbnailVisible serve image display. Contacts starts as an empty list, while
 * News stays null until it is assigned.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace xframe.Model {
    public class Fair {
        public Fair() {
            Contacts = new List<FairsContactsInfo>();
        }

        #region Public Properties
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int IdApp { get; set; }
        public int State { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public int Date { get; set; }
        public int DateTo { get; set; }
        public int V { get; set; }
        public int Deleted { get; set; }
        /// <summary>
        /// The Has and Want flags are stored as ints; ThumbnailVisible treats WantLogo == 1 as
        /// true.
        /// </summary>
        public int WantBanner { get; set; }
        public int HasEvents { get; set; }
        public int HasNews { get; set; }
        public int HasExhibitors { get; set; }
        public int HasBookmarks { get; set; }
        public int HasSound { get; set; }

        /// <summary>
        /// besitzt der benutzer zu dieser messe ein freiticket?
        /// </summary>
        [Ignore]
        public bool HasFreeTicket { get; set; }

        /// <summary>
        /// auf welchen eintrag in FreeTicket zeigt diese Messe?
        /// </summary>
        [Ignore]
        public int FreeTicketId { get; set; }

        /// <summary>
        /// The JSON key HasPdf fills this column, and a non-empty value becomes the base name of
        /// the local PDF file.
        /// </summary>
        [JsonProperty ("HasPdf")]
        public string StandplanAsPdf { get; set; }

        [JsonProperty ("HasStandplanPng")]
        public string StandplanAsPng { get; set; }

        [Ignore]
        public Document Standplan {
            get {
                var result = new Document ();

                // On Windows Phone the PDF name is cleared on the object itself, so this getter
                // changes state and the PNG branch is taken from then on.
                if (Device.OS == TargetPlatform.WinPhone) {
                    StandplanAsPdf = string.Empty;
                }

                // PDF takes precedence over PNG, and with neither set the Document keeps its
                // defaults. For example, IdApp 3, Id 17 and StandplanAsPdf 'plan' give the remote
                // '.../app3/fairs/17.pdf' and the local 'plan.pdf'.
                if (!string.IsNullOrEmpty (StandplanAsPdf)) {
                    result.RemoteFile = string.Format ("https://app-backend.example/messe-framework/app{0}/fairs/{1}.pdf", IdApp, Id);
                    result.LocalFile = string.Format ("{0}.pdf", StandplanAsPdf);
                } else if (!string.IsNullOrEmpty (StandplanAsPng)) {
                    result.RemoteFile = string.Format ("https://app-backend.example/messe-framework/app{0}/fairs/{1}-standplan.png", IdApp, Id);
                    result.LocalFile = string.Format ("{0}.png", StandplanAsPng);
                }

                return result;
            }
        }

        public int HasImpressions { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// There is one description column per language suffix, next to the unsuffixed Description.
        /// </summary>
        public string Description_da { get; set; }
        public string Description_en { get; set; }
        public string Description_pl { get; set; }
        public string Description_nb { get; set; }
        public string Description_sv { get; set; }
        public string Description_fr { get; set; }

        public string OpeningHours { get; set; }
        public string TicketPrices { get; set; }
        public string TicketUrl { get; set; }
        public string Address { get; set; }
        public string EMail { get; set; }
        public string Url { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string SurveyHost { get; set; }
        public int RemoveAfter { get; set; }
        public int WantLogo { get; set; }

        public string LogoFile { get; set; }
        public int LogoSize { get; set; }

        public string MapFile { get; set; }
        public int MapFileSize { get; set; }

        public string LogoHash { get; set; }
        public int IdCategory { get; set; }
        #endregion

        #region Public Properties NotPersistence SQLite
        [Ignore]
        public Document Map {
            get {
                var result = new Document ();

                if (!string.IsNullOrEmpty (MapFile)) {
                    result.RemoteFile = MapFile;
                    result.FileSize = MapFileSize;
                    // Only the part after the last '/' is kept, so a MapFile of
                    // '.../maps/hall.pdf' gives the local name 'hall.pdf'.
                    result.LocalFile = this.MapFile.Split ('/').Last ();
                }

                // The full path is looked up only when a local name exists, so an empty MapFile
                // never reaches the platform service.
                if (!string.IsNullOrEmpty (result.LocalFile)) {
                    // An IPlatformService must be registered with the Xamarin.Forms
                    // DependencyService before Map is read.
                    var service = DependencyService.Get<IPlatformService> ();
                    result.LocalFullFilename = service.GetFullFileName (result.LocalFile);
                }

                return result;
            }
        }

        public string CustomerUrl { get; set; }

        [Ignore]
        public List<FairsContactsInfo> Contacts { get; set; }

        [Ignore]
        public List<FairsNews> News { get; set; }

        public double AnnotationCenterLatitude { get; set; }
        public double AnnotationCenterLongitude { get; set; }

        [Ignore]
        public string FormattedDate {
            get {
                var from = Convert.ToInt64 (Date).ToLocalDateTime ();
                // Unlike in Event, a DateTo of 0 is converted like any other value rather than
                // treated as an open end.
                var to = Convert.ToInt64 (DateTo).ToLocalDateTime ();

                // The cases run from the narrowest shared part to the widest: same day, then same
                // month, then same year, then fully different dates.
                if (from.Day == to.Day && from.Month == to.Month && from.Year == to.Year) {
                    return from.ToString ("dd. MMMM yyyy");
                }

                if (from.Month == to.Month && from.Year == to.Year) {
                    return from.ToString ("dd. - ") + to.ToString ("dd. MMMM yyyy");
                }

                if (from.Year == to.Year) {
                    return from.ToString ("dd. MMMM yyyy - ") + to.ToString ("dd. MMMM yyyy");
                }

                return from.ToString ("dd. MMMM yyyy, - ") + to.ToString ("dd. MMMM yyyy");
            }
        }

        [Ignore]
        public ImageSource ImageUrl {
            get {
                // A new cached UriImageSource is built on every read, keyed by IdApp and Id.
                var data = new UriImageSource {
                    CachingEnabled = true,
                    Uri = new Uri (string.Format ("http://www.app-backend.example/messe-framework/app{0}/fairs/{1}.jpg", IdApp, Id))
                };
                return data;
            }
        }

        [Ignore]
        public bool ThumbnailVisible {
            get { return this.WantLogo == 1; }
        }
        #endregion
    }
}

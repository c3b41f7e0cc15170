/*
 * Describes a stored document for JSON exchange. It adds two computed, non-serialized views: a
 * formatted creation time, and a Document that points to the remote file and its local PDF name.
 */
namespace Energie
{
    using System;
    using Energie.Extensions;
    using Newtonsoft.Json;
    using xframe.Model;

    public class DokumentDto
    {
        public int id { get; set; }
        public long? erstellt { get; set; }
        public string name { get; set; }
        public string beschreibung { get; set; }
        public string kategorie { get; set; }
        public string vertragsnummer { get; set; }
        public string dateipfadIntern { get; set; }
        public string inPostausgangGelegt { get; set; }
        public bool? versendePostalisch { get; set; }
        public string kundennummer { get; set; }

        [JsonIgnore]
        public string FormattedErstellt
        {
            get {
                // A missing timestamp yields an empty string instead of throwing.
                if(!erstellt.HasValue)
                    return string.Empty;
			
                // The raw value is converted through FromJavaTicksToLocalTime and then printed
                // day-first with a 24-hour clock.
                DateTime dt = erstellt.Value.FromJavaTicksToLocalTime ();
                return dt.ToString("dd.MM.yyyy HH:mm:ss");
            }
        }

        [JsonIgnore]
        public Document PdfDocument
        {
			get 
			{ 
				// A new Document is built on every access, so changes made to one instance are not
				// kept.
				Document doc = new Document ();
				doc.RemoteFile = String.Format ("{0}", id);
				// The local name combines id and creation value, with 0 used when none is set: id
				// 7 and no erstellt give "7-0.pdf".
				doc.LocalFile = String.Format ("{0}-{1}.pdf", id, this.erstellt ?? 0);
				return doc;
			}
        }
    }   
}

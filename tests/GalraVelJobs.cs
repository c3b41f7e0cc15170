/*
 * Drives the GalraVel app through a Phone with typed lines, one user flow per test, and checks the
 * screen text that each Run returns. Gv builds a phone on an empty temporary data folder and logs
 * in after restarting the backend, so each test that uses Login starts from seed data.
 * Backend.Restart must come before Start, because the app talks to the backend while starting.
 * Gv.D turns portal millisecond stamps into the phone's local date text, so expected dates match
 * in any time zone.
 */
using System;
using System.IO;
using Energie.Model;
using PhoneHost;
using xframe;
using Xunit;

namespace Tests
{
	/// <summary>Login and dates shared by the GalraVel tests.</summary>
	static class Gv
	{
		/// <summary>
		/// A new temporary folder for each phone means no stored login, settings or app.db3 carry
		/// over from an earlier test.
		/// </summary>
		public static Phone NewPhone () => new Phone (Directory.CreateTempSubdirectory ("gv").FullName) { Quiet = TimeSpan.FromMilliseconds (100) };

		/// <summary>Fresh seed data, app started, typed login; returns the screen after "Anmelden".</summary>
		public static string Login (this Phone p, string nr = "100002", string pw = "geheim42", bool save = false)
		{
			// Restarting here lets callers skip Backend.Restart; the fields are then filled and
			// tapped in the same order a user follows.
			Backend.Restart ();
			p.Start ();
			p.Run ("fill Kundennummer = " + nr);
			p.Run ("fill Passwort = " + pw);
			if (save)
				p.Run ("switch Passwort speichern on");
			return p.Run ("tap Anmelden");
		}

		/// <summary>A portal time stamp (Java milliseconds) as the phone shows it in its time zone.</summary>
		public static string D (long ms, string format = "dd.MM.yyyy") => DateTimeOffset.FromUnixTimeMilliseconds (ms).LocalDateTime.ToString (format);
	}

	/// <summary>
	/// These tests run one at a time, as Backend.cs disables parallel runs; each test builds its
	/// own phone and disposes it at the end of its scope.
	/// </summary>
	public class GalraVelJobs
	{
		[Fact]
		public void FirstStartShowsLoginWithConfigAndAppRecord ()
		{
			// There is no Login call here, so the backend is restarted by hand. The first Start
			// must create app.db3 in the data folder and fill the app record from the backend.
			Backend.Restart ();
			using var phone = Gv.NewPhone ();
			var screen = phone.Start ();
			Assert.StartsWith ("== Anmelden ==", screen);
			var app = (XApp) phone.App;
			Assert.Equal ("GalraVel", app.Theme.AppTitle);
			Assert.True (File.Exists (Path.Combine (phone.DataDir, "app.db3")));
			Assert.Equal ("Die GalraVel-App in zwei Minuten", app.Item?.VideoTitle);
		}

		[Fact]
		public void LoginReachesMainPage ()
		{
			using var phone = Gv.NewPhone ();
			// The phone exists before the restart; only Start needs the backend running.
			Backend.Restart ();
			phone.Start ();
			phone.Run ("fill Kundennummer = 100002");
			phone.Run ("fill Passwort = geheim42");
			// Turning Passwort anzeigen on makes the screen show the typed password, which proves
			// the fill reached the field.
			Assert.Contains ("Passwort: „geheim42“", phone.Run ("switch Passwort anzeigen on"));
			Assert.Contains ("Vorname: „Erika“", phone.Run ("tap Anmelden"));
			Assert.Contains ("Kundennummer: 100002", phone.Run ("tap Menü"));
		}

		[Fact]
		public void FirstLoginChangesPassword ()
		{
			using var phone = Gv.NewPhone ();
			// Account 100001 logs in with a password that must be changed. save: true makes the
			// restart below log in with the stored login, and the refresh must then not report
			// Password falsch, which shows the stored password became neu123.
			Assert.Contains ("bitte ändern Sie Ihr Passwort", phone.Login ("100001", "start123", save: true));
			phone.Run ("fill Neues Passwort = neu123");
			phone.Run ("fill Passwort wiederholen = neu123");
			Assert.Contains ("Vorname: „Max“", phone.Run ("tap Passwort ändern"));
			Assert.Contains ("Vorname: „Max“", phone.Run ("restart"));
			Assert.DoesNotContain ("Password falsch", phone.Run ("tap Daten aktualisieren"));
		}

		[Fact]
		public void MenuOpensEachPage ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			var menu = phone.Run ("tap Menü");
			// Menu entries come one per line, each with a two-space indent and a bullet, in this
			// exact order.
			Assert.Contains ("• Meine Daten\n  • Meine Verträge\n  • Meine Zähler\n  • Dokumente\n  • Kontaktanfrage\n  • Daten aktualisieren\n  • Abmelden", menu);
			Assert.Contains ("== Meine Verträge > Vertragsdaten ==", phone.Run ("tap Meine Verträge"));
			Assert.Contains ("== Meine Zähler > Zählerdaten ==", phone.Run ("tap Meine Zähler"));
			Assert.Contains ("== Dokumente ==", phone.Run ("tap Dokumente"));
			Assert.Contains ("== Kontaktanfrage ==", phone.Run ("tap Kontaktanfrage"));
			Assert.Contains ("== Meine Daten > Rechnungsadresse ==", phone.Run ("tap Meine Daten"));
		}

		[Fact]
		public void ChangedAddressShownAfterRestart ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login (save: true);
			// Turning Postfach off is what makes Postfachnummer vanish from the screen after the
			// restart.
			foreach (var line in new[] { "tap Bearbeiten", "switch Postfach off", "fill Straße = Neue Straße", "fill Hausnummer = 7", "fill Zusatz = b", "fill PLZ = 53113" })
				phone.Run (line);
			Assert.Contains ("Ihre Daten wurden geändert.", phone.Run ("tap Speichern"));
			// With the saved login the restart goes straight to the address, so the screen shows
			// what was stored, not only what was typed.
			var screen = phone.Run ("restart");
			Assert.Contains ("Straße: „Neue Straße“\nHausnummer: „7“\nZusatz: „b“\nPLZ: „53113“", screen);
			Assert.DoesNotContain ("Postfachnummer", screen);
		}

		[Fact]
		public void ContactFieldSavedOnItsOwn ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login (save: true);
			phone.Run ("tap Kontaktdaten");
			phone.Run ("tap Festnetz bearbeiten");
			// While Festnetz is in edit mode the Mobil field is inactive, and after the restart
			// Mobil still holds its seed value.
			Assert.Contains ("Das Element ist inaktiv", phone.Run ("fill Mobil = 0160 1"));
			phone.Run ("fill Festnetz = 0228 111");
			Assert.Contains ("Ihre Daten wurden geändert.", phone.Run ("tap Festnetz speichern"));
			phone.Run ("restart");
			Assert.Contains ("Festnetz: „0228 111“\n[Festnetz bearbeiten]\nMobil: „0151 7654321“", phone.Run ("tap Kontaktdaten"));
		}

		[Fact]
		public void BankAccountSaved ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Bankdaten");
			foreach (var line in new[] { "tap Bearbeiten", "fill IBAN = DE89 3704 0044 0532 0130 00", "fill Kontoinhaber = Erika M.", "date Gültig ab = 2026-12-01", "switch Einzugsermächtigung off" })
				phone.Run (line);
			var screen = phone.Run ("tap Speichern");
			Assert.Contains ("Ihre Daten wurden geändert.", screen);
			// The saved IBAN comes back without spaces, and BIC and bank appear although neither
			// was typed.
			Assert.Contains ("IBAN: „DE89370400440532013000“\nBIC: „COBADEFFXXX“\nBank\nCommerzbank Köln\nKontoinhaber: „Erika M.“\nGültig ab: 2026-12-01\nEinzugsermächtigung: aus", screen);
		}

		[Fact]
		public void ContractDataAndPick ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			Assert.Contains ("V-2001\nVersorgungsart\nStrom\nTarif\nGalraVel Strom Tag/Nacht", phone.Run ("tap Meine Verträge"));
			// Vertrag wählen opens a choice with one button per contract plus Abbrechen; answer
			// picks a button by its text.
			Assert.Contains ("[V-2001] [V-2002] [Abbrechen]", phone.Run ("tap Vertrag wählen"));
			var screen = phone.Run ("answer V-2002");
			// 1772323200000 ms is 2026-03-01 00:00 UTC, which a zone behind UTC shows as
			// 28.02.2026, so the expected date goes through Gv.D instead of fixed text.
			Assert.Contains ("V-2002\nVersorgungsart\nGas\nTarif\nGalraVel Gas Basis\nLieferbeginn\n" + Gv.D (1772323200000), screen);
			Assert.Contains ("1.500 kWh", screen);
		}

		[Fact]
		public void ContractStatusSteps ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Meine Verträge");
			var screen = phone.Run ("tap Vertragsstatus");
			// Steps are listed newest first: 1767225600000 (2026-01-01 00:00 UTC) heads the list,
			// and the oldest, 1763164800000, ends the screen.
			Assert.Contains ("Vertrag V-2001\n  • Sie sind jetzt unser Kunde. | " + Gv.D (1767225600000, "dd.MM.yyyy HH:mm"), screen);
			Assert.Contains ("  • Wir haben Ihre Vollmacht erhalten. | " + Gv.D (1763550000000, "dd.MM.yyyy HH:mm")
				+ "\n  • Wir warten auf Ihre Vollmacht. | " + Gv.D (1763204400000, "dd.MM.yyyy HH:mm"), screen);
			Assert.EndsWith ("  • Wir haben Ihren Auftrag erhalten. | " + Gv.D (1763164800000, "dd.MM.yyyy HH:mm") + "\n", screen);
		}

		[Fact]
		public void ConsumptionTableAndCharts ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Meine Verträge");
			var screen = phone.Run ("tap Verbrauchsübersicht");
			// The daily figures fit the columns: 660 kWh over 59 days is 11.186, shown as 11,19,
			// and 590 kWh over 62 days is 9.516, shown as 9,52.
			Assert.Contains ("ca. 11,19 kWh pro Tag (59 Tage)", screen);
			Assert.Contains ("ca. 9,52 kWh pro Tag (62 Tage)", screen);
			Assert.Matches (@"Diagramm: Linie [^\n]*=0, [^\n]*=660, [^\n]*=2710\n", screen);
			Assert.Matches (@"Diagramm: Säulen [^\n]*=660, [^\n]*=570, [^\n]*=590\n", screen);
			phone.Run ("tap Vertragsdaten");
			phone.Run ("tap Vertrag wählen");
			phone.Run ("answer V-2002");
			Assert.Contains ("02.03.2026\n3.120,500\n0,000 kWh", phone.Run ("tap Verbrauchsübersicht"));
		}

		[Fact]
		public void MeterDataAndPick ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			Assert.Contains ("Zählernummer\n1ESY1160200001\nZähler-ID\nDE0001234500000000000000000200001\nZählwerke\n1-1:1.8.1\n1-1:1.8.2", phone.Run ("tap Meine Zähler"));
			phone.Run ("tap Vertrag wählen");
			Assert.Contains ("Zählernummer\n7GMT0400200002\nZähler-ID\nDE0009876500000000000000000200002\nZählwerke\n7-1:3.0.0\n", phone.Run ("answer V-2002"));
		}

		[Fact]
		public void ReadingsTable ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Meine Zähler");
			var screen = phone.Run ("tap Zählerstände");
			Assert.Contains ("Zählerstände vom Vertrag V-2001", screen);
			Assert.Contains (Gv.D (1793577600000) + "\n1-1:1.8.1\n47.830,", screen);
		}

		[Fact]
		public void ImplausibleReadingSentWithPhoto ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Meine Zähler");
			phone.Run ("tap Übermitteln");
			phone.Run ("date Ablesedatum = 2026-12-01");
			phone.Run ("fill Zählerstand = 99999");
			// The reading 99999 is refused as implausible, and a second send needs a photo.
			Assert.Contains ("unplausibel, bitte schicken Sie uns ein Foto", phone.Run ("tap Senden"));
			var photo = Path.Combine (phone.DataDir, "zaehler.jpg");
			// Any existing file will do as the photo: tap Foto aufnehmen makes the app wait for
			// the camera, and the photo line hands it this path.
			File.WriteAllBytes (photo, new byte[] { 1, 2, 3 });
			phone.Run ("tap Foto aufnehmen");
			Assert.Contains ("[Foto entfernen]", phone.Run ("photo " + photo));
			var screen = phone.Run ("tap Senden");
			Assert.Contains ("Wir haben Ihren Zählerstand empfangen.", screen);
			Assert.Contains ("Das Zählerstandsbild wurde übermittelt.", screen);
		}

		[Fact]
		public void DocumentOpensPdf ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			Assert.Contains ("• Preisanpassung | " + Gv.D (1788220800000, "dd.MM.yyyy HH:mm:ss"), phone.Run ("tap Dokumente"));
			// The file name joins a number and the document's millisecond stamp, and the opened
			// PDF is reported with its size.
			Assert.Matches (@"Dokument: 5-1788220800000\.pdf \(\d+ Bytes\)", phone.Run ("tap Preisanpassung"));
			Assert.StartsWith ("%PDF", File.ReadAllText (Path.Combine (phone.DataDir, "5-1788220800000.pdf")));
		}

		[Fact]
		public void ContactRequestSent ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Kontaktanfrage");
			phone.Run ("tap Betreff wählen");
			Assert.Contains ("Betreff\nAbschlagsänderung", phone.Run ("answer Abschlagsänderung"));
			phone.Run ("fill Nachricht = Bitte Abschlag auf 80 EUR ändern.");
			var screen = phone.Run ("tap Senden");
			Assert.Contains ("Wir haben Ihre Anfrage empfangen. Vielen Dank.", screen);
			Assert.Contains ("Nachricht: „“", screen);
		}

		[Fact]
		public void RefreshListsSentReading ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Meine Zähler");
			phone.Run ("tap Übermitteln");
			phone.Run ("date Ablesedatum = 2026-12-01");
			phone.Run ("fill Zählerstand = 48000");
			Assert.Contains ("Wir haben Ihren Zählerstand empfangen.", phone.Run ("tap Senden"));
			phone.Run ("tap Daten aktualisieren");
			phone.Run ("tap Meine Zähler");
			// The date here was typed, not taken from a portal stamp, so fixed text is used.
			Assert.Contains ("01.12.2026\n1-1:1.8.1\n48.000,", phone.Run ("tap Zählerstände"));
		}

		[Fact]
		public void LogoutClearsStoredData ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login (save: true);
			Assert.StartsWith ("== Anmelden ==", phone.Run ("tap Abmelden"));
			var app = (XApp) phone.App;
			// Logout blanks both stored values, for which GetValue gives an empty string, and
			// drops the contract list, so the restart lands on login again.
			Assert.Equal ("", app.GetValue ("loginDto"));
			Assert.Equal ("", app.GetValue ("vertragDto"));
			Assert.Null (StateObject.Instance.Vertraege);
			Assert.StartsWith ("== Anmelden ==", phone.Run ("restart"));
		}

		[Fact]
		public void SleepAndResumeSyncAppRecord ()
		{
			Backend.Restart ();
			using var phone = Gv.NewPhone ();
			phone.Start ();
			var app = (XApp) phone.App;
			foreach (var line in new[] { "sleep", "resume" }) {
				// On the main thread, the app's stored version, its App table rows and the
				// in-memory record are cleared. The checks below can then only pass if that
				// lifecycle line fetched the record anew.
				phone.Main.Invoke (() => {
					app.SaveKeyValuePair ("version_app", null);
					app.Connection.Execute ("DELETE FROM \"App\"");
					app.Item = null;
				});
				phone.Run (line);
				Assert.Equal (3, app.Item?.V);
				Assert.Equal ("#messe", app.Item.Slack?.Channel);
			}
		}
	}
}

/*
 * Checks the app's error paths and rules: refused logins and password changes, saved logins,
 * passwords with URL-reserved characters, an empty contract list, required fields, a bad IBAN,
 * reading input and a backend that is down. Server-side failures are caused either by posting to
 * the backend's API directly or by stopping the backend mid-test. The last two tests call model
 * code without a phone.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Energie.Extensions;
using Energie.Model;
using Xunit;

namespace Tests
{
	public class GalraVelRules
	{
		[Fact]
		public void WrongLoginStaysOnLoginPage ()
		{
			using var phone = Gv.NewPhone ();
			var screen = phone.Login (pw: "falsch");
			// Toasts appear in the screen text as Toast (type): title: description.
			Assert.Contains ("Toast (Error): GalraVel: Kundennummer oder Password falsch", screen);
			Assert.Contains ("== Anmelden ==", screen);
		}

		[Fact]
		public void PasswordEmptyMismatchedAndRefused ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ("100001", "start123");
			// The three taps fail for three reasons in turn: nothing typed, a mismatch, then a
			// refusal by the server.
			Assert.Contains ("Bitte geben Sie ein Passwort ein.", phone.Run ("tap Passwort ändern"));
			phone.Run ("fill Neues Passwort = neu123");
			phone.Run ("fill Passwort wiederholen = neu124");
			Assert.Contains ("Die Passwörter stimmen nicht überein.", phone.Run ("tap Passwort ändern"));
			phone.Run ("fill Passwort wiederholen = neu123");
			// Meanwhile the password was changed elsewhere, so the server refuses the old one.
			using (var http = new HttpClient ()) {
				http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Basic", Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes ("app:app")));
				// Changing the password straight through the portal API makes start123 stale, so
				// the app's own change request is refused and the change-password page stays open.
				http.PostAsync ("http://127.0.0.1:5080/anschlussnutzer/aktualisierePasswort?versorgerId=1&username=100001&passwortAlt=start123&passwortNeu=anders1", null).Result.EnsureSuccessStatusCode ();
			}
			var screen = phone.Run ("tap Passwort ändern");
			Assert.Contains ("Das Passwort konnte nicht geändert werden.", screen);
			Assert.Contains ("== Passwort ändern ==", screen);
		}

		[Theory]
		[InlineData (true, "== Meine Daten > Rechnungsadresse ==")]
		[InlineData (false, "== Anmelden ==\nKundennummer: „100002“\nPasswort: „“")]
		public void SavedLoginSkipsLoginPage (bool save, string afterRestart)
		{
			using var phone = Gv.NewPhone ();
			phone.Login (save: save);
			// With save the restart opens the main page; without it, the login page keeps the
			// customer number but not the password.
			Assert.StartsWith (afterRestart, phone.Run ("restart"));
		}

		[Fact]
		public void PasswordWithReservedCharactersSavesAddressAndOpensDocument ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ("100001", "start123");
			// In a URL, & separates parameters and # starts a fragment. Later requests that send
			// the new password, saving the address and fetching a document, therefore still have
			// to succeed.
			phone.Run ("fill Neues Passwort = neu&12#3");
			phone.Run ("fill Passwort wiederholen = neu&12#3");
			phone.Run ("tap Passwort ändern");
			phone.Run ("tap Bearbeiten");
			phone.Run ("fill PLZ = 53113");
			Assert.Contains ("Ihre Daten wurden geändert.", phone.Run ("tap Speichern"));
			phone.Run ("tap Dokumente");
			Assert.Matches (@"Dokument: 2-\d+\.pdf \(\d+ Bytes\)", phone.Run ("tap Abschlagsplan 2026"));
		}

		[Fact]
		public void EmptyContractListOpensContractAndMeterPages ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			// The contract list is swapped for an empty one on the main thread; both pages must
			// still open without an error line.
			phone.Main.Invoke (() => StateObject.Instance.Vertraege = new System.Collections.Generic.List<VertragsDto> ());
			var screen = phone.Run ("tap Meine Verträge") + phone.Run ("tap Meine Zähler");
			Assert.DoesNotContain ("!! Fehler", screen);
			Assert.Contains ("== Meine Zähler > Zählerdaten ==", screen);
		}

		[Fact]
		public void ContactRequestNeedsSubjectAndMessage ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Kontaktanfrage");
			phone.Run ("fill Nachricht = Hallo");
			Assert.Contains ("Bitte füllen Sie alle Felder aus", phone.Run ("tap Senden"));
			phone.Run ("tap Betreff wählen");
			phone.Run ("answer Sonstiges");
			// Each missing piece, the subject first and then the message, gives the same notice.
			phone.Run ("fill Nachricht = ");
			Assert.Contains ("Bitte füllen Sie alle Felder aus", phone.Run ("tap Senden"));
			phone.Run ("fill Nachricht = Hallo");
			// With the backend stopped, the send fails with a warning toast and keeps subject and
			// message; the restart right after brings the backend back for the next tests.
			Backend.Stop ();
			var screen = phone.Run ("tap Senden");
			Backend.Restart ();
			Assert.Contains ("Toast (Warning): GalraVel: Fehler", screen);
			Assert.Contains ("Betreff\nSonstiges", screen);
			Assert.Contains ("Nachricht: „Hallo“", screen);
		}

		[Fact]
		public void InvalidIbanShowsItsMessage ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Bankdaten");
			phone.Run ("tap Bearbeiten");
			// Only the last digit differs from the valid IBAN in BankAccountSaved, so the mod-97
			// check fails, and the page stays in edit mode with Speichern.
			phone.Run ("fill IBAN = DE89370400440532013001");
			var screen = phone.Run ("tap Speichern");
			Assert.Contains ("Toast (Error): GalraVel: Die angegebene IBAN ist ungültig.", screen);
			Assert.Contains ("[Speichern]", screen);
		}

		[Fact]
		public void ReadingEmptyNonNumericAndServerDown ()
		{
			using var phone = Gv.NewPhone ();
			phone.Login ();
			phone.Run ("tap Meine Zähler");
			phone.Run ("tap Übermitteln");
			Assert.Contains ("Bitte geben Sie den abgelesenen Zählerstand an.", phone.Run ("tap Senden"));
			// The last character is the letter o, not a zero.
			phone.Run ("fill Zählerstand = 4800o");
			Assert.Contains ("Bitte geben Sie einen gültigen Zählerstand an.", phone.Run ("tap Senden"));
			phone.Run ("fill Zählerstand = 48000");
			// The backend stays down after this test; the next Login restarts it.
			Backend.Stop ();
			Assert.Contains ("Leider konnten wir Ihren Zählerstand nicht verarbeiten.", phone.Run ("tap Senden"));
		}

		[Fact]
		public void JavaTicksAreUtcMillisecondsBothWays ()
		{
			var tz = Environment.GetEnvironmentVariable ("TZ");
			try {
				Environment.SetEnvironmentVariable ("TZ", "America/New_York");
				// TimeZoneInfo caches the local zone, so the cache must be cleared after changing
				// TZ and again after restoring it in finally.
				TimeZoneInfo.ClearCachedData ();
				var local = new DateTime (2026, 12, 1, 20, 30, 0);
				// New York is five hours behind UTC in December, so 2026-12-01 20:30 local is
				// 2026-12-02 01:30 UTC. The conversion must give the same milliseconds both ways,
				// and the step must show local time.
				long ms = new DateTimeOffset (2026, 12, 2, 1, 30, 0, TimeSpan.Zero).ToUnixTimeMilliseconds ();
				Assert.Equal (ms, local.FromLocalTimeToJavaTicks ());
				Assert.Equal (local, ms.FromJavaTicksToLocalTime ());
				Assert.Equal ("01.12.2026 20:30", new VertragsSchrittDto { zeitpunkt = ms }.FormattedZeitpunkt);
			} finally {
				Environment.SetEnvironmentVariable ("TZ", tz);
				TimeZoneInfo.ClearCachedData ();
			}
		}

		[Theory]
		[InlineData ("VollmachtsfristAbgelaufen", "Wir haben leider keine Vollmacht von Ihnen erhalten.")]
		[InlineData ("AuftragsbestaetigungErzeugt", "Wir bestätigen Ihren Auftrag schriftlich.")]
		[InlineData ("AntwortAufKuendigungEingegangen", "Wir haben eine Antwort von Ihrem Altversorger bekommen.")]
		[InlineData ("AblehnungKuendigungAltversorgerErhalten", "Ihr Altversorger hat seine Zustimmung zum Wechsel NICHT gegeben.")]
		[InlineData ("AblehnungAnmeldungNetzbetreiberErhalten", "Ihr Netzbetreiber hat einem Wechsel NICHT zugestimmt.")]
		[InlineData ("KuendigungDurchAnschlussnutzer", "Wir haben Ihre Kündigung erhalten.")]
		[InlineData ("Unbekannt", "")]
		public void ContractStepTexts (string schritt, string text)
		{
			// A step name with no known text gives an empty string.
			Assert.Equal (text, new VertragsSchrittDto { schritt = schritt }.StatusSchritt);
		}
	}
}

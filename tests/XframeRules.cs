/*
 * Tests drive a FairPhone fixture to check the app's sync and display rules: delta downloads keyed
 * by stored version values, pruning of old fairs, Slack settings read from social-network JSON,
 * German date formatting and download progress. Each test seeds the database or key-value store
 * inside Phone.OnMain, runs a view model's LoadModel, then checks f.Requests(), stored values and
 * loaded items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FairExample;
using xframe.Model;
using xframe.Services;
using xframe.ViewModel;
using Xunit;

namespace Tests
{
	public class XframeRules
	{
		[Fact]
		public void ExhibitorAndEventDeltasTakeNewerRowsAndDeleteRemovedOnes ()
		{
			using var f = new FairPhone ();
			var app = f.App;
			// As if synced up to version 2, when exhibitor 4 and event 4 were still on.
			f.Phone.OnMain (() => {
				app.Connection.InsertOrReplace (new Exhibitor { Id = 4, IdFair = 1, Name = "Abgemeldet GmbH" });
				app.Connection.InsertOrReplace (new Event { Id = 4, IdFair = 1, Title = "Abgesagt: Gasforum" });
				app.SaveKeyValuePair ("version_exhibitors#1", "2");
				app.SaveKeyValuePair ("version_events#1", "2");
			});
			var ex = new ExhibitorViewModel { SelectedFair = f.Fair };
			var events = new EventViewModel { SelectedFair = f.Fair };
			// The first loads must send the stored version 2 as the last URL segment; the second
			// loads below then check the rows that the delta left.
			f.Phone.OnMain (ex.LoadModel);
			f.Phone.OnMain (events.LoadModel);
			var requests = f.Requests ();
			Assert.Contains ($"/exhibitors/1/1/{app.DeviceId}/2 -> OK", requests);
			Assert.Contains ($"/events/1/1/{app.DeviceId}/2 -> OK", requests);
			// Both stored versions move from 2 to 4 once the deltas are applied.
			Assert.Equal (("4", "4"), (app.GetValue ("version_exhibitors#1"), app.GetValue ("version_events#1")));
			f.Phone.OnMain (ex.LoadModel);
			f.Phone.OnMain (events.LoadModel);
			Assert.Equal ("SonnenSpeicher AG", Assert.Single (ex.Exhibitors).Name);
			Assert.Equal (3, Assert.Single (ex.Routen).Waypoints.Count);
			Assert.Equal ("Tarifberatung", Assert.Single (events.Events).Title);
			Assert.Empty (app.Connection.Table<Exhibitor> ().Where (x => x.Id == 4));
			Assert.Empty (app.Connection.Table<Event> ().Where (x => x.Id == 4));
		}

		[Fact]
		public void FairDeltaStoresTheChangedFairWithItsNews ()
		{
			using var f = new FairPhone ();
			// Emptying FairsNews with version_news at 2 means the news with Id 3 and 4 can only
			// come back from the delta.
			f.Phone.OnMain (() => {
				f.App.Connection.Execute ("delete from FairsNews");
				f.App.SaveKeyValuePair ("version_fairs", "1");
				f.App.SaveKeyValuePair ("version_news", "2");
			});
			// The result is discarded, so the later Contains check is made on the request log from
			// the fair load.
			f.Requests ();
			f.Phone.OnMain (f.App.Fairs.LoadModel);
			Assert.Contains ("&Version=1 -> OK", f.Requests ());
			f.Phone.OnMain (f.App.Fairs.LoadModel);
			Assert.Equal (new[] { 3, 4 }, f.Fair.News.Select (n => n.Id));
			Assert.Equal (("2", "4"), (f.App.GetValue ("version_fairs"), f.App.GetValue ("version_news")));
		}

		[Fact]
		public void VersionKeysDroppedOnNewAppVersionDeviceIdKept ()
		{
			using var f = new FairPhone ();
			var version = f.App.GetValue ("AppVersion");
			f.Phone.OnMain (() => {
				// version_merkliste and Merkliste differ only by the version_ prefix, so the final
				// asserts show that only prefixed keys are dropped.
				f.App.SaveKeyValuePair ("version_merkliste", "1");
				f.App.SaveKeyValuePair ("Merkliste", "1");
				f.App.SaveKeyValuePair ("DeviceId", "erstes-geraet");
			});
			// With AppVersion unchanged, a restart keeps every key.
			f.Phone.Run ("restart");
			Assert.Equal (("1", "erstes-geraet"), (f.App.GetValue ("version_merkliste"), f.App.DeviceId));
			// A stored AppVersion that differs from the build's makes the next restart drop the
			// version_ keys and write back the value read at the start.
			f.Phone.OnMain (() => f.App.SaveKeyValuePair ("AppVersion", "0.9"));
			f.Requests ();
			f.Phone.Run ("restart");
			Assert.False (f.App.TryGetValue ("version_merkliste", out _));
			Assert.Equal (("1", version, "erstes-geraet"), (f.App.GetValue ("Merkliste"), f.App.GetValue ("AppVersion"), f.App.DeviceId));
			// version_app went too, so the app record is fetched in full again, for the kept device.
			Assert.Contains ("/app/1/erstes-geraet/0 -> OK", f.Requests ());
		}

		[Fact]
		public void SlackParsedFromSocialNetworks ()
		{
			using var f = new FairPhone ();
			string Slack (string social)
			{
				f.App.Item = new App { SocialNetworks = social };
				var s = f.App.Item.Slack;
				// A null Channel or Username becomes empty text in the interpolation, which gives
				// "u||" below.
				return s == null ? null : $"{s.Uri}|{s.Channel}|{s.Username}";
			}
			Assert.Equal ("u|#c|n", Slack ("{\"Slack\":{\"Uri\":\"u\",\"Channel\":\"#c\",\"Username\":\"n\"},\"Facebook\":{\"Uri\":\"f\"}}"));
			Assert.Equal ("u||", Slack ("{\"Slack\":{\"Uri\":\"u\"}}"));
			// Without Uri, or without a Slack entry, or with empty text, Slack is null.
			Assert.Null (Slack ("{\"Slack\":{\"Channel\":\"#c\"}}"));
			Assert.Null (Slack ("{\"Facebook\":{\"Uri\":\"f\"}}"));
			Assert.Null (Slack (""));
		}

		[Fact]
		public void ExpiredFairsPrunedOthersListedByDate ()
		{
			using var f = new FairPhone ();
			// Fair 2 is already missing after setup, before any seeding.
			Assert.Empty (f.App.Connection.Table<Fair> ().Where (x => x.Id == 2));
			var day = 86400;
			var now = (int) DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
			f.Phone.OnMain (() => {
				// A day is 86400 seconds. Fair 11 ended 40 days ago with RemoveAfter 30, so it is
				// expected to be pruned. Fair 10 ended 10 days ago, which is under 30, so it
				// stays. Fair 12 has RemoveAfter 0 and is expected to stay after 1000 days.
				foreach (var (id, name, to, removeAfter) in new[] { (10, "vor 10 Tagen", now - 10 * day, 30), (11, "vor 40 Tagen", now - 40 * day, 30), (12, "vor 3 Jahren", now - 1000 * day, 0) })
					f.App.Connection.InsertOrReplace (new Fair { Id = id, IdApp = 1, Name = name, Date = to - day, DateTo = to, RemoveAfter = removeAfter });
			});
			f.Phone.OnMain (f.App.Fairs.LoadModel);
			// The remaining fairs are expected oldest first.
			Assert.Equal (new[] { "vor 3 Jahren", "vor 10 Tagen", "Energiemesse Köln 2037" }, f.App.Fairs.Items.Select (x => x.Name));
		}

		/// <summary>
		/// Rows cover a single day with a time range, several days in one month, a span across
		/// months, a span across years with a trailing comma, and no end time.
		/// </summary>
		[Theory]
		[InlineData ("2027-04-13 10:00", "2027-04-13 11:30", "13. April 2027", "13. April 2027, 10:00 - 11:30")]
		[InlineData ("2027-04-13 10:00", "2027-04-15 18:00", "13. - 15. April 2027", "13. - 15. April 2027")]
		[InlineData ("2027-03-30 10:00", "2027-04-02 18:00", "30. März 2027 - 02. April 2027", "30. März 2027 - 02. April 2027")]
		[InlineData ("2026-12-30 10:00", "2027-01-02 18:00", "30. Dezember 2026, - 02. Januar 2027", "30. Dezember 2026, - 02. Januar 2027")]
		[InlineData ("2027-04-13 10:00", null, "13. April 2027", "13. April 2027, 10:00")]
		public void DatesOfEventsAndFairs (string from, string to, string date, string dateTime)
		{
			// Setting de-DE makes the month names German, as the expected strings require.
			CultureInfo.CurrentCulture = new CultureInfo ("de-DE");
			// Parses a local time into Unix seconds; a null input becomes 0, which stands for no
			// end time.
			int S (string local) => local == null ? 0 : (int) new DateTimeOffset (DateTime.Parse (local, CultureInfo.InvariantCulture)).ToUnixTimeSeconds ();
			var e = new Event { DateFrom = S (from), DateTo = S (to) };
			Assert.Equal (dateTime, e.FormattedDateTime);
			Assert.Equal (date, e.FormattedDate);
			// A fair is only checked when it has an end date.
			if (to != null)
				Assert.Equal (date, new Fair { Date = S (from), DateTo = S (to) }.FormattedDate);
		}

		[Fact]
		public void DownloadReportsProgressAndFailsOnMissingFile ()
		{
			using var f = new FairPhone ();
			var seen = new List<DownloadHelper.Content> ();
			// Only the last callback carries Bytes. TotalRead starts at 0, never decreases, and
			// ends at HeaderContentLength.
			f.Phone.OnMain (() => DownloadHelper.DownloadAsync (f.Fair.Map, seen.Add));
			var last = seen.Last ();
			Assert.True (seen.Count >= 2);
			Assert.Equal (0, seen [0].TotalRead);
			Assert.All (seen.SkipLast (1), c => Assert.Null (c.Bytes));
			Assert.Equal ((double) last.Bytes.Length, last.TotalRead);
			Assert.Equal (last.HeaderContentLength, last.TotalRead);
			Assert.Equal (seen.Select (c => c.TotalRead).OrderBy (t => t), seen.Select (c => c.TotalRead));
			seen.Clear ();
			// Fair 99 has a Standplan path that the fixture does not serve, so the download should
			// throw before any progress is reported.
			var missing = new Fair { Id = 99, IdApp = 1, StandplanAsPng = "x" }.Standplan;
			Assert.ThrowsAny<Exception> (() => f.Phone.OnMain (() => DownloadHelper.DownloadAsync (missing, seen.Add)));
			Assert.Empty (seen);
		}
	}
}

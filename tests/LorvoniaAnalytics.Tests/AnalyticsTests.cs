/*
 * Tests TWAnalytics, a static recorder; the constructor resets its static fields before each test
 * so no test sees another's records. Table reads records back by converting BuildData to JSON
 * objects and picking the one whose table_name matches, and it returns null when no such table is
 * built. The tests cover software usage counts, sign-in records, session and polled-slide records,
 * and Terminate storing records to a .log file when no region is selected.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LorvoniaAnalytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The records are read back from BuildData, the model that Terminate serializes.
public class AnalyticsTests
{
	public AnalyticsTests()
	{
		// The model and the current login, session and slide are cleared before Initialize sets
		// version 4.5.6.
		TWAnalytics.data = new TPWAnalyticsModel();
		TWAnalytics.currentLogin = null;
		TWAnalytics.currentSession = null;
		TWAnalytics.currentSlide = null;
		TWAnalytics.Initialize("4.5.6", null);
	}

	static JObject Table(string name) =>
		JArray.FromObject(TWAnalytics.data.BuildData).Cast<JObject>().FirstOrDefault(table => (string)table["table_name"] == name);

	[Fact]
	public void SoftwareRecordCountsUsage()
	{
		// Two opened presentations and one word cloud insert give the counts 2 and 1.
		TWAnalytics.OpenedPresentation();
		TWAnalytics.OpenedPresentation();
		TWAnalytics.InsertedWordCloud();

		JToken software = Table("software")["records"][0];
		Assert.Equal("4.5.6", (string)software["software_version"]);
		Assert.Equal(2, (int)software["presentations_opened"]);
		Assert.Equal(1, (int)software["word_cloud_inserts"]);
		// No slide was polled, so BuildData has no polled_slide table.
		Assert.Null(Table("polled_slide"));
	}

	[Fact]
	public void LoginsAreRecordedUntilLogout()
	{
		TWAnalytics.LoggedIn("u1");
		// RememberedLogin marks the login current at that point, u1, and not the later u2.
		TWAnalytics.RememberedLogin();
		TWAnalytics.LoggedIn("u2");

		JToken[] logins = Table("user_sign_in")["records"].ToArray();
		Assert.Equal(new[] { "u1", "u2" }, logins.Select(login => (string)login["user_id"]));
		Assert.True((bool)logins[0]["was_remembered"]);
		Assert.Equal((string)TWAnalytics.SoftwareId, (string)logins[1]["software_id"]);
	}

	[Fact]
	public void SessionsAndPolledSlidesAreTracked()
	{
		TWAnalytics.StartResponseWareSession("u1", "course1", "result1");
		TWAnalytics.DisplayedSlide(false);
		TWAnalytics.PollingOpened("MC", "q1", "true", "VERTICAL", "PERCENT", 30);
		TWAnalytics.UsedPaging();
		// The sleeps make the recorded end time strictly later than the start time.
		Thread.Sleep(20);
		TWAnalytics.PollingClosed();
		DateTime closed = TWAnalytics.currentSlide.polling_end_time;
		Thread.Sleep(20);
		// A second PollingClosed must leave the first end time unchanged.
		TWAnalytics.PollingClosed();
		TWAnalytics.EndSession(true);

		JToken session = Table("web_addin_polling_session")["records"][0];
		JToken slide = Table("polled_slide")["records"][0];
		Assert.Equal(1, (int)session["unsupported_slide_count"]);
		Assert.True((bool)session["showbar_minimized"]);
		Assert.Equal((string)session["lorvoniapoint_session_id"], (string)slide["lorvoniapoint_session_id"]);
		Assert.Equal(0, (int)slide["paging_used"]);
		Assert.True(closed > TWAnalytics.currentSlide.polling_start_time);
		Assert.Equal(closed, TWAnalytics.currentSlide.polling_end_time);
	}

	/// <summary>Records are sent to TorveFen's analytics address, which can't load under Mono (TorveFen derives from
	/// the WPF-bound BaseAvatar): so only the branch before it runs here, with no region selected.</summary>
	[Fact]
	public void WithNoRegionTerminateStoresTheRecordsAndTheUploadKeepsThem()
	{
		// A new temp directory with a trailing separator, so the only .log file found there is the
		// one Terminate writes.
		TWAnalytics.analyticsDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
		TWAnalytics.OpenedPresentation();

		TWAnalytics.Terminate();
		string stored = Assert.Single(Directory.GetFiles(TWAnalytics.analyticsDirectory, "*.log"));
		Assert.Contains("presentations_opened", File.ReadAllText(stored));

		TWAnalytics.StartStoredUpload();
		// StartStoredUpload runs on the background worker; polling IsBusy waits until it is done
		// before the file is checked.
		while (TWAnalytics.worker.IsBusy)
			Thread.Sleep(10);
		Assert.True(File.Exists(stored));
	}
}

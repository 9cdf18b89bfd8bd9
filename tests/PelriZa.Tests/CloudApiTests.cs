using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using PelriZa;
using PelriZa.Models;
using PelriZa.Models.QuestionModels;
using PelriZa.Servers;
using Xunit;

// TorveFen derives from the WPF-based BaseAvatar and cannot load under Mono, so the servers are tested as
// TorveFen.Authenticate wires them: one JalraTix holding the sign-in cookies, pointed at the selected region's gateway.
public class CloudApiTests : IDisposable
{
	readonly CloudServer.CloudServer server = new CloudServer.CloudServer(0, new[] { "u1@example.edu" }).Start();

	public void Dispose() => server.Stop();

	/// <summary>Selects the region and hands a JalraTix holding the user's sign-in cookies to a server's Initialize.</summary>
	JalraTix SignedIn(Action<string, IRequestHandler> initialize = null, string user = "u1@example.edu")
	{
		// The regions list is fetched with a clean JalraTix, and LoadRegions must succeed before
		// GetRegion is used.
		RegionsServer.Initialize(server.RegionsUrl, JalraTix.CleanInstance);
		Assert.True(RegionsServer.Instance.LoadRegions());
		RegionsServer.SelectedRegion = RegionsServer.Instance.GetRegion("local");
		string gateway = RegionsServer.SelectedRegion.GetUrl("GLOBAL_JALRATIX");
		JalraTix api = JalraTix.CleanInstance;
		// The cookie values are at- and it- followed by the user id, so the user "nobody" gets
		// cookies for an id the server does not list.
		api.SetAuthentication(new Cookie("A_T", "at-" + user), new Cookie("I_T", "it-" + user), gateway);
		// For example, UserServer.Initialize receives the gateway and handler; when initialize is
		// null this step is skipped.
		initialize?.Invoke(gateway, api);
		return api;
	}

	/// <summary>
	/// Lower-case hex SHA-256 with BitConverter's hyphens removed, the form the request headers
	/// carry.
	/// </summary>
	static string Sha256(byte[] data) => BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "").ToLower();

	[Fact]
	public void RequestCarriesHeadersGzipBodyCookiesAndQuery()
	{
		CloudServer.Request seen = null;
		// The handler keeps the request for inspection and sets cookie X_S, which the JalraTix is
		// then expected to hold.
		server.Map("POST", "/echo", r => { seen = r; return CloudServer.Response.Json("{\"ok\":true}").SetCookie("X_S", "s1"); });
		JalraTix api = SignedIn();
		ApiParams pars = new ApiParams { offset = 5 };
		pars.AddSort("name", "asc");
		pars.AddFilter("state", "READY");

		// "07" is sent as the Api-Version header.
		Assert.Equal("{\"ok\":true}", api.Request(server.BaseUrl + "echo", "POST", "07", "{\"a\":1}", pars));
		Assert.Equal("07", seen.Header("Api-Version"));
		Assert.Equal(JalraTix.APPLICATION_KEY, seen.Header("Application-Id"));
		// Application-Secret is the SHA-256 of the application key followed by today's date in
		// MM-dd-yyyy form.
		Assert.Equal(Sha256(Encoding.UTF8.GetBytes(JalraTix.APPLICATION_KEY + DateTime.Now.ToString("MM-dd-yyyy"))), seen.Header("Application-Secret"));
		Assert.Equal("gzip", seen.Header("Content-Encoding"));
		// The hash covers the raw body bytes as received, while Text is the decoded JSON.
		Assert.Equal(Sha256(seen.RawBody), seen.Header("hash"));
		Assert.Equal("{\"a\":1}", seen.Text);
		Assert.Equal("at-u1@example.edu", seen.Cookies["A_T"]);
		// offset, sort name:asc and the state filter come from ApiParams; pollingProductType VESPA
		// arrives although ApiParams never set it.
		Assert.Equal(new[] { "5", "name:asc", "READY", "VESPA" }, new[] { seen.Query["offset"], seen.Query["sort"], seen.Query["state"], seen.Query["pollingProductType"] });
		Assert.Contains(api.GetCookies(), c => c.Name == "X_S" && c.Value == "s1");
	}

	[Fact]
	public void RegionsAreReadAndSelected()
	{
		SignedIn();
		// Two regions are listed, and "elsewhere" is not one of them, so GetRegion returns null
		// for it.
		Assert.Equal(2, RegionsServer.Instance.Regions.Count);
		Assert.Equal("local", RegionsServer.SelectedRegion.Id);
		Assert.Equal(server.PollingUrl, RegionsServer.SelectedRegion.GetUrl("POLLING_SERVER"));
		Assert.Null(RegionsServer.Instance.GetRegion("elsewhere"));

		// A regions address that does not exist makes LoadRegions return false.
		RegionsServer.Initialize(server.BaseUrl + "missing", JalraTix.CleanInstance);
		Assert.False(RegionsServer.Instance.LoadRegions());
	}

	[Fact]
	public void SignedInUserIsReadAndOthersAreRefused()
	{
		// With cookies for "nobody", GetAuthenticateUser returns false; with u1's cookies it
		// returns true and User holds the id.
		SignedIn(UserServer.Initialize, "nobody");
		Assert.False(UserServer.Instance.GetAuthenticateUser());

		SignedIn(UserServer.Initialize);
		Assert.True(UserServer.Instance.GetAuthenticateUser());
		Assert.Equal("u1@example.edu", UserServer.User.id);
	}

	[Fact]
	public void SettingsSavedAreReadBack()
	{
		SignedIn(SettingsServer.Initialize);
		// Settings start unset: ReadUserSettings returns null until something is written.
		Assert.Null(SettingsServer.Instance.ReadUserSettings());
		Assert.True(SettingsServer.Instance.WriteUserSettings("{\"theme\":\"dark\"}"));
		Assert.Equal("{\"theme\":\"dark\"}", SettingsServer.Instance.ReadUserSettings());
		Assert.Null(SettingsServer.Instance.ReadDojoAccountSettings());
	}

	[Fact]
	public void UpdateCheckFindsTheProduct()
	{
		// Json.NET accepts the single-quoted JSON.
		server.ProductUpdates.Add(JObject.Parse("{'product':'DOJO_POWERPOINT_ADD_IN_PC','version':{'major':2,'minor':1,'patch':0},'minimumRequiredVersion':{'major':1,'minor':5,'patch':0}}"));
		SignedIn(SettingsServer.Initialize);
		ProductUpdate update = SettingsServer.Instance.GetUpdates("DOJO_POWERPOINT_ADD_IN_PC");
		// 2.1.0 is newer than 2.0.9, so ShouldUpdate is true; 1.5.0 meets the 1.5.0 minimum, so
		// MustUpdate is false.
		Assert.True(update.version.ShouldUpdate(new Version(2, 0, 9)));
		Assert.False(update.minimumRequiredVersion.MustUpdate(new Version(1, 5, 0)));
		Assert.Null(SettingsServer.Instance.GetUpdates("OTHER"));
	}

	[Fact]
	public void PagedCoursesComeBackWholeAndClassesAreCreated()
	{
		SignedIn(RosterServer.Initialize);
		string last = null;
		// The names run from Course L down to Course A ('L' - 11); Courses holds all 12 with
		// Course A, created last, first.
		for (int i = 0; i < 12; i++)
			last = RosterServer.Instance.CreateManualCourse("Course " + (char)('L' - i));
		Assert.Equal(12, RosterServer.Instance.Courses.Count);
		Assert.Equal("Course A", RosterServer.Instance.Courses[0].name);

		string classId = RosterServer.Instance.CreateClass(last, new CreateClassRequest { name = "Monday", emailPrompt = RosterServer.JoinFieldEnum.REQUIRED });
		Assert.NotNull(classId);
		// The new course has no active classes, and an unknown course id throws.
		Assert.Empty(RosterServer.Instance.GetActiveClasses(last));
		Assert.ThrowsAny<Exception>(() => RosterServer.Instance.GetActiveClasses("no-such-course"));
	}

	[Fact]
	public void EditedResultsQuestionsAreReadBackAsTheirType()
	{
		SignedIn(ResultsServer.Initialize);
		ResultsServer.Instance.EditMultipleChoiceQuestion("s1", new MultipleChoiceQuestion { id = "q1", text = "Which?", answers = new List<MCAnswer> { new MCAnswer { id = "a", text = "A", isCorrect = true } } });
		// The correct range 1 to 3 reads back as maximumValue 3.
		ResultsServer.Instance.EditNumericResponseQuestion("s1", new NumericQuestion { id = "q2", text = "How many?", correctValue = new NumericCorrectValue { min = 1, max = 3 } });

		MultipleChoiceQuestion mc = ResultsServer.Instance.GetSessionQuestion("s1", "q1").MultipleChoice;
		Assert.Equal("Which?", mc.text);
		// hasCorrect follows from the answer marked isCorrect.
		Assert.True(mc.hasCorrect);
		Assert.Equal(3, ResultsServer.Instance.GetSessionQuestion("s1", "q2").Numeric.maximumValue);
		// q9 was never edited, so reading it throws.
		Assert.ThrowsAny<Exception>(() => ResultsServer.Instance.GetSessionQuestion("s1", "q9"));
	}
}

// Stand-in for the cloud API gateway (not the real service): the signed-in user, user settings, product
// updates, roster courses and classes (paged), results questions (also those of polls closed in Polling.cs) and
// the analytics records the program posts, kept in memory, under GatewayUrl.
// Requests must carry the application secret of their Application-Id (and the hash of a gzip body), and all
// but the update check need the access cookie that sign-in sets (A_T = "at-<userId>", see UserFromCookies).
// Its users are instructors whose account does not enable the product (showDojo false).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
	public partial class CloudServer
	{
		const int GatewayPageSize = 10;
		readonly Dictionary<string, string> userSettings = new Dictionary<string, string>();
		readonly List<JObject> gatewayCourses = new List<JObject>();
		readonly Dictionary<string, List<JObject>> gatewayClasses = new Dictionary<string, List<JObject>>();
		readonly Dictionary<string, List<JObject>> resultsQuestions = new Dictionary<string, List<JObject>>();
		readonly HashSet<string> resultsApplications = new HashSet<string>();

		/// <summary>Entries of the update check: {"product","name","version":{"major","minor","patch"},…}.</summary>
		public readonly List<JObject> ProductUpdates = new List<JObject>();

		/// <summary>The analytics bodies posted by signed-in users, in the order received.</summary>
		public readonly List<string> AnalyticsRecords = new List<string>();

		/// <summary>The signed-in user of a request: the A_T cookie holds "at-" + the user's id, for a known user.</summary>
		public string UserFromCookies(Request request) =>
			request.Cookies.TryGetValue("A_T", out string token) && token.StartsWith("at-") && KnownUsers.Contains(token.Substring(3)) ? token.Substring(3) : null;

		partial void RegisterGateway()
		{
			Map("GET", "/gateway/account-api/public/products/updates", request => Signed(request) ? Response.Json(new { products = ProductUpdates }) : Refused(401));
			Gateway("GET", "account-api/users", (request, user) => Response.Json(GatewayUser(user)));
			Gateway("GET", "userSettings/{key}", (request, user) =>
				userSettings.TryGetValue(user + "/" + request.Params["key"], out string settings) ? Response.Json(settings) : Refused(404));
			Gateway("POST", "userSettings/{key}", (request, user) =>
			{
				userSettings[user + "/" + request.Params["key"]] = request.Text;
				return Response.Json("{}");
			});
			Gateway("POST", "analytics", (request, user) =>
			{
				AnalyticsRecords.Add(request.Text);
				return Response.Json("{}");
			});
			Gateway("GET", "courses", (request, user) => Page(request, "courses", GatewayPageSize, gatewayCourses.Where(course => Owner(course, user))));
			Gateway("POST", "courses/manual", (request, user) =>
			{
				JObject owner = GatewayUser(user);
				JObject course = new JObject
				{
					["id"] = Guid.NewGuid().ToString("N"), ["name"] = request.Json["name"], ["courseType"] = "MANUAL",
					["pollingProductType"] = request.Json["pollingProductType"], ["status"] = "ACTIVE", ["isFavorite"] = false,
					["lastUpdated"] = DateTime.UtcNow, ["participantCount"] = 0,
					["instructors"] = new JArray(new JObject { ["userId"] = user, ["firstName"] = owner["firstName"], ["lastName"] = owner["lastName"], ["email"] = owner["email"], ["owner"] = true }),
				};
				gatewayCourses.Add(course);
				gatewayClasses[(string)course["id"]] = new List<JObject>();
				return Response.Json(new { id = (string)course["id"] });
			});
			Gateway("GET", "courses/{courseId}/classes", (request, user) =>
			{
				JObject course = gatewayCourses.FirstOrDefault(item => (string)item["id"] == request.Params["courseId"] && Owner(item, user));
				if (course == null)
					return Refused(404, "COURSE_NOT_FOUND");
				List<JObject> classes = gatewayClasses[(string)course["id"]];
				string state = request.Query["state"];
				return Page(request, "classes", GatewayPageSize, classes.Where(item => state == null || (string)item["state"] == state));
			});
			Gateway("POST", "courses/{courseId}/classes", (request, user) =>
			{
				JObject course = gatewayCourses.FirstOrDefault(item => (string)item["id"] == request.Params["courseId"] && Owner(item, user));
				if (course == null)
					return Refused(404, "COURSE_NOT_FOUND");
				JObject owner = GatewayUser(user);
				JObject item = request.Json;
				item["id"] = Guid.NewGuid().ToString("N");
				item["state"] = "READY";
				item["webConferenceType"] = "NONE";
				item["dateCreated"] = item["lastUpdated"] = DateTime.UtcNow;
				item["owner"] = new JObject { ["id"] = user, ["firstName"] = owner["firstName"], ["lastName"] = owner["lastName"], ["email"] = owner["email"] };
				gatewayClasses[(string)course["id"]].Add(item);
				return Response.Json(new { id = (string)item["id"] });
			});
			Gateway("POST", "results/sessions/{sessionId}/application", (request, user) =>
			{
				resultsApplications.Add(request.Params["sessionId"]);
				return Response.Json("{}");
			});
			Gateway("GET", "results/sessions/{sessionId}/reports/responses", (request, user) =>
				Response.Json(new JObject { ["questions"] = new JArray(ResultsQuestions(request.Params["sessionId"])) }));
			Gateway("GET", "results/sessions/{sessionId}/questions", (request, user) =>
				Response.Json(new JObject { ["questions"] = new JArray(ResultsQuestions(request.Params["sessionId"]).Where(q => (string)q["id"] == request.Query["questionId"])) }));
			foreach (string[] kind in new[] { new[] { "multipleChoice", "MULTIPLE_CHOICE", null }, new[] { "numeric", "TEXT", "NUMERIC" },
				new[] { "shortAnswer", "TEXT", "SHORT_ANSWER" }, new[] { "hotspot", "HOT_SPOT", null } })
				Gateway("PUT", "results/sessions/{sessionId}/questions/" + kind[0] + "/{questionId}", (request, user) =>
				{
					// The edit replaces the stored question; the path gives its id and type.
					List<JObject> questions = ResultsQuestions(request.Params["sessionId"]);
					questions.RemoveAll(q => (string)q["id"] == request.Params["questionId"]);
					JObject question = request.Json;
					question["id"] = request.Params["questionId"];
					question["type"] = kind[1];
					if (kind[2] != null)
						question["scoringType"] = kind[2];
					questions.Add(question);
					return Response.Json("{}");
				});
		}

		/// <summary>Maps path (relative to the gateway) for a signed request of a signed-in user, under the state lock.</summary>
		void Gateway(string method, string path, Func<Request, string, Response> handler) =>
			Map(method, "/gateway/" + path, request =>
			{
				if (!Signed(request))
					return Refused(401);
				string user = UserFromCookies(request);
				if (user == null)
					return Refused(401);
				lock (Sync)
					return handler(request, user);
			});

		static Response Refused(int status, string type = null) =>
			Response.Json(new JObject { ["type"] = type ?? (status == 401 ? "AUTHENTICATION_EXCEPTION" : "NOT_FOUND") }, status);

		/// <summary>Application-Secret is the SHA-256 of the application id and the date (today's, or yesterday's
		/// around midnight); a gzip body comes with the SHA-256 of its compressed bytes as "hash".</summary>
		static bool Signed(Request request)
		{
			string secret = request.Header("Application-Secret");
			if (secret != Sha256(request.Header("Application-Id") + DateTime.Now.ToString("MM-dd-yyyy"))
				&& secret != Sha256(request.Header("Application-Id") + DateTime.Now.AddDays(-1).ToString("MM-dd-yyyy")))
				return false;
			return request.RawBody.Length == 0 || !"gzip".Equals(request.Header("Content-Encoding"), StringComparison.OrdinalIgnoreCase)
				|| request.Header("hash") == Sha256(request.RawBody);
		}

		static string Sha256(string text) => Sha256(Encoding.UTF8.GetBytes(text ?? ""));

		static string Sha256(byte[] data)
		{
			using (SHA256 sha = SHA256.Create())
				return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
		}

		static bool Owner(JObject course, string user) => course["instructors"].Any(instructor => (string)instructor["userId"] == user);

		List<JObject> ResultsQuestions(string sessionId)
		{
			if (!resultsQuestions.TryGetValue(sessionId, out List<JObject> questions))
				resultsQuestions[sessionId] = questions = new List<JObject>();
			return questions;
		}

		/// <summary>The account of a known user: an instructor of this machine's organization, without the product.</summary>
		JObject GatewayUser(string user) => new JObject
		{
			["id"] = user, ["firstName"] = user.Split('@')[0], ["lastName"] = "", ["email"] = user.Contains("@") ? user : null,
			["marketType"] = "HIGHER_EDUCATION", ["role"] = "INSTRUCTOR", ["administrativeRole"] = "INSTRUCTOR", ["licenseRole"] = "NONE",
			["showDojo"] = false, ["showPointSolutions"] = false,
			["organization"] = new JObject
			{
				["id"] = "local", ["name"] = "This machine", ["marketType"] = "HIGHER_EDUCATION",
				["applicationDashboardSettings"] = new JObject { ["showDojo"] = false, ["showPointSolutions"] = false },
			},
		};

		/// <summary>One page from "offset" (default 0) of "pageSize" items (default the given pageSize), with the total count,
		/// added to page (a new object when none is given).</summary>
		static Response Page(Request request, string name, int pageSize, IEnumerable<JObject> items, JObject page = null)
		{
			List<JObject> all = items.ToList();
			int offset = int.TryParse(request.Query["offset"], out int o) ? o : 0;
			int size = int.TryParse(request.Query["pageSize"], out int p) ? p : pageSize;
			page = page ?? new JObject();
			page[name] = new JArray(all.Skip(offset).Take(size));
			page["paginginfo"] = new JObject { ["maxResults"] = all.Count };
			return Response.Json(page);
		}
	}
}

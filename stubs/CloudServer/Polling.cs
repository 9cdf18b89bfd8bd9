// Stand-in for the polling service (not the real service): the instructor REST paths under PollingUrl
// ("instructor-polling/..."), the instructor's websocket speaking the Atmosphere framing (a first frame
// "len|uuid|heartbeat|padding|", then "len|message" frames carrying BUNDLEs that the client ACKs), and the
// remote-poll participant endpoints (join by join code, websocket, submit responses). Sessions live in memory,
// one per class; a response submitted by a participant reaches the instructors' sockets as a RESPONSE message,
// and a question whose polling closes goes, with its responses, to the class's results (Gateway.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
	public partial class CloudServer
	{
		const string InstructorPolling = "/polling/instructor-polling/";
		const int PollingPageSize = 50;
		readonly Dictionary<string, PollSession> pollSessions = new Dictionary<string, PollSession>();
		readonly Dictionary<string, List<string>> reservedJoinCodes = new Dictionary<string, List<string>>();
		readonly Dictionary<string, PollSession> remotePollers = new Dictionary<string, PollSession>();
		readonly Random random = new Random();

		class PollSession
		{
			public string ClassId, JoinCode, Presenter, OpenQuestionId, LastQuestionId;
			public string State = "WAITING";
			public int SlideCount;
			public DateTime Created = DateTime.UtcNow;
			public bool TeamsEnabled;
			public JArray Teams = new JArray();
			public readonly List<JObject> Slides = new List<JObject>();
			public readonly Dictionary<string, JObject> Questions = new Dictionary<string, JObject>();
			public readonly Dictionary<string, List<JObject>> Responses = new Dictionary<string, List<JObject>>();
			public readonly List<JObject> Participants = new List<JObject>();
			public readonly List<WebSocket> Instructors = new List<WebSocket>();
			public readonly List<WebSocket> Pollers = new List<WebSocket>();
			/// <summary>Bundles sent to the instructors and not yet acknowledged: id and message count.</summary>
			public readonly Dictionary<string, int> Unacked = new Dictionary<string, int>();
		}

		partial void RegisterPolling()
		{
			Instructor("POST", "class/{classId}/session", OpenPollSession, false);
			Instructor("PUT", "class/{classId}/session", (r, s) => { s.SlideCount = (int?)r.Json["slideCount"] ?? 0; s.State = "WAITING"; return Ok(); });
			Instructor("DELETE", "class/{classId}/session", ClosePollSession);
			Instructor("POST", "class/{classId}/session/instructors", (r, s) => Response.Json(new JObject { ["webSocketUrl"] = SocketUrl(s), ["isPresenter"] = s.Presenter == UserFromCookies(r), ["webConferenceType"] = "NONE" }));
			Instructor("PUT", "class/{classId}/session/presenter", (r, s) =>
			{
				s.Presenter = UserFromCookies(r);
				Push(s, new JObject { ["type"] = "NEW_PRESENTER", ["timeStamp"] = DateTime.UtcNow, ["sender"] = new JObject { ["userId"] = s.Presenter } });
				return Ok();
			});
			Instructor("PUT", "class/{classId}/session/message", (r, s) => { s.State = "WAITING"; return Ok(); });
			Instructor("PUT", "class/{classId}/session/chat", (r, s) => Ok());
			Instructor("GET", "class/{classId}/session/details", (r, s) => Response.Json(new JObject
			{
				["state"] = s.State, ["dateCreated"] = s.Created, ["slideCount"] = s.SlideCount, ["lastPolledQuestionId"] = s.LastQuestionId,
				["lastPolledContentQuestionId"] = s.LastQuestionId == null ? null : s.Questions[s.LastQuestionId]["contentQuestionId"],
				["currentPresenter"] = new JObject { ["userId"] = s.Presenter }, ["joinCode"] = s.JoinCode, ["teamsEnabled"] = s.TeamsEnabled
			}));
			Instructor("GET", "class/{classId}/session/participants", (r, s) => Page(r, "participants", PollingPageSize, s.Participants));
			Instructor("GET", "class/{classId}/session/slide", (r, s) => Page(r, "slides", PollingPageSize, s.Slides));
			Instructor("PUT", "class/{classId}/session/slide", PollSlide);
			Instructor("GET", "class/{classId}/session/slide/{questionId}", (r, s) =>
				s.Questions.TryGetValue(r.Params["questionId"], out JObject question) ? Response.Json(question) : Refused(404, "VALIDATION_ERROR"));
			Instructor("PUT", "class/{classId}/session/slide/{questionId}/close", (r, s) =>
			{
				if (s.OpenQuestionId == null || s.OpenQuestionId != r.Params["questionId"])
					return Refused(400, "POLLING_CLOSED");
				ClosePolling(s);
				return Ok();
			});
			Instructor("GET", "class/{classId}/session/slide/{questionId}/response", (r, s) =>
				Page(r, "participantResponses", PollingPageSize, s.Responses.TryGetValue(r.Params["questionId"], out List<JObject> responses) ? responses : new List<JObject>()));
			foreach (string review in new[] { "chart", "correct", "hotspot" })
				Instructor("POST", "class/{classId}/session/slide/{questionId}/review/" + review, (r, s) => { s.State = "REVIEW"; return Ok(); });
			Instructor("POST", "class/{classId}/session/teams", (r, s) =>
			{
				s.Teams = new JArray(((JArray)r.Json["teams"] ?? new JArray()).Select(team => new JObject
					{ ["id"] = Guid.NewGuid().ToString(), ["name"] = team["name"], ["imageUrl"] = team["imageUrl"], ["score"] = 0, ["users"] = new JArray() }));
				s.TeamsEnabled = true;
				Push(s, new JObject { ["type"] = "INSTRUCTOR_TEAMS_MODE_ENABLED", ["teams"] = s.Teams });
				return Response.Json(new JObject { ["teams"] = s.Teams, ["clientJsonData"] = r.Json["clientJsonData"] });
			});
			Instructor("DELETE", "class/{classId}/session/teams", (r, s) => { s.TeamsEnabled = false; s.Teams = new JArray(); return Ok(); });
			Instructor("GET", "class/{classId}/session/teams", (r, s) => Response.Json(new JObject { ["teams"] = s.Teams, ["clientJsonData"] = new JObject() }));
			Instructor("GET", "class/{classId}/session/leaderboards/participant", ParticipantLeaders);
			Instructor("GET", "class/{classId}/session/leaderboards/teamLeaders", TeamLeaders);
			Map("GET", InstructorPolling + "reservedSessions", r => UserFromCookies(r) == null ? Refused(401, "UNAUTHORIZED") :
				Response.Json(new JObject { ["reservedSessions"] = new JArray(ReservedJoinCodes(UserFromCookies(r))) }));
			Map("POST", InstructorPolling + "legacy/participantApi/getDefaultReservedSession", r => UserFromCookies(r) == null ? Refused(401, "UNAUTHORIZED") :
				Response.Json(new JObject { ["id"] = ReservedJoinCodes(UserFromCookies(r))[0] }));
			MapWebSocket("/polling/polling-server/instructor/{classId}/websocket", InstructorSocket);

			Map("POST", "/polling/student-polling/class/{joinCode}/remotePoll", JoinRemotePoll);
			MapWebSocket("/polling/polling-server/remotePollParticipant/v01/websocket", RemotePollSocket);
			Map("PUT", "/polling/student-polling/class/session/remotePoll/slide/response", SubmitRemotePoll);
		}

		/// <summary>Maps an instructor path of a class; the caller must be signed in, and the session must be open unless opening it.</summary>
		void Instructor(string method, string path, Func<Request, PollSession, Response> handler, bool needsSession = true) =>
			Map(method, InstructorPolling + path, request =>
			{
				if (UserFromCookies(request) == null)
					return Refused(401, "UNAUTHORIZED");
				lock (Sync)
				{
					pollSessions.TryGetValue(request.Params["classId"], out PollSession session);
					if (needsSession && session == null)
						return Refused(404, "SESSION_NOT_FOUND");
					return handler(request, session);
				}
			});

		static Response Ok() => Response.Json("{}");

		string SocketUrl(PollSession session) => BaseUrl + "polling/polling-server/instructor/" + Uri.EscapeDataString(session.ClassId) + "/websocket";

		List<string> ReservedJoinCodes(string user)
		{
			lock (Sync)
			{
				if (!reservedJoinCodes.TryGetValue(user, out List<string> codes))
					reservedJoinCodes[user] = codes = new List<string> { NewJoinCode() };
				return codes;
			}
		}

		string NewJoinCode()
		{
			string code;
			do
				code = "J" + random.Next(100000, 999999);
			while (pollSessions.Values.Any(s => s.JoinCode == code) || reservedJoinCodes.Values.Any(codes => codes.Contains(code)));
			return code;
		}

		Response OpenPollSession(Request request, PollSession session)
		{
			if (session != null)
				return Refused(409, "SESSION_IN_USE");
			string user = UserFromCookies(request);
			List<string> reserved = ReservedJoinCodes(user);
			session = new PollSession { ClassId = request.Params["classId"], Presenter = user };
			// The roster's class (Gateway.cs) is in progress while its session is open.
			JObject rosterClass = RosterClass(session.ClassId);
			if (rosterClass != null)
				rosterClass["state"] = "IN_PROGRESS";
			// The join code the class was created with, else the user's reserved code while no other open
			// session holds it.
			session.JoinCode = (string)rosterClass?["joinCode"]
				?? (pollSessions.Values.Any(s => s.JoinCode == reserved[0]) ? NewJoinCode() : reserved[0]);
			pollSessions[session.ClassId] = session;
			return Response.Json(new JObject { ["webSocketUrl"] = SocketUrl(session) });
		}

		JObject RosterClass(string classId) => gatewayClasses.Values.SelectMany(classes => classes).FirstOrDefault(item => (string)item["id"] == classId);

		Response ClosePollSession(Request request, PollSession session)
		{
			pollSessions.Remove(session.ClassId);
			session.State = "CLOSED";
			JObject rosterClass = RosterClass(session.ClassId);
			if (rosterClass != null)
				rosterClass["state"] = "CLOSED";
			foreach (WebSocket socket in session.Instructors.Concat(session.Pollers).ToList())
				socket.Close();
			return Ok();
		}

		Response PollSlide(Request request, PollSession session)
		{
			JObject question = request.Json;
			if (session.OpenQuestionId != null)
				ClosePolling(session);
			string id = Guid.NewGuid().ToString();
			question["questionId"] = id;
			session.Questions[id] = question;
			session.Responses[id] = new List<JObject>();
			session.Slides.Add(new JObject { ["questionId"] = id, ["contentQuestionId"] = question["contentQuestionId"], ["polledDate"] = DateTime.UtcNow });
			session.OpenQuestionId = session.LastQuestionId = id;
			session.State = "PRESENTATION_POLLING";
			return Response.Json(new JObject { ["questionId"] = id });
		}

		/// <summary>Closes the open question and keeps it, with its responses, in the results of the class's session
		/// (Gateway.cs) in the results' shape: id, type (and scoringType) and answers with id and isCorrect.</summary>
		void ClosePolling(PollSession session)
		{
			session.Slides.Last(slide => (string)slide["questionId"] == session.OpenQuestionId)["pollingClosedData"] = DateTime.UtcNow;
			JObject result = (JObject)session.Questions[session.OpenQuestionId].DeepClone();
			string type = (string)result["type"];
			result["id"] = session.OpenQuestionId;
			result["isAnonymous"] = result["anonymous"];
			result["type"] = type == "HOT_SPOT" ? "HOT_SPOT" : result["answers"] is JArray ? "MULTIPLE_CHOICE" : "TEXT";
			result["scoringType"] = type == "NUMERIC" ? "NUMERIC" : "SHORT_ANSWER";
			if (result["answers"] is JArray answers)
				result["answers"] = new JArray(answers.Select(a => new JObject { ["id"] = a["transmitValue"], ["text"] = a["text"], ["html"] = a["html"], ["isCorrect"] = a["correctAnswer"] }));
			result["responses"] = new JArray(session.Responses[session.OpenQuestionId]);
			ResultsQuestions(session.ClassId).Add(result);
			session.OpenQuestionId = null;
			session.State = "POLLING_CLOSED";
		}

		/// <summary>Scores each participant's last answer to every scored multiple-choice question that has closed.</summary>
		Dictionary<string, (double score, int correct)> Scores(PollSession session, out int graded, out double possible)
		{
			Dictionary<string, (double score, int correct)> scores = session.Participants.ToDictionary(p => (string)p["userId"], p => (0.0, 0));
			graded = 0;
			possible = 0;
			foreach (JObject question in session.Questions.Values.Where(q => (bool?)q["scoredQuestion"] == true && q["answers"] is JArray &&
				(string)q["questionId"] != session.OpenQuestionId))
			{
				graded++;
				double points = (double?)question["points"] ?? 0;
				possible += points;
				HashSet<string> correct = new HashSet<string>(question["answers"].Where(a => (bool?)a["correctAnswer"] == true).Select(a => (string)a["transmitValue"]));
				foreach (JObject response in session.Responses[(string)question["questionId"]])
				{
					string[] given = response["responses"].Select(v => (string)v).ToArray();
					string user = (string)response["userId"];
					if (given.Length > 0 && given.All(correct.Contains) && scores.TryGetValue(user, out var entry))
						scores[user] = (entry.score + points, entry.correct + 1);
				}
			}
			return scores;
		}

		Response ParticipantLeaders(Request request, PollSession session)
		{
			var scores = Scores(session, out int graded, out double possible);
			IEnumerable<JObject> ranked = session.Participants.OrderByDescending(p => scores[(string)p["userId"]].score).Select((p, i) => new JObject
			{
				["id"] = p["userId"], ["email"] = p["email"], ["firstName"] = p["firstName"], ["lastName"] = p["lastName"],
				["score"] = scores[(string)p["userId"]].score, ["correctQuestions"] = scores[(string)p["userId"]].correct, ["rank"] = i + 1
			});
			return Page(request, "participants", PollingPageSize, ranked, new JObject { ["totalGradedQuestions"] = graded, ["totalPossiblePoints"] = possible });
		}

		Response TeamLeaders(Request request, PollSession session)
		{
			var scores = Scores(session, out int graded, out double possible);
			IEnumerable<JObject> ranked = session.Teams.Select(team =>
				{
					List<string> users = team["users"].Select(u => (string)u).Where(scores.ContainsKey).ToList();
					return new JObject
					{
						["id"] = team["id"], ["name"] = team["name"], ["imageUrl"] = team["imageUrl"], ["score"] = users.Sum(u => scores[u].score),
						["leaders"] = new JArray(users.OrderByDescending(u => scores[u].score).Select(u => new JObject { ["userId"] = u, ["points"] = scores[u].score, ["correctQuestions"] = scores[u].correct }))
					};
				}).OrderByDescending(team => (double)team["score"]).ToList();
			int rank = 0;
			foreach (JObject team in ranked)
				team["rank"] = ++rank;
			return Page(request, "teams", PollingPageSize, ranked, new JObject { ["totalGradedQuestions"] = graded, ["totalPossiblePoints"] = possible });
		}

		/// <summary>Sends the messages to the session's instructors as one bundle in Atmosphere framing.</summary>
		void Push(PollSession session, params JObject[] messages)
		{
			string id = Guid.NewGuid().ToString();
			string bundle = new JObject { ["type"] = "BUNDLE", ["id"] = id, ["messages"] = new JArray(messages) }.ToString(Formatting.None);
			session.Unacked[id] = messages.Length;
			foreach (WebSocket socket in session.Instructors.ToList())
				try { socket.Send(bundle.Length + "|" + bundle); }
				catch (Exception) { session.Instructors.Remove(socket); }
		}

		void InstructorSocket(Request request, WebSocket socket)
		{
			PollSession session;
			lock (Sync)
				if (UserFromCookies(request) == null || !pollSessions.TryGetValue(request.Params["classId"], out session))
				{
					socket.Close();
					return;
				}
			string handshake = Guid.NewGuid() + "|60000|X|";
			socket.Send(handshake.Length + "|" + handshake);
			lock (Sync)
				session.Instructors.Add(socket);
			string text;
			while ((text = socket.Receive()) != null)
				foreach (string message in Frames(text))
					if (message.StartsWith("{"))
						lock (Sync)
						{
							JObject ack = JObject.Parse(message);
							if ((string)ack["type"] == "ACK" && !session.Unacked.Remove((string)ack["id"]))
								socket.Send(new JObject { ["type"] = "FAILED_ACK", ["id"] = ack["id"] }.ToString(Formatting.None));
						}
			lock (Sync)
				session.Instructors.Remove(socket);
		}

		/// <summary>Splits "len|message" frames; text without a length prefix (a heartbeat) is one frame.</summary>
		static IEnumerable<string> Frames(string text)
		{
			while (text.Length > 0)
			{
				int bar = text.IndexOf('|');
				if (bar < 0 || !int.TryParse(text.Substring(0, bar), out int length) || bar + 1 + length > text.Length)
				{
					yield return text;
					yield break;
				}
				yield return text.Substring(bar + 1, length);
				text = text.Substring(bar + 1 + length);
			}
		}

		Response JoinRemotePoll(Request request)
		{
			lock (Sync)
			{
				PollSession session = pollSessions.Values.FirstOrDefault(s => string.Equals(s.JoinCode, request.Params["joinCode"], StringComparison.OrdinalIgnoreCase));
				if (session == null)
					return Refused(404, "SESSION_NOT_FOUND");
				string presenterId = Guid.NewGuid().ToString();
				remotePollers[presenterId] = session;
				return Response.Json(new JObject { ["responseWareSessionId"] = session.ClassId, ["presenterId"] = presenterId }).SetCookie("RP_ID", presenterId);
			}
		}

		PollSession RemotePoller(Request request)
		{
			lock (Sync)
				return request.Cookies.TryGetValue("RP_ID", out string id) && remotePollers.TryGetValue(id, out PollSession session) && pollSessions.ContainsValue(session) ? session : null;
		}

		void RemotePollSocket(Request request, WebSocket socket)
		{
			PollSession session = RemotePoller(request);
			if (session == null)
			{
				socket.Close();
				return;
			}
			lock (Sync)
				session.Pollers.Add(socket);
			while (socket.Receive() != null)
			{
			}
			lock (Sync)
				session.Pollers.Remove(socket);
		}

		/// <summary>Records each answer to the open question (a participant's new answer replaces the old) and sends it to the instructors.</summary>
		Response SubmitRemotePoll(Request request)
		{
			PollSession session = RemotePoller(request);
			if (session == null)
				return Refused(404, "SESSION_NOT_FOUND");
			lock (Sync)
			{
				if (session.OpenQuestionId == null)
					return Refused(400, "POLLING_CLOSED");
				List<JObject> messages = new List<JObject>();
				foreach (JToken answer in (JArray)request.Json["bundledResponses"] ?? new JArray())
				{
					string deviceId = (string)answer["deviceId"];
					string userId = string.IsNullOrEmpty((string)answer["userId"]) ? deviceId : (string)answer["userId"];
					if (!session.Participants.Any(p => (string)p["userId"] == userId))
					{
						JObject participant = new JObject { ["userId"] = userId, ["deviceId"] = deviceId, ["courseRole"] = "LEARNER", ["connected"] = true };
						session.Participants.Add(participant);
						messages.Add(new JObject { ["type"] = "PARTICIPANT_JOIN_SESSION", ["userId"] = userId, ["deviceId"] = deviceId, ["timeStamp"] = DateTime.UtcNow, ["participant"] = participant });
					}
					List<JObject> responses = session.Responses[session.OpenQuestionId];
					responses.RemoveAll(r => (string)r["userId"] == userId);
					responses.Add(new JObject { ["userId"] = userId, ["deviceId"] = deviceId, ["responseDate"] = DateTime.UtcNow, ["responses"] = answer["responses"] });
					messages.Add(new JObject
					{
						["type"] = "RESPONSE", ["userId"] = userId, ["deviceId"] = deviceId, ["questionId"] = session.OpenQuestionId,
						["timeStamp"] = DateTime.UtcNow, ["responses"] = answer["responses"]
					});
				}
				if (messages.Count > 0)
					Push(session, messages.ToArray());
				return Ok();
			}
		}
	}
}

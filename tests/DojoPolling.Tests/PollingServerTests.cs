/*
 * Drives PollingServer end to end against a CloudServer that each test instance starts and Dispose
 * stops, so every test gets its own server. Start initializes the static PollingServer singleton
 * with the A_T and I_T sign-in cookies for u1, authenticates, and opens a session for class1.
 * Answer posts as a participant through the student-polling endpoints, using the session's join
 * code. The tests check polling, results and session history, the error code returned when an
 * already ended session is ended again, and what happens after the socket is aborted. Because
 * PollingServer is static, Start must run before a test touches polling.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models;
using DojoPolling.Models.Questions;
using PelriZa;
using PelriZa.Models;
using PelriZa.Servers;
using Xunit;

public class PollingServerTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each fact, so each test gets a fresh server. Its user list
	/// holds only u1, the id that the cookie values at-u1 and it-u1 carry.
	/// </summary>
	readonly CloudServer.CloudServer server = new CloudServer.CloudServer(0, new[] { "u1" }).Start();

	public void Dispose() => server.Stop();

	/// <summary>Signs in as the instructor and starts a session for a class, as the control modules do.</summary>
	PollingServer Start()
	{
		// cookies[0] and cookies[1] go into the request handler, and the whole list goes to
		// Authenticate.
		List<Cookie> cookies = new List<Cookie> { new Cookie("A_T", "at-u1"), new Cookie("I_T", "it-u1") };
		// Initialize must run before Instance is read; the handler is created already holding both
		// cookies for the polling URL.
		PollingServer.Initialize(server.PollingUrl, JalraTix.NewInstance(cookies[0], cookies[1], server.PollingUrl));
		PollingServer.Instance.Authenticate(cookies);
		// A failed StartSession stops the calling test here rather than at a later, less telling
		// assertion.
		Assert.Equal(JoinResult.SUCCESS, PollingServer.Instance.StartSession("course1", new ClassInfoModel { id = "class1", name = "Class 1" }));
		return PollingServer.Instance;
	}

	/// <summary>Answers as a clicker through the remote-poll participant endpoints.</summary>
	void Answer(string joinCode, string userId, string response)
	{
		// The participant uses a clean JalraTix rather than the instructor's cookie-holding one.
		JalraTix participant = JalraTix.CleanInstance;
		// The join by code must come first: the response PUT that follows names no session in its
		// path.
		participant.Request(server.PollingUrl + "student-polling/class/" + joinCode + "/remotePoll", "POST", "02", "{\"version\":\"2.0.0\"}");
		// For userId p1 and response 2, the body carries deviceId d-p1, userId p1 and responses
		// ["2"].
		participant.Request(server.PollingUrl + "student-polling/class/session/remotePoll/slide/response", "PUT", "02",
			"{\"bundledResponses\":[{\"deviceId\":\"d-" + userId + "\",\"userId\":\"" + userId + "\",\"responses\":[\"" + response + "\"],\"elapsedTime\":10}]}");
	}

	/// <summary>
	/// Counts Post calls and runs each callback inline, so events raised through it arrive at once
	/// and the test can prove this context was used.
	/// </summary>
	class UiContext : SynchronizationContext
	{
		public int Posts;
		/// <summary>
		/// Interlocked because posts may come from the socket's threads.
		/// </summary>
		public override void Post(SendOrPostCallback d, object state) { Interlocked.Increment(ref Posts); d(state); }
	}

	[Fact]
	public void PollsAQuestionAndReceivesTheParticipantsAnswer()
	{
		UiContext ui = new UiContext();
		// The context is static, so the test sets it back to null at its end.
		PollingServer.SetSynchronizationContext(ui);
		PollingServer polling = Start();
		Assert.True(polling.ConnectedToSession && PollingServer.IsServerConnected && polling.IsWebSocketConnected);
		var answers = new List<string>();
		var answered = new ManualResetEventSlim();
		// Records entries such as p1:2 and releases the wait.
		polling.ResponseReceived += (userId, deviceId, response, timeStamp) => { answers.Add(userId + ":" + string.Join(",", response)); answered.Set(); };

		// The second answer, transmitValue 2, is the correct one; StartPolling returns the
		// question id that the later calls use.
		string id = polling.StartPolling(new MultipleChoiceQuestion
		{
			text = "2+2?", scoredQuestion = true, points = 1,
			answers = new List<MultipleChoiceAnswer> { new MultipleChoiceAnswer { transmitValue = "1", text = "3" }, new MultipleChoiceAnswer { transmitValue = "2", text = "4", correctAnswer = true } }
		});
		Assert.NotNull(id);
		Answer(polling.JoinCode, "p1", "2");
		// The response arrives over the socket asynchronously, so the test waits up to 5 s.
		Assert.True(answered.Wait(5000));
		Assert.Equal(new[] { "p1:2" }, answers);
		// A count above zero shows the event was posted through the UiContext.
		Assert.True(ui.Posts > 0);

		polling.EndPolling(false);
		// The closed question is in the results of the class's session, where AnywhereWindow reads it before an edit.
		ResultsServer.Initialize(server.GatewayUrl.TrimEnd('/'), JalraTix.NewInstance(new Cookie("A_T", "at-u1"), new Cookie("I_T", "it-u1"), server.GatewayUrl));
		// answers[1] is the answer polled with correctAnswer set, and it reads back as isCorrect.
		Assert.True(ResultsServer.Instance.GetSessionQuestion("class1", id).MultipleChoice.answers[1].isCorrect);
		polling.ShowResults(id, new ChartResults { showCorrectAnswer = true, values = { ChartValue.MakeCount(1, true, 0, 0, 0, "2") } });
		// Showing the results moves the session into REVIEW.
		Assert.Equal(SessionState.REVIEW, polling.GetSessionDetails().state);
		// p1 is the only participant; its correct answer scored the 1 point the question was
		// worth.
		Assert.Equal("p1", Assert.Single(polling.GetParticipants()).userId);
		Assert.Equal(1, Assert.Single(polling.GetSessionLeaders().participants).score);
		Assert.Equal(new[] { "2" }, Assert.Single(polling.GetSlideResponses(id)).responses);

		// A word cloud polled earlier comes back as its own type when the session is recovered.
		string cloud = polling.StartPolling(new WordCloudQuestion { text = "Words?" });
		// The recovered slide keeps its WordCloudQuestion type.
		Assert.IsType<WordCloudQuestion>(polling.GetPolledSlide(cloud));
		// The history holds both polled questions: the multiple choice and the word cloud.
		Assert.Equal(2, polling.GetSlideHistory().Count);

		Assert.True(polling.EndSession().Success);
		Assert.False(polling.ConnectedToSession);
		PollingServer.SetSynchronizationContext(null);
	}

	[Fact]
	public void ServerErrorMapsToItsCode()
	{
		PollingServer polling = Start();
		Assert.True(polling.EndSession().Success);
		DojoPollingResult again = polling.EndSession();
		// The second EndSession reports a failure code instead of throwing.
		Assert.False(again.Success);
		Assert.Equal(ErrorCodes.SESSION_NOT_FOUND, again.Failure);
	}

	[Fact]
	public void DroppedSocketReconnectsOrReportsTheLostConnection()
	{
		PollingServer polling = Start();
		var reconnected = new ManualResetEventSlim();
		var ended = new ManualResetEventSlim();
		string lostReason = null;
		polling.Reconnected += () => reconnected.Set();
		// userRetry is an out parameter, and false declines a retry. A null reason is stored as
		// "", so NotNull proves the event fired.
		polling.ConnectionLost += (string reason, out bool userRetry) => { lostReason = reason ?? ""; userRetry = false; };
		polling.SessionEndedUnexpectedly += reason => ended.Set();

		// With the server still up, the client reconnects on its own within 10 s.
		polling.Abort();
		Assert.True(reconnected.Wait(10000));
		Assert.True(polling.IsWebSocketConnected);

		// Once the server is stopped the reconnect fails, so ConnectionLost and then
		// SessionEndedUnexpectedly fire and the session is dropped.
		server.Stop();
		polling.Abort();
		Assert.True(ended.Wait(15000));
		Assert.NotNull(lostReason);
		Assert.False(polling.ConnectedToSession);
	}
}

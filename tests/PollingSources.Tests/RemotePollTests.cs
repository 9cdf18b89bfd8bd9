/*
 * Tests RemotePollServer joining a running polling session by its join code and passing a
 * clicker's answer on to the instructor's PollingServer, with both talking to one local
 * CloudServer. The first test opens an instructor session and a poll, then joins and submits an
 * answer; the second checks that an unknown join code fails. Dispose terminates RemotePollServer
 * before it stops the server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;
using PelriZa;
using PelriZa.Models;
using PollingSources.RemotePoll;
using PollingSources.RemotePoll.Models;
using Xunit;

/// <summary>
/// Remote poll against the loopback polling stand-in. Sources.StartRemotePoll reads the server
/// address from TorveFen, a WPF avatar class that can't load here, so the tests hand the same
/// address to RemotePollServer.Initialize as StartRemotePoll does.
/// </summary>
public class RemotePollTests : IDisposable
{
	readonly CloudServer.CloudServer server = new CloudServer.CloudServer(0, new[] { "u1" }).Start();

	public void Dispose()
	{
		// Terminate runs while the server can still answer.
		RemotePollServer.Terminate();
		server.Stop();
	}

	[Fact]
	public void JoinsBySessionJoinCodeAndAnswersReachTheInstructor()
	{
		List<Cookie> cookies = new List<Cookie> { new Cookie("A_T", "at-u1"), new Cookie("I_T", "it-u1") };
		PollingServer.Initialize(server.PollingUrl, JalraTix.NewInstance(cookies[0], cookies[1], server.PollingUrl));
		PollingServer polling = PollingServer.Instance;
		polling.Authenticate(cookies);
		Assert.Equal(JoinResult.SUCCESS, polling.StartSession("course1", new ClassInfoModel { id = "class1", name = "Class 1" }));
		string answer = null;
		var answered = new ManualResetEventSlim();
		// The instructor's handler keeps deviceId:responses, so clicker7 answering 2 gives
		// clicker7:2.
		polling.ResponseReceived += (userId, deviceId, response, timeStamp) => { answer = deviceId + ":" + string.Join(",", response); answered.Set(); };
		polling.StartPolling(new MultipleChoiceQuestion
		{
			text = "Pick", answers = new List<MultipleChoiceAnswer> { new MultipleChoiceAnswer { transmitValue = "1", text = "A" }, new MultipleChoiceAnswer { transmitValue = "2", text = "B" } }
		});

		RemotePollServer.Initialize(server.PollingUrl, JalraTix.CleanInstance);
		// JoinSession returns the id of the session's class, class1.
		Assert.Equal("class1", RemotePollServer.Instance.JoinSession(polling.JoinCode));
		Assert.True(RemotePollServer.Instance.IsConnected);

		// A clicker's answer, as Receiver_Response hands it on.
		RemotePollServer.Instance.SubmitResponsesSession(new List<SubmitResponse>
		{
			new SubmitResponse { deviceId = "clicker7", responses = new[] { "2" }, elapsedTime = 1200 }
		});
		Assert.True(answered.Wait(5000));
		Assert.Equal("clicker7:2", answer);
		polling.EndSession();
	}

	[Fact]
	public void UnknownJoinCodeFailsTheJoin()
	{
		RemotePollServer.Initialize(server.PollingUrl, JalraTix.CleanInstance);
		// The unknown code throws and leaves IsConnected false.
		Assert.ThrowsAny<Exception>(() => RemotePollServer.Instance.JoinSession("NOSUCHCODE"));
		Assert.False(RemotePollServer.Instance.IsConnected);
	}
}

/*
 * Response shapes for a session: its details, pageable lists of participants, slide history and
 * responses to a slide, and the team list. Each pageable type's Load parses a further page,
 * appends its items to the list already held and copies that page's maxResults, so CurrentCount
 * grows with each page loaded.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Models.Questions;
using DojoPolling;
using DojoPolling.Models.Requests;
using DojoPolling.Enums;
using static PelriZa.JalraTix;
using LanbeRo;

namespace DojoPolling.Models.Responses
{
	/// <summary>
	/// Same fields as SessionDetails apart from joinCode and teamsEnabled.
	/// </summary>
	class SessionDetailsResponse
	{
		public SessionState state;
		public DateTime dateCreated;
		public string deckId;
		public int slideCount;
		public string lastPolledQuestionId;
        public string lastPolledContentQuestionId;
        public Participant currentPresenter;
	}

	class SessionParticipantsResponse : PagingModel
	{
		public List<Participant> participants;

		public override int CurrentCount
		{
			get { return participants.Count; }
		}

		public override void Load(string additionalData)
		{
			SessionParticipantsResponse receivedTeams = null;
			// Parsed without the PollingServer date converter, unlike the leaderboard and slide
			// responses pages.
			receivedTeams = JsonConvert.DeserializeObject<SessionParticipantsResponse>(additionalData);
			foreach(Participant team in receivedTeams.participants)
			{
				participants.Add(team);
			}
			paginginfo.maxResults = receivedTeams.paginginfo.maxResults;
		}
	}

	class SessionSlideHistoryResponse : PagingModel
	{
		public List<SlideInstance> slides;

		public override int CurrentCount
		{
			get { return slides.Count; }
		}

		public override void Load(string additionalData)
		{
			SessionSlideHistoryResponse receivedSlideHistories = null;
			// Same merge as the participants page: the page's slides are appended and its
			// maxResults taken.
			receivedSlideHistories = JsonConvert.DeserializeObject<SessionSlideHistoryResponse>(additionalData);
			foreach (SlideInstance slideHistory in receivedSlideHistories.slides)
			{
				slides.Add(slideHistory);
			}
			paginginfo.maxResults = receivedSlideHistories.paginginfo.maxResults;
		}
	}

    /// <summary>
    /// Teams with their team mode data, returned whole rather than paged.
    /// </summary>
    public class SessionTeamsResponse
    {
        public PollingTeam[] teams;
        public TeamModeData clientJsonData;
    }

    public class SlideResponsesResponse : PagingModel
    {
        /// <summary>
        /// Starts empty so Load can append to a freshly built instance.
        /// </summary>
        public List<DojoResponse> participantResponses = new List<DojoResponse>();

		public override int CurrentCount
		{
			get { return participantResponses.Count; }
		}

		public override void Load(string additionalData)
		{
			SlideResponsesResponse receivedResps = null;
			// Uses PollingServer.Instance.jsonDateConverter for this page's dates; for example, a
			// page of 25 added to 50 held gives CurrentCount 75.
			receivedResps = JsonConvert.DeserializeObject<SlideResponsesResponse>(additionalData, PollingServer.Instance.jsonDateConverter);
			foreach (DojoResponse resp in receivedResps.participantResponses)
			{
				participantResponses.Add(resp);
			}
			paginginfo.maxResults = receivedResps.paginginfo.maxResults;
		}
	}
}

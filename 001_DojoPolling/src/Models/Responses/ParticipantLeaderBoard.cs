/*
 * One page of the participant leaderboard with scoring totals, merged page by page.
 */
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
	public class ParticipantLeaderBoard : PagingModel
	{
		public List<SessionScoredParticipant> participants = new List<SessionScoredParticipant>();
        public int totalGradedQuestions;
        public double totalPossiblePoints;

		/// <summary>
		/// Counts the participants gathered across every Load so far, not just the last page.
		/// </summary>
		public override int CurrentCount
		{
			get { return participants.Count; }
		}

		/// <summary>
		/// Parses a page with PollingServer.Instance.jsonDateConverter, appends its participants
		/// and copies its maxResults; for example, 20 held plus a page of 10 gives CurrentCount 30.
		/// </summary>
		public override void Load(string additionalData)
		{
			ParticipantLeaderBoard receivedTeams = null;
			receivedTeams = JsonConvert.DeserializeObject<ParticipantLeaderBoard>(additionalData, PollingServer.Instance.jsonDateConverter);
			foreach (SessionScoredParticipant team in receivedTeams.participants)
			{
				participants.Add(team);
			}
			paginginfo.maxResults = receivedTeams.paginginfo.maxResults;
		}
	}
}

/*
 * One page of team standings with scoring totals, merged page by page.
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
	public class TeamLeadersResponse : PagingModel
	{
		public List<LeaderTeam> teams;
        public double totalPossiblePoints;
        public int totalGradedQuestions;

		/// <summary>
		/// Counts teams gathered across all loaded pages.
		/// </summary>
		public override int CurrentCount
		{
			get { return teams.Count; }
		}

		/// <summary>
		/// Parses the page with default settings, appends its teams to this list and takes its
		/// maxResults.
		/// </summary>
		public override void Load(string additionalData)
		{
			TeamLeadersResponse receivedTeams = null;
			receivedTeams = JsonConvert.DeserializeObject<TeamLeadersResponse>(additionalData);
			foreach (LeaderTeam team in receivedTeams.teams)
			{
				teams.Add(team);
			}
			paginginfo.maxResults = receivedTeams.paginginfo.maxResults;
		}
	}
}

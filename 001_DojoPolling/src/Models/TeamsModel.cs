/*
 * Team standings: each LeaderTeam has an id, score, rank and leader rows with points and correct
 * question counts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;


namespace DojoPolling.Models
{
	public class LeaderTeam : RequestTeam
	{
		public string id;
		public double score;
		public int rank;
		public TeamLeader[] leaders;
	}

	public class TeamLeader
	{
		public string userId;
		public string email;
		public string firstName;
		public string lastName;
		public double points;
		public int correctQuestions;
	}
}

/*
 * One participant's leaderboard row with score, correct question count and rank.
 */
namespace DojoPolling.Models
{
	public class SessionScoredParticipant
	{
		public string id;
		public string email;
		public string firstName;
		public string lastName;
		public double score;
		public int correctQuestions;
		public int rank;
	}
}

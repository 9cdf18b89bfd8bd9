/*
 * Participant details as received, with team membership wrapped in TeamId.
 */
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DojoPolling.Models.Responses;
using DojoPolling.Utilities;

namespace DojoPolling.Models
{
	public class Participant
	{
		public string userId;
		public string deviceId;
		public string firstName;
		public string lastName;
		public string email;
        public Enums.CourseRole courseRole;
        public bool presenter;
		public TeamId team;
		/// <summary>
		/// Starts true, so a participant counts as connected unless the JSON or other code sets it
		/// false.
		/// </summary>
		public bool connected = true;
    }


	public class TeamId
	{
		public string id;
	}
}

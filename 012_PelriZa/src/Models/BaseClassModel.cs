/*
 * Carries the class settings shared by the class create request and by the class info read back
 * from the server. deckId and joinCode are left out of the JSON when null. Every other field is
 * always written, and presentResults starts as true.
 */
using Newtonsoft.Json;
using PelriZa.Servers;

namespace PelriZa.Models
{
    public class BaseClassModel
    {
        public string name;
        public bool virtualClassroom;
        [JsonProperty("deckId", NullValueHandling = NullValueHandling.Ignore)]
        public string deckId;
        public bool requireParticipantLogin;
        public bool enforceRoster;
        public bool enforceOrganization;
        public bool showCharts;
        public bool showWhiteboard;
        public bool showLeaderboard;
        public RosterServer.JoinFieldEnum firstNamePrompt;
        public RosterServer.JoinFieldEnum lastNamePrompt;
        public RosterServer.JoinFieldEnum emailPrompt;
        public bool presentResults = true;
        [JsonProperty("joinCode", NullValueHandling = NullValueHandling.Ignore)]
        public string joinCode;
    }
}

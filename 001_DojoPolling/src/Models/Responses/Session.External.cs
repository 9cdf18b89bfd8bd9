/*
 * Shapes for session data across three namespaces: a list of reserved session ids, the session
 * details including join code and team flag, a request carrying one message string, and an empty
 * TeamModeData class used as client data in team requests and responses.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Enums;
using DojoPolling.Models.Requests;

namespace DojoPolling.Models.Responses
{
    class GetReservedSessionsResponse
    {
        public string[] reservedSessions;
    }
}

namespace DojoPolling.Models
{
    public class SessionDetails
	{	
		public SessionState state;
		public DateTime dateCreated;
		public string deckId;
		public int slideCount;
		public string lastPolledQuestionId;
        public string lastPolledContentQuestionId;
        public Participant currentPresenter;
        public string joinCode;
        public bool teamsEnabled;
    }
}

namespace DojoPolling.Models.Requests
{
    class GenericMessageRequest
    {
        public string message;
    }

	public class TeamModeData
	{
		
	}
}

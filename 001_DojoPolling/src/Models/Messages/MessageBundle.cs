/*
 * Message shapes for a bundle that carries several DojoMessage items under one id, a participant's
 * answer given as strings or a point, and a notice that the instructor enabled teams.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Models.Responses;
using DojoPolling;
using DojoPolling.Models.Requests;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;

namespace DojoPolling.Models.Messages
{
    class BundleMessage : DojoMessage
    {
        public string id;
        public const string TYPE = "BUNDLE";
        public List<DojoMessage> messages;
    }

    /// <summary>
    /// Empty and distinct from DojoPolling.Models.Participant, which is why the message fields in
    /// Messages.cs name the full type.
    /// </summary>
    class Participant
    {
        
    }

    public class ResponseMessage : BaseResponseMessage
    {
        public const string TYPE = "RESPONSE";
        public List<string> responses;
        public PointModel pointResponse;
    }

    public class SessionTeamsEnabledMessage : DojoMessage
    {
        public const string TYPE = "INSTRUCTOR_TEAMS_MODE_ENABLED";
        public PollingTeam[] teams;
    }
}

/*
 * Request bodies for starting a session with a slide count and for enabling teams with their list
 * and client data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;

namespace DojoPolling.Models.Requests
{
    class StartSessionRequest
    {
        public int slideCount;
    }

    class EnableTeamRequest
    {
        public RequestTeam[] teams;
        public TeamModeData clientJsonData;
    }
}

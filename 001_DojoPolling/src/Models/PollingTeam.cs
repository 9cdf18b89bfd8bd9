/*
 * A team in team mode, with its id, score and member user ids.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace DojoPolling.Models
{
    public class PollingTeam : RequestTeam
    {
        public string id;
        public double score;
        public string[] users;
    }
}

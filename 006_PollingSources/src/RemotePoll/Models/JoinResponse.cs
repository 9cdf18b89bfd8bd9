/*
 * Reply to a join request, holding the session id and presenter id parsed from JSON.
 */
namespace PollingSources.RemotePoll.Models
{
    internal class JoinResponse
    {
        public string responseWareSessionId;
        public string presenterId;
    }
}

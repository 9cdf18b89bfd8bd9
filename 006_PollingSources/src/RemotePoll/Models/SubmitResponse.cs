/*
 * SubmitResponse holds one device and user's answers with an elapsed time; SubmitResponsesRequest
 * wraps a list of them, serialized as bundledResponses.
 */
using System.Collections.Generic;

namespace PollingSources.RemotePoll.Models
{
    public class SubmitResponse
    {
        public string deviceId;
        public string userId;
        public string[] responses;
        public int elapsedTime;
    }
    
    internal class SubmitResponsesRequest
    { 
        public List<SubmitResponse> bundledResponses = new List<SubmitResponse>();
    }
}

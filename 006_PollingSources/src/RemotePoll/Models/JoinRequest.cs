/*
 * JSON body for joining a remote poll; every instance carries the same location id, a GUID created
 * once when the type is first used.
 */
using System;

namespace PollingSources.RemotePoll.Models
{
    internal class JoinRequest
    {
        public string version = "2.0.0";
        public string locationId = _locationId;
        public string locationDescription = "Presenter";

        private static string _locationId = Guid.NewGuid().ToString();
    }
}

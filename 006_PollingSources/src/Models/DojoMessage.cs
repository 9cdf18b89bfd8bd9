/*
 * Base for remote-poll messages. Its type field decides which subclass RemotePollJSONConverter
 * creates.
 */
using System;

namespace PollingSources.Models
{
    /// <summary>
    /// The internal constructor means code outside this assembly cannot create a bare DojoMessage
    /// directly.
    /// </summary>
    public class DojoMessage
    {
        public const String QUEUE_CLEAR = "QUEUE_CLEAR";
        public const String HEARTBEAT = "HEARTBEAT";

        public string type;

        internal DojoMessage()
        { }
    }
}

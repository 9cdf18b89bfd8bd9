/*
 * Acknowledgement message shapes. BundleAckMessage is a standalone object with type preset to
 * "ACK", carrying an id and a message count. BundleAckEvent and FailedAckEvent are DojoMessage
 * subclasses that RemotePollJSONConverter picks by their TYPE values.
 */
using System;

namespace PollingSources.Models
{
    internal class BundleAckMessage
    {
        public string type = "ACK";
        public String id;
        public int numberOfMessages;

        public BundleAckMessage(String ackId, int count)
        {
            id = ackId;
            numberOfMessages = count;
        }
    }

    internal class BundleAckEvent : DojoMessage
    {
        public static String TYPE = "ACK";

        public String id;
        public int numberOfMessages;
    }

    internal class FailedAckEvent : DojoMessage
    {
        public const String TYPE = "FAILED_ACK";

        public String id;
    }
}

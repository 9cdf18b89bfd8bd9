/*
 * Acknowledgement events for message bundles: ACK carries the bundle id and how many messages it
 * held, FAILED_ACK only the id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Models.Requests;

namespace DojoPolling.Models.Messages
{
    class BundleAckEvent : DojoMessage
    {
        public static string TYPE = "ACK";
        public string id;
        public int numberOfMessages;
    }

    class FailedAckEvent : DojoMessage
    {
        public const string TYPE = "FAILED_ACK";
        public string id;
    }
}

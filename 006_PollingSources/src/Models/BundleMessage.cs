/*
 * A DojoMessage that groups other messages under one id. RemotePollJSONConverter creates it when
 * type is "BUNDLE".
 */
using System;
using System.Collections.Generic;

namespace PollingSources.Models
{
    internal class BundleMessage : DojoMessage
    {
        public const String TYPE = "BUNDLE";

        public String id;
        public List<DojoMessage> messages;
    }
}

/*
 * Chooses the concrete DojoMessage subclass for incoming JSON by reading the type property, then
 * fills that object from the same JSON. The whole object is loaded into a JObject first, so type
 * can be read wherever it appears before any object is created. Populate uses the calling
 * serializer, so if this converter is registered on it, each DojoMessage in a bundle's messages
 * list passes through ReadJson as well. An object without type becomes null, and any exception is
 * logged and also yields null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using PollingSources.Models;

namespace PollingSources
{
    /// <summary>
    /// This class converts the received JSON messages into the appropriate PollingSources.Models.DojoMessage class.
    /// </summary>
    class RemotePollJSONConverter : JsonConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            // Matches DojoMessage and every subclass, so fields typed as DojoMessage are handled
            // here.
            return typeof(DojoMessage).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JObject jObject = JObject.Load(reader);
                if (jObject["type"] != null)
                {
                    DojoMessage dojoMessage = null;
                    var type = jObject["type"].Value<string>();
                    if (type == BundleMessage.TYPE)
                    {
                        dojoMessage = new BundleMessage();
                    }
                    else if (type == BundleAckEvent.TYPE)
                    {
                        dojoMessage = new BundleAckEvent();
                    }
                    else if (type == FailedAckEvent.TYPE)
                    {
                        dojoMessage = new FailedAckEvent();
                    }
                    else
                    {
                        // Unknown types still produce an object with type filled in, so one
                        // unrecognised entry does not fail the surrounding list.
                        dojoMessage = new UnknownMessage();   // Otherwise this code tosses the entire bundle.
                    }

                    // A fresh reader over the loaded JObject is needed because the original reader
                    // has already been consumed.
                    serializer.Populate(jObject.CreateReader(), dojoMessage);

                    return dojoMessage;
                }
                return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serialisation is not handled here. This converter only reads.
            throw new NotSupportedException();
        }
    }
}

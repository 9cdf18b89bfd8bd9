/*
 * Reads a question's clientJsonData, which may arrive as a JSON object or as a string holding
 * JSON, into ClientJsonData. A string is parsed and returned whatever it holds, while an object is
 * returned only when it has a type property, otherwise null. Any failure is logged and gives null
 * instead of breaking the enclosing question's deserialization.
 */
using System;
using DojoPolling.Models.Questions;
using Newtonsoft.Json.Linq;
using DojoPolling;
using Newtonsoft.Json;
using NLog;

namespace DojoPolling.Utilities
{
    class ClientJsonDataConverter : JsonConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Relorvonia false makes serialization of ClientJsonData fall back to the default writer,
        /// so WriteJson is never reached.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            // Also matches subclasses of ClientJsonData.
            return typeof(ClientJsonData).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JObject jo;
                // A string value means the JSON was embedded as text, so it is parsed here rather
                // than read as an object.
                if (reader.ValueType == typeof(string))
                {
                    jo = JObject.Parse(reader.Value as string);
                    ClientJsonData target = JsonConvert.DeserializeObject<ClientJsonData>(reader.Value as string, PollingServer.Instance.jsonDateConverter);
                    serializer.Populate(jo.CreateReader(), target);
                    return target;
                }
                else
                {
                    // A token that is neither a string nor an object makes this throw, which the
                    // catch turns into null.
                    jo = JObject.Load(reader);
                }

                // Objects without a type property are dropped; for example {"media":{}} yields
                // null.
                if (jo["type"] != null)
                {
                    var json = jo.ToString();
                    ClientJsonData target = JsonConvert.DeserializeObject<ClientJsonData>(json, PollingServer.Instance.jsonDateConverter);
                    serializer.Populate(jo.CreateReader(), target);
                    return target;
                }
                else
                {
                    return null;
                }
            }
            catch(Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}

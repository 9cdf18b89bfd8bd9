/*
 * Reads question JSON into the BaseQuestion subclass chosen by its type field, and for TEXT by its
 * scoringType. It buffers the object first so the same fields can then be populated onto the
 * chosen instance.
 */
using System;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelriZa.Models.QuestionModels
{
    internal class QuestionModelConverter : JsonConverter
    {
        private static QuestionModelConverter _instance;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static QuestionModelConverter Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new QuestionModelConverter();
                }

                return _instance;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches BaseQuestion and every subclass, so fields declared as the base type are
            // routed through here.
            return typeof(BaseQuestion).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            BaseQuestion bq = null;

            try
            {
                // Loading the whole object moves the reader past it and keeps a copy whose fields
                // can be inspected and then replayed through CreateReader.
                var jsonObject = JObject.Load(reader);

				// JSON with no type key skips population, and null is returned.
				if (null != jsonObject["type"])
				{
					var type = jsonObject["type"].ToString();
					switch (type)
					{
						case "MULTIPLE_CHOICE":
							bq = new MultipleChoiceQuestion();
							break;

						case "TEXT":
							// TEXT questions split by scoringType: "NUMERIC" gives
							// NumericQuestion, "SHORT_ANSWER" gives ShortAnswerQuestion, and any
							// other value leaves bq null.
							var scoringType = jsonObject["scoringType"].ToString();
							switch (scoringType)
							{
								case "NUMERIC":
									bq = new NumericQuestion();
									break;

								case "SHORT_ANSWER":
									bq = new ShortAnswerQuestion();
									break;
							}

							break;

						case "HOT_SPOT":
							bq = new HotSpotQuestion();

							break;
						default:
							break;
					}

					// Fills the chosen instance from the buffered copy; an unmatched type leaves
					// bq null, and null is what the method returns.
					serializer.Populate(jsonObject.CreateReader(), bq);
				}
			}
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, and bq is returned as it stands: null if the
                // failure came before assignment, or a partly filled object if it came during
                // population.
                logger.Error(ex, "Failed to read question JSON.");
            }

            return bq; 
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only reading is supported; writing through this converter throws
            // NotImplementedException.
            throw new NotImplementedException();
        }
    }
}

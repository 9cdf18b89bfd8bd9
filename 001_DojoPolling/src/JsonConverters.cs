/*
 * Two Json.NET converters deserialize polymorphic JSON: each loads the whole object, reads its
 * type field, creates the matching concrete class and lets the serializer fill it from a fresh
 * reader over the loaded object. They only read; WriteJson throws NotSupportedException, so
 * serializing a matching type through a serializer that has them registered fails. Any exception
 * while reading is logged and turned into a null result, so callers get null rather than an error
 * for malformed input.
 */
using DojoPolling.Enums;
using DojoPolling.Models.Messages;
using DojoPolling.Models.Questions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;

/// <summary>
/// Creates the matching message class from the "type" field of a JSON message
/// </summary>
internal class DojoMessageJSONConverter : JsonConverter
{
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Also matches every subclass of DojoMessage, so asking for a specific message type still goes
    /// through the type switch below.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return typeof(DojoMessage).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        try
        {
            // Loading into a JObject consumes the whole object from the reader, which lets the
            // type be inspected first and the same data be read again for Populate.
            JObject jsonObject = JObject.Load(reader);
            // An object without a type field yields null, not an exception.
            if (jsonObject["type"] != null)
            {
                DojoMessage message = null;
                switch (jsonObject["type"].Value<string>())
                {
                    case "BUNDLE":
                        message = new BundleMessage();
                        break;
                    // Three participant event types share one class.
                    case "PARTICIPANT_LEFT_SESSION":
                    case "PARTICIPANT_GAINED_FOCUS":
                    case "PARTICIPANT_LOST_FOCUS":
                        message = new ParticipantMessage();
                        break;
                    case "QUEUE_CLEAR":
                        message = new DojoMessage();
                        break;
                    case "RESPONSE_CLEAR":
                        message = new BaseResponseMessage();
                        break;
                    case "RESPONSE":
                        message = new ResponseMessage();
                        break;
                    case "PARTICIPANT_CONNECTED_TO_SESSION":
                        message = new ParticipantConnectedMessage();
                        break;
                    case "PARTICIPANT_JOIN_SESSION":
                        message = new ParticipantJoinMessage();
                        break;
                    case "DISCONNECT":
                        message = new ParticipantDisconnectedMessage();
                        break;
                    case "SESSION_MESSAGE":
                        message = new SessionChatMessage();
                        break;
                    case "INSTRUCTOR_TEAMS_MODE_ENABLED":
                        message = new SessionTeamsEnabledMessage();
                        break;
                    case "FAILED_ACK":
                        message = new FailedAckEvent();
                        break;
                    case "ACK":
                        message = new BundleAckEvent();
                        break;
                    case "NEW_PRESENTER":
                        message = new NewPresenterMessage();
                        break;
                    // Unlisted types still produce an UnknownMessage, so new server message types
                    // are populated rather than dropped.
                    default:
                        message = new UnknownMessage();
                        break;
                }
                // Populate fills the object already created instead of creating a new one, so this
                // converter is not entered again for the top-level object.
                serializer.Populate(jsonObject.CreateReader(), message);
                return message;
            }
            return null;
        }
        catch (Exception ex)
        {
            // Malformed JSON or a failure while populating is logged and reported as null.
            logger.Error<Exception>(ex);
            return null;
        }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Creates the matching question class from the "type" field of a JSON question
/// </summary>
internal class QuestionJSONConverter : JsonConverter
{
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    public override bool CanConvert(Type objectType)
    {
        return typeof(BaseQuestion).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        try
        {
            JObject jsonObject = JObject.Load(reader);
            if (jsonObject["type"] != null)
            {
                BaseQuestion question = null;
                PollingQuestionType questionType;
                // Enum.TryParse is case-sensitive here, so the type string must match a
                // PollingQuestionType name exactly; for example TRUE_FALSE becomes a
                // MultipleChoiceQuestion. A string that does not parse skips population and
                // returns null.
                if (Enum.TryParse(jsonObject["type"].Value<string>(), out questionType))
                {
                    switch (questionType)
                    {
                        // Single-response, multiple-response and true/false questions share one
                        // class.
                        case PollingQuestionType.MULTIPLE_CHOICE_SINGLE_RESPONSE:
                        case PollingQuestionType.MULTIPLE_CHOICE_MULTIPLE_RESPONSE:
                        case PollingQuestionType.TRUE_FALSE:
                            question = new MultipleChoiceQuestion();
                            break;
                        case PollingQuestionType.SHORT_ANSWER:
                            question = new ShortAnswerQuestion();
                            break;
                        case PollingQuestionType.WORD_CLOUD:
                            question = new WordCloudQuestion();
                            break;
                        case PollingQuestionType.NUMERIC:
                            question = new NumericQuestion();
                            break;
                        case PollingQuestionType.HOT_SPOT:
                            question = new HotSpotQuestion();
                            break;
                        case PollingQuestionType.INFO_SLIDE:
                            question = new InfoSlide();
                            break;
                        // Enum members not listed here leave question null.
                        default:
                            question = null;
                            break;
                    }
                    serializer.Populate(jsonObject.CreateReader(), question);
                }
                return question;
            }
            return null;
        }
        catch (Exception ex)
        {
            // Logged and turned into null, as in the message converter.
            logger.Error<Exception>(ex);
            return null;
        }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}

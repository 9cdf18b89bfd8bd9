/*
 * Client for the session results endpoints, used as one shared instance. Initialize builds it from
 * a base url and an IRequestHandler, Instance hands it out, and Terminate clears it, so Instance
 * is null before Initialize and after Terminate. Each method takes its RequestData, passes the
 * base url, path and ids to JalraTix.ConstructUri, and sends the request through the handler.
 * Reads parse the JSON with QuestionModelConverter into BaseQuestion subtypes. Failures are
 * logged; SetApplicationId then returns quietly, while every other method rethrows.
 */
using System;
using System.Linq;
using NLog;
using Newtonsoft.Json;
using PelriZa.MethodUris;
using PelriZa.Models;
using PelriZa.Models.QuestionModels;

namespace PelriZa.Servers
{
    public class ResultsServer
    {
        public const string AUTHENTICATION_EXCEPTION = "AUTHENTICATION_EXCEPTION";

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string _url;
        IRequestHandler requestHandler;

        private static ResultsServer _instance = null;
        public static ResultsServer Instance => _instance;

        /// <summary>
        /// Only a null or empty url is rejected; requestHandler is stored unchecked. Calling this
        /// again replaces the shared instance, so callers still holding the old one keep using the
        /// old url.
        /// </summary>
        public static void Initialize(string url, IRequestHandler requestHandler)
        {
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url is required to use the ResultsServer");
            }

            _instance = new ResultsServer(url, requestHandler);
        }
        public static void Terminate()
        {
            _instance = null;
        }

        /// <summary>
        /// Private, so instances come only from Initialize.
        /// </summary>
        private ResultsServer(string url, IRequestHandler serverHandler)
        {
            _url = url;
            this.requestHandler = serverHandler;
        }

        /// <summary>
        /// Sets Application to Poll with.
        /// </summary>
        public void SetApplicationId(string sessionId)
        {
            try
            {
                // Qualified with MethodUris because inside this class the bare name ResultsServer
                // means this class, not the static table of paths.
                RequestData data = MethodUris.ResultsServer.setApplicationId;
                // The response body is ignored; only a thrown failure matters, and the catch below
                // logs it without passing it on.
                requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId), data.method, data.version);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error setting application id");
            }
        }

        // returns single question, usually the last active question in question list
        public BaseQuestion GetSessionQuestion(string sessionId, string questionId)
        {
            try
            {
                RequestData data = MethodUris.ResultsServer.getSessionQuestion;
                // The question id fills the query-string slot, and the converter picks the
                // concrete question type from the JSON. Example: a response whose list holds two
                // questions yields the second.
                var result = JsonConvert.DeserializeObject<GetResultQuestionResponse>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId, questionId), data.method, data.version), QuestionModelConverter.Instance);
                // An empty list makes Last throw InvalidOperationException, which is logged and
                // rethrown. A missing questions key leaves the list null, and Last then throws
                // ArgumentNullException.
                return result.questions.Last();
            }
            catch (Exception e)
            {
                logger.Error(e, "Error retrieving last polled question");
                throw e;
            }
        }

        // returns single question, usually the last active question in question list
        public BaseQuestion GetSessionLastQuestion(string sessionId)
        {
            try
            {
                RequestData data = MethodUris.ResultsServer.getSessionQuestions;
                // Uses the responses report path with only the session id, unlike
                // GetSessionQuestion, which also narrows by question id in the query.
                var result = JsonConvert.DeserializeObject<GetResultQuestionResponse>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId), data.method, data.version), QuestionModelConverter.Instance);
                return result.questions.Last();
            }
            catch (Exception e)
            {
                logger.Error(e, "Error retrieving last polled question");
                throw e;
            }
        }

        public void EditMultipleChoiceQuestion(string sessionId, MultipleChoiceQuestion question)
        {
            try
            {
                // The whole question is serialized, including id and points. The typed cast
                // properties and hasCorrect are JsonIgnore, so they stay out of the body, and
                // questionText is write-only, so it is never sent.
                string bodyStr = JsonConvert.SerializeObject(question);
                RequestData data = MethodUris.ResultsServer.editMultipleChoice;
                // question.id fills the second path slot, after the session id.
                requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId, question.id), data.method, data.version, bodyStr);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error editing multiplechoice question");
                throw e;
            }
        }

        /// <summary>
        /// Follows EditMultipleChoiceQuestion: serialize the whole question, PUT it to the numeric
        /// path under the session and question ids, and rethrow on failure.
        /// </summary>
        public void EditNumericResponseQuestion(string sessionId, NumericQuestion question)
        {
            try
            {
                string bodyStr = JsonConvert.SerializeObject(question);

                RequestData data = MethodUris.ResultsServer.editNumericResponse;
                requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId, question.id), data.method, data.version, bodyStr);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error editing numeric question");
                throw e;
            }
        }

        /// <summary>
        /// Same flow again, using the short answer path.
        /// </summary>
        public void EditShortAnswerQuestion(string sessionId, ShortAnswerQuestion question)
        {
            try
            {
                string bodyStr = JsonConvert.SerializeObject(question);

                RequestData data = MethodUris.ResultsServer.editShortAnswer;
                requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId, question.id), data.method, data.version, bodyStr);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error editing short answer question");
                throw e;
            }
        }

        /// <summary>
        /// Same flow, using the hotspot path; rectangles go out as topLeft and bottomRight points
        /// with float x and y.
        /// </summary>
        public void EditHotSpotQuestion(string sessionId, HotSpotQuestion question)
        {
            try
            {
                string bodyStr = JsonConvert.SerializeObject(question);

                RequestData data = MethodUris.ResultsServer.editHotSpot;
                requestHandler.Request(JalraTix.ConstructUri(_url, data.url, sessionId, question.id), data.method, data.version, bodyStr);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error editing hotspot question");
                throw e;
            }

        }
    }



}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Drawing;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Session;
using ValvoTia.Utilities;
using DojoPolling.Models.Questions;
using DojoPolling.Enums;
using DojoPolling.Models;
using System.Net;

namespace ValvoTia.ZenriVex
{
    /// <summary>
    /// Base class for a question controller
    /// </summary>
    public abstract class TWBaseQuestion
    {
        /// <summary>
        /// Delegate for the event raised when a response has been added
        /// </summary>
        /// <param name="question">Base question being generated</param>
        /// <param name="participant">The participant that responded</param>
        /// <param name="response">The response data from the participent</param>
        public delegate void AddedResponse(TWBaseQuestion question, SessionParticipant participant, Response response);

        #region Properties

        /// <summary>
        /// A list of responses where the key is the deviceId
        /// </summary>
        protected SortedList<string, Response> responses;
        protected TWResults _results;

        /// <summary>
        /// A single process-wide semaphore with count 1, shared by every question instance. It
        /// serializes all response access across threads and questions. Unlike lock, it is not
        /// reentrant, so taking it twice on one thread deadlocks.
        /// </summary>
        internal static readonly Semaphore responseLock = new Semaphore(1, 1);

        public static string QUESTION_FONT = "Tahoma";
        public static string QUESTION_FONT_SIZE = "30";

        /// <summary>
        /// Whether or not the question was scored.
        /// </summary>
        public bool wasScored = false;

        public abstract TWQuestionModel baseModel { get; }

        /// <summary>
        /// Gets the TWQuestionType of the question.
        /// </summary>
        public abstract TWQuestionType QuestionType { get; }
        public abstract string QuestionTypeLabel { get; }
        public abstract string AnalyticType { get; }

        /// <summary>
        /// Occurs when a response has been added to the question.
        /// </summary>
        public event AddedResponse OnAddedResponse;

        #endregion

        #region Static Functions
        /// <summary>
        /// Creates a question of the derived type using the TWQuestionModel.
        /// </summary>
        /// <param name="questionData">The question data.</param>
        /// <returns></returns>
        public static TWBaseQuestion CreateQuestion(TWQuestionModel questionData)
        {
            // Order matters only if one model type derives from another, because the first
            // matching check wins. Unknown models, including the plain TWQuestionModel built for
            // free response, return null.
            if (questionData is TWMultipleChoiceQuestionModel)
            {
                return new TWMultipleChoiceQuestion((TWMultipleChoiceQuestionModel)questionData);
            }

            if (questionData is TWShortAnswerQuestionModel)
            {
                return new TWShortAnswerQuestion((TWShortAnswerQuestionModel)questionData);
            }

            if (questionData is TWNumericResponseQuestionModel)
            {
                return new TWNumericResponseQuestion((TWNumericResponseQuestionModel)questionData);
            }

            if (questionData is TWHotSpotQuestionModel)
            {
                return new TWHotSpotQuestion((TWHotSpotQuestionModel)questionData);
            }

            return null;
        }

        /// <summary>
        /// Converts a question from the polling service into a local model. An unhandled type
        /// returns null. A cast throws if the type tag does not match the object's class.
        /// </summary>
        internal static TWBaseQuestion BuildQuestion(BaseQuestion pollingQuestion)
        {
            TWQuestionModel model = null;

            switch (pollingQuestion.type)
            {
                case PollingQuestionType.MULTIPLE_CHOICE_SINGLE_RESPONSE:
                case PollingQuestionType.MULTIPLE_CHOICE_MULTIPLE_RESPONSE:
                case PollingQuestionType.TRUE_FALSE:
                    TWMultipleChoiceQuestionModel mcModel = new TWMultipleChoiceQuestionModel();
                    MultipleChoiceQuestion mcQuestion = (MultipleChoiceQuestion)pollingQuestion;

                    mcModel.responselimit = mcQuestion.responseLimit;
                    mcModel.allornothingscoring = false.ToLorvoniaBoolean(); //Partial scoring is not supported from Locale
                    mcModel.allowduplicates = false.ToLorvoniaBoolean(); //Duplicate responses are not allowed
                    mcModel.demographic = false.ToLorvoniaBoolean(); //Demographic polls are in Full Play
                    mcModel.correctanswerindicator = false.ToLorvoniaBoolean(); //ResponseWare will always indicate correct answers
                    mcModel.truefalse = ((pollingQuestion.type == PollingQuestionType.TRUE_FALSE).ToLorvoniaBoolean());
                    mcModel.bulletstyle = "2";

                    mcQuestion.answers.ForEach(answer =>
                    {
                        TWMultipleChoiceQuestionModel.TPAnswer mcAnswer = new TWMultipleChoiceQuestionModel.TPAnswer();
                        mcAnswer.answertext = answer.text;
                        mcAnswer.valuetype = answer.correctAnswer ? TWQuestionModel.TTValueType.Correct : TWQuestionModel.TTValueType.Incorrect;
                        mcModel.answers.answer.Add(mcAnswer);
                    });
                    mcModel.requireAllCorrect = mcQuestion.requireAllCorrect.ToLorvoniaBoolean();
                    model = mcModel;
                    break;

                case PollingQuestionType.SHORT_ANSWER:
                    TWShortAnswerQuestionModel saModel = new TWShortAnswerQuestionModel();
                    ShortAnswerQuestion saQuestion = (ShortAnswerQuestion)pollingQuestion;
                    saQuestion.keywords?.ForEach(keyword => { saModel.keywords.keyword.Add(keyword); });


                    saModel.keywordvaluetype = saQuestion.scoredQuestion ? TWQuestionModel.TTValueType.Correct : TWQuestionModel.TTValueType.NoValue;
                    saModel.casesensitive = false.ToLorvoniaBoolean(); //Case sensitive scoring is not supported.
                    saModel.wordcloud = false.ToLorvoniaBoolean(); //Word Cloud questions aren't supported yet.
                    saModel.requireAllCorrect = saQuestion.requireAllCorrect.ToLorvoniaBoolean();

                    model = saModel;
                    break;

                case PollingQuestionType.NUMERIC:
                    TWNumericResponseQuestionModel numberModel = new TWNumericResponseQuestionModel();
                    NumericQuestion numQuestion = (NumericQuestion)pollingQuestion;
                    // A missing correctValue leaves both bounds null, which makes the question
                    // unscored.
                    numberModel.minvalue = numQuestion.correctValue?.min;
                    numberModel.maxvalue = numQuestion.correctValue?.max;
                    // Equal bounds, for example 5 and 5, become an exact acceptable value of 5.
                    // Both null also compares equal, giving null. When the bounds are equal,
                    // minvalue is still set, so scoring takes the range path.
                    numberModel.acceptablevalue = (numberModel.minvalue == numberModel.maxvalue) ? numberModel.minvalue : null;
                    numberModel.numericvaluetype = numQuestion.scoredQuestion ? TWQuestionModel.TTValueType.Correct : TWQuestionModel.TTValueType.NoValue;

                    model = numberModel;
                    break;

                case PollingQuestionType.HOT_SPOT:
                    TWHotSpotQuestionModel hsModel = new TWHotSpotQuestionModel();
                    HotSpotQuestion hsQuestion = (HotSpotQuestion)pollingQuestion;
                    hsModel.showCorrectAnswerAreas = true.ToLorvoniaBoolean();

                    TWHotSpotQuestionModel.HotSpotGroup hsGroup = new TWHotSpotQuestionModel.HotSpotGroup();
                    hsGroup.valueType = TWQuestionModel.TTValueType.Correct;
                    hsQuestion.correctAnswerRectangles?.ForEach(hsShape =>
                    {
                        // The service supplies corner points, while RectangleF needs an origin and
                        // a size. For example, corners (10,20) and (50,80) give width 40 and
                        // height 60.
                        TWHotSpotQuestionModel.HotSpotRectangle hsRect = new TWHotSpotQuestionModel.HotSpotRectangle(new RectangleF(hsShape.topLeft.x, hsShape.topLeft.y, hsShape.bottomRight.x - hsShape.topLeft.x, hsShape.bottomRight.y - hsShape.topLeft.y));
                        hsGroup.shapes.Add(hsRect);
                    });
                    // With no correct rectangles the question is unscored, so no group is added.
                    if (hsGroup.shapes.Count > 0)
                        hsModel.areas.group.Add(hsGroup);

                    model = hsModel;
                    break;

                case PollingQuestionType.FILL_IN_THE_BLANK:
                    model = new TWQuestionModel();
                    break;
            }

            // Fields common to all types are copied only when the type was recognised.
            if (model != null)
            {
                model.firstresponseonly = pollingQuestion.firstResponseOnly.ToLorvoniaBoolean();
                model.anonymous = pollingQuestion.anonymous.ToLorvoniaBoolean();
                model.guid = pollingQuestion.contentQuestionId;
                model.pollingId = pollingQuestion.questionId;
                model.correctvalue = pollingQuestion.points;
                model.incorrectvalue = pollingQuestion.incorrectPoints;
                model.questiontext = pollingQuestion.text;

                return CreateQuestion(model);
            }

            return null;
        }

        #endregion

        public string PollingId
        {
            get { return baseModel.pollingId; }
            set { baseModel.pollingId = value; }
        }

        /// <summary>
        /// Gets or sets the text of the question.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get { return baseModel.questiontext; }
            set { baseModel.questiontext = value; }
        }

        /// <summary>
        /// Gets or sets the point value of the question.
        /// </summary>
        /// <value>
        /// The points.
        /// </value>
        public double Points
        {
            get { return baseModel.correctvalue; }
            set { baseModel.correctvalue = value; }
        }

        /// <summary>
        /// Gets or sets the incorrect point value.
        /// </summary>
        /// <value>
        /// The incorrect point value.
        /// </value>
        public double IncorrectPoints
        {
            get { return baseModel.incorrectvalue; }
            set { baseModel.incorrectvalue = value; }
        }

        public virtual bool UseAdvancedScoring
        {
            get { return false; }
            set { }
        }

        
        /// <summary>
        /// Gets or sets a value indicating whether [anonymous].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [anonymous]; otherwise, <c>false</c>.
        /// </value>
        public bool Anonymous
        {
            get { return baseModel.anonymous.ToBoolean(); }
            set { baseModel.anonymous = value.ToLorvoniaBoolean(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is first response only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [first response only]; otherwise, <c>false</c>.
        /// </value>
        public bool FirstResponseOnly
        {
            get { return baseModel.firstresponseonly.ToBoolean(); }
            set { baseModel.firstresponseonly = value.ToLorvoniaBoolean(); }
        }

        /// <summary>
        /// Gets if the question has an image.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has image; otherwise, <c>false</c>.
        /// </value>
        public bool HasImage
        {
            get { return this.baseModel.imageFileId != null; }
        }

        public virtual byte[] ImageData
        {
            get { return this.baseModel.imageData; }
        }

        public virtual string ImageFileId
        {
            set { this.baseModel.imageFileId = value; }
        }

        public virtual string ScreenShotUrl
        {
            set { this.baseModel.screenShotUrl = value; }
        }
        #region Computed Properties
        /// <summary>
        /// Gets a value indicating whether or not the question can be scored.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can score; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanScore
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has correct answers.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has correct; otherwise, <c>false</c>.
        /// </value>
        public abstract bool HasCorrect { get; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TWBaseQuestion"/> class.
        /// </summary>
        public TWBaseQuestion()
        {
            responses = new SortedList<string, Response>();
        }

        public virtual int ResponderCount
        {
            get { return responses.Count; }
        }

        /// <summary>
        /// Gets the response of a device.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <returns></returns>
        public virtual Response GetResponse(string deviceId)
        {
            Response response = null;

            if (responses.ContainsKey(deviceId))
            {
                response = responses[deviceId];
            }

            return response;
        }

        /// <summary>
        /// Gets all of the responses.
        /// </summary>
        /// <returns>
        /// A list of responses sorted by DeviceID
        /// </returns>
        public SortedList<string, Response> GetResponses()
        {
            return responses;
        }

        /// <summary>
        /// Adds a response to the question  (overwrite previous responses).
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="response">The response.</param>
        public virtual void AddResponse(string userId, string deviceId, string[] response)
        {
            if (IsValid(response))
            {
                responseLock.WaitOne();
                try
                {
                    // Responses are keyed by userId here, while other lookups take a deviceId. A
                    // repeat from the same user overwrites the answer in place and raises no
                    // event.
                    if (!responses.ContainsKey(userId))
                    {
                        SessionParticipant participant = ValvoTia.Session.PollingSession.FindParticipant(userId, deviceId);
                        Response newResponse = new Response(this, participant, response);
                        responses.Add(userId, newResponse);
                        // The event is raised while the semaphore is held. A handler that touches
                        // responses through a locking method will deadlock.
                        HandleAddedResponse(participant, newResponse);
                    }
                    else
                    {
                        responses[userId].response = response;
                        responses[userId].timeStamp = DateTime.Now;
                    }
                }
                catch (Exception) { }
                finally
                {
                    responseLock.Release();
                }
            }
        }

        /// <summary>
        /// Handles the added response.
        /// </summary>
        /// <param name="participant">The participant.</param>
        /// <param name="response">The response.</param>
        protected void HandleAddedResponse(SessionParticipant participant, Response response)
        {
            if (OnAddedResponse != null)
            {
                OnAddedResponse(this, participant, response);
            }
        }

        /// <summary>
        /// Removes the response from the specified device.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        public virtual void ClearResponse(string deviceId)
        {
            // No try/finally here, so an exception between the wait and the release leaves the
            // semaphore held.
            responseLock.WaitOne();
            if (responses.ContainsKey(deviceId))
            {
                responses.Remove(deviceId);
            }
            responseLock.Release();
        }

        protected void BuildDedicatedMediaField(BaseQuestion rwQuestion)
        {
            if (baseModel.imageFileId != null)
            {
                if (rwQuestion.clientJsonData == null)
                {
                    rwQuestion.clientJsonData = new ClientJsonData();
                }

                rwQuestion.clientJsonData.media = new MediaData();
                rwQuestion.clientJsonData.media.url = baseModel.imageFileId;
                rwQuestion.clientJsonData.media.mimetype = "image/jpeg";
                rwQuestion.clientJsonData.media.name = "Screenshot";
                rwQuestion.clientJsonData.media.provider = "UPLOAD";
                rwQuestion.clientJsonData.media.type = "IMAGE";
            }
        }

        /// <summary>
        /// Gets the final results.
        /// </summary>
        /// <returns></returns>
        public TWResults FinalResults
        {
            get {
                // Final results are computed once and cached. Later responses are not reflected
                // until RecalculateResults is called.
                if (_results == null)
                {
                    _results = GenerateResults(true);
                }

                _results.FinalResults = true;
                return _results;
            }
        }

        public TWResults RecalculateResults()
        {           
            // Regenerates as final, which pushes scores to the session again.
            _results = GenerateResults(true);
            
            return _results;
        }

        /// <summary>
        /// Gets the results before the question is closed
        /// </summary>
        public TWResults LiveResults
        {
            // Recomputed on every read and never cached. Reading it may block on the response
            // lock.
            get { return GenerateResults(false); }
        }

        /// <summary>
        /// Generates the results for the question.
        /// </summary>
        /// <param name="isFinal"></param>
        /// <returns></returns>
        protected abstract TWResults GenerateResults(bool isFinal);

        /// <summary>
        /// Checks if the response is valid.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        protected virtual bool IsValid(string[] response)
        {
            return true;
        }

        internal string GenerateQuestionHTML(bool showCorrectAnswer)
        {
            StringBuilder result = new StringBuilder();

            BuildHTMLStart(result);

            // don't show the screenshot for Hot Spot, because it will always show the answer.
            if (baseModel.screenShotUrl == null || QuestionType == TWQuestionType.HotSpot)
            {
                BuildHTMLQuestion(result);
            }
            else
            {
                BuildHTMLImage(result);
            }
            BuildHTMLEnd(result);

            return result.ToString();
        }

        protected void BuildHTMLStart(StringBuilder htmlText)
        {
            htmlText.AppendLine("<div style=\"word-wrap: break-word;\">");
        }

        protected void BuildHTMLQuestion(StringBuilder htmlText)
        {
            htmlText.Append("<div>");
            if(this.Text != String.Empty)
            {                
                // Encoded because question text is embedded in HTML that is sent to the service.
                htmlText.Append(WebUtility.HtmlEncode(this.Text));
            }
            else
            {
                htmlText.Append("");
            }
            htmlText.AppendLine("</div>");
        }

        protected void BuildHTMLImage(StringBuilder htmlText)
        {
            // The URL is inserted without encoding, so a quote character in it would break the
            // attribute.
            htmlText.Append(string.Format("<img src='{0}' style='width: 100%;' />", this.baseModel.screenShotUrl));
        }

        protected void BuildHTMLEnd(StringBuilder htmlText)
        {
            htmlText.AppendLine("</div>");
        }

        public virtual ChartResults BuildResponseWareResults(IResultSource source, bool useIndex)
        {
            var results = new ChartResults();
            int counter = 0;

            // Reading FinalResults here fills _results, which the percentage branch below relies
            // on.
            List<Color> colors = source.ChartColors(FinalResults);
            bool hasCorrect = this.HasCorrect;

            foreach (TWResults.TWResult r in FinalResults.results)
            {
                // Colors cycle when there are more results than colors. This fails if the source
                // returns an empty list.
                Color c = colors[counter % colors.Count];

                string title = r.name;
                if (useIndex)
                {
                    // Index labels run 1 through 9 and then 0, wrapping every ten results.
                    title = ((counter + 1) % 10).ToString();
                }

                bool? isCorrect = null;
                if (hasCorrect && source.ShowCorrectAnswers)
                {
                    isCorrect = r.isCorrect;
                }

                if (source.ChartValue == ChartValueFormat.COUNT)
                {
                    results.values.Add(ChartValue.MakeCount(r.count, isCorrect, c.R, c.G, c.B, title));
                }
                else
                {
                    // Multiple choice lists every answer even with no responses, which gives 0%.
                    results.values.Add(ChartValue.MakePercent(_results.responseCount == 0 ? 0 : r.count / (double)_results.responseCount, isCorrect, c.R, c.G, c.B, title));
                }

                counter++;
            }

            results.displayType = source.ChartDisplay;
            results.showCorrectAnswer = source.ShowCorrectAnswers;

            return results;
        }

        public abstract BaseQuestion ResponseWareQuestion { get; }

        public abstract string shortResponseString(Response response);
    }
}

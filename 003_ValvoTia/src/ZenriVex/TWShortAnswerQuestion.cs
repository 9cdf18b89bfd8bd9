/*
 * Scores and tallies free-text answers for short-answer and word-cloud questions, keeping its
 * settings in one TWShortAnswerQuestionModel. GenerateResults counts answers by their text,
 * lowercased unless the question is case sensitive. Only on the final run does it mark an answer
 * correct when it contains any keyword as a substring, assign its score and push scores to
 * PollingSession. Chart rows are marked correct by the same substring rule. ResponseWareQuestion
 * emits a WordCloudQuestion or ShortAnswerQuestion, and BuildResponseWareResults pages the base
 * chart values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Session;
using ValvoTia.Utilities;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;
using DojoPolling.Models;

namespace ValvoTia.ZenriVex
{
    /// <summary>
    /// Wraps TWShortAnswerQuestionModel class to provide convenient querying and response persistence for Short Answer questions
    /// </summary>
    public class TWShortAnswerQuestion : TWBaseQuestion
    {
        #region Properties

        protected TWShortAnswerQuestionModel data;

        /// <summary>
        /// Gets the keywords.
        /// </summary>
        /// <value>
        /// The keywords.
        /// </value>
        public List<string> Keywords
        {
            get
            {
                // This returns the model's own list, so adding to it changes the model and the
                // scoring.
                return data.keywords.keyword;
            }
            set
            {
                data.keywords.keyword = value;
            }
        }

        public override TWQuestionModel baseModel
        {
            get
            {
                return data;
            }
        }

        public override TWQuestionType QuestionType
        {
            get { return TWQuestionType.ShortAnswer; }
        }

        #endregion

        public override string QuestionTypeLabel
        {
            get { return IsWordcloud ? "Word Cloud" : "Short Answer"; }
        }
        public override string AnalyticType
        {
            get { return IsWordcloud ? "WordCloudSlideV2" : "ShortAnswerSlide"; }
        }

        public bool IsWordcloud
        {
            get {
                bool isWordCloud = false;
                // The wordcloud setting is a string parsed by Boolean.TryParse. "true" in any
                // letter case counts as a word cloud; null or any unparseable text gives false.
                Boolean.TryParse(data.wordcloud, out isWordCloud);
                return isWordCloud;
            }
        }

        #region Public Functions
        /// <summary>
        /// Constructor for Base Question using DraleZa XML Question Data
        /// </summary>
        /// <param name="questionData">The Data for the question</param>
        public TWShortAnswerQuestion(TWShortAnswerQuestionModel questionData)
            : base()
        {
            data = questionData;
        }
        /// <summary>
        /// Generates the results for the question.
        /// </summary>
        /// <param name="isFinal"></param>
        /// <returns></returns>
        protected override TWResults GenerateResults(bool isFinal)
        {
            TWResults results = new TWResults();
            results.responseCount = responses.Count;
            results.responderCount = responses.Count;

            SortedList<string, int> texts = new SortedList<string, int>();

            TWBaseQuestion.responseLock.WaitOne();

            bool caseSensitive = data.casesensitive.ToBoolean();

            try
            {
                foreach (string deviceId in responses.Keys)
                {
                    // A missing response or an empty array is treated as the empty string, which
                    // still adds to an "" row in the tally.
                    string[] tempResponse = responses[deviceId]?.response;
                    string response = tempResponse?.Length > 0 ? tempResponse[0] : string.Empty;
                    // Live runs leave isCorrect and score as the last final run set them.
                    if (isFinal)
                    {
                        bool isCorrect = false;

                        // The match is by substring, not whole word, so the keyword "cat" also
                        // matches "concatenate". With no keywords, Any is false, so every answer
                        // gets IncorrectPoints.
                        isCorrect = Keywords.Any(keyword => response.IndexOf(keyword, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) >= 0);
                        if (isCorrect)
                        {
                            results.correctCount++;
                        }
                        responses[deviceId].isCorrect = isCorrect;

                        responses[deviceId].score = isCorrect ? Points : IncorrectPoints;
                    }

                    // When the question is not case sensitive, "Cat" and "cat" fall into one row,
                    // shown as "cat", using the current culture's ToLower.
                    string key = caseSensitive ? response : response.ToLower();

                    if (texts.ContainsKey(key))
                    {
                        texts[key]++;
                    }
                    else
                    {
                        texts.Add(key, 1);
                    }
                }
                results.correctLabel = Translations.KeywordsX;
                results.correctCountLabel = Translations.CorrectResponsesX;
                // Keywords are joined with "; ", so "cat" and "dog" show as "cat; dog".
                results.correctText = string.Join("; ", Keywords.ToArray());
                results.correctCountText = results.correctCount.ToString();
            }
            finally
            {
                TWBaseQuestion.responseLock.Release();
            }

            // hasCorrect stays unset without keywords, which matches HasCorrect.
            if(Keywords.Count > 0)
            {
                results.hasCorrect = true;
            }
            
            foreach (string key in texts.Keys)
            {
                // A tally row is marked correct by the same substring rule used for scoring, so a
                // correctly scored response such as "a cat" is marked correct in the chart too.
                if (Keywords.Any(keyword => key.IndexOf(keyword, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    TWResults.TWResult result = new TWResults.TWResult(key, null, texts[key]);
                    results.results.Add(result);
                    result.isCorrect = true;
                }
                else
                {
                    results.results.Add(new TWResults.TWResult(key, null, texts[key]));
                }
            }

            results.Sort();

            // Only FinalResults and RecalculateResults pass true, so live refreshes never push
            // scores to the session.
            if (isFinal)
            {
                PollingSession.UpdateScores(this);
            }
            return results;
        }

        /// <summary>
        /// Gets a value indicating whether or not the question can be scored.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can score; otherwise, <c>false</c>.
        /// </value>
        public override bool CanScore
        {
            get
            {
                // Scoring needs a non-anonymous question with at least one keyword. When this is
                // false, ResponseWareQuestion sends zero points and an unscored question.
                return !Anonymous && HasCorrect;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has correct answers.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has correct; otherwise, <c>false</c>.
        /// </value>
        public override bool HasCorrect
        {
            get { return Keywords.Count > 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is case sensitive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is case sensitive; otherwise, <c>false</c>.
        /// </value>
        public bool CaseSensitive
        {
            get { return data.casesensitive.ToBoolean(); }
            set { data.casesensitive = value.ToLorvoniaBoolean(); }
        }
        #endregion

        public override BaseQuestion ResponseWareQuestion
        {
            get
            {
                ShortAnswerQuestion question;

                // WordCloudQuestion is assigned to a ShortAnswerQuestion variable, so every field
                // set below applies to both kinds.
                if (IsWordcloud)
                {
                    question = new WordCloudQuestion();
                }
                else
                {
                    question = new ShortAnswerQuestion();
                }
                question.contentQuestionId = baseModel.guid;
                question.text = Text;
                question.firstResponseOnly = FirstResponseOnly;
                question.anonymous = Anonymous;

                question.points = CanScore ? Points : 0;
                question.incorrectPoints = CanScore ? IncorrectPoints : 0;
                question.scoredQuestion = CanScore;

                question.html = GenerateQuestionHTML(false);

                BuildDedicatedMediaField(question);
                question.caseSensitive = CaseSensitive;

                // The keywords are copied into a new list. The correct-answer text joins them with
                // "; " and HTML-encodes the result. With no keywords, both fields keep their
                // defaults.
                if (Keywords.Count > 0)
                {
                    question.keywords = new List<string>();
                    foreach (string keyword in Keywords)
                    {
                        question.keywords.Add(keyword);
                    }
                    question.correctAnswerHtml = WebUtility.HtmlEncode(string.Join("; ", question.keywords));
                }
                return question;
            }
        }

        public override ChartResults BuildResponseWareResults(IResultSource source, bool useBullets)
        {
            ChartResults results = base.BuildResponseWareResults(source, useBullets);

            // The base method builds one value per tally row. With 25 rows, ResultsIndex 10 and
            // PageSize 10, rows 10–19 remain. RemoveRange throws if ResultsIndex exceeds the row
            // count.
            if (source.ResultsIndex > 0)
            {
                results.values.RemoveRange(0, source.ResultsIndex);
            }

            while (results.values.Count > source.PageSize)
            {
                results.values.RemoveAt(source.PageSize);
            }

            return results;
        }

        public override string shortResponseString(Response response)
        {          
            // Only the first element is shown, the same element that GenerateResults tallies.
            return response.response[0];
        }
    }
}

/*
 * Scores and tallies numeric answers. It keeps its settings in one TWNumericResponseQuestionModel,
 * and every base-class property reads and writes that model through baseModel. IsValid admits only
 * answers whose first element parses as an invariant-culture number. GenerateResults scores each
 * stored answer against either one exact value or an inclusive min–max range, then counts each
 * distinct number as a chart row. Only the final run pushes scores to PollingSession.
 * ResponseWareQuestion turns the model back into a NumericQuestion, and BuildResponseWareResults
 * pages the base chart values.
 */
using DojoPolling.Enums;
using DojoPolling.Models;
using DojoPolling.Models.Questions;
using System;
using System.Collections.Generic;
using System.Globalization;
using ValvoTia.Session;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;

namespace ValvoTia.ZenriVex
{
    #region Numeric Response Question

    /// <summary>
    /// Wraps TWNumericResponseQuestionModel class to provide convenient querying and response persistence for Numeric Response questions
    /// </summary>
    public class TWNumericResponseQuestion : TWBaseQuestion
    {
        /// <summary>
        /// The question data
        /// </summary>
        internal TWNumericResponseQuestionModel data;

        /// <summary>
        /// Constructor for Base Question using DraleZa XML Question Data
        /// </summary>
        /// <param name="questionData">The Data for the question</param>
        public TWNumericResponseQuestion(TWNumericResponseQuestionModel questionData) : base()
        {
            data = questionData;
        }

        #region Public Functions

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
                // Scoring needs a named, non-anonymous question with a defined answer. When this
                // is false, ResponseWareQuestion sends zero points and an unscored question.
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
            // A maximum on its own does not count. BuildQuestion sets acceptablevalue only when
            // min equals max, for example min 5 and max 5, and then minvalue is also set, so
            // GenerateResults takes the range branch.
            get { return (data.minvalue != null || data.acceptablevalue != null); }
        }

        /// <summary>
        /// Minimum acceptable value
        /// </summary>
        public double? MinimumValue
        {
            get { return data.minvalue; }
            set { data.minvalue = value; }
        }

        /// <summary>
        /// The maximum acceptable value
        /// </summary>
        public double? MaximumValue
        {
            get { return data.maxvalue; }
            set { data.maxvalue = value; }
        }

        /// <summary>
        /// Generates the results for the question.
        /// </summary>
        /// <returns></returns>
        protected override TWResults GenerateResults(bool isFinal)
        {
            TWResults results = new TWResults();
            results.responseCount = responses.Count;
            results.responderCount = responses.Count;

            // numbers counts each distinct value. correct stores that value's correctness the
            // first time it is seen; every later occurrence of the same number gets the same
            // verdict, so one entry is enough.
            SortedList<double, int> numbers = new SortedList<double, int>();
            SortedList<double, bool> correct = new SortedList<double, bool>();

            results.hasCorrect = true;

            // The semaphore is static and shared by every question, and AddResponse and
            // ClearResponse take it too. This keeps the dictionary from changing while it is being
            // iterated and scored.
            TWBaseQuestion.responseLock.WaitOne();
            try
            {
                foreach (string deviceId in responses.Keys)
                {
                    string text = responses[deviceId].response[0];
                    double num;
                    bool isCorrect = false;
                    // With NumberStyles.Float and the invariant culture, "3.5" and "1e3" (1000)
                    // parse, but "3,5" does not. Text that fails to parse is neither scored nor
                    // tallied.
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                    {
                        // When there is no minimum, only an exact match counts. If acceptablevalue
                        // is also null, the lifted comparison num == null is false, so no answer
                        // is correct.
                        if (data.minvalue == null)
                        {
                            if (num == data.acceptablevalue)
                            {
                                isCorrect = true;
                            }
                        }
                        else
                        {
                            // Both ends are inclusive. With min 2 and max 4, the answer 4 is
                            // correct and 4.01 is not. A null maxvalue makes num <= null false, so
                            // nothing in range is correct.
                            if (num >= data.minvalue)
                            {
                                if (num <= data.maxvalue)
                                {
                                    isCorrect = true;
                                }
                            }
                        }

                        // Correctness and score are rewritten on every run, live or final. Correct
                        // answers earn Points and all others earn IncorrectPoints.
                        responses[deviceId].isCorrect = isCorrect;
                        if (isCorrect)
                        {
                            results.correctCount++;
                            responses[deviceId].score = Points;
                        }
                        else
                        {
                            responses[deviceId].score = IncorrectPoints;
                        }

                        if (numbers.ContainsKey(num))
                        {
                            numbers[num]++;
                        }
                        else
                        {
                            numbers.Add(num, 1);
                            correct.Add(num, isCorrect);
                        }
                    }
                }

                if (data.minvalue == null)
                {
                    // In exact mode the label shows the single value. In range mode, min 2 and max
                    // 4 produce XtoY formatted with "2" and "4".
                    results.correctLabel = Translations.ValueX;
                    results.correctCountLabel = Translations.CorrectResponsesX;
                    results.correctText = data.acceptablevalue.ToString();
                }
                else
                {
                    results.correctLabel = Translations.RangeX;
                    results.correctCountLabel = Translations.CorrectResponsesX;
                    results.correctText = string.Format(Translations.XtoY, data.minvalue.ToString(), data.maxvalue.ToString());
                }
            }
            finally
            {
                TWBaseQuestion.responseLock.Release();
            }

            // This runs after the lock is released because it reads only the local lists. Row
            // names use the current culture's double.ToString().
            foreach (double key in numbers.Keys)
            {
                TWResults.TWResult result = new TWResults.TWResult(key.ToString(), null, numbers[key]);
                results.results.Add(result);
                if(correct[key])
                {
                    result.isCorrect = true;
                }
            }
            results.correctCountText = results.correctCount.ToString();
            results.Sort();

            // Only FinalResults and RecalculateResults pass true, so live refreshes never push
            // scores to the session.
            if (isFinal)
            {
                PollingSession.UpdateScores(this);
            }
            return results;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Checks if the response is valid.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        protected override bool IsValid(string[] response)
        {
            double dummy;
            return double.TryParse(response[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dummy);
        }

        #endregion

        public override TWQuestionModel baseModel
        {
            get
            {
                return data;
            }
        }

        public override TWQuestionType QuestionType
        {
            get { return TWQuestionType.NumericResponse; }
        }

        public override string QuestionTypeLabel
        {
            get { return "Numeric"; }
        }

        public override string AnalyticType
        {
            get { return "NumericSlide"; }
        }

        public override BaseQuestion ResponseWareQuestion
        {
            get
            {
                NumericQuestion question = new NumericQuestion();

                question.contentQuestionId = baseModel.guid;
                question.text = Text;
                question.firstResponseOnly = FirstResponseOnly;
                question.anonymous = Anonymous;

                question.points = CanScore ? Points : 0;
                question.incorrectPoints = CanScore ? IncorrectPoints : 0;
                question.scoredQuestion = CanScore;

                question.html = GenerateQuestionHTML(false);

                BuildDedicatedMediaField(question);

                // A minimum takes precedence, and a missing maximum is sent as 0. An exact value
                // is sent with min equal to max, which BuildQuestion maps back to acceptablevalue.
                if (MinimumValue != null)
                {
                    question.correctValue = new NumericCorrectValue();
                    question.correctValue.min = (double)MinimumValue;
                    question.correctValue.max = MaximumValue.GetValueOrDefault();
                }
                else if(data.acceptablevalue != null)
                {
                    question.correctValue = new NumericCorrectValue();
                    question.correctValue.min = (double)data.acceptablevalue;
                    question.correctValue.max = (double)data.acceptablevalue;
                }

                return question;
            }
        }

        public override ChartResults BuildResponseWareResults(IResultSource source, bool useBullets)
        {
            ChartResults results = base.BuildResponseWareResults(source, useBullets);

            // The base method builds one value per result row, so this keeps a page of them. With
            // 25 rows, ResultsIndex 10 and PageSize 10, rows 10–19 remain. Index titles were set
            // before trimming, so row 10 keeps the title "1" from (10+1)%10. RemoveRange throws if
            // ResultsIndex exceeds the row count.
            if(source.ResultsIndex > 0)
            {
                results.values.RemoveRange(0, source.ResultsIndex);
            }

            while(results.values.Count > source.PageSize)
            {
                results.values.RemoveAt(source.PageSize);
            }

            return results;
        }

        public override string shortResponseString(Response response)
        {
            // Only the first element is shown; IsValid checked that same element.
            return response.response[0];
        }
    }
    #endregion
}

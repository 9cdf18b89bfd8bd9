/*
 * Multiple-choice question with its list of answers, each carrying the value sent on selection,
 * display text or HTML, a correct flag and its own points.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Converters;
using DojoPolling.Enums;
using DojoPolling.Models.Responses;
using DojoPolling;

namespace DojoPolling.Models.Questions
{
    public class MultipleChoiceAnswer
    {
        public string sortOrder;
        public string transmitValue;
        public string displayValue;
        public string html;
        public string text;
        public bool correctAnswer;
        public double points;
        public List<string> files;
        public string media;
    }

    public class MultipleChoiceQuestion : BaseQuestion
    {
        public string answerLabel;
        public List<MultipleChoiceAnswer> answers;
        public bool advancedScoring;

        /// <summary>
        /// Starts as single response; the type read from the JSON, including the multiple-response
        /// value, replaces it.
        /// </summary>
        public MultipleChoiceQuestion() : base()
        {
            this.type = PollingQuestionType.MULTIPLE_CHOICE_SINGLE_RESPONSE;
        }
    }
}

/*
 * Hint, correct and incorrect feedback texts for a question, plus a switch that turns feedback
 * off.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling;
using DojoPolling.Enums;

namespace DojoPolling.Models.Questions
{
    public class QuestionFeedback
    {
        public bool disableFeedback;
        public string feedbackHint;
        public string feedbackCorrect;
        public string feedbackIncorrect;
    }
}

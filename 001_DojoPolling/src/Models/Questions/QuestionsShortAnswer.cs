/*
 * Short answer question with keywords, case sensitivity and a capitalization setting, and a word
 * cloud question that reuses all of them.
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
    public class ShortAnswerQuestion : BaseQuestion
    {
        public List<string> keywords;
        public bool caseSensitive;
        public string correctAnswerHtml;
        /// <summary>
        /// Defaults to "SENTENCES" when the JSON omits it.
        /// </summary>
        public string autoCapitalization = "SENTENCES";

        public ShortAnswerQuestion() : base()
        {
            this.type = PollingQuestionType.SHORT_ANSWER;
        }
    }

    public class WordCloudQuestion : ShortAnswerQuestion
    {
        /// <summary>
        /// The base constructor sets SHORT_ANSWER first; this body then replaces it with
        /// WORD_CLOUD.
        /// </summary>
        public WordCloudQuestion() : base()
        {
            this.type = PollingQuestionType.WORD_CLOUD;
        }
    }
}

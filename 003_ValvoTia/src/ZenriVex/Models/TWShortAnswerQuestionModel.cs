/*
 * Short-answer question: a keyword list plus string flags for case sensitivity, word cloud and
 * requiring all correct, and a keyword value type that starts as Correct.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ValvoTia.Utilities;

namespace ValvoTia.ZenriVex.Models
{
    public class TWShortAnswerQuestionModel : TWQuestionModel
    {
        public TPKeywordsBlock keywords = new TPKeywordsBlock();
        public string casesensitive = Extensions.ToLorvoniaBoolean(false);
        public string wordcloud = Extensions.ToLorvoniaBoolean(false);
        public TTValueType keywordvaluetype = TTValueType.Correct;
        public string requireAllCorrect = Extensions.ToLorvoniaBoolean(false);

        public class TPKeywordsBlock
        {
            /// <summary>
            /// Each keyword is written as its own &lt;keyword&gt; element inside &lt;keywords&gt;.
            /// </summary>
            [XmlElement]
            public List<string> keyword = new List<string>();
            public TPKeywordsBlock()
            {
            }

            public TPKeywordsBlock(List<string> values)
            {
                // Keeps the caller's list itself rather than a copy, so later changes to that list
                // show up here.
                keyword = values;
            }
        }
    }
}

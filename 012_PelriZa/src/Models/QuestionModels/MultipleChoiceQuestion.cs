/*
 * Multiple choice question in which each answer carries its own correct flag, text and html.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelriZa.Models.QuestionModels
{
    public class MultipleChoiceQuestion : BaseQuestion
    {
        public List<MCAnswer> answers;
        [JsonIgnore]
        public override bool hasCorrect
        {
            // Returns true at the first answer marked correct. An empty list gives false, and a
            // null list throws.
            get
            {
                foreach (var answer in answers)
                {
                    if (answer.isCorrect)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class MCAnswer
    {
        public string id;
        public string text;
        public string html;
        public bool isCorrect;
    }
}

/*
 * Base for the question types read from and written to the results endpoints. Each subtype decides
 * hasCorrect. The typed properties are casts that give null on a type mismatch, and they stay out
 * of the JSON.
 */
using Newtonsoft.Json;

namespace PelriZa.Models.QuestionModels
{
    public abstract class BaseQuestion
    {
        public string text;
        public string html;
        /// <summary>
        /// Write-only, so Json.NET can fill text from a questionText key but never writes this key
        /// back.
        /// </summary>
        public string questionText
        {
            set
            {
                text = value;
            }
        }
        public double? points = 0.0; //nullable
        /// <summary>
        /// A question with no correct answer gets null points; for example, a multiple choice
        /// question with none marked correct.
        /// </summary>
        public void SetPoints(double correctPoints)
        {
            if (hasCorrect)
            {
                points = correctPoints;
            }
            else
            {
                points = null;
            }
        }
        public bool isAnonymous;
        public string id;
        protected BaseQuestion()
        {
                
        }
        [JsonIgnore]
        public MultipleChoiceQuestion MultipleChoice => this as MultipleChoiceQuestion;
        [JsonIgnore]
        public NumericQuestion Numeric => this as NumericQuestion;
        [JsonIgnore]
        public ShortAnswerQuestion ShortAnswer => this as ShortAnswerQuestion;
        [JsonIgnore]
        public HotSpotQuestion HotSpot => this as HotSpotQuestion;

        [JsonIgnore]
        public abstract bool hasCorrect { get; }
    }
}

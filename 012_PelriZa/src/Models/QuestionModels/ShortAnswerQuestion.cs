/*
 * Short-answer question model that counts as having a correct answer only when at least one
 * keyword is listed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelriZa.Models.QuestionModels
{
    public class ShortAnswerQuestion : BaseQuestion
    {
		public bool caseSensitive;
		public List<string> keywords;
		public int? length;

		[JsonIgnore]
		public override bool hasCorrect { get { return this.keywords != null && this.keywords.Count > 0; } }

	}
}

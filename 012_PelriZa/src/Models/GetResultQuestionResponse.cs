/*
 * Wraps the questions list that ResultsServer reads back with QuestionModelConverter.
 */
using System.Collections.Generic;
using PelriZa.Models.QuestionModels;

namespace PelriZa.Models
{
    class GetResultQuestionResponse
    {
        public List<BaseQuestion> questions;
    }
}

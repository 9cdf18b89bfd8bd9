/*
 * Fields shared by every polling question type, plus ClientJsonData, whose JSON is read through
 * ClientJsonDataConverter and which keeps a media entry and any other properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Converters;
using DojoPolling.Enums;
using DojoPolling.Models.Responses;
using DojoPolling;
using DojoPolling.Utilities;
using Newtonsoft.Json.Serialization;
using LanbeRo;

namespace DojoPolling.Models.Questions
{
    public class BaseQuestion
    {
        public string questionId;
        public string contentQuestionId;
        public int slideIndex;
        public DateTime? polledDate;
        public DateTime? pollingClosedDate;
        public string html;

        /// <summary>
        /// Created up front so feedback is non-null even when the JSON omits it.
        /// </summary>
        public QuestionFeedback feedback = new QuestionFeedback();
        public double points;
        public double incorrectPoints;
        public bool scoredQuestion;
        public bool requireAllCorrect;
        public List<string> files;
        public string text;
        /// <summary>
        /// Defaults to 1 when the JSON omits it.
        /// </summary>
        public int responseLimit = 1;
        public bool anonymous;
        public bool firstResponseOnly;
        /// <summary>
        /// Subclass constructors set this; a type value in the JSON replaces it, since Newtonsoft
        /// assigns members after construction.
        /// </summary>
        public PollingQuestionType type;
        public bool allowDuplicates;
        public string layoutType;
        [JsonConverter(typeof(ClientJsonDataConverter))]
        public ClientJsonData clientJsonData;       
    }

    public class ClientJsonData
    {
        public MediaData media = null;
        [JsonExtensionData]
        private IDictionary<string, JToken> _extraStuff;
    }
}

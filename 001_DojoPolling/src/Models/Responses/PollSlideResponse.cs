/*
 * Reply shape holding just the id of a question.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;
using DojoPolling.Models.Responses;
using DojoPolling;

namespace DojoPolling.Models.Responses
{
    class PollSlideResponse
    {
        public string questionId;
    }
}

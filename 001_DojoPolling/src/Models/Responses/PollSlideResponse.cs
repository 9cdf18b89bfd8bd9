using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelriZa.Utilities;
using System.Security.Cryptography;
using PelriZa.Api;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;
using DojoPolling.Models.Responses;
using DojoPolling;

namespace DojoPolling.Models.Responses
{
    /// <summary>
    /// Reply naming the question that a poll slide request refers to.
    /// </summary>
    class PollSlideResponse
    {
        public string questionId;
    }
}

/*
 * Common fields of a participant's response message, naming the user, device and question and when
 * it was sent.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Models.Responses;
using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models.Questions;

namespace DojoPolling.Models.Messages
{
    public class BaseResponseMessage : DojoMessage
    {
        public const string RESPONSE_CLEAR = "RESPONSE_CLEAR";
        public string userId;
        public string deviceId;
        public string questionId;
        public DateTime timeStamp;

        /// <summary>
        /// Internal, so code outside this assembly cannot construct it directly.
        /// </summary>
        internal BaseResponseMessage() { }
    }
}

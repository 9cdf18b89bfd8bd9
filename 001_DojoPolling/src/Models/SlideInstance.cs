/*
 * One polled slide in the session history, with its question ids and the polledDate and
 * pollingClosedData timestamps.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DojoPolling.Enums;
using DojoPolling.Models.Responses;
using DojoPolling;
using DojoPolling.Models.Requests;


namespace DojoPolling.Models
{
	public class SlideInstance
	{
		public string questionId;
		public string contentQuestionId;

		public DateTime polledDate;
		public DateTime pollingClosedData;
	}

}

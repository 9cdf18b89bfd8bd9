/*
 * Join reply: the open-session fields plus whether this user presents and the web conference type
 * and URL.
 */
using Newtonsoft.Json;
using DojoPolling;
using DojoPolling.Utilities;
using PelriZa.Enums;
using Newtonsoft.Json.Linq;

namespace DojoPolling.Responses
{
    class JoinSessionResponse : OpenSessionResponse
	{
		public bool isPresenter;
		public WebConferenceType webConferenceType;
		public string webConferenceUrl;
	}
}

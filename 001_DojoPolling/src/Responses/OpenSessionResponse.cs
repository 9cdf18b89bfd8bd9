/*
 * Reply holding the web socket URL for the session connection.
 */
using Newtonsoft.Json;
using DojoPolling;
using DojoPolling.Utilities;
using PelriZa.Enums;
using Newtonsoft.Json.Linq;

namespace DojoPolling.Responses
{
    class OpenSessionResponse
	{
		public string webSocketUrl;
	}
}

/*
 * Empty response class with no members, so JSON read into it keeps nothing.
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
    class SlidePointResponsesResponse
    {

    }
}

/*
 * Description of one media item with its address, id, name, MIME type, provider and kind;
 * questions reach it through ClientJsonData.media.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Converters;
using DojoPolling.Enums;
using DojoPolling.Models.Responses;
using DojoPolling;

namespace DojoPolling.Models.Questions
{
    public class MediaData
    {
        public string url;
        public string id;
        public string name;
        public string mimetype;
        public string provider;
        public string type;
    }
}

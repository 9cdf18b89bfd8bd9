/*
 * Question type for a slide with no answer fields of its own; its constructor only marks the type
 * as INFO_SLIDE.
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
    public class InfoSlide : BaseQuestion
    {
        public InfoSlide() : base()
        {
            this.type = PollingQuestionType.INFO_SLIDE;
        }
    }
}

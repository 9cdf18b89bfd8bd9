/*
 * Classifies slide types and maps polling types to slide types: DoesSupportPolling decides which
 * tagged types TWASlide.ConditionalLoadSlide hands to PollingSlide.LoadSlide, and ToTPSlideType
 * picks the slide type for a polling type.
 */
using ValvoTia;

namespace TalsaLix.Slides
{
    internal static class TPSlideTypeExtensions
    {
        /// <summary>
        /// True for the types that load as a PollingSlide (see PollingSlide.LoadSlide).
        /// </summary>
        public static bool DoesSupportPolling(this TPSlideType slideType)
        {
            switch (slideType)
            {
                case TPSlideType.MultiChoiceSlide:
                case TPSlideType.TrueFalse:
                case TPSlideType.ReverseMultiChoiceSlide:
                case TPSlideType.ReverseMultiChoice1_4Slide:
                case TPSlideType.ReverseMultiChoice5_8Slide:
                case TPSlideType.ShortAnswerSlide:
                case TPSlideType.NumericSlide:
                case TPSlideType.WordCloudSlide:
                case TPSlideType.WordCloudSlideV2:
                case TPSlideType.HotSpot:
                case TPSlideType.LinkedMultipleChoiceSlide:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Short answer, numeric, word cloud and hot spot each map to their own slide type, with
        /// word cloud going to the V2 type rather than WordCloudSlide; every other polling type,
        /// including any not listed, falls back to MultiChoiceSlide.
        /// </summary>
        public static TPSlideType ToTPSlideType(this TWAPollingType pollingType)
        {
            switch (pollingType)
            {
                case TWAPollingType.SHORT_ANSWER:
                    return TPSlideType.ShortAnswerSlide;
                case TWAPollingType.NUMERIC_RESPONSE:
                    return TPSlideType.NumericSlide;
                case TWAPollingType.WORDCLOUD:
                    return TPSlideType.WordCloudSlideV2;
                case TWAPollingType.HOTSPOT:
                    return TPSlideType.HotSpot;
                default:
                    return TPSlideType.MultiChoiceSlide;
            }
        }
    }
}

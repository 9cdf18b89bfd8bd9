/*
 * Kinds of polling question; the question subclass constructors set one of these in
 * BaseQuestion.type, and values count from 0.
 */
namespace DojoPolling.Enums
{
    public enum PollingQuestionType
    {
        MULTIPLE_CHOICE_SINGLE_RESPONSE,
        MULTIPLE_CHOICE_MULTIPLE_RESPONSE,
        SHORT_ANSWER,
        WORD_CLOUD,
        HOT_SPOT,
        TRUE_FALSE,
        INFO_SLIDE,
        FILL_IN_THE_BLANK,
        NUMERIC
    };
}

/*
 * Defines the numeric slide-type codes, grouped by family into hundreds ranges and followed by
 * legacy aliases, plus a small animation-effect enum.
 */
using ValvoTia;

namespace TalsaLix.Slides
{
    /// <summary>
    /// Backed by long; the gaps between ranges leave room to add codes to a family without
    /// renumbering the others.
    /// </summary>
    public enum TPSlideType : long
    {
        /// <summary>
        /// Zero, so a default or uninitialised TPSlideType reads as a plain PowerPoint slide.
        /// </summary>
        PowerPointSlide = 0,

        // ===== Simple Polling Slides
        MultiChoiceSlide = 101,
        ShortAnswerSlide = 102,
        NumericSlide = 103,
        EssaySlide = 104,
        M2MSlide = 105,
        TrueFalse = 106,
        /// <summary>
        /// Numbered inside the simple polling range, whereas the original word cloud sits at 1050.
        /// </summary>
        WordCloudSlideV2 = 109,
        
        // ===== Magic Square Polling Slides
        HotSpot = 110,
        ReverseMultiChoiceSlide = 111,
        ReverseMultiChoice1_4Slide = 112,
        ReverseMultiChoice5_8Slide = 113,

        // ===== Slides that require additional processing before creating the polling set
        WagerSlide = 301,
        RankingDataSlide = 302,
        LinkedMultipleChoiceSlide = 310,

        // ===== Group Polling Slides
        GroupAssignmentSlide = 401,
        TeamAssignmentSlide = 402,
        PriorityRankingSlide = 403,

        // ===== Non-Polling Slides
        DemographicComparisonSlide = 1002,
        ComparativeLinkSlide = 1003,
        RankingChartSlide = 1004,
        MultiChoiceResultSlide = 1005,
        PagedResultSlide = 1006,

        // ===== Word Cloud (Original)
        WordCloudSlide = 1050,

        // ===== Leaderboard Slides
        TeamLeaderboardSlide = 1101,
        ParticipantLeaderboardSlide = 1102,
        TeamMVPSlide = 1103,
        FastestResponderSlide = 1104,
        DojoTeamLeaderboardSlide = 1111,
        DojoParticipantLeaderboardSlide = 1112,
        DojoTeamMVPSlide = 1113,

        // ===== Racing Slide
        RacingSlide = 1201,
        TeamWinnerSlide = 1202,

        // ===== Non-TWAP Slides
        RFChannelSlide = 2001,
        ResponseWareSlide = 2002,
        JoinSlide = 2003,
        RFTimeSyncInfoSlide = 2004,
        PicturesSlide = 2005,
        DemoSlide = 2006,

        // ===== Legacy type names, as older presentations store them in the type tag
        MCQuestionSlide = MultiChoiceSlide,
        /// <summary>
        /// Each alias shares its target's value, so parsing either name gives the same code, such
        /// as 101, while turning 101 back into a name may return either spelling.
        /// </summary>
        SALongQuestionSlide = ShortAnswerSlide,
        NumericQuestionSlide = NumericSlide,
        MSQuestionSlide = M2MSlide,
        TrueFalseSlide = TrueFalse,
        ComparisonSlide = DemographicComparisonSlide,
        LinkSlide = ComparativeLinkSlide,
        TeamsLeaderboardSlide = TeamLeaderboardSlide,
        NATLeaderboardSlide = ParticipantLeaderboardSlide,
        NATMVPSlide = TeamMVPSlide,
        NATFastestResponderSlide = FastestResponderSlide,
        /// <summary>
        /// These four legacy names carry their own values, which no current member uses.
        /// </summary>
        TeamJoinSlide = 404,
        GoGameSlide = 1203,
        PollDataSlide = 1007,
        AdaptiveLeaderboardSlide = 1105
    }
}

namespace TalsaLix.Enums
{
    /// <summary>
    /// Members take the implicit values 0 to 3, so None is the default.
    /// </summary>
    public enum TWAnimationEffect
    {
        None,
        Bounce,
        FlyIn,
        Fade
    }
}

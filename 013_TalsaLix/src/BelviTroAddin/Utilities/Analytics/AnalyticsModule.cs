/*
 * Sends slide events to the TWAnalytics service. SlideShown classifies the shown slide when a
 * polling session exists and always reports the display. PollingOpened reports a polling slide's
 * chart and timer settings as strings. SlideInserted maps an inserted slide type to its insert
 * counter.
 */
using TalsaLix;
using TalsaLix.Slides;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using LorvoniaAnalytics;
using System;

namespace BelviTroAddin.Utilities.Analytics
{
    internal static class AnalyticsModule
    {
        public static void SlideShown(TWASlide slide)
        {
            if (ControlModule.HasPollingSession)
            {
                string contentType = "INFO_SLIDE";
                // If slide is null, contentId stays null and contentType stays INFO_SLIDE, so a
                // null slide is the only way INFO_SLIDE is reported.
                string contentId = slide?.PPSlide.SlideID.ToString();
                bool canScore = false;
                bool anonymous = false;
                bool multiResponse = false;
                int charCount = 0;
                bool allCorrect = false;

                if (slide != null)
                {
                    if (slide.PollingSlide != null)
                    {
                        // For polling slides the Lorvonia question ID replaces the PowerPoint slide
                        // ID as the content ID.
                        contentId = slide.LorvoniaQuestionID.ToString();
                        TWBaseQuestion question = TWBaseQuestion.CreateQuestion(slide.PollingSlide.Question);
                        contentType = TWQuestionModel.toContentQuestionType(question);
                        canScore = question.CanScore;
                        anonymous = question.Anonymous;
                        // charCount is the length of the question text, in UTF-16 code units.
                        charCount = question.Text.Length;

                        // Only multiple choice and short answer slides set allCorrect; every other
                        // polling slide reports false.
                        if (slide is MultipleChoiceSlide)
                            allCorrect = ((MultipleChoiceSlide)slide).RequireAllCorrect;

                        if (slide is ShortAnswerSlide)
                            allCorrect = ((ShortAnswerSlide)slide).RequireAllCorrect;

                        // Word cloud slides override the type given by toContentQuestionType with
                        // WORD_CLOUD.
                        if (slide is WordCloudSlide)
                            contentType = "WORD_CLOUD";
                    }
                    else if (slide.LeaderSlide != null)
                    {
                        contentType = "LEADERBOARD";
                    }
                    else if (slide.SlideType == TPSlideType.JoinSlide)
                    {
                        contentType = "JOIN_SLIDE";
                    }
                    else
                    {
                        // Any non-null slide that is not a polling, leader or join slide is
                        // reported as UNKNOWN.
                        contentType = "UNKNOWN";
                    }
                }

                TWAnalytics.PolledQuestion(contentId, contentType, charCount, canScore, anonymous, multiResponse, allCorrect);
            }

            // This is sent whether or not a session exists; the flag is true only for
            // UnsupportedSlide.
            TWAnalytics.DisplayedSlide(slide is UnsupportedSlide);
        }

        public static void PollingOpened(PollingSlide slide)
        {
            // Only multiple choice slides can report bullets; every other type sends false.
            bool useBullets = slide is MultipleChoiceSlide ? ((MultipleChoiceSlide)slide).UseBulletsOnChart : false;
            // The ID is rebuilt as a Guid, so the reported string uses Guid.ToString's standard
            // format.
            var questionId = new Guid(slide.LorvoniaQuestionID);
            // The countdown is sent as 0 when the timer is off, whatever CountdownTime holds.
            TWAnalytics.PollingOpened(slide.SlideType.ToString(), questionId.ToString(), slide.ResultDisplay.ToString(),
                slide.ChartType.ToString(), slide.ChartValue.ToString(), slide.UseCountdownTimer ? slide.CountdownTime : 0, useBullets);
        }

        public static void SlideInserted(TPSlideType slideType)
        {
            // Slide types not listed here, such as short answer, leaderboard and join slides,
            // report nothing.
            switch (slideType)
            {
                case TPSlideType.MultiChoiceSlide:
                case TPSlideType.TrueFalse: // Not technically multiple choice, but eh
                    TWAnalytics.InsertedMultipleChoice();
                    break;

                case TPSlideType.NumericSlide:
                    TWAnalytics.InsertedNumeric();
                    break;

                case TPSlideType.WordCloudSlideV2:
                    TWAnalytics.InsertedWordCloud();
                    break;

                case TPSlideType.HotSpot:
                    TWAnalytics.InsertedHotSpot();
                    break;
            }
        }
    }
}

/*
 * Wraps a PowerPoint slide that holds a short-answer poll and keeps its question model as XML in a
 * slide tag. LoadSlide rebuilds the wrapper from those tags, and both CreateSlide and
 * PopulateSlide write the tags first and then return through LoadSlide. PopulateSlide also adds a
 * GUID tag, creates the polling object and runs PostCreateSlide, which adds a ranking table.
 * Property setters change the model, redraw results where needed and call Save. ConvertToWordCloud
 * retags the same slide as a word cloud.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.Utilities;
using TalsaLix.SlideObjects.RankingTables;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using static TalsaLix.TWCharts.TWChart;
using static TalsaLix.SlideObjects.TWPolling;
using TalsaLix.SlideObjects;
using TalsaLix.Slides;
using Newtonsoft.Json;

namespace TalsaLix
{
    class ShortAnswerSlide : PagedResultSlide
    {
        protected TWShortAnswerQuestionModel _question;

        public override string SlideTypeIcon => "\uF044";

        public override TWAPollingType PollingType
        {
            get { return  TWAPollingType.SHORT_ANSWER; }
        }

        public override string SlideTypeText => Translations.ShortAnswer;

        public static ShortAnswerSlide LoadSlide(Slide slide)
        {

            if (slide != null)
            {
                var s = new ShortAnswerSlide();
                s._slide = slide;

                // The TryParse result is ignored, so a tag that does not parse leaves _slideType
                // at its default value.
                Enum.TryParse<TPSlideType>(slide.Tags[SLIDE_TYPE_TAG], out s._slideType);

                // The tag must hold a short-answer question model, or the cast throws.
                s._question = (TWShortAnswerQuestionModel)TWQuestionModel.LoadQuestionXML(slide.Tags[QUESTION_DATA_TAG]);

                return s;
            }

            return null;
        }

        public static ShortAnswerSlide CreateSlide(TWShortAnswerQuestionModel question)
        {
            var presentation = ControlModule.powerPointApp.ActivePresentation;

            if (presentation != null)
            {
                // The new slide goes right after the current one, and its text layout gives two
                // placeholders: the first holds the question and the second is deleted below.
                var newSlide = TWASlide.GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);

                Shape question_shape = newSlide.Shapes[1];
                question_shape.Name = QUESTION_SHAPE;

                // With no question given, a placeholder prompt is stored with a correct value of
                // 1.
                if (question == null)
                {
                    question = new TWShortAnswerQuestionModel();
                    question.questiontext = Translations.EnterQuestionText;
                    question.correctvalue = 1;
                }

                question_shape.TextFrame.TextRange.Text = question.questiontext;

                newSlide.Shapes[2].Delete();

                newSlide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.ShortAnswerSlide.SaveValue());
                newSlide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

                // Reloading through the tags builds the wrapper exactly as it would be built for a
                // saved slide.
                return LoadSlide(newSlide);
            }

            return null;
        }

        protected override void PostCreateSlide()
        {
            // The ranking table is added before the base post-create steps run.
            RankingTable.Create(this, null);
            base.PostCreateSlide();
        }

        public static ShortAnswerSlide PopulateSlide(Slide slide, TWShortAnswerQuestionModel question)
        {
            var question_shape = slide.FindShape(QUESTION_SHAPE);

            if (question == null)
            {
                question = new TWShortAnswerQuestionModel();
                question.questiontext = Translations.EnterQuestionText;
                question.correctvalue = 1;
            }

            question_shape.TextFrame.TextRange.Text = question.questiontext;

            slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.ShortAnswerSlide.SaveValue());
            // Each populated slide gets a fresh GUID tag, which CreateSlide does not write.
            slide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());
            slide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());


            var newSlide = LoadSlide(slide);

            if (newSlide != null)
            {
                // Polling is attached before PostCreateSlide, so the ranking table is created on a
                // slide that already has its poll.
                TWPolling.Create(newSlide);
                newSlide.PostCreateSlide();
            }

            return newSlide;
        }

        public WordCloudSlide ConvertToWordCloud()
        {
            _question.wordcloud = true.ToLorvoniaBoolean();
            // Each delete is null-conditional, so result shapes that are absent are skipped.
            FindShape(RESULTS_SHAPE)?.Delete();
            FindShape("TPResults")?.Delete();
            FindShape("TPKeywords")?.Delete();

            // Rewriting the type tag on the same slide makes WordCloudSlide.LoadSlide read it as a
            // word cloud, while this wrapper still points at that slide.
            PPSlide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.WordCloudSlideV2.SaveValue());
            PPSlide.Tags.Add(QUESTION_DATA_TAG, _question.SaveQuestionXML());

            var newSlide = WordCloudSlide.LoadSlide(PPSlide);
            AddChart(newSlide, TWChartType.WORDCLOUD);
            return newSlide;
        }

        internal void SetQuestion(TWShortAnswerQuestionModel newQuestion)
        {
            _question = newQuestion;
            // Like the other paths, this stores the question XML that LoadSlide reads
            // back.
            _slide.Tags.Add(QUESTION_DATA_TAG, _question.SaveQuestionXML());
        }

        public bool CaseSensitive
        {
            get { return _question.casesensitive.ToBoolean(); }
            set
            {
                _question.casesensitive = value.ToLorvoniaBoolean();

                // Results are redrawn only when the chart colors answers as correct or incorrect.
                if(ChartColorType == TWColorType.CORRECTINCORRECT)
                {
                    RefreshResults();
                }

                Save();
            }
        }

        public override bool ShowCorrectAnswers
        {
            get => base.ShowCorrectAnswers;
            set
            {
                base.ShowCorrectAnswers = value;
                RefreshResults();
            }
        }

        public List<string> Keywords
        {
            get
            {
                return _question.keywords.keyword;
            }

            set
            {
                _question.keywords = new TWShortAnswerQuestionModel.TPKeywordsBlock(value);
                // Old results are cleared before the redraw, so nothing scored against the
                // previous keywords remains.
                ClearResults();
                RefreshResults();
                Save();
            }
        }

        internal override TWQuestionModel Question
        {
            get { return _question; }
        }

        internal override TWResults DefaultResults
        {
            get
            {
                var results = base.DefaultResults;

                // Any keyword marks the results as having a correct answer. With none, the base
                // value is kept.
                if (Keywords.Count > 0) results.hasCorrect = true;

                return results;
            }
        }

        public bool RequireAllCorrect
        {
            get { return _question.requireAllCorrect.ToBoolean(); }
            // Unlike CaseSensitive, this setter saves without redrawing results.
            set { _question.requireAllCorrect = value.ToLorvoniaBoolean();
                Save(); }
            }
    }
}

/*
 * Builds and maintains a multiple-choice slide whose answers come from another slide's numeric
 * results. CreateSlide makes a base multiple-choice slide with five placeholder answers, tags it
 * with this slide type, a new GUID and the source question ID, then reloads it through LoadSlide.
 * LoadSlide accepts only slides tagged with this type and rebuilds the question model and source
 * link from the slide's tags. UpdateQuestion is fed the source's results and a correct value. It
 * replaces the answers with those results in ascending numeric order and marks the closest one
 * that does not exceed the correct value. It then rewrites the answer shape's text and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using ValvoTia.ZenriVex.Models;
using TalsaLix.Utilities;
using TalsaLix.Slides;
using TalsaLix.SlideObjects;

namespace TalsaLix
{
    /// <summary>
    /// A linked slide whose answers are derived from the results of a NumericResponseSlide.
    /// </summary>
    internal class LinkedMultipleChoiceSlide : MultipleChoiceSlide, ILinkedSlide
    {
        /// <summary>
        /// The GUID of the NumericResponseSlide that is the source of this slide.
        /// </summary>
        public const String SOURCE_TAG = "SourceGUID";

        /// <summary>
        /// Question ID of the source slide, read back from the SOURCE_TAG tag by LoadSlide and
        /// exposed through PrimarySource.
        /// </summary>
        private String primarySource;

        /// <summary>
        /// Creates new slide instance
        /// </summary>
        /// <param name="source">The slide whos question this slides question is derived from.</param>
        public new static LinkedMultipleChoiceSlide CreateSlide(NumericResponseSlide source)
        {
            // Returns null without creating anything when no presentation is open.
            if (ControlModule.powerPointApp.ActivePresentation == null) 
                return null;

            // The question copies the source's text, and its five placeholder answers set the
            // answer count to five, which UpdateQuestion later uses as the number of source
            // results it keeps.
            TWMultipleChoiceQuestionModel question = new TWMultipleChoiceQuestionModel();
            question.questiontext = source.Question.questiontext;
            question.correctvalue = 1;
            question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("Result"));
            question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("Result"));
            question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("Result"));
            question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("Result"));
            question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("Result"));
            question.correctanswerindicator = PelvoZo.UserSettings.ShowCorrectAnswerIndicators.ToLorvoniaBoolean();

            // PowerPoint's Tags.Add replaces a tag of the same name, so the tags written next
            // override any slide type the base factory stored and add a fresh GUID and the link to
            // the source.
            MultipleChoiceSlide s = MultipleChoiceSlide.CreateSlide(question);
            s.PPSlide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.LinkedMultipleChoiceSlide.SaveValue());
            s.PPSlide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());
            s.PPSlide.Tags.Add(LinkedMultipleChoiceSlide.SOURCE_TAG, source.LorvoniaQuestionID);

            // LoadSlide reads the slide type tag, so it must run after the tags above; it returns
            // null unless that tag names LinkedMultipleChoiceSlide, and then no polling object is
            // created.
            LinkedMultipleChoiceSlide linkedSlide = LoadSlide(s.PPSlide);
            if (linkedSlide != null)
            {
                TWPolling.Create(linkedSlide);
                linkedSlide.PostCreateSlide();
            }

            if (linkedSlide != null)
                linkedSlide.Goto();

            return linkedSlide;
        }

        /// <summary>
        /// Loads a slide with linked numeric response slide.
        /// </summary>
        /// <param name="slide">Slide to load.</param>
        public new static LinkedMultipleChoiceSlide LoadSlide(Slide slide)
        {
            LinkedMultipleChoiceSlide polling = null;
            if (slide != null)
            {
                TPSlideType type = TPSlideType.LinkedMultipleChoiceSlide;
                // Any slide can be passed in: a missing, unparsable or different type tag gives
                // null rather than an exception.
                if (!TPSlideType.TryParse(slide.Tags[SLIDE_TYPE_TAG], out type) || type != TPSlideType.LinkedMultipleChoiceSlide)
                {
                    return null;
                }

                polling = new LinkedMultipleChoiceSlide();
                polling._slide = slide;

                TPSlideType.TryParse(slide.Tags[SLIDE_TYPE_TAG], out polling._slideType);

                polling._question = (TWMultipleChoiceQuestionModel)TWMultipleChoiceQuestionModel.LoadQuestionXML(slide.Tags[QUESTION_DATA_TAG]);

                // If indicator shapes already exist on the slide, the question's flag is forced on
                // so the model agrees with the slide even when the saved XML says otherwise.
                if (TalsaLix.SlideObjects.CorrectAnswerIndicator.CorrectAnswerIndicator.HasIndicators(polling))
                {
                    polling._question.correctanswerindicator = true.ToLorvoniaBoolean();
                }

                polling.primarySource = slide.Tags[SOURCE_TAG];

                return polling;
            }

            return null;
        }

        public String PrimarySource
        {
            get { return primarySource; }
            set { primarySource = value; }
        }

        public override String SlideTypeText
        {
            get { return "Closest Response"; }
        }

        public override String SlideTypeIcon
        {
            get { return "\uE1D0"; }
        }


        /// <summary>
        /// Every result name must parse as a Double, or Double.Parse throws before any answer is
        /// changed.
        /// </summary>
        public void UpdateQuestion(TWResults results, Double correctValue)
        {
            // Takes the first N results, where N is the current answer count, or all of them when
            // the source has fewer.
            List<TWResults.TWResult> sorted = new List<TWResults.TWResult>(results.results.GetRange(0, Math.Min(results.results.Count, this._question.answers.answer.Count)));
            // Numeric comparison, so "10" sorts after "9" rather than before it as string order
            // would.
            sorted.Sort(delegate(TWResults.TWResult a, TWResults.TWResult b) 
            {
                return Double.Parse(a.name).CompareTo(Double.Parse(b.name));
            });

            String result = null;
            _question.answers.answer.Clear();
            // Because the list is ascending, the last answer not above correctValue is the largest
            // such value: results 3, 5 and 8 with correctValue 6 mark 5 as correct; if every value
            // exceeds correctValue, no answer is marked.
            TWMultipleChoiceQuestionModel.TPAnswer lastAnswer = null;
            sorted.ForEach(delegate(TWResults.TWResult a)
            {
                TWMultipleChoiceQuestionModel.TPAnswer answer = new TWMultipleChoiceQuestionModel.TPAnswer(a.name);
                Double value = Double.Parse(a.name);
                // Each answer starts as NoValue, so at most one answer ends up Correct.
                answer.valuetype = TWQuestionModel.TTValueType.NoValue;
                if (value <= correctValue)
                {
                    lastAnswer = answer;
                }

                _question.answers.answer.Add(answer);
            });

            if (lastAnswer != null) lastAnswer.valuetype = TWQuestionModel.TTValueType.Correct;

            // Joins answer texts with newlines; with no answers result stays null.
            foreach(TWMultipleChoiceQuestionModel.TPAnswer answer in _question.answers.answer)
            {
                result += (result == null ? "" : Environment.NewLine) + answer.answertext;
            }
            // The shape text is written before Save, SetCorrectAnswerIndicators and OnUpdate, so
            // those steps see the new answers.
            FindShape(ANSWERS_SHAPE).TextFrame.TextRange.Text = result;
            Save();
            SetCorrectAnswerIndicators();
            OnUpdate(null);
        }
    }
}

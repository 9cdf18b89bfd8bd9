/*
 * Implements a numeric-response polling slide whose question model is stored as XML in a slide tag
 * and rebuilt from it on load. CreateSlide and PopulateSlide build the slide, write the type and
 * question tags, and then load it back. The scoring properties keep three fields of the shared
 * model consistent: an exact acceptable value, or a min/max range, with scoring mode read from
 * whether minvalue is set. Each scoring change clears results, refreshes and saves. After results
 * change, UpdateLinkedSlides pushes them to the linked closest-response slides that follow this
 * one. It passes the acceptable value, or the range maximum, as the correct value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.RankingTables;
using TalsaLix.Slides;
using TalsaLix.Utilities;
using TalsaLix.TWCharts;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using PelvoZo;
using Microsoft.Win32;
using Newtonsoft.Json;
using DojoPolling.Enums;
using NLog;
using System.IO;

namespace TalsaLix
{
    /// <summary>
    /// Slide which uses Numeric Response.
    /// </summary>
    internal class NumericResponseSlide : PagedResultSlide
    {
        /// <summary>
        /// Shared with the scoring properties and SetQuestion; SetQuestion and Save keep it in step
        /// with the QUESTION_DATA_TAG tag.
        /// </summary>
        protected TWNumericResponseQuestionModel _question;

        public override String SlideTypeIcon
        {
            get { return "\uF1EC"; }
        }

        public override TWAPollingType PollingType
        {
            get
            {
                return TWAPollingType.NUMERIC_RESPONSE;
            }
        }

        /// <summary>
        /// Gets slides display text.
        /// </summary>
        public override String SlideTypeText
        {
            get { return Translations.NumericResponse; }
        }
        /// <summary>
        /// Loads slide from powerpoint slide.
        /// </summary>
        public static NumericResponseSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            // No slide type check is made here, so any non-null slide is loaded as a numeric
            // response slide.
            if (slide != null)
            {
                NumericResponseSlide polling = new NumericResponseSlide();
                polling._slide = slide;
                TPSlideType.TryParse(slide.Tags[SLIDE_TYPE_TAG], out polling._slideType);
                // The question is read as XML here, the same format SetQuestion writes to the tag.
                polling._question = (TWNumericResponseQuestionModel)TWNumericResponseQuestionModel.LoadQuestionXML(slide.Tags[QUESTION_DATA_TAG]);
                return polling;
            }

            return null;
        }

        public static NumericResponseSlide CreateSlide(TWNumericResponseQuestionModel question = null)
        {
            Presentation pres = ControlModule.powerPointApp.ActivePresentation;
            if (pres != null)
            {
                // The new slide goes right after the current one; with the text layout, shape 1
                // becomes the question shape and shape 2, the body placeholder, is deleted below.
                Slide slideFirst = TWASlide.GenerateSlide(pres, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);
                Shape question_shape = slideFirst.Shapes[1];
                question_shape.Name = QUESTION_SHAPE;
                if (question == null)
                {
                    question = new TWNumericResponseQuestionModel();
                    question.questiontext = Translations.EnterQuestionText;
                    // Default question used when none is given, with placeholder text and a
                    // correct value of 1.
                    question.correctvalue = 1;
                }
                question_shape.TextFrame.TextRange.Text = question.questiontext;


                slideFirst.Shapes[2].Delete();

                // These tags are what LoadSlide reads back, so they are written before it is
                // called.
                slideFirst.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.NumericSlide.SaveValue());
                slideFirst.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

                return LoadSlide(slideFirst);
            }

            return null;
        }

        /// <summary>
        /// The ranking table is created before the base class finishes setup.
        /// </summary>
        protected override void PostCreateSlide()
        {
            RankingTable.Create(this, null);
            base.PostCreateSlide();
        }

        /// <summary>
        /// Populates slide with given question.
        /// </summary>
        /// <returns>Slide created when complete otherwise null.</returns>
        public new static NumericResponseSlide PopulateSlide(Slide slide, TWNumericResponseQuestionModel question)
        {
            // Expects the slide to already contain a shape named QUESTION_SHAPE, whose text is
            // replaced.
            Shape question_shape = slide.FindShape(QUESTION_SHAPE);

            if (question == null)
            {
                question = new TWNumericResponseQuestionModel();
                question.questiontext = Translations.EnterQuestionText;
                question.correctvalue = 1;
            }
            question_shape.TextFrame.TextRange.Text = question.questiontext;

            slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.NumericSlide.SaveValue());
            // Unlike CreateSlide, this path assigns a GUID and runs TWPolling.Create and
            // PostCreateSlide itself.
            slide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());
            slide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

            NumericResponseSlide polling = LoadSlide(slide);
            if (polling != null)
            {
                TWPolling.Create(polling);
                polling.PostCreateSlide();
            }

            return polling;
        }

        /// <summary>
        /// Updates results of linked multiple choices slides.
        /// </summary>
        internal override void UpdateLinkedSlides()
        {
            try
            {

                TPSlideType[] linkedTypes = { TPSlideType.LinkedMultipleChoiceSlide };

                // Scans from this slide's index to the last slide, so only linked slides at or
                // after the source are updated.
                for (int slideNo = PPSlide.SlideIndex; slideNo <= ControlModule.powerPointApp.ActivePresentation.Slides.Count; slideNo++)
                {
                    LinkedMultipleChoiceSlide linkedSlide = (LinkedMultipleChoiceSlide)ControlModule._activePresentation.LoadSlide(
                            ControlModule.powerPointApp.ActivePresentation.Slides[slideNo], linkedTypes);

                    // The null check skips slides that do not load as linked slides.
                    if (linkedSlide != null && LinkedSlides.Uses(linkedSlide, LorvoniaQuestionID))
                    {
                        // The correct value is acceptablevalue when set, else maxvalue or 0; with
                        // range scoring 4 to 7, 7 is passed, so the largest result not above 7 is
                        // marked.
                        linkedSlide.UpdateQuestion(DisplayResults,
                            _question.acceptablevalue != null ? _question.acceptablevalue.Value : _question.maxvalue.GetValueOrDefault());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a non-numeric result name in UpdateQuestion, is logged and
                // stops the scan of the remaining slides.
                logger.Error(ex, "Attempting to show ResultsSlide results");
            }
            return;
        }

        /// <summary>
        /// Replaces the model and rewrites the tag, so a later LoadSlide reads the new question.
        /// </summary>
        internal void SetQuestion(TWNumericResponseQuestionModel newQuestion)
        {
            this._question = newQuestion;
            _slide.Tags.Add(QUESTION_DATA_TAG, _question.SaveQuestionXML());
        }

        /// <summary>
        /// Gets or sets the range defining the correct answer.
        /// </summary>
        public NumericScoringMethod ScoringMethod
        {
            get
            {
                // Scoring mode is not stored: a null minvalue means exact-value scoring, any other
                // value means range scoring.
                if (_question.minvalue == null)
                    return NumericScoringMethod.VALUE;
                else
                    return NumericScoringMethod.RANGE;
            }
            set
            {
                if (this.ScoringMethod != value)
                {
                    if (value == NumericScoringMethod.VALUE)
                    {
                        // The old minimum becomes the exact value; maxvalue is left as it was.
                        _question.acceptablevalue = _question.minvalue;
                        _question.minvalue = null;
                    }

                    else
                    {
                        // Going through the MinValue setter clears acceptablevalue and fills
                        // maxvalue when it is unset: an exact value of 5 becomes the range 5 to 5,
                        // and an unset value becomes 0.
                        this.MinValue = _question.acceptablevalue.GetValueOrDefault();
                    }

                    // Results are cleared and refreshed before saving so displayed correctness
                    // matches the new rule.
                    this.ClearResults();
                    this.RefreshResults();
                    this.Save();

                }
            }
        }

        /// <summary>
        /// Gets or sets the inclusive correct value.
        /// </summary>
        public Double? AcceptableValue
        {
            get { return _question.acceptablevalue; }
            set
            {
                // Nullable equality, so setting null when already null also returns early.
                if (_question.acceptablevalue == value)
                    return;
                _question.acceptablevalue = value;

                // In exact-value mode any range bounds are dropped.
                if (this.ScoringMethod== NumericScoringMethod.VALUE)
                {
                    _question.minvalue = null;
                    _question.maxvalue = null;
                }

                this.ClearResults();
                this.RefreshResults();
                this.Save();
            }
        }

        /// <summary>
        /// Gets or sets the minimum correct value.
        /// </summary>
        public Double? MinValue
        {
            get  { return _question.minvalue; }
            set
            {
                if (_question.minvalue == value)
                    return;
                // Setting a minimum switches to range scoring and drops the exact value.
                _question.minvalue = value;
                _question.acceptablevalue = null;

                if (_question.maxvalue == null)
                {
                    _question.maxvalue = value;
                }
                else if (_question.maxvalue < _question.minvalue)
                {
                    _question.maxvalue = _question.minvalue;
                }

                this.ClearResults();
                this.RefreshResults();
                this.Save();
            }
        }

        /// <summary>
        /// Gets or sets the maximum correct value.
        /// </summary>
        public Double? MaxValue
        {
            get { return _question.maxvalue; }
            set
            {
                if (_question.maxvalue == value)
                    return;
                _question.maxvalue = value;
                _question.acceptablevalue = null;
                // Keeps min at most max: setting max 3 while min is 5 lowers min to 3; when either
                // is null the lifted comparison is false and nothing changes.
                if (_question.minvalue > _question.maxvalue)
                {
                    _question.minvalue = _question.maxvalue;
                }

                this.ClearResults();
                this.RefreshResults();
                this.Save();
            }
        }

        /// <summary>
        /// Indicates whether the correct answers should be shown.
        /// </summary>
        public override Boolean ShowCorrectAnswers
        {
            get {return base.ShowCorrectAnswers;}
            set
            {
                base.ShowCorrectAnswers = value;
                // Redraws so the change takes effect at once.
                RefreshResults();
            }
        }

        internal override TWResults DefaultResults
        {
            get
            {
                TWResults results = base.DefaultResults;
                // Sample results always report correctness, since a numeric question always has a
                // correct value or range.
                results.hasCorrect = true;
                return results;
            }
        }

        internal override TWQuestionModel Question
        {
            get { return this._question; }
        }

        public enum NumericScoringMethod
        {
            VALUE,
            RANGE
        }
    }
}

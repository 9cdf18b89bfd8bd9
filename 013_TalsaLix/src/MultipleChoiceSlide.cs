/*
 * Wraps a PowerPoint slide as a multiple-choice polling question whose model is serialized into
 * slide tags, with one answer per paragraph of the answers textbox. CreateSlide,
 * CreateTrueFalseSlide and PopulateSlide write the shape text and tags, then call LoadSlide, which
 * rebuilds the wrapper only from those tags, so the tags are the state shared between calls. When
 * the user edits the slide, ProcessLastSelectionData calls HaveAnswersChanged to copy answer text,
 * answer count and bullet style back into the model, then updates the correct answer indicator
 * shapes and saves. The setters for correctness, points, scoring mode and response limit change
 * the model and call Save, and some also clear and refresh chart results.
 */
using DojoPolling.Enums;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using PelvoZo;
using TalsaLix.Slides;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.CorrectAnswerIndicator;
using TalsaLix.Utilities;

namespace TalsaLix
{
    //These slides apear as a textbox with a list in it
    //This list can have any number of entries within reason
    //An entry is considered a non empty paragraph
    //Clicking on the entries is handled by Control Module
    //As is the changing of correctness
    //Only entries considered correct are markedas such

    class MultipleChoiceSlide : PollingSlide
    {

        /// <summary>
        /// Tag key on the slide; LoadSlide refuses a slide whose value under this key parses as
        /// true.
        /// </summary>
        public static string IsPictureSlide = "IsPictureSlide";
        /// <summary>
        /// Tag key on the answers shape that marks zero-based numbering. SetBulletStyle and
        /// SetZeroBasedBullets write it, and HaveAnswersChanged reads it when the bullet style
        /// falls into its default case.
        /// </summary>
        public static string IsZeroBased = "Zerobased";

        #region Slide Creation
        //Slides only get created when an existing one is converted from
        //another type of slide or if a shortcut key creates one


        protected TWMultipleChoiceQuestionModel _question;

        public override TWAPollingType PollingType
        {
            get { return TWAPollingType.MULTIPLE_CHOICE; }
        }

        /// <summary>
        /// The checks run in order, so a multiple-response question reads as multiple select even
        /// if its answers would also pass IsTrueFalse, and anything else reads as plain multiple
        /// choice.
        /// </summary>
        public override string SlideTypeText
        {
            get
            {
                if (IsMultipleResponse)
                    return Translations.MultipleSelect;
                if (IsTrueFalse)
                    return Translations.TrueFalse;
                return Translations.MultipleChoice;
            }
        }

        /// <summary>
        /// Uses the same precedence as SlideTypeText and returns an icon glyph string for each of
        /// the three types.
        /// </summary>
        public override string SlideTypeIcon
        {
            get
            {
                if (IsMultipleResponse)
                    return "\xF0AE";
                if (IsTrueFalse)
                    return "\xF891";
                return "\xE1D0";
            }
        }

        /// <summary>
        /// Returns null for a null slide or for a picture slide. bool.TryParse leaves isImageSlide
        /// false when the tag is missing or is not a boolean string, so ordinary slides load.
        /// </summary>
        public static MultipleChoiceSlide LoadSlide(Slide slide)
        {
            if (slide == null)
                return null;
            bool isImageSlide = false;
            bool.TryParse(slide.Tags[IsPictureSlide], out isImageSlide);
            if (isImageSlide)
                return null;

            MultipleChoiceSlide mcSlide = new MultipleChoiceSlide();
            mcSlide._slide = slide;
            // On a failed parse, Enum.TryParse sets _slideType to the enum's default value.
            Enum.TryParse(slide.Tags[SLIDE_TYPE_TAG], out mcSlide._slideType);
            // The explicit cast throws InvalidCastException if the stored XML loads as a different
            // question model type.
            mcSlide._question = (TWMultipleChoiceQuestionModel)TWQuestionModel.LoadQuestionXML(slide.Tags[QUESTION_DATA_TAG]);
            // Indicator shapes already on the slide switch the show-correct flag on, so the model
            // agrees with what the slide displays.
            if (CorrectAnswerIndicator.HasIndicators(mcSlide))
                mcSlide._question.correctanswerindicator = true.ToLorvoniaBoolean();
            return mcSlide;
        }

        //Creates a True False slide
        public static MultipleChoiceSlide CreateTrueFalseSlide(TWMultipleChoiceQuestionModel question)
        {
            // Builds the default question only when none is passed: the two answers True and
            // False, no answer marked correct, correct value 1.0, and the indicator flag taken
            // from user settings. A supplied question goes to CreateSlide unchanged.
            if (question == null)
            {
                question = new TWMultipleChoiceQuestionModel();
                question.questiontext = Translations.EnterQuestionText;
                question.correctvalue = 1.0;
                question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(Translations.True));
                question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(Translations.False));
                question.correctanswerindicator = PelvoZo.UserSettings.ShowCorrectAnswerIndicators.ToLorvoniaBoolean();
            }
            return CreateSlide(question);
        }


        //Realy only used when a polling slide starts out as a blank slide
        //Best case usage is to replace the currently selected slide
        public static MultipleChoiceSlide CreateSlide(TWMultipleChoiceQuestionModel question)
        {
            // Returns null when there is no active presentation. Otherwise a text-layout slide is
            // inserted and its first two shapes become the question and answers shapes.
            var presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                // The +1 inserts the new slide directly after the current slide.
                Slide slide = TWASlide.GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);

                Shape qShape = slide.Shapes[1];
                // Naming the shapes is what lets FindShape and PPConvenience.FindShape locate them
                // later, for example in ValidateSlide and HaveAnswersChanged.
                qShape.Name = QUESTION_SHAPE;
                Shape aSlide = slide.Shapes[2];
                aSlide.Name = ANSWERS_SHAPE;

                string list;

                // With no question, the default has four placeholder answers, so the answers box
                // starts with four lettered paragraphs.
                if (question == null)
                {
                    question = new TWMultipleChoiceQuestionModel();
                    question.questiontext = Translations.EnterQuestionText;
                    question.correctvalue = 1.0;
                    for (int i = 0; i < 4; i++)
                    {
                        question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(Translations.EnterAnswerText));
                    }
                    question.correctanswerindicator = PelvoZo.UserSettings.ShowCorrectAnswerIndicators.ToLorvoniaBoolean();
                }
                qShape.TextFrame.TextRange.Text = question.questiontext;



                // Starting from null avoids a leading line break. For answers "A", "B" and "C" the
                // text becomes "A", newline, "B", newline, "C", which gives three paragraphs.
                list = null;
                foreach (TWMultipleChoiceQuestionModel.TPAnswer listItem in question.answers.answer)
                {
                    list += (list == null) ? listItem.answertext : Environment.NewLine + listItem.answertext;
                }

                aSlide.TextFrame.TextRange.Text = list;
                // Numbered upper-case letters with a period. This is one of the styles
                // HaveAnswersChanged maps to Alpha_Upper.
                aSlide.TextFrame.TextRange.ParagraphFormat.Bullet.Type = PpBulletType.ppBulletNumbered;
                aSlide.TextFrame.TextRange.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletAlphaUCPeriod;

                // The tags must exist before LoadSlide runs, because it reads the slide type and
                // the question back from them. Each created slide gets a fresh GUID.
                slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.MultiChoiceSlide.SaveValue());
                slide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());



                slide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());
                // Unlike PopulateSlide, this path does not call TWPolling.Create or
                // PostCreateSlide.
                return LoadSlide(slide);
            }

            return null;
        }

        /// <summary>
        /// Fills a slide that already holds shapes named QUESTION_SHAPE and ANSWERS_SHAPE. It
        /// writes the same text, bullets and tags as CreateSlide, but leaves the bullet type as the
        /// shape has it, and a default question here keeps the model's own indicator flag.
        /// </summary>
        public static MultipleChoiceSlide PopulateSlide(Slide slide, TWMultipleChoiceQuestionModel question)
        {
            Slide qSlide = slide;
            Shape tbQuestion = PPConvenience.FindShape(qSlide, QUESTION_SHAPE);
            Shape tbAnswers = PPConvenience.FindShape(qSlide, ANSWERS_SHAPE);
            string list;

            if (question == null)
            {
                question = new TWMultipleChoiceQuestionModel();
                question.questiontext = Translations.EnterQuestionText;
                question.correctvalue = 1.0;
                for (int i = 0; i < 4; i++)
                {
                    question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(Translations.EnterAnswerText));
                }
            }
            tbQuestion.TextFrame.TextRange.Text = question.questiontext;

            list = null;
            foreach (TWMultipleChoiceQuestionModel.TPAnswer listItem in question.answers.answer)
            {
                list += (list == null) ? listItem.answertext : Environment.NewLine + listItem.answertext;
            }

            tbAnswers.TextFrame.TextRange.Text = list;

            tbAnswers.TextFrame.TextRange.ParagraphFormat.Bullet.Type = PpBulletType.ppBulletNumbered;
            tbAnswers.TextFrame.TextRange.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletAlphaUCPeriod;

            qSlide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.MultiChoiceSlide.SaveValue());
            qSlide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());
            qSlide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

            // LoadSlide returns null for a slide tagged as a picture slide. In that case nothing
            // is registered with TWPolling and the method returns null.
            MultipleChoiceSlide mcSlide = LoadSlide(qSlide);
            if (mcSlide != null)
            {
                TWPolling.Create(mcSlide);
                mcSlide.PostCreateSlide();
            }
            return mcSlide;
        }

        /// <summary>
        /// Indicator shapes are created before the base post-create step runs.
        /// </summary>
        protected override void PostCreateSlide()
        {
            SetCorrectAnswerIndicators();
            base.PostCreateSlide();
        }

        /// <summary>
        /// Replaces the model and rewrites the question tag. The slide text and the indicators are
        /// left as they are.
        /// </summary>
        internal void SetQuestion(TWMultipleChoiceQuestionModel newQuestion)
        {
            _question = newQuestion;
            _slide.Tags.Add(QUESTION_DATA_TAG, _question.SaveQuestionXML());
        }

        #endregion


        /// <summary>
        /// Accepts every chart type unchanged.
        /// </summary>
        internal override TWChartType ValidateChartType(TWChartType chartType)
        {
            return chartType;
        }



        // What interval do we want to check for live selection changes and update the chart duration times
        public override int LivePollingInterval { get { return 1000; } }



        #region Properties

        /// <summary>
        /// Backed by the model's indicator flag. The setter acts only on a real change: it adds or
        /// removes indicator shapes through SetCorrectAnswerIndicators, then saves.
        /// </summary>
        public override bool ShowCorrectAnswers
        {
            get
            {
                return this._question.correctanswerindicator.ToBoolean();
            }
            set
            {
                if (ShowCorrectAnswers != value)
                {
                    this._question.correctanswerindicator = value.ToLorvoniaBoolean();
                    SetCorrectAnswerIndicators();
                    Save();
                }
            }
        }

        public bool HasCorrect
        {
            get
            {
                // Returns true at the first answer marked Correct; an empty answer list gives
                // false.
                foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in _question.answers.answer)
                {
                    if (answer.valuetype == TWQuestionModel.TTValueType.Correct)
                        return true;
                }
                return false;
            }
        }

        public bool IsTrueFalse
        {
            get
            {
                bool b1, b2;
                // Requires a response limit of 0 and exactly two answers whose texts parse as
                // booleans, the first true and the second false. bool.TryParse ignores case, so
                // "True" then "False" qualifies, while a label that is not a .NET boolean string
                // does not.
                return _question.responselimit == 0 &&
                    _question.answers.answer.Count == 2 &&
                    bool.TryParse(_question.answers.answer[0].answertext, out b1) &&
                    bool.TryParse(_question.answers.answer[1].answertext, out b2) &&
                    (b1 && !b2);
            }
        }

        public bool IsMultipleResponse
        {
            // Multiple response means a response limit above 1.
            get { return _question.responselimit > 1; }
            set
            {
                // Writes and saves only when the state actually flips. Switching it off sets the
                // limit to 1, which keeps IsTrueFalse false because that property needs a limit of
                // 0.
                if (value && _question.responselimit < 2)
                {
                    // Lorvonia multiple-select on allows every answer to be picked. For example, 4
                    // answers give a limit of 4, while 0 or 1 answers still give 2 so the getter
                    // reads true.
                    _question.responselimit = _question.answers.answer.Count > 1 ? _question.answers.answer.Count : 2;
                    Save();
                }
                else if (!value && _question.responselimit > 1)
                {
                    _question.responselimit = 1;
                    Save();
                }
            }
        }

        public TWBulletStyle BulletStyle
        {
            get { return _question.BulletStyle; }
            set
            {
                // On a change, the bullet format on the shape is rewritten and the cached
                // lastResults are dropped, so RefreshResults rebuilds the chart labels with the
                // new bullets before the save.
                if (_question.BulletStyle != value)
                {
                    _question.BulletStyle = value;
                    SetBulletStyle();
                    lastResults = null;
                    RefreshResults();
                    Save();
                }
            }
        }

        public bool RequireAllCorrect
        {
            get { return _question.requireAllCorrect.ToBoolean(); }
            // Saves on every set, even when the value is unchanged.
            set
            {
                _question.requireAllCorrect = value.ToLorvoniaBoolean();
                Save();
            }
        }

        /// <summary>
        /// First response is offered only for single-select questions.
        /// </summary>
        public override bool SupportsFirstResponse { get { return !IsMultipleResponse; } }

        public bool UseAdvancedPoints
        {
            get { return _question.showadvancedscoring.ToBoolean(); }
            set
            {
                // Switching modes moves points between the question-wide correct and incorrect
                // values and the per-answer points, so only one of the two sets holds values at a
                // time.
                if (_question.showadvancedscoring.ToBoolean() != value)
                {
                    _question.showadvancedscoring = value.ToLorvoniaBoolean();
                    if (_question.showadvancedscoring.ToBoolean())
                    {
                        // copy core and incorrect values to each answer individually
                        foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in _question.answers.answer)
                        {
                            // Each answer gets the question-wide value that matches its own
                            // correctness.
                            if (answer.valuetype == TWQuestionModel.TTValueType.Correct)
                                answer.points = _question.correctvalue;
                            else
                                answer.points = _question.incorrectvalue;
                        }
                        // clear global values
                        _question.correctvalue = 0;
                        _question.incorrectvalue = 0;
                    }
                    else
                    {
                        // find the max correct value and min incorrect value and set the global values
                        foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in _question.answers.answer)
                        {
                            // The running maximum starts from the current question-wide value,
                            // which is 0 after advanced scoring was switched on. Example: correct
                            // answers worth 2 and 5 give 5; correct answers worth -1 and -2 still
                            // leave 0.
                            if (answer.valuetype == TWQuestionModel.TTValueType.Correct)
                                _question.correctvalue = Math.Max(_question.correctvalue, answer.points);
                            else
                            {
                                // A zero incorrect value counts as unset, so the first incorrect
                                // answer seeds it, and later ones keep the minimum. Example:
                                // incorrect answers worth -1 then -3 give -1, then Min(-1, -3) =
                                // -3.
                                if (_question.incorrectvalue == 0)
                                    _question.incorrectvalue = answer.points;
                                else
                                    _question.incorrectvalue = Math.Min(_question.incorrectvalue, answer.points);
                            }
                        }
                    }
                    Save();
                }
            }
        }

        public bool UseBulletsOnChart
        {
            get
            {
                // Without a chart, the getter returns the user setting and the setter returns
                // without doing anything.
                if (chart == null)
                    return PelvoZo.UserSettings.UseBulletsOnChart;
                return chart.LabelFormat == TWLabelFormat.BULLETS;
            }
            set
            {
                if (chart == null)
                    return;
                // The label format changes only when it differs from the requested value. The
                // refresh below runs in either case whenever a chart exists.
                if ((chart.LabelFormat == TWLabelFormat.BULLETS) != value)
                {
                    chart.LabelFormat = value ? TWLabelFormat.BULLETS : TWLabelFormat.TEXT;
                }

                // refresh, but only if there is a chart
                RefreshResults();
            }
        }
        #endregion

        #region Setter/Getter Functions

        public bool IsCorrect(int index)
        {
            // An index past the end of the answer list reads as not correct.
            if (_question.answers.answer.Count <= index)
                return false;
            return _question.answers.answer[index].valuetype == TWQuestionModel.TTValueType.Correct;
        }

        public void SetCorrect(int index, bool value)
        {
            // Ignores indices past the end. It sets only Correct or Incorrect, never NoValue.
            if (_question.answers.answer.Count < index + 1)
                return;

            TWQuestionModel.TTValueType newValue = value ? TWQuestionModel.TTValueType.Correct : TWQuestionModel.TTValueType.Incorrect;
            // Indicators are updated, and results are cleared and refreshed when the chart colours
            // by correctness, only on a real change. The save below runs on every call within
            // range.
            if (newValue != _question.answers.answer[index].valuetype)
            {
                _question.answers.answer[index].valuetype = newValue;
                SetCorrectAnswerIndicators();

                if (ChartColorType == TWColorType.CORRECTINCORRECT)
                {
                    ClearResults();
                    RefreshResults();
                }
            }
            Save();
        }

        public void SetAnswerPoints(int index, double? value)
        {
            if (_question.answers.answer.Count < index + 1)
                return;
            // A null value is never equal to a double under lifted comparison, so null always
            // stores 0 through GetValueOrDefault. Example: passing null for an answer worth 3
            // leaves it worth 0.
            if (value != _question.answers.answer[index].points)
                _question.answers.answer[index].points = value.GetValueOrDefault();
            Save();
        }

        public double GetAnswerPoints(int index)
        {
            // Returns 0 for an index past the end, which is the same result as an answer worth 0.
            if (_question.answers.answer.Count < index + 1)
                return 0;
            return _question.answers.answer[index].points;
        }

        internal void ClearCorrect()
        {
            // Marks every answer NoValue, but SetCorrectAnswerIndicators then rewrites each
            // NoValue answer as Incorrect, because IsCorrect is false for it. Nothing is saved
            // here.
            _question.answers.answer.ForEach(delegate (TWMultipleChoiceQuestionModel.TPAnswer answer)
            {
                answer.valuetype = TWQuestionModel.TTValueType.NoValue;
            });
            SetCorrectAnswerIndicators();

            if (ChartColorType == TWColorType.CORRECTINCORRECT)
            {
                ClearResults();
                RefreshResults();
            }
        }

        #endregion

        /// <summary>
        /// Gives the same model instance through the base type; MCQuestion below returns it with
        /// its concrete type.
        /// </summary>
        internal override TWQuestionModel Question
        {
            get { return _question; }
        }

        internal TWMultipleChoiceQuestionModel MCQuestion
        {
            get { return _question; }
        }

        internal override TWResults DefaultResults
        {
            get
            {
                // Builds placeholder results, one per answer, each with its text, its bullet label
                // and a count of 1. Defaults marks the data as placeholders.
                TWResults data = new TWResults();
                data.responseCount = _question.answers.answer.Count;
                int index = 0;
                foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in _question.answers.answer)
                {
                    // The bullet array is read at index + 1, so the first answer uses element 1 of
                    // the GetBULLETS array for the current style.
                    TWResults.TWResult result = new TWResults.TWResult(answer.answertext, ValvoTia.ZenriVex.TWMultipleChoiceQuestion.GetBULLETS(_question.BulletStyle)[index + 1], 1);
                    data.results.Add(result);

                    if (answer.valuetype == TWQuestionModel.TTValueType.Correct)
                    {
                        result.isCorrect = true;
                        data.hasCorrect = true;
                    }
                    index++;
                }
                data.Defaults = true;
                return data;
            }
        }

        public override ChartDisplayType ChartDisplay
        {
            get
            {
                if (chart != null)
                {
                    // The three pie variants map to PIE. Every other chart type, and a missing
                    // chart, falls through to BAR.
                    switch (chart.ChartType)
                    {
                        case TWChartType.VERTICAL:
                            // The display has no reversed bar, so a vertical bar chart shows as
                            // the plain bar, as any other or missing chart does.
                            return ChartDisplayType.BAR;
                        case TWChartType.BAROFPIE:
                        case TWChartType.PIEOFPIE:
                        case TWChartType.PIEEXPLODED:
                            return ChartDisplayType.PIE;
                    }
                }
                return ChartDisplayType.BAR;
            }
        }

        public override bool ValidateSlide()
        {
            // Beyond the base checks, a slide whose answers shape has been removed is demoted and
            // reported as invalid.
            if (base.ValidateSlide() == false)
                return false;

            if (FindShape(ANSWERS_SHAPE) == null)
            {
                DemoteSlide();
                return false;
            }

            return true;
        }

        internal override void HandleColorSchemeChanged()
        {
            base.HandleColorSchemeChanged();
            // Indicator positions depend on the answers shape's layout, so they are recomputed
            // after the base handler finishes.
            RepositionCorrectAnswerIndicators();
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData lastSelected, bool selectionChanged)
        {
            // An invalid slide, including one just demoted by ValidateSlide, is left alone.
            if (ValidateSlide() == false)
                return;

            InternalProcessLastSelectionData(lastSelected, selectionChanged);
            bool mustSave = false;
            if (lastSelected != null)
            {
                // Only the first selected shape name is checked, and answers are synchronised only
                // when it is the answers shape.
                if (lastSelected.ShapeNames[0] == ANSWERS_SHAPE)
                {
                    Shape answersShape = FindShape(ANSWERS_SHAPE);
                    mustSave = HaveAnswersChanged(selectionChanged);

                    // Only if we've recalced the answers should we recalc the correct indicators
                    // as doing this call act as a relcalc (and save) indicators everytime goes really 
                    // wrong.
                    if (mustSave)
                    {
                        // answers changed so we need to fix correct answer indicators.
                        SetCorrectAnswerIndicators();
                    }

                    //// Move the correct indicators if the size or location has changed.
                    if (lastSelected.ShapeSize != new PointF(answersShape.Width, answersShape.Height) ||
                        lastSelected.ShapeLocation != new PointF(answersShape.Left, answersShape.Top))
                    {
                        // Indicators move when either the size or the position of the answers
                        // shape differs from the stored selection data.
                        RepositionCorrectAnswerIndicators();
                    }

                    if (lastSelected.ShapeLocation != new PointF(answersShape.Left, answersShape.Top))
                    {
                        // Only the location is stored back here, so a later call compares against
                        // the new position. The chart is refreshed only when it is aligned with
                        // the answers.
                        lastSelected.ShapeLocation = new PointF(answersShape.Left, answersShape.Top);
                        if (chart != null && chart.IsAnswerAligned)
                        {
                            RefreshResults();
                        }
                    }
                }
                // Saves when the answers changed or when _isDirty was set elsewhere. Nothing is
                // saved when there is no selection data.
                if (mustSave || _isDirty)
                    Save();
            }
        }



        #region Converting //should only be needed for moving off the mac platform

        public override void ConvertMacSlide(TWPresentation.ConvertData convertData)
        {
            base.ConvertMacSlide(convertData);

            // After the base conversion, each non-null shape that FindShapes returns for "CAI" is
            // loaded as an indicator and has its animations reapplied.
            foreach (Shape shape in FindShapes("CAI"))
            {
                if (shape != null)
                {
                    CorrectAnswerIndicator.Load(this, shape).SetAnimations();
                }
            }
        }
        #endregion

        #region Text change
        //If they change the text... respond
        public bool HaveAnswersChanged(bool selectionChanged)
        {
            // Brings the model in line with the answers shape: answer count, bullet style and
            // answer text. It returns true when any of these changed, and also does nothing and
            // returns false when the shape is missing.
            bool didChange = false;
            Shape answersShape = FindShape(ANSWERS_SHAPE);
            if (answersShape != null)
            {
                // Paragraphs(-1, -1) returns every paragraph in the text range.
                TextRange oldParagraphs = answersShape.TextFrame.TextRange.Paragraphs(-1, -1);

                // Empty paragraphs are removed only once the selection has moved, so a blank line
                // the user is still typing into is kept.
                if (selectionChanged)
                    ClearEmptyParagraphs(oldParagraphs);

                // The model holds at most 10 answers. With 12 paragraphs, only the first 10 are
                // kept; with fewer paragraphs, extra answers are cut from the end.
                int newAnswerCount = oldParagraphs.Count > 10 ? 10 : oldParagraphs.Count;

                // Check if we have too many answers.
                if (_question.answers.answer.Count > newAnswerCount)
                {
                    _question.answers.answer.RemoveRange(newAnswerCount, _question.answers.answer.Count - newAnswerCount);
                    didChange = true;
                }
                else if (_question.answers.answer.Count < newAnswerCount)
                {
                    while (_question.answers.answer.Count < newAnswerCount)
                    {
                        // Added answers are blank here and receive their text in the comparison
                        // loop below. Growing the list does not set didChange, but the new blank
                        // text then differs from the paragraph text.
                        _question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer());
                    }
                }


                // Determine the Bulleting Style used.
                TWBulletStyle bulletStyle = TWBulletStyle.Alpha_Upper;
                // This logic can get wrong when we have mixed options.
                PpNumberedBulletStyle bulletFormatStyle = answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Style;
                // Letter styles map to lower or upper case, and a mixed style counts as upper
                // case. Any other numbered style reads as numeric unless the shape carries the
                // zero-based tag, in which case the zero-based bullets are reapplied.
                switch (bulletFormatStyle)
                {
                    case PpNumberedBulletStyle.ppBulletAlphaLCParenBoth:
                    case PpNumberedBulletStyle.ppBulletAlphaLCParenRight:
                    case PpNumberedBulletStyle.ppBulletAlphaLCPeriod:
                        bulletStyle = TWBulletStyle.Alpha_Lower;
                        break;
                    case PpNumberedBulletStyle.ppBulletAlphaUCPeriod:
                    case PpNumberedBulletStyle.ppBulletAlphaUCParenBoth:
                    case PpNumberedBulletStyle.ppBulletAlphaUCParenRight:
                        bulletStyle = TWBulletStyle.Alpha_Upper;
                        break;
                    case PpNumberedBulletStyle.ppBulletStyleMixed:
                        bulletStyle = TWBulletStyle.Alpha_Upper;
                        break;
                    default:
                        if (answersShape.Tags[IsZeroBased] == true.ToLorvoniaBoolean())
                        {
                            bulletStyle = TWBulletStyle.Zero_Based;
                            SetZeroBasedBullets(answersShape);
                        }
                        else
                            bulletStyle = TWBulletStyle.Numeric;
                        break;
                }
                if (bulletStyle != _question.BulletStyle)
                {
                    _question.BulletStyle = bulletStyle;
                    didChange = true;
                }


                // If the answerShape is empty, remake it...
                if (oldParagraphs.Count == 0)
                {
                    // For an empty shape, newAnswerCount is 0 and the list was already cut to
                    // nothing. A placeholder answer and matching text are added, and the loop
                    // below runs zero times.
                    _question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(Translations.EnterAnswerText));
                    oldParagraphs.Text = Translations.EnterAnswerText;
                }



                // Check if any answer has changed in value.
                for (int i = 0; i < newAnswerCount; ++i)
                {
                    // Paragraphs are 1-based in the interop, so answer i is compared with
                    // paragraph i + 1, after trimming.
                    if (_question.answers.answer[i].answertext != oldParagraphs.Paragraphs(i + 1, -1).Text.Trim())
                    {
                        didChange = true;
                        string newAnswer = oldParagraphs.Paragraphs(i + 1, -1).Text;
                        // Remove any tabs + control characters from the answer. This can happen from a cut-n-paste
                        // action.
                        newAnswer = newAnswer.Replace("\t", " ");
                        // Tabs become spaces, then control characters, such as a trailing
                        // paragraph break, are dropped before trimming. Example: "B\tC" followed
                        // by a carriage return becomes "B C".
                        newAnswer = new string(newAnswer.Where(c => !char.IsControl(c)).ToArray());
                        _question.answers.answer[i].answertext = newAnswer.Trim();
                    }
                }
            }

            // After any change, chart results are rebuilt and indicators are moved to match the
            // new layout.
            if (didChange)
            {
                if (chart != null)
                {
                    ClearResults();
                    RefreshResults();
                }
                if (IsMultipleResponse)
                {
                    // A multiple-response limit follows the answer count, so growing from 3 to 5
                    // answers raises the limit from 3 to 5, and a single answer still gets 2.
                    _question.responselimit = _question.answers.answer.Count > 1 ? _question.answers.answer.Count : 2;
                }
                RepositionCorrectAnswerIndicators();
            }

            return didChange;
        }
        #endregion

        #region Changing Formatting
        private void SetBulletStyle()
        {
            Shape answersShape = FindShape(ANSWERS_SHAPE);
            if (answersShape != null)
            {
                // Each non-zero-based style writes the tag as false, so HaveAnswersChanged later
                // reads plain Arabic bullets as Numeric. Unknown styles are treated as
                // Alpha_Upper.
                switch (_question.BulletStyle)
                {
                    case TWBulletStyle.Numeric:
                        answersShape.Tags.Add(IsZeroBased, false.ToLorvoniaBoolean());
                        answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletArabicPlain;
                        break;
                    case TWBulletStyle.Alpha_Lower:
                        answersShape.Tags.Add(IsZeroBased, false.ToLorvoniaBoolean());
                        answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletAlphaLCPeriod;
                        break;
                    case TWBulletStyle.Zero_Based:
                        answersShape.Tags.Add(IsZeroBased, true.ToLorvoniaBoolean());
                        SetZeroBasedBullets(answersShape);
                        break;
                    case TWBulletStyle.Alpha_Upper:
                    default:
                        answersShape.Tags.Add(IsZeroBased, false.ToLorvoniaBoolean());
                        answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletAlphaUCPeriod;
                        break;
                }
            }
        }

        private void SetZeroBasedBullets(Shape answersShape)
        {
            //all items are using bullets if that isn't how it is setup make it that way now for items that already have bullets they have correct answers...
            if (answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Type != PpBulletType.ppBulletUnnumbered)
            {
                answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Type = PpBulletType.ppBulletUnnumbered;
                answersShape.TextFrame.TextRange.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletArabicPeriod;
                answersShape.Tags.Add(IsZeroBased, true.ToLorvoniaBoolean());
            }

            //set the numbering (order can change)
            for (int i = 1; i <= answersShape.TextFrame.TextRange.Paragraphs(-1, -1).Count; i++)
            {
                // The character code is i + 47, so paragraph 1 shows '0' (48), paragraph 2 shows
                // '1' (49), and so on. Only paragraphs with the wrong character are rewritten, so
                // running this again after reordering fixes the labels.
                if (answersShape.TextFrame.TextRange.Paragraphs(i, -1).ParagraphFormat.Bullet.Character != i + 47)
                {
                    // The bullet uses the text font so the digit renders like the answer text.
                    answersShape.TextFrame.TextRange.Paragraphs(i, -1).ParagraphFormat.Bullet.UseTextFont = Microsoft.Office.Core.MsoTriState.msoTrue;
                    answersShape.TextFrame.TextRange.Paragraphs(i, -1).ParagraphFormat.Bullet.Character = i + 47;
                }
            }
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Correct Answer Indicators
        /// </summary>
        /// <remarks>
        /// Placement of correct answer indicators depends on two pieces of information
        /// about the answers shape: 1) the height of the answers shape, and 2) the number of
        /// answers in the answers shape. Part one of this equation is known; part 2 is not.
        /// 
        /// The number of answers is determined when using PowerPoint as:
        /// answerCount = currentAnswersShape.TextFrame.TextRange.Paragraphs().Count
        /// 
        /// Correct answer indicators are placed 1 pixel in greater than the answer shape's 
        /// height divided by the answer count. 
        /// </remarks>
        public void SetCorrectAnswerIndicators()
        {
            // Go ahead and Update all correct answer states
            for (int i = 0; i < 10; i++)
            {
                // The first pass fixes the state of up to ten answers: Correct stays Correct,
                // while NoValue and Incorrect both become Incorrect.
                if (MCQuestion.answers.answer.Count > i)
                {
                    MCQuestion.answers.answer[i].valuetype = IsCorrect(i) ?
                        TWQuestionModel.TTValueType.Correct : TWQuestionModel.TTValueType.Incorrect;
                }
            }


            // With indicators turned off, all ten indicator slots are deleted, even for answers
            // that do not exist.
            if (ShowCorrectAnswers == false)
            {
                for (int i = 0; i < 10; ++i)
                {
                    CorrectAnswerIndicator.Delete(this, i);
                }
                return;
            }
            bool hasAnimations = false;
            // We know the answer is correct and should add an correct answer indicator
            // if there isn't already one there.
            for (int i = 0; i < MCQuestion.answers.answer.Count; i++)
            {
                if (MCQuestion.answers.answer[i].valuetype == TWQuestionModel.TTValueType.Correct)
                {
                    // Indicator shapes are named "CAI_" plus the 1-based answer number. An
                    // indicator is created only when missing, so existing ones keep their
                    // position.
                    if (FindShape("CAI_" + (i + 1)) == null)
                    {
                        CorrectAnswerIndicator.Create(this, i);
                    }
                    hasAnimations = true;
                }
                else // Answer isn't correct kill it if there
                {
                    CorrectAnswerIndicator.Delete(this, i);
                }
            }

            // Cleanup any CAI_? for removed answers
            for (int i = MCQuestion.answers.answer.Count; i < 10; ++i)
            {
                // Clears slots from the current answer count up to 9, which covers answers removed
                // by an edit under the ten-answer cap.
                CorrectAnswerIndicator.Delete(this, i);
            }

            if (hasAnimations)
            {
                // The first indicator effect starts on a click and the rest run with the previous
                // one, so every indicator appears on the same click. The order is whatever
                // FindEffects returns.
                List<Effect> effects = FindEffects("CAI_");
                if (effects.Count > 0)
                    effects[0].Timing.TriggerType = MsoAnimTriggerType.msoAnimTriggerOnPageClick;

                for (int i = 1; i < effects.Count; i++)
                    effects[i].Timing.TriggerType = MsoAnimTriggerType.msoAnimTriggerWithPrevious;
            }
        }
        #endregion


        internal override void UpdateLinkedSlides()
        {
            // Exceptions are logged rather than rethrown, so a failure in one results slide stops
            // the scan without reaching the caller.
            try
            {
                //only loop through results slides
                TPSlideType[] slideType = new TPSlideType[]
                {
                    TPSlideType.MultiChoiceResultSlide
                };
                // Slide collections are 1-based, and the scan runs from this slide's own index to
                // the last slide, so only slides at or after this one are checked.
                for (int i = this.PPSlide.SlideIndex; i <= ControlModule.powerPointApp.ActivePresentation.Slides.Count; i++)
                {
                    ResultsSlide listSlide = (ResultsSlide)ControlModule._activePresentation.LoadSlide(ControlModule.powerPointApp.ActivePresentation.Slides[i], slideType);
                    listSlide = ResultsSlide.LoadSlide(ControlModule.powerPointApp.ActivePresentation.Slides[i]);

                    // Results are pushed only to results slides linked to this question's ID.
                    if (listSlide != null && LinkedSlides.Uses(listSlide, this.LorvoniaQuestionID))
                    {
                        listSlide.ShowResults(DisplayResults);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Attempting to show ResultsSlide results");
            }
        }


        private void RepositionCorrectAnswerIndicators()
        {
            // Legacy indicators are removed first. Then each correct answer's indicator is
            // repositioned and every other answer's indicator is deleted; this method does not
            // call Create for a missing indicator.
            CorrectAnswerIndicator.RemoveLegacy(this);
            for (int i = 0; i < MCQuestion.answers.answer.Count; ++i)
            {
                if (MCQuestion.answers.answer[i].valuetype == TWQuestionModel.TTValueType.Correct)
                    CorrectAnswerIndicator.RePosition(this, i);
                else
                    CorrectAnswerIndicator.Delete(this, i);
            }
        }
    }
}

/*
 * Turns slides built with a beta polling format into this program's question slides. Convert
 * visits each slide with a polling-type tag. For each one, ConvertSlide reads JSON question data
 * and options from the slide tags, strips the TW-prefixed tags and shapes, renames the question
 * and answer shapes, and calls the matching PopulateSlide with a model from the Create methods.
 * Per-slide chart and timer settings sit in instance fields behind the overridden properties, and
 * the converter is ITPSlideConverter.ActiveConverter only while PopulateSlide runs. Convert then
 * removes the TW-prefixed presentation tags.
 */
using System.Collections.Generic;
using TalsaLix.Slides;
using TalsaLix.Utilities.Conversion;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using TWDataLib = ValvoTia;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using PelvoZo;

namespace TalsaLix.Utilities.Conversion.TWBeta
{

    /// <summary>
    /// Holds the JSON from the TWQUESTIONDATA tag; Newtonsoft fills its public fields by name.
    /// </summary>
    class BetaQuestionData
    {
        public class BetaAnswerData
        {
            public string text;
        }

        public string id;
        public string questionText;
        public List<BetaAnswerData> answers;
    }

    /// <summary>
    /// Holds the JSON from the TWQUESTIONOPTIONS tag. Fields missing from the JSON keep their
    /// defaults, so a missing showResults reads as AFTER_POLLING and a missing numericScoringMethod
    /// as VALUE.
    /// </summary>
    class BetaQuestionOptions
    {

        public bool scoreQuestion;
        public bool useCountdownTimer;
        public int countdownTime;
        public double correctPoints;
        public enum ShowResults
        {
            AFTER_POLLING,
            DURING_POLLING,
            HIDE
        }
        public ShowResults showResults;
        public ChartValueFormat chartValueFormat;
        public bool useCorrectAnswerIndicators;
        public bool useBulletsOnChart;
        public class AnswerOptions
        {
            public bool isCorrect;
        }
        /// <summary>
        /// CreateMCQuestion pairs these with BetaQuestionData.answers by position, so this list
        /// needs at least as many entries.
        /// </summary>
        public List<AnswerOptions> answerOptions;
        public bool caseSensitive;
        public List<string> keywords;
        public enum NumericScoringMethod
        {
            VALUE,
            RANGE
        }
        public NumericScoringMethod numericScoringMethod;
        public double? correctValue;
        public double? minValue;
        public double? maxValue;
    }

    class TWBetaConverter : ITPSlideConverter
    {
        public Presentation presentation;

        public TWBetaConverter(Presentation source)
        {
            presentation = source;
        }

        /// <summary>
        /// These defaults hold until a slide is converted. _chartType and _showCountdownTimer are
        /// reset for every slide; the other fields change only when both JSON tags parse.
        /// </summary>
        private TWLabelFormat _labelFormat = TWLabelFormat.TEXT;
        public override TWLabelFormat ChartLabelFormat => _labelFormat;

        TWChartType _chartType = TWChartType.VERTICAL;
        public override TWChartType ChartType => _chartType;

        ChartValueFormat _valueFormat = ChartValueFormat.PERCENT;
        public override ChartValueFormat ChartValueFormat => _valueFormat;

        private bool _showCountdownTimer = false;
        public override bool ShowCountdownTimer => _showCountdownTimer;

        /// <summary>
        /// Starts from the user setting, then takes each converted slide's countdownTime, which is
        /// 0 when the JSON leaves it out.
        /// </summary>
        private int _countdownTime = UserSettings.CountdownTime;
        public override int CountdownTime => _countdownTime;

        private TWColorType _chartColor;
        public override TWColorType ChartColorType => _chartColor;

        public static bool IsConvertable(Presentation source)
        {
            return !string.IsNullOrEmpty(source.Tags["TWInfo"].ToString());
        }

        public void Convert()
        {
            // Slides without a TWPollingType value are left untouched, including their TW tags and
            // shapes.
            foreach (Slide slide in presentation.Slides)
            {
                string pollingType = slide.Tags["TWPollingType"];
                if (!string.IsNullOrEmpty(pollingType))
                    ConvertSlide(slide);
            }

            // Names are gathered first and deleted afterwards, because deleting inside the indexed
            // loop would shift later tags down and skip them.
            List<string> twTags = new List<string>();
            for (int i = 1; i <= presentation.Tags.Count; i++)
            {
                string tagName = presentation.Tags.Name(i);
                if (tagName.StartsWith("TW"))
                {
                    twTags.Add(tagName);
                }
            }
            foreach(string name in twTags)
            {
                presentation.Tags.Delete(name);
            }
        }

        /// <summary>
        /// The chart type and timer flag are reset here because the shape scan below sets them per
        /// slide.
        /// </summary>
        private void ConvertSlide(Slide slide)
        {
            BetaQuestionData questionData = null;
            BetaQuestionOptions questionOptions = null;
            _chartType = TWChartType.VERTICAL;
            string pollingType = null;
            _showCountdownTimer = false;

            List<string> tagNames = new List<string>();
            for (int i = 1; i <= slide.Tags.Count; i++)
            {
                var tagName = slide.Tags.Name(i);
                // Names are compared in upper case, the form Tags.Name returns, while the lookup
                // in Convert uses mixed case.
                if (tagName == "TWPOLLINGTYPE")
                {
                    pollingType = slide.Tags[tagName];
                }
                else if (tagName == "TWQUESTIONDATA")
                {
                    // Malformed JSON throws out of DeserializeObject and ends the whole Convert; a
                    // literal null gives null, and the slide is then not populated.
                    questionData = JsonConvert.DeserializeObject<BetaQuestionData>(slide.Tags[tagName]);
                }
                else if (tagName == "TWQUESTIONOPTIONS")
                {
                    questionOptions = JsonConvert.DeserializeObject<BetaQuestionOptions>(slide.Tags[tagName]);
                }

                if (tagName.StartsWith("TW"))
                    tagNames.Add(tagName);
            }
            // Tags are removed even when data or options is missing, so such a slide loses its TW
            // tags without being populated.
            foreach (string name in tagNames)
            {
                slide.Tags.Delete(name);
            }

            // The index moves on only in the last branch. After a delete, the next shape slides
            // into position i; a renamed shape is seen again under its TP name and then moves on.
            // For [TWQuestionShape, TWCountdownShape, Title]: rename at 1, move to 2, delete at 2,
            // Title moves to 2, move to 3, and the loop ends.
            for (int i = 1; i <= slide.Shapes.Count;)
            {
                var shapeName = slide.Shapes[i].Name;
                if (shapeName == "TWQuestionShape")
                {
                    slide.Shapes[i].Name = "TPQuestion";
                }
                else if (shapeName == "TWAnswersShape")
                {
                    slide.Shapes[i].Name = "TPAnswers";
                }
                else if (shapeName.StartsWith("TW"))
                {
                    if (shapeName == "TWResultsShape")
                    {
                        // Any other or missing TWTYPE keeps the vertical chart.
                        if (slide.Shapes[i].Tags["TWTYPE"] == "RESULTS_ONLY")
                        {
                            _chartType = TWChartType.RESPONSESONLY;
                        }
                    }
                    else if (shapeName == "TWCountdownShape")
                    {
                        _showCountdownTimer = true;
                    }

                    slide.Shapes[i].Delete();
                }
                else
                {
                    i++;
                }
            }

            if (questionData != null && questionOptions != null)
            {
                // Set only while PopulateSlide runs, so this slide's property values are reachable
                // through the static; it is cleared afterwards.
                ITPSlideConverter.ActiveConverter = this;

                // Stored as "True" or "False": only DURING_POLLING turns on live charting, while
                // AFTER_POLLING and HIDE both give False.
                slide.Tags.Add(PollingSlide.LIVE_CHARTING_TAG,
                    (questionOptions.showResults == BetaQuestionOptions.ShowResults.DURING_POLLING).ToString());

                _valueFormat = questionOptions.chartValueFormat;
                // Bullets are the label format for every type; only multiple choice can switch to
                // text.
                _labelFormat = TWLabelFormat.BULLETS;
                _countdownTime = questionOptions.countdownTime;


                // An unknown or missing polling type populates nothing, although the slide's TW
                // tags and shapes are already gone.
                switch (pollingType)
                {
                    case "MULTIPLE_CHOICE":
                        if (!questionOptions.useBulletsOnChart)
                        {
                            _labelFormat = TWLabelFormat.TEXT;
                        }
                        MultipleChoiceSlide.PopulateSlide(slide, CreateMCQuestion(questionData, questionOptions));
                        break;
                    case "SHORT_ANSWER":
                        // Overrides any RESPONSESONLY set by the shape scan; only multiple choice
                        // keeps it.
                        _chartType = TWChartType.VERTICAL;
                        ShortAnswerSlide.PopulateSlide(slide, CreateShortAnswerQuestion(questionData, questionOptions));
                        break;
                    case "NUMERIC_RESPONSE":
                        _chartType = TWChartType.VERTICAL;
                        NumericResponseSlide.PopulateSlide(slide, CreateNumericResponseQuestion(questionData, questionOptions));
                        break;
                    case "WORDCLOUD":
                        _chartType = TWChartType.WORDCLOUD;
                        WordCloudSlide.PopulateSlide(slide, CreateShortAnswerQuestion(questionData, questionOptions));
                        break;
                    default: break;
                }
                ITPSlideConverter.ActiveConverter = null;
            }
        }

        private TWMultipleChoiceQuestionModel CreateMCQuestion(BetaQuestionData data, BetaQuestionOptions options)
        {
            TWMultipleChoiceQuestionModel question = new TWMultipleChoiceQuestionModel();
            PopulateBasicModel(question, data, options);

            // Throws when answerOptions is shorter than answers; extra options are ignored.
            for (int i = 0; i < data.answers.Count; i++)
            {
                var answer = new TWMultipleChoiceQuestionModel.TPAnswer(data.answers[i].text);
                if (options.answerOptions[i].isCorrect)
                {
                    answer.valuetype = TWQuestionModel.TTValueType.Correct;
                }
                else
                {
                    answer.valuetype = TWQuestionModel.TTValueType.NoValue;
                }

                question.answers.answer.Add(answer);
            }
            question.correctanswerindicator = options.useCorrectAnswerIndicators.ToLorvoniaBoolean();

            return question;
        }

        private TWShortAnswerQuestionModel CreateShortAnswerQuestion(BetaQuestionData data, BetaQuestionOptions options)
        {
            TWShortAnswerQuestionModel question = new TWShortAnswerQuestionModel();
            PopulateBasicModel(question, data, options);
            question.casesensitive = options.caseSensitive.ToLorvoniaBoolean();
            // The keyword list is assigned as is, so it is null when the JSON has no keywords.
            question.keywords.keyword = options.keywords;
            return question;
        }

        private TWNumericResponseQuestionModel CreateNumericResponseQuestion(BetaQuestionData data, BetaQuestionOptions options)
        {
            TWNumericResponseQuestionModel question = new TWNumericResponseQuestionModel();
            PopulateBasicModel(question, data, options);
            // RANGE fills only the min and max, VALUE only acceptablevalue; nullable values pass
            // through, so omitted bounds stay null.
            if (options.numericScoringMethod == BetaQuestionOptions.NumericScoringMethod.RANGE)
            {
                question.maxvalue = options.maxValue;
                question.minvalue = options.minValue;
            }
            else
            {
                question.acceptablevalue = options.correctValue;
            }
            return question;
        }

        /// <summary>
        /// Shared by all three builders: correctPoints becomes correctvalue, and showresults is
        /// true for AFTER_POLLING and DURING_POLLING, false only for HIDE.
        /// </summary>
        private void PopulateBasicModel(TWQuestionModel question, BetaQuestionData data, BetaQuestionOptions options)
        {
            question.correctvalue = options.correctPoints;
            question.questiontext = data.questionText;
            question.showresults = (options.showResults != BetaQuestionOptions.ShowResults.HIDE).ToLorvoniaBoolean();
        }
    }
}

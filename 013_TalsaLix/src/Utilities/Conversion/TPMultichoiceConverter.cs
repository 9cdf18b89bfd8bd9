/*
 * Checks a multiple-choice question slide and fixes the question model in place where the newer
 * format cannot represent a value. It records a ConversionIssue for each problem. The base Analyze
 * loads the question XML through the LoadQuestionXML override and checks the shared scoring fields
 * first. The checks here then work on the _question loaded there, so this class relies on the base
 * running first. Several checks also change answers, such as their points, correct flags and
 * bullet style.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using TPAnswer = ValvoTia.ZenriVex.Models.TWMultipleChoiceQuestionModel.TPAnswer;

namespace TalsaLix.Utilities.Conversion
{
    class TPMultichoiceConverter : TPPollingConverter
    {
        /// <summary>
        /// Null until LoadQuestionXML runs.
        /// </summary>
        public TWMultipleChoiceQuestionModel _question;

        // convert tp slide
        public TPMultichoiceConverter(Slide source)
        {
            slide = source;
        }

        // Access to the whole question xml (doesnt need casting)
        internal override TWQuestionModel question
        {
            // Gives the base Analyze the same object as _question, so fixes made in either place
            // apply to one model.
            get { return _question; }
        }

        // get the whole question xml and create a TTQuestion object from it
        internal override void LoadQuestionXML()
        {
            // The cast throws InvalidCastException if the stored XML loads as a different question
            // model.
            this._question = (TWMultipleChoiceQuestionModel)TWQuestionModel.LoadQuestionXML(slide.Tags[TPConverter.TPTags.TPQuestionXMLTag]);
        }

        // analyze slide to find problems
        public override System.Collections.Generic.List<TPConverter.ConversionIssue> Analyze()
        {
            // Must come first, because the base call loads _question.
            List<TPConverter.ConversionIssue> issues = base.Analyze();
            // A response limit above one that does not equal the number of answers is flagged; for
            // example, 2 of 4 answers is flagged, while 4 of 4 is not. Only when no flag is raised
            // here are the correct answers checked below.
            if (_question.responselimit > 1 && _question.responselimit != _question.answers.answer.Count)
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.MultipleResponseMultiChoice));
            }
            else
            {
                List<TPAnswer> correctList = _question.answers.answer.FindAll(delegate(TPAnswer answer)
                {
                    return answer.valuetype == TWQuestionModel.TTValueType.Correct;
                });
                // More than one correct answer is reported, and all of those answers lose their
                // correct marking.
                if (correctList.Count > 1)
                {
                    issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.MultipleCorrectMultiChoice));
                    correctList.ForEach(delegate(TPAnswer answer)
                    {
                        answer.valuetype = TWQuestionModel.TTValueType.NoValue;

                    });
                }
            }

            List<TPAnswer> negativeList = _question.answers.answer.FindAll(delegate(TPAnswer answer)
            {
                return answer.points < 0;
            });
            // Negative points become 0 before the rounding check, so a value such as -0.55 is
            // never reported as a decimal as well.
            if (negativeList.Count > 0)
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.NegativePoints));
                negativeList.ForEach(delegate(TPAnswer answer)
                {
                    answer.points = 0;

                });
            }
            List<TPAnswer> decimalList = _question.answers.answer.FindAll(delegate(TPAnswer answer)
            {
                // Points with more than one decimal place are rounded to one; for example 1.37
                // becomes 1.4.
                return answer.points != Math.Round(answer.points, 1);
            });
            if (decimalList.Count > 0)
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.SingleDigit));
                decimalList.ForEach(delegate(TPAnswer answer)
                {
                    answer.points = Math.Round(answer.points, 1);

                });
            }

            // An answer counts if its points differ from the value its correct or incorrect type
            // prescribes, or if they are nonzero at all. More than one counting answer turns
            // advanced scoring on. For example, two correct answers worth 1 point each both count.
            bool usesAdvancedScoring = _question.answers.answer.FindAll(delegate(TPAnswer answer)
            {
                return (answer.valuetype == TWQuestionModel.TTValueType.Correct && answer.points != _question.correctvalue) ||
                    (answer.valuetype == TWQuestionModel.TTValueType.Incorrect && answer.points != _question.incorrectvalue) ||
                    answer.points != 0;
            }).Count > 1;

            if (usesAdvancedScoring)
            {
                _question.showadvancedscoring = true.ToLorvoniaBoolean();
            }

            // Any bullet style other than upper-case letters, numbers or upper-case Roman numerals
            // is reset to Numeric.
            if (_question.BulletStyle != TWBulletStyle.Alpha_Upper && _question.BulletStyle != TWBulletStyle.Numeric && _question.BulletStyle != TWBulletStyle.Roman_Upper)
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.Bullets));
                _question.BulletStyle = TWBulletStyle.Numeric;
            }
            if (_question.demographic != null)
            {
                // bool.Parse accepts only "true" or "false" in any case; other text throws
                // FormatException.
                if (bool.Parse(_question.demographic) == true)
                {
                    issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.DemographicQuestions));
                }
            }
            // This comparison is case-sensitive.
            if (_question.type == "priorityranking")
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.PriorityRanking));
            }
            if (_question.team != null)
            {
                if (bool.Parse(_question.team) == true)
                {
                    issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.TeamQuestions));
                }
            }
            return issues;
        }
    }
}

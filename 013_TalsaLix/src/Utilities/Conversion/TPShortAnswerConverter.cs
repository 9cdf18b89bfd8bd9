using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using ValvoTia.ZenriVex.Models;

namespace TalsaLix.Utilities.Conversion
{
    /// <summary>
    /// Short answer questions add no checks beyond the shared polling checks in Analyze.
    /// </summary>
    class TPShortAnswerConverter: TPPollingConverter
    {
        internal TWShortAnswerQuestionModel _question;

        // convert tp slide
        public TPShortAnswerConverter(Slide source)
        {
            slide = source;
        }

        // Access to the whole question xml (doesnt need casting)
        internal override TWQuestionModel question
        {
            get { return _question; }
        }

        // get the whole question xml and create a TTQuestion object from it
        internal override void LoadQuestionXML()
        {
            // The cast throws if the slide's question XML loads as a different question model.
            this._question = (TWShortAnswerQuestionModel)TWQuestionModel.LoadQuestionXML(slide.Tags[TPConverter.TPTags.TPQuestionXMLTag]);
        }

        // analyze slide to find problems
        public override System.Collections.Generic.List<TPConverter.ConversionIssue> Analyze()
        {
            return base.Analyze();
        }
    }
}

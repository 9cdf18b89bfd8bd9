/*
 * Base question model and the XML envelope it travels in: <questionlist>, then <questions>,
 * holding one field for each question kind. LoadQuestionXML deserializes the envelope, takes the
 * first filled field in a fixed order and keeps the envelope in myParent. SaveQuestionXML
 * serializes myParent, building a one-question envelope first if there is none. At each level,
 * XmlAnyElement lists keep unrecognised elements so they survive a load and save. Flag fields are
 * strings made by ToLorvoniaBoolean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;

namespace ValvoTia.ZenriVex.Models
{
    /// <summary>
    /// XmlInclude lets the serializer write and read these subclasses where the declared type is
    /// TWQuestionModel.
    /// </summary>
    [XmlInclude(typeof(TWMultipleChoiceQuestionModel))]
    [XmlInclude(typeof(TWShortAnswerQuestionModel))]
    [XmlInclude(typeof(TWNumericResponseQuestionModel))]
    public class TWQuestionModel
    {
        /// <summary>
        /// The envelope this question was loaded from. LoadQuestionXML sets it, SaveQuestionXML
        /// creates it when missing, and it is never written to the XML.
        /// </summary>
        [XmlIgnore]
        public questionlist myParent;
        public string type;
        public string @readonly = Extensions.ToLorvoniaBoolean(false);
        public string guid = TWQuestionModel.ShowGuid(System.Guid.NewGuid());
        /// <summary>
        /// Not public, so XmlSerializer neither writes nor reads it.
        /// </summary>
        internal string pollingId;
        public string repollguid;
        public string sourceid;
        public string anonymous = Extensions.ToLorvoniaBoolean(false);
        public string questiontext;
        public string showresults = Extensions.ToLorvoniaBoolean(true);
        public string firstresponseonly = Extensions.ToLorvoniaBoolean(false);
        public int countdowntime = Settings.CountdownTime;
        public string correctanswerindicator = Extensions.ToLorvoniaBoolean(Settings.ShowCorrectAnswerIndicators);
        public double correctvalue = 1;
        public double incorrectvalue = 0;
        public string speedscoring = Extensions.ToLorvoniaBoolean(false);
        public byte[] imageData;
        public string imageFileId;
        public string screenShotUrl;

        [XmlAnyElement]
        public List<XmlElement> unknownElements;

        /// <summary>
        /// Returns null when the text does not deserialize (the exception is swallowed), when it
        /// has no &lt;questions&gt;, or when no known question field is filled.
        /// </summary>
        public static TWQuestionModel LoadQuestionXML(string questionXml)
        {
            Stream s = new MemoryStream(Encoding.UTF8.GetBytes(questionXml));
            XmlSerializer serializer = new XmlSerializer(typeof(questionlist), new XmlRootAttribute("questionlist"));
            questionlist qList = null;
            TWQuestionModel question = null;
            try
            {
                qList = (questionlist)serializer.Deserialize(s);
            }
            catch (Exception)
            {
            }

            // Closed after the attempt, whether or not deserializing succeeded.
            s.Close();

            if (qList?.questions == null)
                return null;

            // Fields are checked in a fixed order, so when more than one is filled, multichoice
            // wins and hotspot comes last. Priority ranking uses the multiple-choice model type.
            if (qList.questions.multichoice != null)
                question = qList.questions.multichoice;
            else if (qList.questions.priorityranking != null)
                question = qList.questions.priorityranking;
            else if (qList.questions.shortanswer != null)
                question = qList.questions.shortanswer;
            else if (qList.questions.numeric != null)
                question = qList.questions.numeric;
            else if (qList.questions.hotspot != null)
                question = qList.questions.hotspot;

            if (question != null)
                question.myParent = qList;

            return question;
        }

        /// <summary>
        /// Reusing a loaded envelope writes back its other fields and unknown elements along with
        /// this question. A new envelope holds only this question, in the field that matches its
        /// runtime type.
        /// </summary>
        public string SaveQuestionXML()
        {
            MemoryStream s = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(questionlist));
            if (this.myParent == null)
            {
                this.myParent = new questionlist();
                this.myParent.questions = new TPQuestions();
                if (this is TWMultipleChoiceQuestionModel)
                    this.myParent.questions.multichoice = (TWMultipleChoiceQuestionModel)this;
                else if (this is TWShortAnswerQuestionModel)
                    this.myParent.questions.shortanswer = (TWShortAnswerQuestionModel)this;
                else if (this is TWNumericResponseQuestionModel)
                    this.myParent.questions.numeric = (TWNumericResponseQuestionModel)this;
                else if (this is TWHotSpotQuestionModel)
                    this.myParent.questions.hotspot = (TWHotSpotQuestionModel)this;

            }

            serializer.Serialize(s, this.myParent);
            return Encoding.UTF8.GetString(s.ToArray());
        }

        public static string ShowGuid(System.Guid guid)
        {
            // Gives 32 uppercase hex digits with no hyphens; for example,
            // 0f8fad5b-d9cb-469f-a165-70867728950e becomes 0F8FAD5BD9CB469FA16570867728950E.
            return guid.ToString().Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Maps a display question to a content-type name. Any type not named in a case falls to
        /// the default branch, where the cast to TWMultipleChoiceQuestion throws
        /// InvalidCastException for anything else.
        /// </summary>
        public static string toContentQuestionType(TWBaseQuestion displayQuestion)
        {
            switch(displayQuestion.QuestionType)
            {
                case TWQuestionType.HotSpot: return "HOT_SPOT";
                case TWQuestionType.ShortAnswer:
                    if (((TWShortAnswerQuestion)displayQuestion).IsWordcloud)
                        return "WORD_CLOUD";
                    else
                    return "SHORT_ANSWER";
                case TWQuestionType.NumericResponse: return "NUMERIC";
                default: //Multiple Choice, True/False, Multiple Select
                    TWMultipleChoiceQuestion multipleChoice = (TWMultipleChoiceQuestion)displayQuestion;
                    // A response limit above 1 means MULTIPLE_SELECT before the true/false test
                    // runs. TRUE_FALSE needs exactly two answers whose text parses as true and
                    // then false, ignoring case. Answers "False","True" give MULTIPLE_CHOICE.
                    if (multipleChoice.ResponseLimit > 1)
                        return "MULTIPLE_SELECT";
                    else if (multipleChoice.answers.Count == 2 && bool.TryParse(multipleChoice.answers[0].answertext, out bool trueChoice1) && trueChoice1 && bool.TryParse(multipleChoice.answers[1].answertext, out bool trueChoice2) && !trueChoice2)
                        return "TRUE_FALSE";
                    else
                        return "MULTIPLE_CHOICE";
            }
        }

        public class questionlist
        {
            public TPQuestions questions;
            /// <summary>
            /// Keeps unknown top-level elements of the envelope so a reused myParent writes them
            /// back on save.
            /// </summary>
            [XmlAnyElement]
            public XmlElement[] unknownElements;
        }

        public class TPQuestions
        {
            public TWMultipleChoiceQuestionModel multichoice;
            public TWShortAnswerQuestionModel shortanswer;
            public TWNumericResponseQuestionModel numeric;
            public TWMultipleChoiceQuestionModel priorityranking;
            public TWHotSpotQuestionModel hotspot;

            [XmlAnyElement]
            public List<XmlElement> unknownElements;
        }

        /// <summary>
        /// XmlEnum makes each value appear in the XML as its number text, "-1", "0" or "1", rather
        /// than its name.
        /// </summary>
        public enum TTValueType
        {
            [XmlEnum("-1")]
            Incorrect = -1,
            [XmlEnum("0")]
            NoValue,
            [XmlEnum("1")]
            Correct,
        }
    }
}

/*
 * Describes a multiple-choice question for XmlSerializer. Options are kept as strings, and answers
 * sit in a TPAnswer list inside an <answers> block. Every new answer gets its own GUID, written in
 * ShowGuid form. BulletStyle gives a typed view of the bulletstyle string and is kept out of the
 * XML.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using ValvoTia.Utilities;

namespace ValvoTia.ZenriVex.Models
{
    public class TWMultipleChoiceQuestionModel : TWQuestionModel
    {
        public TPAnswerBlock answers = new TPAnswerBlock();
        public int responselimit;
        public string allowduplicates = "False";
        public string bulletstyle = "2";
        public string allornothingscoring = "False";
        public string truefalse = "False";
        public string demographic = "False";
        public string requireAllCorrect = "False";
        public string team;
        public string showadvancedscoring = "False";
        /// <summary>
        /// Because of XmlIgnore, only the bulletstyle string reaches the XML; reads and writes here
        /// convert to and from it.
        /// </summary>
        [XmlIgnore]
        public TWBulletStyle BulletStyle 
        {
            get
            {
                return bulletstyle.ToTWBulletStyle();
            }
            set
            {
                bulletstyle = value.ToBulletStyleString();
            }
        }

        public class TPAnswerBlock
        {
            [XmlElement]
            public List<TPAnswer> answer { get; set; }
            public TPAnswerBlock()
            {
                answer = new List<TPAnswer>();
            }
        }

        public class TPAnswer
        {
            /// <summary>
            /// Each new answer gets a fresh GUID. When an answer is deserialized, a stored
            /// &lt;guid&gt; element replaces it.
            /// </summary>
            public string guid = TWQuestionModel.ShowGuid(System.Guid.NewGuid());
            public string answertext;
            public TTValueType valuetype = TTValueType.Incorrect;
            public double points;

            /// <summary>
            /// Child elements the serializer does not recognise are kept here, so they are written
            /// back when the question is saved.
            /// </summary>
            [XmlAnyElement]
            public List<XmlElement> unknownElements;

            public TPAnswer() { }

            public TPAnswer(string text)
            {
                // text must not be null, since Trim is called on it; leading and trailing spaces
                // are dropped.
                answertext = text.Trim();
            }
        }
    }
}

/*
 * One participant's answer to a question, holding the answer strings, correctness and score. It
 * raises PropertyChanged on every assignment, even when the value is unchanged. The question
 * formats its short display text, and a response with no answers counts as empty.
 */
using System;
using ValvoTia.Session;
using ValvoTia.ZenriVex;
using ValvoTia.Utilities;

namespace ValvoTia.Session
{
    public class Response : System.ComponentModel.INotifyPropertyChanged
    {
        private string[] _response;
        private Nullable<bool> _isCorrect;
        private double _score;

        public System.DateTime timeStamp;
        private TWBaseQuestion question;
        private SessionParticipant participant;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; an empty name means all properties changed.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public String[] response
        {
            get { return _response; }
            set
            {
                _response = value;
                NotifyPropertyChanged("response");
            }
        }

        public Nullable<bool> isCorrect
        {
            get { return _isCorrect; }
            set
            {
                _isCorrect = value;
                NotifyPropertyChanged("isCorrect");
            }
        }

        public double score
        {
            get { return _score; }
            set
            {
                _score = value;
                NotifyPropertyChanged("score");
            }
        }

        /// <summary>
        /// Formatting is left to the question, so each question type decides how the answer is
        /// shown.
        /// </summary>
        public String ShortResponseString
        {
            get { return question.shortResponseString(this); }
        }

        public TWBaseQuestion Question
        {
            get { return question; }
        }

        public SessionParticipant Participant
        {
            get { return participant; }
        }

        /// <summary>
        /// True only when the answer array is non-null and has at least one entry.
        /// </summary>
        public virtual bool hasResponse
        {
            get { return this._response != null && this._response.Length > 0; }
        }

        /// <summary>
        /// Creates an empty response; response stays null and timeStamp keeps its default value.
        /// </summary>
        public Response(TWBaseQuestion question, SessionParticipant participant)
        {
            this.question = question;
            this.participant = participant;
        }

        /// <summary>
        /// Goes through the response setter, so PropertyChanged fires, and stamps the local time of
        /// creation.
        /// </summary>
        public Response(TWBaseQuestion question, SessionParticipant participant, string[] response)
        {
            this.question = question;
            this.participant = participant;
            this.response = response;
            this.timeStamp = DateTime.Now;
        }
    }
}

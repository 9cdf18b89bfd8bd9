/*
 * Holds one participant's point answer to a question as a Response. Setting pointResponse raises a
 * change notice, and hasResponse turns true once a point is present.
 */
using DojoPolling.Models.Questions;
using System;
using ValvoTia.ZenriVex;

namespace ValvoTia.Session
{
    class PointResponse : Response
    {
        public PointModel _pointResponse;

        public PointModel pointResponse
        {
            get
            {
                return _pointResponse;
            }
            set
            {
                _pointResponse = value;
                // The notice is raised under the name "response", not "pointResponse", so
                // listeners must watch "response".
                NotifyPropertyChanged("response");
            }
        }

        public override bool hasResponse
        {
            get
            {
                return (pointResponse != null);
            }
        }

        /// <summary>
        /// Leaves pointResponse null, so hasResponse is false and no time stamp is set here.
        /// </summary>
        public PointResponse(TWBaseQuestion question, SessionParticipant participant) : base(question, participant)
        {
            
        }

        public PointResponse(TWBaseQuestion question, SessionParticipant participant, PointModel data) : base(question, participant)
        {
            pointResponse = data;
            timeStamp = DateTime.Now;
        }
    }
}

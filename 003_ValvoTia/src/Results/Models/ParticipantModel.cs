/*
 * Holds one participant's identity and running score as public fields. The score grows by the
 * change between successive point reports, and the display name falls back from names to the
 * device id.
 */
using System.Collections.Generic;

namespace ValvoTia.Results.Models
{
    class ParticipantModel
    {
        public string id;
        public string firstName;
        public string lastName;
        public string email;
        public string responseWareId;
        public List<string> responseCards;
        public double score;
        public double lastScore;

        public ParticipantModel() { }

        public ParticipantModel(string device, string first, string last, string email)
        {
            responseWareId = device;
            firstName = first;
            lastName = last;
            this.email = email;
        }
        
        /// <summary>
        /// Adds only the difference from the previous report, so reporting 3 then 5 leaves score at
        /// 5, not 8. lastScore keeps the latest report for the next call.
        /// </summary>
        public void AddScore(double points)
        {
            score += points - lastScore;
            lastScore = points;
        }

        /// <summary>
        /// With both names set, it passes lastName as {0} and firstName as {1} to
        /// Translations.NameDisplay. Otherwise it uses whichever name exists, then responseWareId,
        /// which can itself be null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string displayName = string.Empty;
                if (!string.IsNullOrEmpty(lastName))
                {
                    if (!string.IsNullOrEmpty(firstName))
                    {
                        displayName = string.Format(Translations.NameDisplay, lastName, firstName);
                    }
                    else
                    {
                        displayName = lastName;
                    }
                }
                else if (!string.IsNullOrEmpty(firstName))
                {
                    displayName = firstName;
                }
                else
                {
                    displayName = responseWareId;
                }
                return displayName;
            }
        }
    }
}

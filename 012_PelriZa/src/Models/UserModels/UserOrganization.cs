/*
 * The user's organization: its market type, subscription, a dashboard settings block and one
 * on/off flag per feature. Each flag is a plain bool, so a feature the JSON leaves out reads as
 * disabled.
 */
using PelriZa.Enums;

namespace PelriZa.Models.UserModels
{
    public class UserOrganization
    {
        public string id;
        public string name;
        public MarketType marketType;
        /// <summary>
        /// Nested subscription record; it stays null if the JSON has no userSubscription key.
        /// </summary>
        public UserSubscription userSubscription;
        public bool organizationVespaLicenseValid;
        public bool learnerBasedSubscription;
        public bool joinVespaSessionEnabled;
        public bool virtualClassroomEnabled;
        public bool knowblyEnabled;
        public bool wordCloudEnabled;
        public bool scoreboardEnabled;
        public bool whiteboardEnabled;
        public bool anonymousResponseEnabled;
        public bool attendanceEnabled;
        public bool resultsGridEnabled;
        public bool assignmentsEnabled;
        public bool contentManagerEnabled;
        public bool mathmlEnabled;
        public bool powerPointImportEnabled;
        public bool audioImportnabled;
        public bool integrationsEnabled;
        public bool resultScoresEnabled;
        public bool lmsIntegrationsEnabled;
        public ApplicationDashboardSettings applicationDashboardSettings;
    }
}

/*
 * Three feature flags carried on the User model and read from its JSON.
 */
namespace PelriZa.Models.UserModels
{
    public class SubscriptionFeatures
    {
        public bool byParticipantReportEnabled;
        public bool participantReviewSettingsEnabled;
        public bool powerpointImportEnabled;
    }
}

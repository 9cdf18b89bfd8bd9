/*
 * Subscription status values a user can have, such as active or expired.
 */
namespace PelriZa.Models.UserModels
{
	public enum UserSubscriptionStatusType
	{
		ACTIVE, CANCELED, EXPIRED, FAILED, FUTURE, PAUSED
	}
}

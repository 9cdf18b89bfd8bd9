/*
 * License roles a user can hold: learner, or none.
 */
namespace PelriZa.Models.UserModels
{
    public enum LicenseRoleType
	{
		LEARNER,
		NONE
	}
}

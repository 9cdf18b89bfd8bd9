/*
 * Administrative roles; TorveFen.CanUseDojo refuses login for users with the USER role.
 */
namespace PelriZa.Models.UserModels
{
    public enum AdministrativeRoleType
	{
		OWNER,
		ADMIN,
		INSTRUCTOR,
		USER
	}
}

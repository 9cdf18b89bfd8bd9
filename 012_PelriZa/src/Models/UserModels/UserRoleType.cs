/*
 * User roles; TorveFen.RoleName shows instructor or student text for these.
 */
namespace PelriZa.Models.UserModels
{
    public enum UserRoleType
	{
		INSTRUCTOR,
		PARTICIPANT
	}
}

/*
 * A participant's role in the course, with NONE as the default value.
 */
namespace DojoPolling.Enums
{
	public enum CourseRole
	{
		NONE,
		INSTRUCTOR,
		LEARNER
	}
}

/*
 * Outcomes of joining a session, with fixed explicit numeric values 0 to 4.
 */
namespace DojoPolling.Enums
{
	public enum JoinResult
	{
        SUCCESS = 0,
        NOT_PRESENTER = 1,
        VIRTUAL_CLASSROOM = 2,
        FAILURE = 3,
        SESSION_NOT_FOUND = 4
	};
}

/*
 * Lifecycle states of a session; NONE is 0 and the rest count up in declaration order.
 */
namespace DojoPolling.Enums
{
	public enum SessionState
    {
        NONE = 0,
        CLOSED,
        CLOSING,
        WAITING,
        POLLING_CLOSED,
        PRESENTATION_POLLING,
        REVIEW,
        SELF_PACED_PREP,
        SELF_PACED_POLLING,
        SELF_PACED_FINISHED
	};
}

/*
 * Three states a class can be in: ready, in progress, closed.
 */
namespace PelriZa.Enums
{
	public enum ClassState
	{
		READY,
		IN_PROGRESS,
		CLOSED
	}
}

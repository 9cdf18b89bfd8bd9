/*
 * Web-conference integration kinds, with NONE meaning no conference is selected.
 */
namespace PelriZa.Enums
{
    public enum WebConferenceType
	{
		NONE,
		BONGO,
		GO_TO_MEETING
	}
}

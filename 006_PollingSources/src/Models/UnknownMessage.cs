/*
 * Fallback DojoMessage for unrecognised type values, so the rest of the parsing can go on.
 */
namespace PollingSources.Models
{
    public class UnknownMessage : DojoMessage
    {
        public UnknownMessage()
        { }
    }
}

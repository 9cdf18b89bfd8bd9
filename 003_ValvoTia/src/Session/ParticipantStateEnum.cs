/*
 * Two connection states; only a disconnected participant gets a status glyph.
 */
namespace ValvoTia.Session
{
    public enum ParticipantStateEnum
    {
        CONNECTED,
        DISCONNECTED
    }
}

/*
 * Request body with a type, summary and description, all set once through the constructor; the
 * type is stored as requestType.
 */
namespace PelriZa.Models
{
    class TicketRequest
    {
        public string requestType;
        public string summary;
        public string description;

        public TicketRequest(string type, string summary, string description)
        {
            this.requestType = type;
            this.summary = summary;
            this.description = description;
        }
    }
}

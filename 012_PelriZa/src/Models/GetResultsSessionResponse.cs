/*
 * Holds only the polling session id from a results response.
 */
namespace PelriZa.Models
{
    class GetResultsSessionResponse
    {
        public string pollingSessionId;
    }
}


/*
 * Holds the RequestData templates that Servers.ResultsServer uses for session results, each with a
 * path, an HTTP verb and a version string. The {0} slot takes the session id and {1} the question
 * id. The four edit paths differ only in their question-type segment.
 */
namespace PelriZa.MethodUris
{
    public static class ResultsServer
    {
        public static RequestData setApplicationId = new RequestData("/results/sessions/{0}/application", "POST", "20");
        public static RequestData editMultipleChoice = new RequestData("/results/sessions/{0}/questions/multipleChoice/{1}", "PUT", "16");
        public static RequestData editNumericResponse = new RequestData("/results/sessions/{0}/questions/numeric/{1}", "PUT", "16");
        public static RequestData editShortAnswer = new RequestData("/results/sessions/{0}/questions/shortAnswer/{1}", "PUT", "16");
        public static RequestData editHotSpot = new RequestData("/results/sessions/{0}/questions/hotspot/{1}", "PUT", "16");
        public static RequestData getSessionQuestions = new RequestData("/results/sessions/{0}/reports/responses", "GET", "10");
        public static RequestData getSessionQuestion = new RequestData("/results/sessions/{0}/questions?questionId={1}", "GET", "17");

    }
}

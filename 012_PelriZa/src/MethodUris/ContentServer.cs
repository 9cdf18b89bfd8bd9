
/*
 * Holds one RequestData for the file upload path, sent as POST with version "01".
 */
namespace PelriZa.MethodUris
{
    public static class ContentServer
    {
        public static RequestData uploadApi = new RequestData("/content/files/upload", "POST", "01");
    }
}


/*
 * Holds one RequestData: the path /authenticateApi/request, sent as POST with version "01".
 */
namespace PelriZa.MethodUris
{
    public static class AccountServer
    {
        public static RequestData requestApi = new RequestData("/authenticateApi/request", "POST", "01");
    }
}


/*
 * Holds the GET /account-api/users RequestData that UserServer.GetAuthenticateUser sends.
 */
namespace PelriZa.MethodUris
{
    public static class UserServer
    {
        public static RequestData getAuthenticatedUser = new RequestData("/account-api/users", "GET", "18");
    }
}

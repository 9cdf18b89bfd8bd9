// Stand-in for the account service's device sign-in (not the real sign-in service): GET authenticate/device signs
// in a user the server knows, without a form, by setting the account cookies (access token A_T, id token I_T,
// refresh token R_T) and sending the browser on to authenticate/success; an unknown user gets 403.
// The user is the userId query parameter, else the one user given on the server's command line.
using System.Linq;

namespace CloudServer
{
	public partial class CloudServer
	{
		partial void RegisterSignIn()
		{
			Map("GET", "/account/authenticate/device", SignInDevice);
			// The sign-in program appends "/authenticate/device" to the account URL, which ends in '/'.
			Map("GET", "/account//authenticate/device", SignInDevice);
			Map("GET", "/account/authenticate/success", request => Response.Html("<html><body>Signed in.</body></html>"));
		}

		Response SignInDevice(Request request)
		{
			string userId = request.Query["userId"] ?? (KnownUsers.Count == 1 ? KnownUsers.First() : null);
			if (userId == null || !KnownUsers.Contains(userId))
				return Response.Html("<html><body>Unknown user.</body></html>", 403);
			return Response.Redirect("/account/authenticate/success")
				.SetCookie("A_T", "at-" + userId)
				.SetCookie("I_T", "it-" + userId)
				.SetCookie("R_T", "rt-" + userId);
		}
	}
}

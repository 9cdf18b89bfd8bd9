/*
 * Shape of the login JSON that TorveFen.Authenticate deserializes: a result string, an optional
 * error reason, and cookies each holding a name, value and domain.
 */
using System.Collections.Generic;

namespace PelriZa.Account
{
	internal class LoginResult
	{
		public string result;
		public string errorReason;
		public List<LoginCookie> cookies;
	}

	internal class LoginCookie
	{
		public string name;
		public string value;
		public string domain;

		public LoginCookie(string name, string value, string domain)
		{
			this.name = name;
			this.value = value;
			this.domain = domain;
		}
	}
}

/*
 * Shape of the JSON that LoginForm writes on closing. result is success, error or cancel, and
 * cookies stays null unless the sign-in finds matching cookies.
 */
using System.Collections.Generic;

namespace EllaRia
{
    class LoginResult
    {
        public string result;
        public string errorReason;
        public List<LoginCookie> cookies;
    }

    class LoginCookie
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

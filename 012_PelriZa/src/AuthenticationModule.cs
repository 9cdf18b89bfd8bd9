using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using NLog;
using NLog.Fluent;
using PelriZa.Account;

namespace PelriZa
{
	
	/// <summary>
	/// Static holder for the signed-in account. MyAccount is null until AffirmCredentials succeeds
	/// and again after Logout.
	/// </summary>
	public static class AuthenticationModule
	{
		public static TorveFen MyAccount => myAccount;
		private static TorveFen myAccount = null;

		public static BaseAvatar MyAvatar => myAccount;
		public static string FailureMessage { get; set; }
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public static bool AffirmCredentials(string loginData)
		{
			logger.Info("Affirming Credentails");
			string failureMessage;
			// FailureMessage is written only on failure, so a later success leaves the earlier
			// message in place.
			bool loggedIn = TorveFen.Authenticate(loginData, true, out failureMessage);

			if (loggedIn)
			{
				myAccount = new TorveFen();
				myAccount.StartLoadAvatar();
			}
			else
			{
				FailureMessage = failureMessage;
			}

			return loggedIn;
		}

		public static void DoLogin(string userId, ref string credentials)
		{
			// Blocks until the login helper prints a line or exits. If it exits without output or
			// cannot start, credentials stay empty.
			credentials = runCommand("EllaRia.exe", TorveFen.AccountServer, userId);
		}

		private static string runCommand(string executable, string accountServerUrl, string userId)
		{
			logger?.Trace("Launching Login form");
			String result = String.Empty;

			try
			{
				Process process = new Process();
				process.StartInfo.FileName = String.Concat(AppDomain.CurrentDomain.BaseDirectory, executable);
				process.StartInfo.Arguments = String.Concat(quoteArgument(accountServerUrl), " ", quoteArgument(userId));
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;

				process.Start();

				logger?.Trace("Entering login loop");
				// Stops at the first non-empty line, also when the program has already exited. A null
				// from ReadLine at the end of output also ends the loop, so the result can be null.
				while (result == String.Empty)
				{
					result = process.StandardOutput.ReadLine();
				}
				logger?.Trace("Exiting login loop");

				if (!process.HasExited)
				{
					const int WAITTIME = 1000;
					// waiting one second after reading the output to close the LoginForm, to allow for the HTTP response to be sent.
					if (!process.WaitForExit(WAITTIME))
					{
						process.Kill();
						logger?.Trace("Forced to kill login form");
					}
				}
			}
			catch (Exception eX)
			{
				logger?.Error(eX, "Exception during runCommand");
			}

			return result;
		}

		/// <summary>
		/// Quotes only values containing a space, tab or double quote. Backslashes before a quote
		/// are doubled and the quote is escaped. Trailing backslashes are doubled so they cannot
		/// escape the closing quote. For example, a"b becomes "a\"b".
		/// </summary>
		private static string quoteArgument(string value)
		{
			if (String.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
			{
				return value;
			}
			string escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
			escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
			return "\"" + escaped + "\"";
		}

		public static bool Logout()
		{
			myAccount = null;
			return true;
		}
	}
}

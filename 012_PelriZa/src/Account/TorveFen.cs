/*
 * Exposes the signed-in account and the service URLs for the selected region, each URL worked out
 * from RegionsServer.SelectedRegion on every read. Authenticate takes the login JSON and copies
 * its cookies into a shared static list. It then gives the A_T and I_T cookies and the gateway URL
 * to a web client, initializes UserServer with that client, and accepts the login only if the
 * fetched user may use Dojo. The account properties read fields of UserServer.User on each access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NLog;
using PelriZa.Servers;
using PelriZa.Models.UserModels;


namespace PelriZa.Account
{

	[ExcludeFromCodeCoverage]
	public class TorveFen : BaseAvatar, IAccount
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private const string LORVONIA_ACCOUNT = "LORVONIA_ACCOUNT";
		private const string INSTRUCTOR_LICENSE = "INSTRUCTOR";
		/// <summary>
		/// Shared by every caller: LoginCookies returns this same list, Authenticate clears and
		/// refills it, and AuthCookie and IdentCookie search it.
		/// </summary>
		private static List<System.Net.Cookie> cookies = new List<System.Net.Cookie>();
		private static TorveFen instance = new TorveFen();
		/// <summary>
		/// Raw login JSON, set only after Authenticate succeeds; a failed attempt leaves the
		/// previous value in place.
		/// </summary>
		public static string LoginData;
		/// <summary>
		/// Gateway url for the subscribers selected datacenter.
		/// </summary>
		public static string GatewayServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl("GLOBAL_JALRATIX");
			}
		}
        /// <summary>
        /// Account url for selected data center.
        /// </summary>
        public static string AccountServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl(LORVONIA_ACCOUNT);
			}
		}
		/// <summary>
		/// Gateway url for Analytics
		/// </summary>
		public static string AnalyticsServer
		{
			get
			{
				// With no region selected, the null from ?. concatenates as empty, so the result
				// is just "/analytics"; ContentServer behaves the same way with "/content".
				return RegionsServer.SelectedRegion?.GetUrl("GLOBAL_JALRATIX") + "/analytics";
			}
		}
		/// <summary>		
		/// Polling Server url for selected data center.
		/// </summary>
		public static string PollingServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl("POLLING_SERVER");
			}
		}
		/// <summary>
		/// ResponseWare Polling server for backwards compatability  
		/// </summary>
		public static string OldPollingServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl("RESPONSEWARE");
			}
		}
		/// <summary>
		/// Polling Session Server for content (storing quiuzzes)
		/// </summary>
		public static string ContentServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl("GLOBAL_JALRATIX") + "/content";
			}
		}
		/// <summary>
		/// Instructor url for selected data center.  
		/// </summary>
		public static string InstructorServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl("POLLING");
			}
		}
		/// <summary>
		/// Replace is case-sensitive and changes every occurrence, so a URL containing "instructor"
		/// twice gets both turned into "instructor-quadato"; with no region the whole ?. chain
		/// yields null.
		/// </summary>
		public static string DojoInstructorServer => RegionsServer.SelectedRegion?.GetUrl("POLLING").Replace("instructor", "instructor-quadato");
		/// <summary>
		/// Remote Polling server for selected data center.
		/// </summary>
		public static string RemotePollServer
		{
			get
			{
				return RegionsServer.SelectedRegion?.GetUrl("POLLING_SERVER");
			}
		}

		public static string PollingDomain
		{
			get
			{
				if (RegionsServer.SelectedRegion != null)
				{
					// The region id is lowercased, so matching ignores case; an unlisted id and a
					// missing region both give pollsite.example.
					switch (RegionsServer.SelectedRegion.id.ToLower())
					{
						case "region-sg.example":
							return "pollsite-au.example";
						case "region-eu.example":
							return "pollsite-eu.example";
						case "test.region.example":
							return "test.pollsite.example";
						case "uat.region.example":
							return "uat.pollsite.example";
						case "region-au.example":
							return "region-au.example";
						default:
							return "pollsite.example";
					}
				}
				return "pollsite.example";
			}
		}

		public static bool IsProduction
		{
			get
			{
				if (RegionsServer.SelectedRegion != null)
				{
					// Only a selected region whose lowercased id starts with "test." or "uat."
					// counts as non-production: "UAT.Region.Example" gives false, any other id
					// gives true, and no region gives false.
					var id = RegionsServer.SelectedRegion.id.ToLower();
					if (id.StartsWith("test.") || id.StartsWith("uat."))
					{
						return false;
					}
					return true;
				}

				return false;
			}
		}
		
		public static string ShortCutServer
		{
			get
			{
				if (RegionsServer.SelectedRegion != null)
				{
					// Same case-insensitive region matching as PollingDomain, with the US
					// short-link host as the fallback.
					switch (RegionsServer.SelectedRegion.id.ToLower())
					{
						case "region-sg.example":
							return "https://sg.shortlink.example";
						case "region-eu.example":
							return "https://eu.shortlink.example";
						case "test.region.example":
							return "https://test.shortlink.example";
						case "uat.region.example":
							return "https://alt-uat.shortlink.example";
						case "region-au.example":
							return "https://au.shortlink.example";
						default:
							return "https://us.shortlink.example";
					}
				}
				return "https://us.shortlink.example";
			}
		}
		public static TorveFen Instance { get { return instance; } }
		public static List<System.Net.Cookie> LoginCookies { get { return cookies; } }


		public static System.Net.Cookie AuthCookie
		{
			get
			{
				// Returns the first cookie in list order whose name starts with A_T, or null when
				// none matches.
				foreach (var cookie in cookies)
				{
					if (cookie.Name.StartsWith("A_T"))
					{
						return cookie;
					}
				}
				return null;
			}
		}
		public static System.Net.Cookie IdentCookie
		{
			get
			{
				// Same search as AuthCookie, for the I_T prefix.
				foreach (var cookie in cookies)
				{
					if (cookie.Name.StartsWith("I_T"))
					{
						return cookie;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Checks run in order. A missing organization or the USER administrative role refuses
		/// access even when showDojo is set. Otherwise the user's own showDojo, or the
		/// organization's dashboard setting, grants it; a missing settings object counts as false
		/// through ?. and == true.
		/// </summary>
		private static bool CanUseDojo(User user)
		{
			if (user.organization == null)
			{
				return false;
			}
			if (user.administrativeRole == AdministrativeRoleType.USER)
			{
				return false;
			}
			if (user.showDojo)
			{
				return true;
			}
			if (user.organization?.applicationDashboardSettings?.showDojo == true)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Outcomes: unparsable or null JSON, and success without cookies, give the generic failure
		/// message; "error" reports the reason when one is present. "cancel", any other result, and
		/// success with fewer than three cookies all return false with failureMessage left null.
		/// Only success with at least three cookies goes on to the user server.
		/// </summary>
		public static bool Authenticate(string loginData, bool fromRememberMe, out string failureMessage)
		{
			bool result = false;
			failureMessage = null;
			LoginResult authentication = null;
			try
			{
				// Any deserialization exception is swallowed, leaving authentication null so the
				// blank-credentials branch handles it.
				authentication = JsonConvert.DeserializeObject<LoginResult>(loginData);

				logger.Info("Deserialized credentials");
			}
			catch { }
	
			if (authentication == null)
			{
				logger.Info("Credentails are blank");
				failureMessage = Translations.LoginFailureMessage;
				result = false;
			}
			else if (authentication.result == "cancel")
			{
				logger.Warn("Credentails are 'cancel'");
				result = false;
			}
			else if (authentication.result == "error")
			{
				logger.Error("Credentails are 'error'");
				if (authentication.errorReason != null)
				{
					failureMessage = $"Login failure caused by '{authentication.errorReason}'";
				}
				else
				{
					failureMessage = Translations.LoginFailureMessage;
				}
				result = false;
			}
			else if (authentication.result == "success" && authentication.cookies == null)
			{
				logger.Error("Credentails have no cookies");
				failureMessage = Translations.LoginFailureMessage;
				result = false;
			}
			else if (authentication.result == "success" && authentication.cookies.Count >= 3)
			{
				// Clearing first keeps cookies from an earlier login out of the A_T and I_T
				// lookups; only name and value are copied, and the domain is dropped.
				cookies.Clear();
				foreach (var item in authentication.cookies)
				{
					cookies.Add(new System.Net.Cookie(item.name, item.value));
				}
				var webApi = JalraTix.CleanInstance;
				// The client gets both cookies and the gateway URL before UserServer.Initialize
				// receives it.
				webApi.SetAuthentication(TorveFen.AuthCookie, TorveFen.IdentCookie, TorveFen.GatewayServer);

				UserServer.Initialize(TorveFen.GatewayServer, webApi);

				try
				{
					result = UserServer.Instance.GetAuthenticateUser();
					// A user the server returned but CanUseDojo refuses becomes a failure with its
					// own message, and the client's authentication is cleared.
					if (result && !CanUseDojo(UserServer.User))
					{
						result = false;
						failureMessage = Translations.LoginNotDojoMessage;
						webApi.ClearAuthentication();
					}
				}
				catch (Exception ex)
				{
					// Exceptions from the user lookup turn into a false result; a remember-me
					// attempt logs them only as a warning.
					if (fromRememberMe)
					{
						logger.Warn(ex, "Exception occurred while authenticating user");
					}
					else
					{
						logger.Error(ex, "Exception occurred while authenticating user");
					}
					result = false;
				}

				if (result)
				{
					TorveFen.LoginData = loginData;
				}
			}

			return result;
		}


		public string Email
		{
			get
			{
				return UserServer.User.email;
			}
		}
		public string FirstName
		{
			get
			{
				return UserServer.User.firstName;
			}
		}
		public string LastName
		{
			get
			{
				return UserServer.User.lastName;
			}
		}
		public string DefaultCourseId
		{
			get
			{
				return UserServer.User.defaultcourseid;
			}
		}
		/// <summary>
		/// Returns the current time on every read rather than a stored value.
		/// </summary>
		public DateTime LicenseExpiration
		{
			get
			{
				return DateTime.Now;
			}
		}
		public string OrganizationId
		{
			get
			{
				// Reads organization directly; a login accepted by Authenticate has passed
				// CanUseDojo, which refuses a null organization.
				return UserServer.User.organization.id;
			}
		}
		public string OrganizationName
		{
			get
			{
				return UserServer.User.organization.name;
			}
		}
		public string MarketType
		{
			get
			{
				string marketTypeName;
				// Values outside the five listed cases fall back to the unknown-role text.
				switch (UserServer.User.marketType)
				{
					case Models.UserModels.MarketType.CORPORATE:
						marketTypeName = Translations.Corporate;
						break;
					case Models.UserModels.MarketType.GOVERNMENT:
						marketTypeName = Translations.Government;
						break;
					case Models.UserModels.MarketType.HIGHER_EDUCATION:
						marketTypeName = Translations.HigherEducation;
						break;
					case Models.UserModels.MarketType.K12:
						marketTypeName = Translations.K12;
						break;
					case Models.UserModels.MarketType.EVENT:
						marketTypeName = Translations.Events;
						break;
					default:
						marketTypeName = Translations.UnknownRole;
						break;
				}
				return marketTypeName;
			}
		}
		public string RoleName
		{
			get
			{
				string role;
				switch (UserServer.User.role)
				{
					case Models.UserModels.UserRoleType.INSTRUCTOR:
						role = Translations.InstructorRole;
						break;
					case Models.UserModels.UserRoleType.PARTICIPANT:
						role = Translations.StudentRole;
						break;
					default:
						role = Translations.UnknownRole;
						break;
				}
				return role;
			}
		}
		public string SeatCount
		{
			get
			{
				return Translations.Unlimited;
			}
		}
		public string LorvoniaId
		{
			get
			{
				return UserServer.User.id;
			}
		}
		public void StartLoadAvatar()
		{
			// Passes the user's email to the base avatar loader.
			base.startLoadAvatar(UserServer.User.email);
		}
	}
}

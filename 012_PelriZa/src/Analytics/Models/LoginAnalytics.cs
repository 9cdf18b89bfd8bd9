/*
 * One sign-in record for the user_sign_in table, with a fresh GUID id, start and end times taken
 * at construction, and the software id passed in.
 */
using System;
using Newtonsoft.Json;

namespace PelriZa.Analytics.Models
{
	public class LoginAnalytics
	{
		public const string TABLE_NAME = "user_sign_in";
		public string user_sign_in_id = Guid.NewGuid().ToString();
		public string user_id;
		public string software_id;
		public DateTime start_time = DateTime.Now;
		public DateTime end_time = DateTime.Now;
		public bool was_remembered;
		public bool default_course_set;

		public LoginAnalytics(string softwareId)
		{
			this.software_id = softwareId;
		}

	}
}

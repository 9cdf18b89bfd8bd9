/*
 * Base for analytics payloads: BuildData groups each non-empty record list into an AnalyticData
 * entry tagged with its table name; logins feed it under user_sign_in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Newtonsoft.Json;

namespace PelriZa.Analytics.Models
{
    public abstract class AnalyticsModel
    {
		public virtual List<AnalyticData> BuildData
		{
			get
			{
				var ad = new List<AnalyticData>();


				// An empty logins list adds no entry, so BuildData can return an empty list.
				if (logins.Count > 0)
				{
					ad.Add(new AnalyticData(LoginAnalytics.TABLE_NAME, logins));
				}

				return ad;
			}
		}

		#region    models

	
		public List<LoginAnalytics> logins = new List<LoginAnalytics>();


	

		public class AnalyticData
		{

			public string table_name;
			public List<object> records = new List<object>();

			public AnalyticData(string name, IEnumerable<object> data)
			{
				this.table_name = name;
				foreach (var item in data)
				{
					records.Add(item);
				}
			}

			/// <summary>
			/// Wraps a single object as the only record for the table.
			/// </summary>
			public AnalyticData(string name, Object data)
			{
				this.table_name = name;
				records.Add(data);
			}
		}
		#endregion

    }
}

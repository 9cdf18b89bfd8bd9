// Stand-in for the cloud services: starts the loopback server until standard input closes.
// CloudServer [--port N] [--user ID]... [--update PRODUCT,NAME,MAJOR.MINOR.PATCH]...
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 0;
			List<string> users = new List<string>();
			List<JObject> updates = new List<JObject>();
			for (int i = 0; i + 1 < args.Length; i += 2)
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "--user")
					users.Add(args[i + 1]);
				else if (args[i] == "--update")
					updates.Add(Update(args[i + 1].Split(',')));
			using (CloudServer server = new CloudServer(port, users).Start())
			{
				server.ProductUpdates.AddRange(updates);
				Console.WriteLine(server.BaseUrl);
				while (Console.In.ReadLine() != null) { }
			}
		}

		/// <summary>An update-check entry for product, name and version; it requires no minimum version.</summary>
		static JObject Update(string[] entry)
		{
			Version version = Version.Parse(entry[2]);
			return new JObject
			{
				["product"] = entry[0], ["name"] = entry[1],
				["version"] = new JObject { ["major"] = version.Major, ["minor"] = version.Minor, ["patch"] = version.Build },
				["minimumRequiredVersion"] = new JObject { ["major"] = 0, ["minor"] = 0, ["patch"] = 0 },
			};
		}
	}
}

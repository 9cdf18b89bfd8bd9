// Stand-in for the cloud services: starts the loopback server until standard input closes.
// CloudServer [--port N] [--user ID]...
using System;
using System.Collections.Generic;

namespace CloudServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 0;
			List<string> users = new List<string>();
			for (int i = 0; i + 1 < args.Length; i += 2)
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "--user")
					users.Add(args[i + 1]);
			using (CloudServer server = new CloudServer(port, users).Start())
			{
				Console.WriteLine(server.BaseUrl);
				while (Console.In.ReadLine() != null) { }
			}
		}
	}
}

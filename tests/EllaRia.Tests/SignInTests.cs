using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelriZa;
using PelriZa.Servers;
using Xunit;

// EllaRia.exe runs as its own process against the loopback server, with the CefSharp stand-in for a browser.
public class SignInTests : IDisposable
{
	readonly CloudServer.CloudServer server = new CloudServer.CloudServer(0, new[] { "u1" }).Start();

	public void Dispose() => server.Stop();

	/// <summary>The first line EllaRia.exe prints (null when it exits without one); the process is ended afterwards,
	/// as an error run under Mono stays open after its line (see the README).</summary>
	static string Run(params string[] args)
	{
		ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EllaRia.exe"), string.Join(" ", args))
		{ UseShellExecute = false, RedirectStandardOutput = true };
		using (Process process = Process.Start(start))
		{
			Task<string> line = process.StandardOutput.ReadLineAsync();
			Assert.True(line.Wait(60000), "no line and no exit within 60 s");
			if (!process.WaitForExit(5000))
				process.Kill();
			return line.Result;
		}
	}

	[Fact]
	public void SignInPrintsSuccessWithTheServersCookies()
	{
		JObject result = JObject.Parse(Run(server.AccountUrl, "u1"));

		Assert.Equal("success", (string)result["result"]);
		Assert.Equal(new[] { "A_T=at-u1@127.0.0.1", "I_T=it-u1@127.0.0.1", "R_T=rt-u1@127.0.0.1" },
			result["cookies"].Select(c => c["name"] + "=" + c["value"] + "@" + c["domain"]).OrderBy(c => c));
	}

	[Fact]
	public void UnknownUserPrintsErrorWithReason()
	{
		JObject result = JObject.Parse(Run(server.AccountUrl, "bob"));

		Assert.Equal("error", (string)result["result"]);
		Assert.StartsWith("HttpStatus code 403 when accessing '" + server.AccountUrl, (string)result["errorReason"]);
	}

	[Fact]
	public void NoArgumentExitsWithoutWindowOrLine()
	{
		Assert.Null(Run());
	}

	/// <summary>DoLogin reads its account URL from TorveFen, which cannot load under Mono (its base class is WPF-based),
	/// so this calls what DoLogin calls with the selected region's account URL, as TorveFen.AccountServer gives it.
	/// The test domain's BaseDirectory lacks the trailing '/' that a program's own domain has.</summary>
	[Fact]
	public void DoLoginReturnsTheLineTheProgramPrinted()
	{
		RegionsServer.Initialize(server.RegionsUrl, JalraTix.CleanInstance);
		Assert.True(RegionsServer.Instance.LoadRegions());
		RegionsServer.SelectedRegion = RegionsServer.Instance.GetRegion("local");
		MethodInfo runCommand = typeof(AuthenticationModule).GetMethod("runCommand", BindingFlags.NonPublic | BindingFlags.Static);

		string credentials = (string)runCommand.Invoke(null, new object[] { "/EllaRia.exe", RegionsServer.SelectedRegion.GetUrl("LORVONIA_ACCOUNT"), null });

		JObject result = JObject.Parse(credentials);
		Assert.Equal("success", (string)result["result"]);
		Assert.Contains(result["cookies"], c => (string)c["value"] == "at-u1");
	}
}

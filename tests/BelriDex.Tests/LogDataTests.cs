using System;
using System.IO;
using System.Linq;
using BelriDex.Dialogs;
using BelriDex.Utilities.Logging;
using LanbeRo;
using NLog;
using Xunit;

/// <summary>
/// The debug window's rows: each entry of the log's debug-window target becomes a LogData (the
/// window itself is WPF and can't load here).
/// </summary>
public class LogDataTests
{
	[Fact]
	public void DebugWindowEntryParsesIntoItsColumns()
	{
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "belridex-tests-" + Guid.NewGuid().ToString("N")));
		LogModule.Initialize("log", null, new Version(1, 0), LogLevel.Info);
		LogManager.GetLogger("Dialogs").Error(new InvalidOperationException("a|b"), "Failed");
		LogManager.Flush();

		LogData row = new LogData(DebugWindowTarget.LogQueue.Last());
		Assert.Equal(DateTime.Today, row.time.Date);
		Assert.Equal("Error", row.level);
		Assert.Equal("Dialogs", row.logger);
		Assert.Equal("Failed", row.title);
		// A '|' inside the details stays in them.
		Assert.Contains("InvalidOperationException: a|b", row.details);
	}
}

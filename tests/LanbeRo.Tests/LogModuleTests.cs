/*
 * Checks LogModule's NLog setup: entries reach both the log file and DebugWindowTarget, a level
 * change takes effect, and LogOnRecurrence escalates at its limit. Before each test the
 * constructor points XDG_CONFIG_HOME at a temp folder and initializes LogModule. home is static,
 * so every test in a run shares that one folder.
 */
using System;
using System.IO;
using System.Linq;
using BelriDex.Utilities.Logging;
using LanbeRo;
using NLog;
using Xunit;

public class LogModuleTests
{
	static readonly string home = Path.Combine(Path.GetTempPath(), "lanbero-tests-" + Guid.NewGuid().ToString("N"));
	readonly Logger logger = LogManager.GetLogger("LogModuleTests");

	public LogModuleTests()
	{
		// ApplicationData is under XDG_CONFIG_HOME on this platform, so the log files stay out of the user's folder.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
		// The starting level is Info, so Debug messages are dropped until ChangeLoggingLevel
		// raises it.
		LogModule.Initialize("login", null, new Version(1, 2, 3), LogLevel.Info);
	}

	[Fact]
	public void LogsGoToTheLogFileAndTheDebugWindow()
	{
		string shown = null;
		DebugWindowTarget.NewLogEntry += entry => shown = entry;
		logger.Info("hello file");
		// Flushing makes sure the file write is finished before the file is read.
		LogManager.Flush();

		Assert.Contains("|Info|", shown);
		Assert.Contains(DebugWindowTarget.LogQueue, entry => entry.Contains("hello file"));
		Assert.StartsWith(home, LogModule.GetLogDirectory);
		Assert.Contains("hello file", File.ReadAllText(Path.Combine(LogModule.GetLogDirectory, LogModule.GetLoginFile)));
	}

	[Fact]
	public void LevelChangeTakesEffect()
	{
		// This is logged while the level is still Info, so "hidden" never reaches the queue.
		logger.Debug("hidden");
		LogModule.ChangeLoggingLevel(LogLevel.Debug);
		logger.Debug("shown");

		Assert.Equal(LogLevel.Debug, LogModule.getLogLevel());
		Assert.DoesNotContain(DebugWindowTarget.LogQueue, entry => entry.Contains("hidden"));
		Assert.Contains(DebugWindowTarget.LogQueue, entry => entry.Contains("shown"));
	}

	[Fact]
	public void ReoccurrenceLogsOneErrorAtTheLimit()
	{
		// Four calls against a limit of 3 yield three Warn entries and a single Error saying it
		// occurred at least 3 times.
		for (int i = 0; i < 4; i++)
			LogModule.LogOnRecurrence(logger, LogModule.RecurrenceWatch.SelectionMoveTimer_ObjectNotFound, 3, null, "object not found");

		Assert.Equal(3, DebugWindowTarget.LogQueue.Count(entry => entry.Contains("|Warn|") && entry.Contains("object not found")));
		Assert.Single(DebugWindowTarget.LogQueue, entry => entry.Contains("|Error|") && entry.Contains("occurred at least 3 times"));
	}
}

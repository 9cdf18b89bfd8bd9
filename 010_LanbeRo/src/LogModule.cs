/*
 * Sets up NLog logging for the whole application. Initialize builds one configuration that sends
 * events from every logger at or above a chosen level to three places: a file under the roaming
 * application data folder, the attached debugger, and an in-memory DebugWindowTarget.
 * ChangeLoggingLevel later rewrites the level on all rules and the global threshold, and
 * getLogLevel reads that threshold back. LogOnRecurrence counts how often each watched code
 * occurs, so repeats are logged as warnings until the count reaches a limit. DebugWindowTarget
 * stores each rendered line in a queue and raises a static event so a viewer can show new entries.
 */
using System;
using System.Collections.Generic;
using NLog;
using NLog.Common;
using NLog.Layouts;
using NLog.Targets;
using BelriDex.Utilities.Logging;

namespace LanbeRo
{
    public static class LogModule
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        internal static GenerateLogEntryTags generateLogEntryTags = null;
        internal static Version appVersion;
        public delegate void GenerateLogEntryTags(SortedList<string, string> tags);
        public static string GetLogDirectory
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EchoPoll");
            }
        }

        public static string GetAddinFile
        {
            get
            {
                return "addinlog.txt";
            }
        }

        public static string GetMainFile
        {
            get
            {
                return "log.txt";
            }
        }

        public static string GetLoginFile
        {
            get
            {
                return "login.txt";
            }
        }

        public static void TestLog()
        {
            logger.Error(new Exception("Test Log"));
        }

        /// <summary>
        /// Holds one counter per watched code for the life of the process; nothing here resets it.
        /// </summary>
        private static SortedList<RecurrenceWatch, int> recurrences = new SortedList<RecurrenceWatch, int>();
        public enum RecurrenceWatch
        {
            SelectionMoveTimer_ObjectNotFound
        }
        /// <summary>
        /// The first call adds the code with count 1 and only warns. With a limit of 3, calls one
        /// and two warn, call three logs an Error saying "occurred at least 3 times", and calls
        /// four onward warn again, because only exact equality with the limit triggers the error.
        /// </summary>
        public static void LogOnRecurrence(Logger log, RecurrenceWatch code, int limit, Exception ex, string message)
        {
            if (recurrences.ContainsKey(code))
            {
                recurrences[code]++;
                if (recurrences[code] == limit)
                {
                    log.Error(ex, $"{message} occurred at least {limit} times.");
                }
                else
                {
                    log.Warn(ex, message);
                }
            }
            else
            {
                recurrences.Add(code, 1);
                log.Warn(ex, message);
            }
        }

        public static void Initialize(string name, GenerateLogEntryTags tagGenerator, Version version, LogLevel level)
        {
            generateLogEntryTags = tagGenerator;
            appVersion = version;
            // Makes NLog report configuration problems internally instead of throwing them to the
            // caller.
            LogManager.ThrowConfigExceptions = false;
            // Step 1. Create configuration object 
            var config = new NLog.Config.LoggingConfiguration();

            // Step 2a. Create FileTarget object
            var logfile = new FileTarget();
            config.AddTarget("file", logfile);
            // The path uses the same folder that GetLogDirectory returns, and name picks the file,
            // so different names write to separate files.
            logfile.FileName = "${specialfolder:folder=ApplicationData}/EchoPoll/" + name + ".txt";
            logfile.Layout = @"* ${longdate} ${level} ${threadid} ${logger} ${newline}${message} ${exception:format=toString,Data:maxInnerExceptionLevel=10}";
            // On startup the existing file is moved into the archives folder with date-based
            // numbering, and at most 20 archives are kept.
            logfile.ArchiveOldFileOnStartup = true;
            logfile.ArchiveFileName = "${specialfolder:folder=ApplicationData}/EchoPoll/archives/" + name + ".{#}.txt";
            logfile.ArchiveNumbering = ArchiveNumberingMode.Date;
            logfile.MaxArchiveFiles = 20;

            var rulefile = new NLog.Config.LoggingRule("*", level, logfile);
            config.LoggingRules.Add(rulefile);

            var debugLogger = new DebuggerTarget();
            debugLogger.Layout = @"* ${longdate} ${level} ${threadid} ${logger} ${newline}${message} ${exception:format=toString,Data:maxInnerExceptionLevel=10}";
            var rulereal = new NLog.Config.LoggingRule("*", level, debugLogger);
            config.LoggingRules.Add(rulereal);

            var debugWindow = new DebugWindowTarget();
            debugWindow.Layout = @"${longdate}|${level}|${threadid}|${logger}|${message}|${exception:format=toString,Data:maxInnerExceptionLevel=10}";
            // Step 2. Create targets and add them to the configuration 
            config.AddTarget("debug", debugWindow);
            var ruledebug = new NLog.Config.LoggingRule("*", level, debugWindow);
            
            config.LoggingRules.Add(ruledebug);
            // Step 4. Set this as the default configuration for NLog
            LogManager.Configuration = config;
            // The global threshold is set as well, because an event below it is dropped even when
            // a rule would accept it.
            LogManager.GlobalThreshold = level;
            logger.Info($"Version: {version}");
        }

        public static void ChangeLoggingLevel(LogLevel level)
        {
            // Each rule is enabled for every level from the new level up to Fatal.
            // ReconfigExistingLoggers then applies the change to loggers that already exist, such
            // as the static one above.
            foreach(var rule in LogManager.Configuration.LoggingRules)
            {
                rule.SetLoggingLevels(level, LogLevel.Fatal);
            }
            LogManager.GlobalThreshold = level;
            LogManager.ReconfigExistingLoggers();
            // The message is logged at the new level itself, so it always passes the new
            // threshold.
            logger.Log(level, $"Logging Level Set to {level}");
        }

        public static LogLevel getLogLevel()
        {
            return LogManager.GlobalThreshold;
        }
    }
}

namespace BelriDex.Utilities.Logging
{
    using System;
    using System.Collections.Generic;
    using NLog;
    using NLog.Config;
    using NLog.Targets;

    public class DebugWindowTarget : TargetWithLayout
    {
        public delegate void NewLogEntryDelegate(string newLogEntry);
        public static event NewLogEntryDelegate NewLogEntry;

        /// <summary>
        /// Each constructor call overwrites this field, so LogQueue returns the queue of the most
        /// recently created target, or null if no target has been created yet.
        /// </summary>
        private static DebugWindowTarget _instance;
        private Queue<string> logQueue = new Queue<string>();

        public DebugWindowTarget()
        {
            _instance = this;
        }

        public static Queue<string> LogQueue
        {
            get
            {
                return _instance?.logQueue;
            }
        }

        /// <summary>
        /// Every rendered line is queued without any limit, and the static event is then raised
        /// with the same text, so a subscriber sees the line after it is already in the queue.
        /// </summary>
        protected override void Write(NLog.Common.AsyncLogEventInfo logEvent)
        {
            string renderedLog = this.Layout.Render(logEvent.LogEvent);

            logQueue.Enqueue(renderedLog);

            NewLogEntry?.Invoke(renderedLog);
        }
    }

}

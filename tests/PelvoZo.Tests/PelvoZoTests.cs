/*
 * Checks that UserSettings reads enum names from a JSON settings file and writes them back, with
 * MemoryFiles set as the active iFileAccess so no disk is touched. MemoryFiles maps paths to text
 * under a lock, reports a fixed AppData folder, and treats every folder as absent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PelvoZo;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using Xunit;

public class PelvoZoTests
{
    class MemoryFiles : iFileAccess
    {
        /// <summary>
        /// Each accessor locks this dictionary, since SaveSettings may write while the test is
        /// polling it.
        /// </summary>
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public override string GetFolderPath(Environment.SpecialFolder folder) => "C:\\AppData";
        public override void CreateDirectory(string path) { }
        public override bool FileExists(string path) { lock (Files) return Files.ContainsKey(path); }
        public override bool FolderExists(string path) => false;
        public override string FileReadAllText(string path) { lock (Files) return Files[path]; }
        public override void FileWriteAllText(string path, string content) { lock (Files) Files[path] = content; }
    }

    const string UserFile = "C:\\AppData\\EchoPoll\\settings.json";

    [Fact]
    public void UserSettingsLoadEnumNamesAndSaveThemBack()
    {
        var files = new MemoryFiles();
        // resultsDisplayAW is absent, so it reads back as DURING_POLLING; countdownTime 20 flows
        // into a new TWQuestionModel.
        files.Files[UserFile] = "{\"chartType\":\"HORIZONTAL\",\"resultsDisplay\":\"HIDE\",\"chartValueFormat\":\"COUNT\",\"countdownTime\":20}";
        // The file is already in place when SetActive runs and UserSettings is first read.
        iFileAccess.SetActive(files);
        Assert.Equal(TWChartType.HORIZONTAL, UserSettings.ChartType);
        Assert.Equal(TWResultDisplay.HIDE, UserSettings.ResultsDisplay);
        Assert.Equal(ChartValueFormat.COUNT, UserSettings.ChartValueFormat);
        Assert.Equal(TWResultDisplay.DURING_POLLING, UserSettings.ResultsDisplayAW);
        Assert.Equal(20, new TWQuestionModel().countdowntime);

        UserSettings.ChartType = TWChartType.PIE;
        // Removing the file first makes its reappearance the sign that the save ran.
        files.Files.Remove(UserFile);
        UserSettings.SaveSettings();
        // Waits up to 100 × 50 ms = 5 s, since the save completes asynchronously.
        for (int i = 0; i < 100 && !files.FileExists(UserFile); i++) Thread.Sleep(50);
        string saved = files.FileReadAllText(UserFile);
        // Values are saved as enum names, with a space after each colon.
        Assert.Contains("\"chartType\": \"PIE\"", saved);
        Assert.Contains("\"resultsDisplay\": \"HIDE\"", saved);
    }
}

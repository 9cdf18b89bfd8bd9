namespace PollingSources
{
    /// <summary>
    /// First and last names given to simulated participants; participant i takes
    /// firstNames[i % length] and lastNames[i % length].
    /// </summary>
    internal static class NameData
    {
        public static readonly string[] firstNames = new string[] {
            "Alex", "Blake", "Casey", "Dana", "Eli", "Frances", "Gale", "Harper", "Ira", "Jordan",
            "Kai", "Lee", "Morgan", "Noel", "Oakley", "Parker", "Quinn", "Riley", "Sam", "Taylor",
            "Uma", "Val", "Wren", "Xan", "Yael", "Zion", "Avery", "Brook", "Cameron", "Drew", "Emery" };

        public static readonly string[] lastNames = new string[] {
            "Adams", "Baker", "Clark", "Davis", "Evans", "Foster", "Garcia", "Hughes", "Irwin", "Jones",
            "King", "Lopez", "Miller", "Nguyen", "Owens", "Patel", "Reed", "Smith", "Turner", "Walker",
            "Young", "Zimmer", "Bennett", "Carter", "Diaz", "Ellis", "Fisher" };
    }
}

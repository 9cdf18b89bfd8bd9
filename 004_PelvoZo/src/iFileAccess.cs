using System;

namespace PelvoZo
{
    /// <summary>
    /// Inteface for acessing the file system
    /// </summary>
    public abstract class iFileAccess
    {
        /// <summary>
        /// Starts as the real file system; tests can swap it through SetActive, and every caller
        /// reads Instance at call time, so a swap takes effect on the next call.
        /// </summary>
        private static iFileAccess active = new FileAccess();

        public static iFileAccess Instance { get { return active; } }

        /// <summary>
        /// Replaces the instance for the whole process with no locking; restore the original after
        /// a test or later callers keep using the mock.
        /// </summary>
        public static void SetActive(iFileAccess mock)
        {
            active = mock;
        }

        /// <summary>
        /// Wrapps Environment.GetFolderPath()
        /// </summary>
        public abstract string GetFolderPath(Environment.SpecialFolder folder);

        /// <summary>
        /// Wrapps Directory.CreateDirectory()
        /// </summary>
        public abstract void CreateDirectory(string path);

        /// <summary>
        /// Wrapps File.Exists()
        /// </summary>
        public abstract bool FileExists(string path);

        /// <summary>
        /// Wrapps Directory.Exists()
        /// </summary>
        public abstract bool FolderExists(string path);

        /// <summary>
        /// Wrapps File.ReadAllText()
        /// </summary>
        public abstract string FileReadAllText(string path);

        /// <summary>
        /// Wraps File.WriteAllText(); implementations must overwrite an existing file, since Save
        /// always writes the full settings.
        /// </summary>
        public abstract void FileWriteAllText(string path, string content);
    }
}

/*
 * Supplies the default implementation of the iFileAccess wrapper by passing each call straight to
 * System.IO or Environment with no extra checks, so errors, null paths and missing files behave
 * exactly as in those library calls. iFileAccess uses one instance of it as the active object
 * until SetActive replaces it.
 */
using System;

namespace PelvoZo
{
    internal class FileAccess : iFileAccess
    {
        #region Overrides

        public override void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }

        public override bool FileExists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public override bool FolderExists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public override string FileReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        public override string GetFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        public override void FileWriteAllText(string path, string contents)
        {
            System.IO.File.WriteAllText(path, contents);
        }

        #endregion
    }
}

using System;
using System.IO;

namespace Wizards.SaveSystem
{
    /// <summary>
    /// Shared lightweight file/folder helpers with no external dependencies.
    /// </summary>
    public static class FileTools
    {
        /// <summary>
        /// Returns the full paths of all folders in given directory
        /// </summary>
        public static string[] GetFolders(string _directory)
        {
            if (FolderExists(_directory))
            {
                DirectoryInfo folder = new DirectoryInfo(_directory);
                return Array.ConvertAll(folder.GetDirectories(), (_dir => _dir.FullName));
            }
            else
            {
                // A missing directory gives an empty array rather than null.
                return new string[0];
            }
        }

        /// <summary>
        /// Returns true if directory exists
        /// </summary>
        public static bool FolderExists(string _name)
        {
            return Directory.Exists(_name);
        }

        /// <summary>
        /// Creates directory
        /// </summary>
        public static void CreateFolder(string _name)
        {
            if (!FolderExists(_name))
            {
                Directory.CreateDirectory(_name);
            }
        }

        /// <summary>
        /// Removes file if it exists
        /// </summary>
        public static void DeleteFile(string _name)
        {
            if (File.Exists(_name))
            {
                File.Delete(_name);
            }
        }

        /// <summary>
        /// Moves file to new name, overwriting any exisiting file
        /// </summary>
        public static bool MoveOverwrite(string _sourceName, string _destName)
        {
            if (File.Exists(_sourceName))
            {
                // File.Move throws if the destination exists, so any old file is removed first.
                DeleteFile(_destName);
                File.Move(_sourceName, _destName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Size in bytes of file
        /// </summary>
        public static long FileSize(string _name)
        {
            if (File.Exists(_name))
            {
                FileInfo info = new FileInfo(_name);
                return info.Length;
            }
            // -1 marks a missing file, so it can't be mistaken for an empty file of size 0.
            return -1;
        }

        /// <summary>
        /// Copies the files of a folder
        /// </summary>
        public static void CopyFolder(string _from, string _to)
        {
            if (Directory.Exists(_to))
            {
                // The old folder and its subfolders are removed before checking the source, so a
                // missing _from still leaves _to deleted and not recreated.
                Directory.Delete(_to, true);
            }

            if (Directory.Exists(_from))
            {
                DirectoryInfo from = new DirectoryInfo(_from);
                Directory.CreateDirectory(_to);
                // Only top-level files are copied, not subfolders. The target is freshly created,
                // so File.Copy never meets an existing name.
                foreach (FileInfo file in from.GetFiles())
                {
                    File.Copy(file.FullName,
                                 Path.Combine(_to, file.Name));
                }
            }
        }
    }
}
